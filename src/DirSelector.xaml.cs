/*
 * A WPF control that shows a directory path and lets the user pick a new one in a WinForms folder
 * browser, optionally writing the choice into a Setting. Picking a path updates the shown text and
 * tooltip. If a setting is attached, the path is either stored as its selected and current value
 * or, when it equals DirectoryToBeHandledAsDefault, the setting is marked for removal. Reset
 * clears the display and marks the setting for removal.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using DentalConfig;
using DentalConfig.Services.UI;
using DentalGUIHelper;


namespace DentalConfigControl
{
    /// <summary>
    /// Interaction logic for DirSelector.xaml
    /// </summary>
    public partial class DirSelector
    {
        private bool _isResetable;
        public DirSelector(bool isResetable_ = false)
        {
            IsResetable = isResetable_;
            InitializeComponent();
            // XAML bindings resolve against this control's own properties.
            DataContext = this;

            bSelectNewPath.ToolTip = ConfigBase.Translation["IOPathDirectorySelectFolder"];

            // Runs last, so InitializeComponent has already created the child elements and the
            // tooltip is set.
            VisualTreeConfigurator.Walk(this);
        }

        /// <summary>
        /// Indicates if the button to reset the current directory is shown.
        /// </summary>
        public bool IsResetable
        {
            get { return _isResetable; }
            set { _isResetable = value; }
        }

        private string? _currDir = null;
        public string? CurrentDirectory
        {
            get { return _currDir; }
            // The label text and tooltip mirror the value; assigning null clears both.
            set
            {
                _currDir = value;
                lCurrentPath.Text = value;
                lCurrentPath.ToolTip = value;
            }
        }

        private Setting? _IOPathSetting = null;
        public Setting? IOPathSetting
        {
            get { return _IOPathSetting; }
            set { _IOPathSetting = value; }
        }
        public string? Description { get; set; }
        public string? DirectoryToBeHandledAsDefault { get; set; }
        public bool UseVistaStyleDialogInsteadOfKinkyWinformsOne { get; set; }

        private void bResetPath_Click(object sender, RoutedEventArgs e)
        {
            // Requires IOPathSetting to be assigned, since the null-forgiving operator does not
            // check it.
            CurrentDirectory = null;
            IOPathSetting!.MarkForRemovalFromUserSettings = true;
        }

        private void bSelectNewPath_Click(object sender, RoutedEventArgs e)
        {
            var selectedPath = SelectFolderByUserWithBestPossibleDialog(CurrentDirectory, Description, UseVistaStyleDialogInsteadOfKinkyWinformsOne);
            // A cancelled dialog returns null, so the shown path and the setting stay unchanged.
            if (string.IsNullOrEmpty(selectedPath))
                return;

            CurrentDirectory = selectedPath;
            if (IOPathSetting == null)
                return;

            // Case-insensitive match, e.g. default "C:\Data" and selection "c:\data": the setting
            // is marked for removal and no value is written, so the default applies.
            if (!string.IsNullOrWhiteSpace(DirectoryToBeHandledAsDefault) && DirectoryToBeHandledAsDefault.Equals(selectedPath, StringComparison.InvariantCultureIgnoreCase))
            {
                IOPathSetting.MarkForRemovalFromUserSettings = true;
                return;
            }

            // Clears a removal flag that an earlier reset or default match may have set.
            IOPathSetting.MarkForRemovalFromUserSettings = false;
            IOPathSetting.WasModifiedByUser = true;
            IOPathSetting.SelectedValue = selectedPath;
            IOPathSetting.CurrentValue = selectedPath;
        }

        public string? SelectFolderByUserWithBestPossibleDialog()
        {
            return SelectFolderByUserWithBestPossibleDialog(CurrentDirectory, Description, UseVistaStyleDialogInsteadOfKinkyWinformsOne);
        }

        public static string? SelectFolderByUserWithBestPossibleDialog(string? CurrentDirectory, string? Description, bool? UseVistaStyleDialogInsteadOfKinkyWinformsOne = null)
        {
            return SelectFolderUsingWinformDialog(CurrentDirectory, Description);
        }
        private static string? SelectFolderUsingWinformDialog(string? currDir, string? descr)
        {
            // The using declaration disposes the dialog when the method returns.
            using var folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;
            folderBrowserDialog.Description = descr;
            // The dialog preselects the current directory only when one is known.
            if (!string.IsNullOrEmpty(currDir))
            {
                folderBrowserDialog.SelectedPath = currDir;
            }
            // The cast yields null without an application or main window, or when the window does
            // not implement IWin32Window; ShowDialog then gets a null owner.
            IWin32Window? owner = System.Windows.Application.Current?.MainWindow as IWin32Window;
            // Any result other than OK returns null.
            if (folderBrowserDialog.ShowDialog(owner) == DialogResult.OK)
            {
                return folderBrowserDialog.SelectedPath;
            }
            return null;
        }

    }
}
