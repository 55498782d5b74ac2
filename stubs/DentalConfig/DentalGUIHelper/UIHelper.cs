// Stand-in for the maker's DentalGUIHelper library (not available): replaces its visual-tree
// helpers, the icon configurator and the online help.
namespace DentalGUIHelper;

using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DentalConfig;

public static class UIHelper
{
    /// <summary>
    /// Closes the windows that owner owns of that type. The flag is not explained by its callers
    /// and stays unused.
    /// </summary>
    public static void CloseToolWindow(Window owner, string windowTypeFullName, bool flag)
    {
        foreach (Window window in owner?.OwnedWindows.Cast<Window>().Where(window => window.GetType().FullName == windowTypeFullName).ToList() ?? [])
            window.Close();
    }

    public static void CloseToolWindow(Window owner, Type windowType, bool flag)
    {
        CloseToolWindow(owner, windowType?.FullName, flag);
    }

    public static FrameworkElement FindVisualChildByName(string name, DependencyObject parent)
    {
        return FindChild<FrameworkElement>(parent, name);
    }

    /// <summary>
    /// The first visual descendant of type T with that name; any name where childName is null.
    /// </summary>
    public static T FindChild<T>(DependencyObject parent, string childName = null) where T : DependencyObject
    {
        for (int i = 0; parent != null && i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(parent, i);
            if (child is T found && (childName == null || (child as FrameworkElement)?.Name == childName))
                return found;

            T descendant = FindChild<T>(child, childName);
            if (descendant != null)
                return descendant;
        }

        return null;
    }

    /// <summary>
    /// The nearest visual ancestor of type T.
    /// </summary>
    public static T GetVisualParent<T>(this DependencyObject child) where T : DependencyObject
    {
        for (DependencyObject parent = VisualTreeHelper.GetParent(child); parent != null; parent = VisualTreeHelper.GetParent(parent))
        {
            if (parent is T found)
                return found;
        }

        return null;
    }
}

public static class VisualTreeConfigurator
{
    /// <summary>
    /// Gives each Image below root that has a Name and no Source the icon of that name. Walks the
    /// logical tree, so that it works before templates are applied.
    /// </summary>
    public static void Walk(DependencyObject root)
    {
        if (root is Image image && !string.IsNullOrEmpty(image.Name) && image.Source == null)
            image.Source = ConfigBase.Icon[image.Name];

        foreach (DependencyObject child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            Walk(child);
    }
}

public static class OnlineHelpButton
{
    /// <summary>
    /// Opens the URL that the text of key names in the browser.
    /// </summary>
    public static void OpenHelpForURLTranslation(string key)
    {
        Process.Start(new ProcessStartInfo(ConfigBase.Translation[key]) { UseShellExecute = true });
    }
}
