namespace DentalConfigControl.Example;

using System;
using System.Collections.Generic;
using System.Windows;
using DentalConfig;

/// <summary>
/// A host's settings: the library's own and two of this program's.
/// </summary>
public class ExampleSettings : ApplicationSettings
{
    public double ZoomSpeed { get; set; } = 1.0;

    public string ExportDirectory { get; set; } = "";
}

/// <summary>
/// A settings window as a host program makes it: a ConfigControl set up with a few settings, closed
/// when they are applied or the edit is cancelled.
/// </summary>
public static class Program
{
    [STAThread]
    public static void Main()
    {
        var application = new Application();
        Setting.ApplicationSettingsDefault = new ExampleSettings();

        var configControl = new ConfigControl();
        configControl.SetUp(new List<Setting>
        {
            Setting.FromBoolean("SettingsMenuShowHelperBackgroundOnToggleSwitch"),
            Setting.FromStringList("LanguageId", new[] { "en", "de", "fr" }),
            Setting.FromNumberRange("ZoomSpeed", 0.1, 5.0, 0.1, 1, "x"),
            Setting.FromString("ThemeFile"),
            Setting.FromIOPathDirectory("ExportDirectory"),
            Setting.GenerateDentalNotationSettings(),
        });

        var window = new Window { Title = "Settings", Content = configControl, SizeToContent = SizeToContent.WidthAndHeight };
        configControl.SettingsApplied += control => window.Close();
        configControl.SettingsEditCanceled += control => window.Close();
        application.Run(window);
    }
}
