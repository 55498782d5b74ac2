// Stand-in for the maker's DentalConfig library (not available): replaces ConfigBase, the
// application-wide access to the texts, the settings object and the icons.
namespace DentalConfig;

using System.Windows;
using System.Windows.Media;

public static class ConfigBase
{
    public static Texts Translation { get; } = new Texts();

    public static ApplicationSettings ApplicationSettings { get; } = new ApplicationSettings();

    public static Icons Icon { get; } = new Icons();
}

/// <summary>
/// The texts of the host application's resources, looked up by key.
/// </summary>
public class Texts
{
    /// <summary>
    /// The text of that key, else the key itself; null stays null.
    /// </summary>
    public string this[string key]
    {
        get
        {
            string text = key;
            TryTranslate(key, ref text);
            return text;
        }
    }

    public string StringFormat(string key, params object[] args)
    {
        return string.Format(this[key], args);
    }

    /// <summary>
    /// Replaces text and answers true only where the key has a text.
    /// </summary>
    public bool TryTranslate(string key, ref string text)
    {
        if (key == null || !(Application.Current?.TryFindResource(key) is string found))
            return false;

        text = found;
        return true;
    }
}

/// <summary>
/// The icons of the host application's resources, looked up by key; null where there is none.
/// </summary>
public class Icons
{
    public ImageSource this[string key] => key == null ? null : Application.Current?.TryFindResource(key) as ImageSource;
}
