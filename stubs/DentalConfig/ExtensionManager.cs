// Stand-in for the maker's DentalConfig library (not available): replaces ExtensionManager, the
// queries and dialogs of Windows' file associations.
namespace DentalConfig;

using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

public static class ExtensionManager
{
    public enum AssocStr
    {
        Friendlyappname = 4,
    }

    /// <summary>
    /// The associated program's string for the extension; "" where nothing is associated.
    /// </summary>
    public static string AssocQueryString(AssocStr assocStr, string extension)
    {
        uint length = 0;
        if (AssocQueryStringW(0, assocStr, Dotted(extension), null, null, ref length) != 1 || length == 0)
            return "";

        var text = new StringBuilder((int)length);
        return AssocQueryStringW(0, assocStr, Dotted(extension), null, text, ref length) == 0 ? text.ToString() : "";
    }

    /// <summary>
    /// Opens Windows' own dialog where the user chooses the program for the toggle's extension.
    /// </summary>
    public static void ChangeDefaultAppAssociationUsingFileProperties(ToggleButton toggleButton)
    {
        var info = new OpenAsInfo { File = Dotted(toggleButton.Content as string), Flags = OpenAsAllowRegistration | OpenAsRegisterExtension };
        Window owner = Window.GetWindow(toggleButton);
        SHOpenWithDialog(owner == null ? IntPtr.Zero : new WindowInteropHelper(owner).Handle, ref info);
    }

    internal static string Dotted(string extension) => extension.StartsWith('.') ? extension : "." + extension;

    private const int OpenAsAllowRegistration = 0x1;
    private const int OpenAsRegisterExtension = 0x2;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct OpenAsInfo
    {
        public string File;
        public string Class;
        public int Flags;
    }

    [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
    private static extern uint AssocQueryStringW(int flags, AssocStr str, string assoc, string extra, StringBuilder result, ref uint length);

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SHOpenWithDialog(IntPtr owner, ref OpenAsInfo info);
}
