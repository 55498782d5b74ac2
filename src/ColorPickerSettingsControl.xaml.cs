/*
 * Lets the user pick a background gradient from a combo box, and add, edit, delete or clear saved
 * presets through a colour picker popup. The first combo entry is the theme colours and the rest
 * are user presets stored as colour-string pairs. The preset list is the caller's own list object,
 * so every add, replace, remove and clear here changes it directly. Selecting an entry, previewing
 * in the popup and cancelling a pick each report colours through OnColorChanged, while
 * currentTopColor and currentBottomColor hold the last committed pair used to restore after a
 * cancel. The popup is only created in the Loaded handler, so the add and edit actions need the
 * control to be loaded first.
 */
using DentalConfig;
using static DentalConfig.ConfigBase;
using DentalConfig.Utils;
using DentalGUIHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace DentalConfigControl
{
    /// <summary>
    /// Interaktionslogik für ColorPickerSettingsControl.xaml
    /// </summary>
    public partial class ColorPickerSettingsControl : UserControl, INotifyPropertyChanged
    {

        private int maxNumberOfPresets;
        /// <summary>
        /// Item1 is the top colour and Item2 the bottom colour, both as strings parsed by
        /// ColorConverter; preset i is shown at combo index i + 1 because index 0 is the theme
        /// item.
        /// </summary>
        private List<Tuple<string, string>> presetColors;
        private List<Color> builtinPresets;
        /// <summary>
        /// Last committed colours; popup previews do not change them, so they are what gets re-sent
        /// when a pick is cancelled.
        /// </summary>
        private Color currentTopColor;
        private Color currentBottomColor;
        private ColorPickerPopupControl popup;
        /// <summary>
        /// Chooses what an applied popup result does: true appends a new preset, false overwrites
        /// the selected one.
        /// </summary>
        private bool addNewPresetOnClose;
        private bool allowGradients;
        public bool IsRecentlyLoaded;
        public ColorPickerSettingsControl(ref List<Tuple<string, string>> presetColors,
            Color currentTopColor, Color currentBottomColor, int maximumNumberofPresets, bool allowGradients, List<Color> builtinPresets = null)
        {
            this.maxNumberOfPresets = maximumNumberofPresets;
            this.builtinPresets = builtinPresets;
            this.allowGradients = allowGradients;
            InitializeComponent();
            this.DataContext = this;
            // The handler maps the combo index to a colour pair, reports it, and then makes it the
            // committed pair.
            this.presetComboBox.SelectionChanged += (object c, SelectionChangedEventArgs e) =>
            {
                // Index -1 occurs while the combo is rebuilt by Items.Clear, so nothing is
                // reported then.
                if (this.presetComboBox.SelectedIndex == -1)
                {
                    return;
                }
                Color topColor = this.currentTopColor;
                Color bottomColor = this.currentBottomColor;
                if (this.presetComboBox.SelectedIndex == 0)
                {
                    topColor = ColorParams.GetColorWPFFromXamlOrConfig("ViewerBackgroundTop");
                    bottomColor = ColorParams.GetColorWPFFromXamlOrConfig("ViewerBackgroundBottom");
                }
                else if (this.presetComboBox.SelectedIndex > 0)
                {
                    // Shifts by one to skip the theme item, e.g. combo index 2 reads
                    // presetColors[1].
                    topColor = (Color)ColorConverter.ConvertFromString(this.presetColors[this.presetComboBox.SelectedIndex - 1].Item1);
                    bottomColor = (Color)ColorConverter.ConvertFromString(this.presetColors[this.presetComboBox.SelectedIndex - 1].Item2);
                }

                if (this.OnColorChanged != null)
                {
                    this.OnColorChanged(new Color[] { topColor, bottomColor });
                }
                this.currentTopColor = topColor;
                this.currentBottomColor = bottomColor;
                OnPropertyChanged("IsEditPresetPossible");
                OnPropertyChanged("IsAddNewPresetPossible");
                OnPropertyChanged("IsClearAllPresetsPossible");
            };
            // The field aliases the caller's list, so later changes here are seen by the caller.
            this.presetColors = presetColors;
            this.currentTopColor = currentTopColor;
            this.currentBottomColor = currentBottomColor;
            DeletePresetCommand = new RelayCommand(DeletePreset);
            EditPresetCommand = new RelayCommand(EditPreset);
        }
        /// <summary>
        /// These are computed, so every change to the presets or selection must raise
        /// PropertyChanged for them by hand.
        /// </summary>
        public bool IsAddNewPresetPossible => this.presetColors.Count < maxNumberOfPresets;
        public bool IsEditPresetPossible => this.presetComboBox.SelectedIndex > 0;
        public bool IsClearAllPresetsPossible => this.presetComboBox.Items.Count > 1;
        public ICommand DeletePresetCommand { get; private set; }
        public ICommand EditPresetCommand { get; private set; }

        private void DeletePreset(object item)
        {
            ComboBoxItem toBeDeleted = item as ComboBoxItem;
            // Works from the item's position in the combo, not from its content.
            int index = presetComboBox.Items.IndexOf(toBeDeleted);
            index--;//because of the not deletable Theme preset item at index 0
            presetColors.RemoveAt(index);

            FillBackgroundColorComboBox();
            // Back to the combo index of the removed item, now holding the next preset. With three
            // presets, deleting combo item 3 gives index 3 > 2, so item 2 (the new last preset) is
            // selected; with no presets left, item 0 is selected.
            index++;
            if (index > this.presetComboBox.Items.Count - 1) //enshure that the previous item is selected of the last index, otherwise select the default item
            {
                this.presetComboBox.SelectedIndex = this.presetComboBox.Items.Count - 1;
            }
            else
            {
                this.presetComboBox.SelectedIndex = index;
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The popup is created here rather than in the constructor, so EditPreset and
            // addPresetBTN_Click depend on Loaded having run.
            this.popup = new ColorPickerPopupControl(allowGradients, builtinPresets);
            this.popup.OnColorChanged += this.Popup_OnColorChanged;
            var backgroundtop = ColorParams.GetColorWPFFromXamlOrConfig("ViewerBackgroundTop");
            var backgroundbottom = ColorParams.GetColorWPFFromXamlOrConfig("ViewerBackgroundBottom");
            this.defaultItem.Background = new LinearGradientBrush(backgroundtop, backgroundbottom, 0.0);
            SetForegroundColorBasedOnLuminance(defaultItem, backgroundtop);
            this.popup.OnPreviewColorChanged += this.Popup_OnPreviewColorChanged;
            this.popup.Closed += this.Popup_Closed;
            // The combo must be filled before SelectPreset, which sets indexes into its items.
            FillBackgroundColorComboBox();
            this.IsRecentlyLoaded = true;
            SelectPreset();
            OnPropertyChanged("IsEditPresetPossible");
            OnPropertyChanged("IsAddNewPresetPossible");
            OnPropertyChanged("IsClearAllPresetsPossible");
        }
        private void Popup_Closed(object sender, EventArgs e)
        {
            // ApplyColor false means the popup closed without OK, so the committed pair is re-sent
            // to undo any preview.
            if (!this.popup.ApplyColor)//color was not applied so reset to the formerly applied colors
            {
                if (this.OnColorChanged != null)
                {
                    this.OnColorChanged(new Color[] { currentTopColor, currentBottomColor });
                }
            }
        }
        private void Popup_OnPreviewColorChanged(Color primary, Color secondary)
        {
            // A transparent primary is how the popup signals no choice, so the committed pair is
            // re-sent instead of the preview.
            if (primary != Colors.Transparent)
            {
                if (this.OnColorChanged != null)
                {
                    this.OnColorChanged(primary, secondary);
                }
            }
            else//reset color when closing the popup without color choice
            {
                if (this.OnColorChanged != null)
                {
                    this.OnColorChanged(new Color[] { currentTopColor, currentBottomColor });
                }
            }
        }
        private void SetForegroundColorBasedOnLuminance(ComboBoxItem item, Color c)
        {
            var lightColor = ColorParams.GetColorWPFFromXamlOrConfig("MaterialDesignColorLightForeground", "MaterialDesignColorLightForeground");
            var darkColor = ColorParams.GetColorWPFFromXamlOrConfig("MaterialDesignColorDarkForeground", "MaterialDesignColorDarkForeground");
            // High-luminance colours get the colour from the LightForeground key; all others get
            // the DarkForeground key.
            if (ColorUtil.IsHighLuminanceColor(c))
            {
                item.Foreground = new SolidColorBrush(lightColor);
            }
            else
            {
                item.Foreground = new SolidColorBrush(darkColor);
            }
        }
        private void Popup_OnColorChanged(Color primary, Color secondary)
        {
            // The popup's result becomes the committed pair before any preset handling, even if no
            // preset is added.
            currentTopColor = primary;
            currentBottomColor = secondary;
            if (this.OnColorChanged != null)
            {
                this.OnColorChanged(new Color[] { currentTopColor, currentBottomColor });
            }
            if (this.popup.ApplyColor)//on OK button click, color is applied
            {
                if (this.addNewPresetOnClose)
                {
                    // Only the top colour is compared, so any pair whose top matches the theme top
                    // is not saved.
                    if (ColorParams.GetColorWPFFromXamlOrConfig("ViewerBackgroundTop").Equals(primary))//default theme item cannot be overwritten by another color
                    {
                        return;
                    }
                    foreach (var item in presetColors)
                    {
                        // Compares parsed colours, not strings, so differently written strings for
                        // the same colour count as duplicates.
                        if (((Color)ColorConverter.ConvertFromString(item.Item1)).Equals(primary) && ((Color)ColorConverter.ConvertFromString(item.Item2)).Equals(secondary))
                        {
                            return;//preset already exists, do not add it twice
                        }
                    }
                    this.presetColors.Add(new Tuple<string, string>(primary.ToString(), secondary.ToString()));
                    FillBackgroundColorComboBox();
                    // Count equals the new preset's combo index because of the theme item offset;
                    // setting it fires the selection handler, which reports and commits the new
                    // pair.
                    this.presetComboBox.SelectedIndex = this.presetColors.Count;
                    OnPropertyChanged("IsEditPresetPossible");
                    OnPropertyChanged("IsAddNewPresetPossible");
                    OnPropertyChanged("IsClearAllPresetsPossible");
                }
                else
                {
                    // Index 0 is the theme item and -1 is no selection; neither has a preset slot
                    // to overwrite.
                    if (this.presetComboBox.SelectedIndex >= 1)
                    {
                        this.presetColors[this.presetComboBox.SelectedIndex - 1] = new Tuple<string, string>(primary.ToString(), secondary.ToString());
                        // Saved first because the rebuild clears the items and drops the selection
                        // to -1.
                        var selectedIndex = this.presetComboBox.SelectedIndex;
                        FillBackgroundColorComboBox();
                        this.presetComboBox.SelectedIndex = selectedIndex;
                    }
                }
            }
        }

        private void SelectPreset()
        {
            // With no presets, or a top colour equal to the theme top, the theme item is chosen
            // without checking the bottom colour.
            if (currentTopColor == ColorParams.GetColorWPFFromXamlOrConfig("ViewerBackgroundTop") || this.presetColors.Count == 0)//select theme item if current color is the theme color
            {
                this.presetComboBox.SelectedIndex = 0;
            }
            else
            {
                for (int i = 0; i < presetColors.Count; i++)
                {
                    if (!presetColors[i].Equals(String.Empty))
                    {
                        // Both colours must match; if no preset matches, the selection is left as
                        // the rebuild left it.
                        if ((Color)ColorConverter.ConvertFromString(presetColors[i].Item1) == currentTopColor)
                        {
                            if ((Color)ColorConverter.ConvertFromString(presetColors[i].Item2) == currentBottomColor)
                            {
                                this.presetComboBox.SelectedIndex = i + 1;
                                return;
                            }
                        }
                    }
                }
            }
        }
        private void FillBackgroundColorComboBox()
        {
            // Clearing raises SelectionChanged with index -1, which the selection handler ignores;
            // callers reselect afterwards.
            this.presetComboBox.Items.Clear();
            this.presetComboBox.Items.Add(this.defaultItem);
            for (int i = 0; i < presetColors.Count; i++)
            {
                if (!presetColors[i].Equals(String.Empty))
                {
                    var item = new ComboBoxItem();
                    // The item is its own DataContext, so bindings in the cbTemplate template
                    // resolve against the item itself.
                    item.DataContext = item;
                    item.Template = (this.Resources["cbTemplate"] as ControlTemplate);
                    // Labels are 1-based preset numbers, matching the item's combo index.
                    item.Content = Translation.StringFormat("ColorPickerSettingsControl.PresetColor", i + 1);
                    Color topColor = (Color)ColorConverter.ConvertFromString(presetColors[i].Item1);
                    Color bottomColor = (Color)ColorConverter.ConvertFromString(presetColors[i].Item2);
                    item.Background = new LinearGradientBrush(topColor, bottomColor, 0.0);
                    SetForegroundColorBasedOnLuminance(item, topColor);
                    this.presetComboBox.Items.Add(item);
                }
            }
        }
        private void EditPreset(object sender)
        {
            addNewPresetOnClose = false;
            // Selecting first runs the selection handler, which loads this preset into
            // currentTopColor and currentBottomColor before the popup opens with them.
            var index = this.presetComboBox.Items.IndexOf(sender);
            this.presetComboBox.SelectedIndex = index;
            this.presetComboBox.IsDropDownOpen = false;
            // Equal top and bottom colours mean a plain colour, so the popup gets no secondary
            // colour.
            if (currentBottomColor != currentTopColor) //in case of gradient
            {
                popup.OpenPopup(currentTopColor, currentBottomColor);
            }
            else//plain color
            {
                popup.OpenPopup(currentTopColor, null);
            }
        }

        private void clearBTN_Click(object sender, RoutedEventArgs e)
        {
            // Empties the caller's list as well, since it is the same object.
            this.presetColors.Clear();
            FillBackgroundColorComboBox();
            this.presetComboBox.SelectedIndex = 0;
            OnPropertyChanged("IsEditPresetPossible");
            OnPropertyChanged("IsAddNewPresetPossible");
            OnPropertyChanged("IsClearAllPresetsPossible");
        }


        #region Propertychanged


        /// <summary>
        /// A null name tells listeners that all properties may have changed.
        /// </summary>
        protected void OnPropertyChanged(string name = null)
        {
            if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs(name)); }
        }
        #endregion

        /// <summary>
        /// Invoked here both with an array and with two separate colours; either way the handler
        /// receives one array.
        /// </summary>
        public delegate void ColorChangedEventHandler(params Color[] color);
        /// <summary>
        /// returns a params color array. if the array contains two elements the first is the primary color and the second is the secondary color
        /// </summary>
        public event ColorChangedEventHandler OnColorChanged;
        /// <summary>
        /// Forwards subscribers straight to the combo box, so they also see the -1 selections from
        /// rebuilds.
        /// </summary>
        public event SelectionChangedEventHandler OnSelectionChanged { add { this.presetComboBox.SelectionChanged += value; } remove { this.presetComboBox.SelectionChanged -= value; } }

        public event PropertyChangedEventHandler PropertyChanged;

        private void addPresetBTN_Click(object sender, RoutedEventArgs e)
        {
            // The popup starts from the committed colours, and applying it appends a new preset.
            addNewPresetOnClose = true;
            popup.OpenPopup(currentTopColor, currentBottomColor);
        }
    }
}
