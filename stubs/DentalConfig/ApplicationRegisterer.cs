// Stand-in for the maker's DentalConfig library (not available): replaces the application
// registerer, which associates file extensions with the program per user, in
// HKCU\Software\Classes.
namespace DentalConfig.SolverenDentalApplicationRegisterer;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using DentalGUIHelper;
using GalaSoft.MvvmLight;
using Microsoft.Win32;

internal static class FileAssociations
{
    private const string ClassesKey = @"Software\Classes\";

    public static bool IsAssociated(string extension, string programGroupName)
    {
        using RegistryKey key = Registry.CurrentUser.OpenSubKey(ClassesKey + ExtensionManager.Dotted(extension));
        return Equals(key?.GetValue(null), programGroupName);
    }

    /// <summary>
    /// Makes programGroupName the extension's ProgId, whose open command is executablePath.
    /// </summary>
    public static void Associate(string extension, string programGroupName, string executablePath)
    {
        using (RegistryKey command = Registry.CurrentUser.CreateSubKey(ClassesKey + programGroupName + @"\shell\open\command"))
            command.SetValue(null, executablePath);

        using RegistryKey key = Registry.CurrentUser.CreateSubKey(ClassesKey + ExtensionManager.Dotted(extension));
        key.SetValue(null, programGroupName);
    }

    public static void Free(string extension, string programGroupName)
    {
        if (!IsAssociated(extension, programGroupName))
            return;

        using RegistryKey key = Registry.CurrentUser.OpenSubKey(ClassesKey + ExtensionManager.Dotted(extension), true);
        key.DeleteValue("", false);
    }
}

/// <summary>
/// A check box per extension, checked where it is associated with the program; Apply registers
/// each checked one.
/// </summary>
public class AppRegistererControl : UserControl
{
    private readonly StackPanel extensionsPanel = new StackPanel();
    private readonly Button registerButton = new Button { Content = ConfigBase.Translation["Register"], HorizontalAlignment = HorizontalAlignment.Left };
    private List<string> extensions = new List<string>();

    public AppRegistererControl()
    {
        registerButton.Click += (sender, e) => Apply(true);
        var panel = new StackPanel();
        panel.Children.Add(extensionsPanel);
        panel.Children.Add(registerButton);
        Content = panel;
    }

    public string ProgramGroupName { get; set; }

    /// <summary>
    /// The open command of the program, with "%1" for the opened file.
    /// </summary>
    public string ExecutablePath { get; set; }

    public List<string> Extensions
    {
        get => extensions;
        set
        {
            extensions = value;
            extensionsPanel.Children.Clear();
            foreach (string extension in value)
                extensionsPanel.Children.Add(new CheckBox { Content = extension, IsChecked = ProgramGroupName != null && FileAssociations.IsAssociated(extension, ProgramGroupName) });
        }
    }

    public bool IsActionsPanelVisible
    {
        get => registerButton.Visibility == Visibility.Visible;
        set => registerButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Registers each checked extension for the program. The flag is not explained by its callers
    /// and stays unused.
    /// </summary>
    public void Apply(bool flag)
    {
        foreach (CheckBox box in extensionsPanel.Children.OfType<CheckBox>().Where(box => box.IsChecked == true))
            FileAssociations.Associate((string)box.Content, ProgramGroupName, ExecutablePath);
    }
}

public class FileAssociationsWin7ViewModel : ViewModelBase
{
    public FileAssociationsWin7ViewModel(List<string> extensions, string programGroupName, string executablePath)
    {
        Entries = extensions.Select(extension => new FileAssociationEntry(extension, programGroupName, executablePath)).ToList();
    }

    public List<FileAssociationEntry> Entries { get; }
}

/// <summary>
/// One extension: whether it is associated with the program now, and a command that associates
/// or frees it.
/// </summary>
public class FileAssociationEntry : ViewModelBase
{
    private readonly string programGroupName;

    public FileAssociationEntry(string extension, string programGroupName, string executablePath)
    {
        Extension = extension;
        this.programGroupName = programGroupName;
        ToggleCommand = new RelayCommand(parameter =>
        {
            if (IsAssociated)
                FileAssociations.Free(Extension, programGroupName);
            else
                FileAssociations.Associate(Extension, programGroupName, executablePath);

            RaisePropertyChanged(nameof(IsAssociated));
        });
    }

    public string Extension { get; }

    public bool IsAssociated => FileAssociations.IsAssociated(Extension, programGroupName);

    public ICommand ToggleCommand { get; }
}

/// <summary>
/// Shows the entries of the FileAssociationsWin7ViewModel that is its DataContext.
/// </summary>
public class FileAssociationsWin7Control : UserControl, IDisposable
{
    private readonly StackPanel entriesPanel = new StackPanel();

    public FileAssociationsWin7Control()
    {
        Content = entriesPanel;
        DataContextChanged += (sender, e) => ShowEntries(e.NewValue as FileAssociationsWin7ViewModel);
    }

    private void ShowEntries(FileAssociationsWin7ViewModel viewModel)
    {
        entriesPanel.Children.Clear();
        if (viewModel == null)
            return;

        foreach (FileAssociationEntry entry in viewModel.Entries)
        {
            var box = new CheckBox { Content = entry.Extension, Command = entry.ToggleCommand, DataContext = entry };
            box.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(FileAssociationEntry.IsAssociated)) { Mode = BindingMode.OneWay });
            entriesPanel.Children.Add(box);
        }
    }

    public void Dispose()
    {
        DataContext = null;
    }
}
