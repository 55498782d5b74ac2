// Stand-in for the maker's DentalGUIHelper library (not available): replaces its long-text
// dialog content and its tool window.
namespace DentalGUIHelper;

using System.Windows;
using System.Windows.Controls;

/// <summary>
/// The text read-only and scrollable, AdditionalContent below it.
/// </summary>
public class LongTextDialog : UserControl
{
    private readonly ContentControl additionalContent = new ContentControl();

    public LongTextDialog(string text)
    {
        var panel = new DockPanel();
        DockPanel.SetDock(additionalContent, Dock.Bottom);
        panel.Children.Add(additionalContent);
        panel.Children.Add(new TextBox
        {
            Text = text,
            IsReadOnly = true,
            TextWrapping = TextWrapping.Wrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        });
        Content = panel;
    }

    public object AdditionalContent
    {
        get => additionalContent.Content;
        set => additionalContent.Content = value;
    }
}

public class DentalToolWindowBase : Window
{
    public DentalToolWindowBase(Window owner, object content, string title)
    {
        if (owner != null)
            Owner = owner;
        Content = content;
        Title = title;
        WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
    }
}
