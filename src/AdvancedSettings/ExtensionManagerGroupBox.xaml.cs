/*
 * Shows one toggle per file extension, checked where the system already associates that extension
 * with the given application friendly name. Clicks are handed to the extension manager, which
 * works from the clicked toggle itself.
 */
#nullable disable
namespace DentalConfigControl.AdvancedSettings;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

public partial class ExtensionManagerGroupBox : UserControl
{
    List<SupportedExtension> supportedExtensions;

    public ExtensionManagerGroupBox(List<string> extentionList, string friendlyAppName)
    {
        this.InitializeComponent();
        this.supportedExtensions = [];
        foreach (string ext in extentionList)
        {
            SupportedExtension supportedExtension = new()
            {
                ExtensionName = ext
            };

                // Marks the extension as associated only when the looked-up friendly application
                // name equals friendlyAppName exactly; otherwise IsAssociated stays false.
                if (DentalConfig.ExtensionManager.AssocQueryString(DentalConfig.ExtensionManager.AssocStr.Friendlyappname, ext).Equals(friendlyAppName))
                {
                    supportedExtension.IsAssociated = true;
                }

            this.supportedExtensions.Add(supportedExtension);
        }

        this.toggleButtonsList.ItemsSource = this.supportedExtensions;
    }

    /// <summary>
    /// Only the user's click routes here, not the binding's setting of IsChecked. IsChecked is
    /// bound OneWay, so toggling never updates SupportedExtension.IsAssociated.
    /// </summary>
    private void ExtensionToggleButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        DentalConfig.ExtensionManager.ChangeDefaultAppAssociationUsingFileProperties(sender as System.Windows.Controls.Primitives.ToggleButton);
    }

    public Button HelpButton() => this.helpButton;
}

/// <summary>
/// Row model for one toggle: the extension text and whether it was associated when the control was
/// built.
/// </summary>
public class SupportedExtension
{
    public string ExtensionName { get; set; }
    public bool IsAssociated { get; set; }
}
