// Stand-in for the maker's DentalGUIHelper library (not available): replaces the colour picker
// popup: swatches of the built-in presets and text boxes for the colours.
namespace DentalGUIHelper;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

public class ColorPickerPopupControl : Popup
{
    public delegate void ColorChangedEventHandler(Color primary, Color secondary);

    private readonly bool allowGradients;
    private readonly TextBox primaryBox = new TextBox { MinWidth = 100, Margin = new Thickness(4) };
    private readonly TextBox secondaryBox = new TextBox { MinWidth = 100, Margin = new Thickness(4) };
    private Color primary;
    private Color secondary;

    public ColorPickerPopupControl(bool allowGradients, List<Color> builtinPresets)
    {
        this.allowGradients = allowGradients;
        var swatches = new WrapPanel { MaxWidth = 240 };
        foreach (Color preset in builtinPresets ?? [])
        {
            var swatch = new Button { Width = 24, Height = 24, Margin = new Thickness(2), Background = new SolidColorBrush(preset) };
            swatch.Click += (sender, e) =>
            {
                primaryBox.Text = preset.ToString();
                secondaryBox.Text = "";
            };
            swatches.Children.Add(swatch);
        }

        var okButton = new Button { Content = "OK", MinWidth = 60, Margin = new Thickness(4) };
        okButton.Click += (sender, e) =>
        {
            ApplyColor = true;
            OnColorChanged?.Invoke(primary, secondary);
            IsOpen = false;
        };
        primaryBox.TextChanged += (sender, e) => PreviewColors();
        secondaryBox.TextChanged += (sender, e) => PreviewColors();
        secondaryBox.Visibility = allowGradients ? Visibility.Visible : Visibility.Collapsed;

        var panel = new StackPanel { Margin = new Thickness(4) };
        panel.Children.Add(swatches);
        panel.Children.Add(primaryBox);
        panel.Children.Add(secondaryBox);
        panel.Children.Add(okButton);
        Child = new Border { Child = panel, Background = SystemColors.ControlBrush, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) };
        StaysOpen = false;
        Placement = PlacementMode.MousePoint;
    }

    /// <summary>
    /// True once OK applied the colours; closing any other way leaves it false.
    /// </summary>
    public bool ApplyColor { get; private set; }

    public event ColorChangedEventHandler OnPreviewColorChanged;

    public event ColorChangedEventHandler OnColorChanged;

    /// <summary>
    /// Opens on those colours; without a secondary colour, the colour is plain.
    /// </summary>
    public void OpenPopup(Color primary, Color? secondary)
    {
        ApplyColor = false;
        primaryBox.Text = primary.ToString();
        secondaryBox.Text = secondary?.ToString() ?? "";
        IsOpen = true;
    }

    /// <summary>
    /// Takes the colours typed; a plain colour has its secondary equal to its primary.
    /// </summary>
    private void PreviewColors()
    {
        try
        {
            primary = (Color)ColorConverter.ConvertFromString(primaryBox.Text);
            secondary = allowGradients && !string.IsNullOrWhiteSpace(secondaryBox.Text) ? (Color)ColorConverter.ConvertFromString(secondaryBox.Text) : primary;
        }
        catch (FormatException)
        {
            return;
        }

        OnPreviewColorChanged?.Invoke(primary, secondary);
    }
}
