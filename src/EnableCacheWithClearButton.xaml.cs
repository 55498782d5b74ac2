/*
 * A user control that pairs an externally supplied toggle with a button that deletes a list of
 * cache files. It reports the earliest creation time among the files that exist. ClearCommand
 * deletes the existing files and shows a translated message on I/O or permission errors. It then
 * raises PropertyChanged for CacheDateTime so bindings refresh. The Checkbox setter accepts only a
 * ToggleButton, labels it with DisplayName and rearranges the layout for the new settings page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DentalConfig;
using DentalConfig.Services.UI;
using DentalGUIHelper;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using UserControl = System.Windows.Controls.UserControl;

namespace DentalConfigControl
{
    /// <summary>
    /// Interaction logic for EnableCacheWithClearButton.xaml
    /// </summary>
    public partial class EnableCacheWithClearButton : UserControl, INotifyPropertyChanged, INoLabelSetting
    {
        /// <summary>
        /// Replaceable message service; the Checkbox setter uses it to report a wrong control type.
        /// </summary>
        public IUIMessagingService UI { get; set; } = new UIWindowsMessagingService();

        public EnableCacheWithClearButton(IEnumerable<string> cacheFiles, string displayName, bool newSettingsPage = false)
        {
            InitializeComponent();
            CacheFiles = cacheFiles;
            DisplayName = displayName;
        }
        public IEnumerable<string> CacheFiles { get; private set; }

        public string DisplayName { get; private set; }

        private ICommand? _ClearCommand;
        public ICommand? ClearCommand
        {
            get
            {
                // Created lazily once, so every read returns the same command instance.
                if (_ClearCommand == null)
                {
                    _ClearCommand = new RelayCommand(o =>
                    {
                        try
                        {
                            // Only existing files are deleted. The first failure ends the loop, so
                            // files after it stay on disk.
                            foreach (string cacheFile in CacheFiles.Where(path => File.Exists(path)))
                            {
                                File.Delete(cacheFile);
                            }

                        }
                        catch (IOException)
                        {
                            SolverenMessageBox.Show(ConfigBase.Translation["ImplantLibraryUseCacheForFastStart.DeleteCacheFailed.FileInUse"]);
                        }
                        catch (UnauthorizedAccessException)
                        {
                            SolverenMessageBox.Show(ConfigBase.Translation["ImplantLibraryUseCacheForFastStart.DeleteCacheFailed.NoPermission"]);
                        }

                        // Runs after success or after a handled I/O or permission error, so the
                        // shown date reflects whatever files remain.
                        RaisePropertyChanged(nameof(CacheDateTime));


                    },
                    o => CacheFiles.Any(path => File.Exists(path)));
                }
                return _ClearCommand;
            }
            
        }

        public DateTime? CacheDateTime
        {
            get
            {
                // Returns null when the list is null or none of its files exist.
                if (CacheFiles == null || CacheFiles.Count(path => File.Exists(path)) <= 0)
                {
                    return null;
                }

                // The earliest creation time wins, e.g. files created at 10:00 and 09:30 give
                // 09:30.
                return CacheFiles.Where(path => File.Exists(path)).Select(path => File.GetCreationTime(path)).Min();
            }
        }

        public UIElement Checkbox
        {
            get => contentControl.Content as UIElement;
            set 
            { 
                ToggleButton? toggleButton = value as ToggleButton;
                // Any value that is not a ToggleButton, including null, is reported and leaves the
                // current content untouched.
                if(toggleButton == null)
                {
                    UI.TraceAssert("Checkbox is no longer displayed as CheckBox/ToggleButton!");
                    return;
                }
                contentControl.Content = toggleButton;
                if (toggleButton != null)
                {
                    toggleButton.Content = DisplayName;

                    //additional special rules if new settings page is shown:
                    if (ConfigBase.ApplicationSettings.ShowNewSettingsPage)
                    {
                        Grid.SetColumnSpan(contentControl, 2); //overwrites settings in xaml
                        Grid.SetRow(clearButtonStackPanel, 1); //overwrites settings in xaml
                        contentControl.Margin = new Thickness(0, 0, 0, 12); //overwrites settings in xaml
                        // Extra horizontal margins apply only when the toggle switch has a helper
                        // background.
                        if (ConfigBase.ApplicationSettings.SettingsMenuShowHelperBackgroundOnToggleSwitch)
                        {
                            clearButtonStackPanel.Margin = new Thickness(0, 0, 8, 0); //overwrites settings in xaml
                            clearImplantCacheText.Margin = new Thickness(8, 0, 0, 0); //overwrites settings in xaml 
                        }
                        clearImplantCacheText.Visibility = Visibility.Visible; //overwrites settings in xaml
                    }
                }

            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// When pname is omitted, CallerMemberName fills in the calling member's name.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string pname = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pname));
        }
    }
}
