// Stand-in for the maker's DentalGUIHelper library (not available): replaces its message boxes
// and notifications, shown here with plain WPF windows.
namespace DentalGUIHelper;

using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DentalConfig;

public static class SolverenMessageBox
{
    public static MessageBoxResult Show(string text) => Show(null, text, "", MessageBoxButton.OK, MessageBoxImage.None);

    public static MessageBoxResult Show(Window owner, string text) => Show(owner, text, "", MessageBoxButton.OK, MessageBoxImage.None);

    public static MessageBoxResult Show(Window owner, string text, string caption) => Show(owner, text, caption, MessageBoxButton.OK, MessageBoxImage.None);

    public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button) => Show(owner, text, caption, button, MessageBoxImage.None);

    public static MessageBoxResult Show(string text, string caption, MessageBoxButton button) => Show(null, text, caption, button, MessageBoxImage.None);

    public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage image) => Show(null, text, caption, button, image);

    private static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image)
    {
        return owner == null ? MessageBox.Show(text, caption, button, image) : MessageBox.Show(owner, text, caption, button, image);
    }

    /// <summary>
    /// Windows' icon for a message box image; null for none.
    /// </summary>
    internal static ImageSource IconOf(MessageBoxImage image)
    {
        Icon icon = image switch
        {
            MessageBoxImage.Error => SystemIcons.Error,
            MessageBoxImage.Warning => SystemIcons.Warning,
            MessageBoxImage.Question => SystemIcons.Question,
            MessageBoxImage.Information => SystemIcons.Information,
            _ => null,
        };
        return icon == null ? null : Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
    }

    /// <summary>
    /// A window of the icon, the text and the buttons below them.
    /// </summary>
    internal static Window CreateWindow(Window owner, string title, string text, ImageSource icon, IEnumerable<UIElement> buttons)
    {
        var buttonsPanel = new WrapPanel { Margin = new Thickness(8) };
        foreach (UIElement button in buttons)
            buttonsPanel.Children.Add(button);

        var panel = new DockPanel { Margin = new Thickness(8) };
        DockPanel.SetDock(buttonsPanel, Dock.Bottom);
        panel.Children.Add(buttonsPanel);
        if (icon != null)
            panel.Children.Add(new System.Windows.Controls.Image { Source = icon, Width = 32, Height = 32, Margin = new Thickness(8), VerticalAlignment = VerticalAlignment.Top });
        panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 480, Margin = new Thickness(8) });

        var window = new Window { Title = title ?? "", Content = panel, SizeToContent = SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize };
        if (owner != null)
            window.Owner = owner;
        return window;
    }
}

public class SolverenNotificationAction
{
    public SolverenNotificationAction(string text, ICommand command)
    {
        Text = text;
        Command = command;
    }

    public string Text { get; }

    public ICommand Command { get; }
}

/// <summary>
/// A small window that does not block: the title (translated where it is a key), the text, the
/// icon and a button per action that runs its command.
/// </summary>
public static class SolverenNotification
{
    public static void Show(string text) => Show(text, null, (ImageSource)null, null);

    public static void Show(string text, string title, string iconKey) => Show(text, title, ConfigBase.Icon[iconKey], null);

    public static void Show(string text, string title, ImageSource icon, bool closable, string iconKey, List<SolverenNotificationAction> actions) => Show(text, title, icon ?? ConfigBase.Icon[iconKey], actions);

    public static void Show(string text, string title, MessageBoxImage image, bool closable, List<SolverenNotificationAction> actions) => Show(text, title, SolverenMessageBox.IconOf(image), actions);

    private static void Show(string text, string title, ImageSource icon, List<SolverenNotificationAction> actions)
    {
        Window window = null;
        var buttons = new List<UIElement>();
        foreach (SolverenNotificationAction action in actions ?? [])
        {
            var button = new Button { Content = action.Text, Command = action.Command, Margin = new Thickness(4) };
            button.Click += (sender, e) => window.Close();
            buttons.Add(button);
        }

        window = SolverenMessageBox.CreateWindow(null, ConfigBase.Translation[title], text, icon, buttons);
        window.ShowActivated = false;
        window.Topmost = true;
        window.Show();
    }
}

public class MultiMessageBoxItemData
{
    public MultiMessageBoxItemData(string title, string description, ImageSource icon)
    {
        Title = title;
        Description = description;
        Icon = icon;
    }

    public string Title { get; }

    public string Description { get; }

    public ImageSource Icon { get; }
}

/// <summary>
/// A modal window with a button per item; answers the index of the item clicked, -1 when closed
/// without a choice.
/// </summary>
public static class MultiMessageBox
{
    public static int Show(string title, string text, List<MultiMessageBoxItemData> items) => Show(title, text, null, items, MessageBoxImage.None);

    public static int Show(string title, string text, Window owner, List<MultiMessageBoxItemData> items, MessageBoxImage image)
    {
        int chosen = -1;
        var buttons = new List<UIElement>();
        Window window = null;
        for (int i = 0; i < items.Count; i++)
        {
            int index = i;
            var content = new StackPanel { Orientation = Orientation.Horizontal };
            if (items[i].Icon != null)
                content.Children.Add(new System.Windows.Controls.Image { Source = items[i].Icon, Width = 16, Height = 16, Margin = new Thickness(0, 0, 8, 0) });
            var texts = new StackPanel();
            texts.Children.Add(new TextBlock { Text = items[i].Title, FontWeight = FontWeights.Bold });
            texts.Children.Add(new TextBlock { Text = items[i].Description, TextWrapping = TextWrapping.Wrap, MaxWidth = 400 });
            content.Children.Add(texts);

            var button = new Button { Content = content, Margin = new Thickness(4), HorizontalContentAlignment = HorizontalAlignment.Left };
            button.Click += (sender, e) =>
            {
                chosen = index;
                window.Close();
            };
            buttons.Add(button);
        }

        window = SolverenMessageBox.CreateWindow(owner, title, text, SolverenMessageBox.IconOf(image), buttons);
        window.ShowDialog();
        return chosen;
    }
}
