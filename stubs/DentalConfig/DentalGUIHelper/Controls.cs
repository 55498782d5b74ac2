// Stand-in for the maker's DentalGUIHelper library (not available): replaces its small controls:
// the wait cursor, the recoloured icon, the search boxes, the progress bar and the value slider.
namespace DentalGUIHelper;

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

/// <summary>
/// Shows the wait cursor until disposed.
/// </summary>
public sealed class HourGlassHolder : IDisposable
{
    private bool disposed;

    public HourGlassHolder()
    {
        Mouse.OverrideCursor = Cursors.Wait;
    }

    public void Dispose()
    {
        if (disposed)
            return;

        disposed = true;
        Mouse.OverrideCursor = null;
    }
}

/// <summary>
/// Shows its content's shape painted with Fill: a Fill rectangle masked by a VisualBrush of the
/// content, which itself stays invisible.
/// </summary>
public class RecoloredPresenter : ContentControl
{
    public static readonly DependencyProperty FillProperty = DependencyProperty.Register(nameof(Fill), typeof(Brush), typeof(RecoloredPresenter));

    public RecoloredPresenter()
    {
        Template = new ControlTemplate(typeof(RecoloredPresenter)) { VisualTree = new FrameworkElementFactory(typeof(Grid), "root") };
    }

    public Brush Fill
    {
        get => (Brush)GetValue(FillProperty);
        set => SetValue(FillProperty, value);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        var root = (Grid)GetTemplateChild("root");
        var presenter = new ContentPresenter();
        presenter.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(Content)) { Source = this });
        var shape = new Rectangle { OpacityMask = new VisualBrush(presenter) };
        shape.SetBinding(Shape.FillProperty, new Binding(nameof(Fill)) { Source = this });
        root.Children.Add(new Border { Opacity = 0, Child = presenter });
        root.Children.Add(shape);
    }
}

public class AutoCompleteComboBoxV2 : ComboBox
{
    public AutoCompleteComboBoxV2()
    {
        IsEditable = true;
    }
}

public class SearchBox : TextBox
{
    public CollectionView CollectionView { get; set; }
}

public class ExostyleProgressBar : ProgressBar
{
}

/// <summary>
/// A slider, a text box and a unit label for one optional number.
/// </summary>
public class ValueSlider : UserControl
{
    private readonly Slider slider = new Slider { MinWidth = 100, VerticalAlignment = VerticalAlignment.Center };
    private readonly TextBox textBox = new TextBox { MinWidth = 50, Margin = new Thickness(4, 0, 0, 0) };
    private readonly TextBlock unitLabel = new TextBlock { Margin = new Thickness(4, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
    private double? value;
    private int decimals;
    private bool updating;

    public ValueSlider()
    {
        var panel = new DockPanel();
        DockPanel.SetDock(unitLabel, Dock.Right);
        DockPanel.SetDock(textBox, Dock.Right);
        panel.Children.Add(unitLabel);
        panel.Children.Add(textBox);
        panel.Children.Add(slider);
        Content = panel;

        slider.ValueChanged += (sender, e) =>
        {
            if (!updating)
                Value = e.NewValue;
        };
        textBox.LostFocus += (sender, e) => TakeTypedValue();
        textBox.KeyDown += (sender, e) =>
        {
            if (e.Key == Key.Enter)
                TakeTypedValue();
        };
    }

    /// <summary>
    /// Raised when the value changes, by the slider or by a number typed into the box.
    /// </summary>
    public event RoutedPropertyChangedEventHandler<double?> ValueChanged;

    public double? Value
    {
        get => value;
        set
        {
            if (Nullable.Equals(this.value, value))
                return;

            double? oldValue = this.value;
            this.value = value;
            ShowValue();
            ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double?>(oldValue, value));
        }
    }

    public double MinSlider
    {
        get => slider.Minimum;
        set => WithoutEvents(() => slider.Minimum = value);
    }

    public double MaxSlider
    {
        get => slider.Maximum;
        set => WithoutEvents(() => slider.Maximum = value);
    }

    /// <summary>
    /// The decimals that the text box shows.
    /// </summary>
    public int Decimals
    {
        get => decimals;
        set
        {
            decimals = value;
            ShowValue();
        }
    }

    public bool TextBoxVisible
    {
        get => textBox.Visibility == Visibility.Visible;
        set => textBox.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }

    public bool UnitLabelVisible
    {
        get => unitLabel.Visibility == Visibility.Visible;
        set => unitLabel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }

    public string Unit
    {
        get => unitLabel.Text;
        set => unitLabel.Text = value;
    }

    public string Description
    {
        get => ToolTip as string;
        set => ToolTip = value;
    }

    private void TakeTypedValue()
    {
        if (double.TryParse(textBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double typed))
            Value = typed;
        else
            ShowValue();
    }

    private void ShowValue()
    {
        WithoutEvents(() =>
        {
            slider.Value = value ?? slider.Minimum;
            textBox.Text = value?.ToString("F" + decimals, CultureInfo.CurrentCulture) ?? "";
        });
    }

    private void WithoutEvents(Action action)
    {
        updating = true;
        try
        {
            action();
        }
        finally
        {
            updating = false;
        }
    }
}
