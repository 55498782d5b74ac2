// Stand-in for the maker's DentalConfig library (not available): replaces ColorParams, the
// colours of the theme or of the settings.
namespace DentalConfig;

using System;
using System.Windows;
using System.Windows.Media;

public static class ColorParams
{
    /// <summary>
    /// The Color or SolidColorBrush resource of xamlKey ?? name in the host application's
    /// resources, else the colour string of the settings member name, else Transparent.
    /// </summary>
    public static Color GetColorWPFFromXamlOrConfig(string name, string xamlKey = null)
    {
        object resource = Application.Current?.TryFindResource(xamlKey ?? name);
        if (resource is Color color)
            return color;
        if (resource is SolidColorBrush brush)
            return brush.Color;

        try
        {
            if (ConfigBase.ApplicationSettings.GetValue(name) is string colorString)
                return (Color)ColorConverter.ConvertFromString(colorString);
        }
        catch (FormatException)
        {
        }

        return Colors.Transparent;
    }
}
