/*
 * A Setting that wraps an arbitrary WPF element, stored as its WpfControl.
 */
namespace DentalConfigControl;
using System.Windows;

public class SettingUIElement : Setting
{
    public SettingUIElement(UIElement wpfControl)
    {
        this.WpfControl = wpfControl;
    }
}
