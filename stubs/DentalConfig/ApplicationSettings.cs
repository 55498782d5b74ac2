// Stand-in for the maker's DentalConfig library (not available): replaces the application
// settings provider and its settings object, whose short type name is the root of the user
// settings file. Like the real provider, it loads the values stored there when it is made.
namespace DentalConfig;

using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

public abstract class ApplicationSettingsProviderBase
{
    /// <summary>
    /// Loads the stored values from the user settings file when its root is named after this
    /// type: each child element that names a public member and holds plain text sets it, in the
    /// form Setting writes it (bool as "1"/"0", where an integer other than 0 or "true" in any
    /// case is true). Other elements, texts that don't convert and a missing or unreadable file
    /// leave the defaults.
    /// </summary>
    protected ApplicationSettingsProviderBase()
    {
        XElement root;
        try
        {
            root = XDocument.Load(UserSettingsFileFullName).Root;
        }
        catch (Exception)
        {
            return;
        }

        if (root.Name.LocalName != GetType().Name)
            return;

        foreach (XElement element in root.Elements())
        {
            string name = element.Name.LocalName, text = element.Value;
            Type type = GetValueType(name);
            if (type == null || element.HasElements)
                continue;

            try
            {
                if ((Nullable.GetUnderlyingType(type) ?? type) == typeof(bool))
                    SetValue(name, int.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out int number) ? number != 0 : text.Equals("true", StringComparison.OrdinalIgnoreCase));
                else
                    SetValue(name, text);
            }
            catch (Exception)
            {
                // A text that doesn't convert, or a member that can't be set, keeps its default.
            }
        }
    }

    /// <summary>
    /// The user's application-data folder named after the entry program.
    /// </summary>
    protected static string UserSettingsDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Assembly.GetEntryAssembly()?.GetName().Name ?? "DentalConfig");

    public abstract string UserSettingsFileName { get; }

    public string UserSettingsFileFullName => Path.Combine(UserSettingsDirectory, UserSettingsFileName);

    public string LanguageDir => Path.Combine(AppContext.BaseDirectory, "Languages");

    public string ThemeDir => Path.Combine(AppContext.BaseDirectory, "Themes");

    /// <summary>
    /// The type of the public property or field of that name; null for an unknown name.
    /// </summary>
    public Type GetValueType(string name)
    {
        MemberInfo member = FindMember(name);
        return (member as PropertyInfo)?.PropertyType ?? (member as FieldInfo)?.FieldType;
    }

    /// <summary>
    /// The value of the public property or field of that name; null for an unknown name.
    /// </summary>
    public object GetValue(string name)
    {
        MemberInfo member = FindMember(name);
        return member is PropertyInfo property ? property.GetValue(this) : (member as FieldInfo)?.GetValue(this);
    }

    /// <summary>
    /// Sets the public property or field of that name. Numbers and enums are converted to the
    /// member's type, because sliders hand in doubles; an unknown name throws.
    /// </summary>
    public void SetValue(string name, object value)
    {
        Type type = GetValueType(name) ?? throw new ArgumentException("Unknown setting: " + name, nameof(name));
        Type target = Nullable.GetUnderlyingType(type) ?? type;
        if (value != null && !target.IsInstanceOfType(value))
        {
            if (target.IsEnum)
                value = value is string text ? Enum.Parse(target, text) : Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            else
                value = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        if (FindMember(name) is PropertyInfo property)
            property.SetValue(this, value);
        else
            ((FieldInfo)FindMember(name)).SetValue(this, value);
    }

    private MemberInfo FindMember(string name)
    {
        if (name == null)
            return null;

        return (MemberInfo)GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance) ?? GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
    }
}

public class ApplicationSettings : ApplicationSettingsProviderBase
{
    public bool ShowNewSettingsPage { get; set; }
    public bool SettingsMenuShowHelperBackgroundOnToggleSwitch { get; set; }
    public bool SystemInformationSubmitOnlineEnabled { get; set; }
    public bool SystemInformationQRCodeEnabled { get; set; }
    public bool ErrorQRCodeEnabled { get; set; }
    public bool ThemeIsChoosable { get; set; } = true;
    public string ThemeFile { get; set; } = "Default";
    public string ThemeFile_UserPreference { get; set; }

    /// <summary>
    /// The element name that the theme choice is stored under.
    /// </summary>
    public string ThemeFile_UserPreferenceXmlKeyword => nameof(ThemeFile_UserPreference);

    public bool IsWindowsXPOrEarlier => Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major < 6;
    public bool ForceWindowsXPFileAssociationMode { get; set; }
    public bool GraphicsCardNVSettingsToolShowButtonInSettingsWindow { get; set; }
    public override string UserSettingsFileName => "user.config";
    public string UserSettingsBackedUpDirectory => Path.Combine(UserSettingsDirectory, "Backup");

    public string LanguageId { get; set; } = "en";
    public DentalNotation DentalNotation { get; set; } = DentalNotation.FDI;
    public string ViewerBackgroundTop { get; set; } = "#FF6E7B8B";
    public string ViewerBackgroundBottom { get; set; } = "#FF1C1F24";
}

public enum DentalNotation
{
    FDI,
    Universal,
    Palmer,
}
