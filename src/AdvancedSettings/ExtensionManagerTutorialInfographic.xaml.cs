/*
 * Tutorial graphic whose app name and two help texts are dependency properties, so XAML can bind
 * to them or callers can override them. Their defaults come from the running executable's name,
 * which is passed into two translated format strings.
 */
namespace DentalConfigControl.AdvancedSettings;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DentalConfig;

public partial class ExtensionManagerTutorialInfographic : UserControl
{
    public string CurrentAppName
    {
        get => (string)this.GetValue(CurrentAppNameProperty);
        set => this.SetValue(CurrentAppNameProperty, value);
    }

    /// <summary>
    /// Metadata defaults are computed once, when the type is initialized, and every instance shares
    /// them; for example, a process friendly name of "Viewer.exe" gives "Viewer".
    /// </summary>
    public static readonly DependencyProperty CurrentAppNameProperty =
        DependencyProperty.Register(nameof(CurrentAppName), typeof(string), typeof(ExtensionManagerTutorialInfographic), new PropertyMetadata(Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName)));

    public string FirstHelperText
    {
        get => (string)this.GetValue(FirstHelperTextProperty);
        set => this.SetValue(FirstHelperTextProperty, value);
    }

    /// <summary>
    /// Setting CurrentAppName does not recompute this text, which keeps the process name captured
    /// at type initialization.
    /// </summary>
    public static readonly DependencyProperty FirstHelperTextProperty =
        DependencyProperty.Register(nameof(FirstHelperText), typeof(string), typeof(ExtensionManagerTutorialInfographic), new PropertyMetadata(ConfigBase.Translation.StringFormat("ExtensionManager.HelpText.1", Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName))));

    public string SecondHelperText
    {
        get => (string)this.GetValue(SecondHelperTextProperty);
        set => this.SetValue(SecondHelperTextProperty, value);
    }

    public static readonly DependencyProperty SecondHelperTextProperty =
        DependencyProperty.Register(nameof(SecondHelperText), typeof(string), typeof(ExtensionManagerTutorialInfographic), new PropertyMetadata(ConfigBase.Translation.StringFormat("ExtensionManager.HelpText.2", Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName))));

    public ExtensionManagerTutorialInfographic()
    {
        this.InitializeComponent();
    }
}
