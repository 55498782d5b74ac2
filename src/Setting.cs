/*
 * Wraps one application setting as a WPF editor control tied to XML user-settings files and an
 * in-memory settings provider. Static factories build combo boxes, sliders, check boxes or toggle
 * buttons, text and password boxes, directory pickers or buttons; each reads the stored value to
 * set up its control and attaches private handlers that record edits in CurrentValue and set
 * WasModifiedByUser. Reads try the user XML files named in the class-name/file pairs first, then
 * the provider. ApplySetting writes modified values back, CancelEventForSettings restores the
 * value captured at construction, and visibility can follow other settings' OnValueChanged events.
 */
using DentalConfig;
using DentalGUIHelper;
using welnodor;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Xml;
using WF = System.Windows.Forms;
using WPF = System.Windows;
using System.Windows.Input;
using DentalConfig.Utils;
using System.Linq.Expressions;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Reflection;
using System.Globalization;

namespace DentalConfigControl
{
    /// <summary>
    /// One editable setting: its name in the settings store, its editor control, the value the user
    /// has chosen but not yet applied, and the flags that decide whether and how ApplySetting
    /// persists it.
    /// </summary>
    public class Setting
    {
        /// <summary>
        /// While true, every UI handler below returns at once, so code can change control contents
        /// without the change counting as a user edit. tbint_TextChanged also sets it around its
        /// own rewrites of the text to stop re-entry.
        /// </summary>
        public bool IgnoreUIEvents = false;
        string _DisplayNameOverriden;
        /// <summary>
        /// Falls back to ApplicationSettingName until a value has been assigned.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if(_DisplayNameOverriden == null)
                {
                    return ApplicationSettingName;
                }

                return _DisplayNameOverriden;
            }
            set
            {
                // The assigned text is looked up in the translation table; when the lookup yields
                // something different, the translated text is stored instead, so both translation
                // keys and ready-made text can be assigned.
                if (value != DentalConfig.ConfigBase.Translation[value])
                    value = DentalConfig.ConfigBase.Translation[value];

                _DisplayNameOverriden = value;
            }
        }
        public string GroupDisplayName
        {
            get
            {
                // Reads go through GroupName, while writes go to GroupBoxName.
                return DentalConfig.ConfigBase.Translation[this.GroupName];
            }
            set
            {
                this.GroupBoxName = value;
            }
        }
        public virtual string GroupBoxName { get; set; }
        string _ExpanderName;
        public virtual string ExpanderName
        {
            get
            {
                return _ExpanderName;
            }
            set
            {
                // With the new settings page, the expander name becomes the group box name and
                // _ExpanderName stays unset, so the getter keeps returning its previous value.
                if (DentalConfig.ConfigBase.ApplicationSettings.ShowNewSettingsPage)
                    this.GroupBoxName = value;
                else
                    _ExpanderName = value;
            }
        }
        /// <summary>
        /// Assigns group, group icon and sub-group from a path such as "UserInterface\Display",
        /// only when the new settings page is shown and s is not null. That example yields
        /// GroupName "Settings.Group.UserInterface", the icon stored under
        /// "Settings.Group.UserInterface_16x16" and GroupBoxName ".Display". A null
        /// groupSubgroupName throws on Split.
        /// </summary>
        public static void AddSettingsToGroupAndSubgroup(Setting s, string groupSubgroupName)
        {
            if (DentalConfig.ConfigBase.ApplicationSettings.ShowNewSettingsPage && s != null)
            {
                var parts = groupSubgroupName.Split('\\');
                // Only an exact two-part path is treated as group plus sub-group; "A" or "A\B\C"
                // fall to the else branch, which puts the setting into the Others group with
                // GroupBoxName "A".
                if (parts.Length == 2)
                {
                    s.GroupName = "Settings.Group." + parts[0];
                    s.GroupIcon = DentalConfig.ConfigBase.Icon[s.GroupName + "_16x16"];
                    // An empty sub-group part, as in "Display\", keeps whatever GroupBoxName was
                    // there before.
                    if (!string.IsNullOrWhiteSpace(parts[1]))
                        s.GroupBoxName = "." + parts[1];

                    var elementToName = s.WpfControl as WPF.FrameworkElement;
                    // WPF element names may not contain dots, so setting names with a dot are not
                    // used as the control's Name.
                    if (elementToName != null && !string.IsNullOrWhiteSpace(s.ApplicationSettingName) && !s.ApplicationSettingName.Contains("."))
                    {
                        elementToName.Name = s.ApplicationSettingName;
                    }
                }
                else
                {
                    s.GroupName = "Settings.Group.Others";
                    s.GroupBoxName = parts[0];
                }
            }
        }
        public static Setting GenerateLanguageSettings()
        {
            return GenerateLanguageSettings(ApplicationSettingsDefault.LanguageDir);
        }
        /// <summary>
        /// Offers each subdirectory name of LanguageFilesDir as a choice; files in it are ignored.
        /// Returns null for a null or missing directory, so callers must check before adding the
        /// result.
        /// </summary>
        public static Setting GenerateLanguageSettings(string LanguageFilesDir)
        {
            if (LanguageFilesDir == null)
                return null;
            if (!Directory.Exists(LanguageFilesDir))
                return null;
            var LanguageFilesD = new DirectoryInfo(LanguageFilesDir);
            List<DirectoryInfo> LanguageFiles = LanguageFilesD.GetDirectories().ToList<DirectoryInfo>();
            // Uses the stored value for the preselection, since FromStringList is given no
            // override here.
            Setting s = Setting.FromStringList("LanguageId", LanguageFiles.Select(fi => fi.Name).ToList<string>());
            s.DisplayName = DentalConfig.ConfigBase.Translation["LanguageId"];

            Setting.AddSettingsToGroupAndSubgroup(s, @"UserInterface\Display");
            return s;
        }
        public static Setting GenerateThemeSettings()
        {
            return GenerateThemeSettings(ApplicationSettingsDefault.ThemeDir);
        }
        /// <summary>
        /// Offers each file in ThemeFilesDir, by name without extension, as a theme choice. Returns
        /// null when the path is null, blank or missing.
        /// </summary>
        public static Setting GenerateThemeSettings(string ThemeFilesDir)
        {
            if (string.IsNullOrWhiteSpace(ThemeFilesDir))
            {
                return null;
            }
            if (!Directory.Exists(ThemeFilesDir))
            {
                return null;
            }
            var ThemeFilesD = new DirectoryInfo(ThemeFilesDir);
            List<FileInfo> ThemeFiles = ThemeFilesD.GetFiles().ToList<FileInfo>();

            // The user's preferred theme is preselected only when it is set and themes are
            // choosable; otherwise the configured default ThemeFile is preselected, even if a user
            // file holds another value.
            Setting s = Setting.FromStringList(DentalConfig.ConfigBase.ApplicationSettings.ThemeFile_UserPreferenceXmlKeyword,
                ThemeFiles.Select(fi => Path.GetFileNameWithoutExtension(fi.Name)).ToList<string>(),
                (!string.IsNullOrWhiteSpace(DentalConfig.ConfigBase.ApplicationSettings.ThemeFile_UserPreference) && ConfigBase.ApplicationSettings.ThemeIsChoosable) ? DentalConfig.ConfigBase.ApplicationSettings.ThemeFile_UserPreference : DentalConfig.ConfigBase.ApplicationSettings.ThemeFile);
            s.DisplayName = DentalConfig.ConfigBase.Translation["ThemeFile"];
            // Building the combo box does not itself mark the setting modified, since the internal
            // selection handler is attached after the preselection; this line resets the flag
            // explicitly.
            s.WasModifiedByUser = false;

            Setting.AddSettingsToGroupAndSubgroup(s, @"UserInterface\Display");

            // The control is still built and preselected so the current theme shows, but the user
            // cannot change it.
            if (!ConfigBase.ApplicationSettings.ThemeIsChoosable)
                s.IsEnabled = false;

            return s;

        }
        /// <summary>
        /// Lists every DentalNotation enum value, with "DentalNotation." plus the value name as the
        /// translation key for its text and the enum value itself as the item value, preselecting
        /// the stored value.
        /// </summary>
        public static Setting GenerateDentalNotationSettings()
        {
            List<KeyValuePair<string, object>> settings = new List<KeyValuePair<string, object>>();
            foreach (DentalConfig.DentalNotation dn in Enum.GetValues(typeof(DentalConfig.DentalNotation)))
                settings.Add(new KeyValuePair<string, object>(DentalConfig.ConfigBase.Translation["DentalNotation." + dn], dn));
            return Setting.FromKeyValueList("DentalNotation", settings);
        }

        /// <summary>
        /// Holds the class-name/file pairs given to the constructor; null or empty means "use the
        /// provider's own file" through the getter below.
        /// </summary>
        List<KeyValuePair<string, string>> _ApplicationSettingsProviderClassNameAndFileName = null;

        public List<KeyValuePair<string, string>> ApplicationSettingsProviderClassNameAndFileName
        {
            // Each pair names the root element class and the XML file path that reads and
            // ApplySetting walk in order.
            get
            {
                var eff = _ApplicationSettingsProviderClassNameAndFileName;

                // With no explicit pairs, a single pair is built on every read from the provider:
                // the part of its type name after the last dot (for "A.B.C" that is "C") and its
                // user settings file path. The list is not cached, so changes to it are lost.
                if (eff == null || eff.Count == 0)
                {
                    eff = new List<KeyValuePair<string, string>>();
                    string s = _ApplicationSettingsProvider.GetType().ToString();
                    s = s.Substring(s.LastIndexOf(".", StringComparison.Ordinal) + 1);

                    eff.Add(new KeyValuePair<string, string>(s, _ApplicationSettingsProvider.UserSettingsFileFullName));
                }

                return eff;
            }
            set
            {
                _ApplicationSettingsProviderClassNameAndFileName = value;
            }
        }
        /// <summary>
        /// Captured from ApplicationSettingsDefault when the instance is created, so a later change
        /// of the static default does not affect existing settings.
        /// </summary>
        private DentalConfig.ApplicationSettingsProviderBase _ApplicationSettingsProvider = Setting.ApplicationSettingsDefault;
        /// <summary>
        /// Raised on every combo box selection change before the value is taken; setting
        /// cancelSelection to true clears the selection instead of storing it.
        /// </summary>
        public delegate void OnComboBoxSettingSelectionChangedEventHandler(Setting setting, Setting.ComboBoxItem ci, ref bool cancelSelection);
        public event OnComboBoxSettingSelectionChangedEventHandler OnComboBoxSettingSelectionChanged;
        public delegate void OnValueChangedEventHandler(Setting setting);
        /// <summary>
        /// Raised after an edit has been stored in CurrentValue, and by CancelEventForSettings
        /// after a reset; the visibility methods below subscribe to it.
        /// </summary>
        public event OnValueChangedEventHandler OnValueChanged;

        /// <summary>
        /// Raised first in ApplySetting with the current flags; handlers can dictate whether a
        /// restart is needed or stop ApplySetting from touching files at all.
        /// </summary>
        public delegate void OnStoreUserSettingOnApplyEventHandler(Setting setting, bool MarkForRemovalFromUserSettings, bool WasModifiedByUser, bool DoNotApply, ref bool? out_need_restart, ref bool out_skip_any_further_operation);
        public event OnStoreUserSettingOnApplyEventHandler OnStoreUserSettingOnApply;
        public string SpecialSettingHeader;
        public object SelectedValue;
        public virtual string GroupName { get; set; } = "Settings.Group.Others";
        public virtual System.Windows.Media.ImageSource GroupIcon { get; set; } = DentalConfig.ConfigBase.Icon["Settings.Group.Others_16x16"];
        public string ApplicationSettingName;
        public bool Visible = true;
        public bool VisibleInSearch { get; set; } = true;
        public bool IsEnabled = true;
        public WPF.FontWeight SettingFontWeight = WPF.FontWeights.Normal;
        public WPF.VerticalAlignment DescriptionlabelVerticalAlignment = System.Windows.VerticalAlignment.Stretch;
        public WPF.Thickness Margin = new System.Windows.Thickness(0, 4, 0, 4);

        /// <summary>
        /// The backup is taken here, before any editing, and is what CancelEventForSettings
        /// restores. This relies on the field initializer of _ApplicationSettingsProvider having
        /// already run.
        /// </summary>
        public Setting(string ApplicationSettingName, List<KeyValuePair<string, string>> ApplicationSettingsProviderClassNameAndFileName = null)
        {
            this.ApplicationSettingName = ApplicationSettingName;
            this.ApplicationSettingsProviderClassNameAndFileName = ApplicationSettingsProviderClassNameAndFileName;
            this.CurrentValueFromApplicationSettingsProviderBackup = CurrentValueFromApplicationSettingsProvider;
        }
        protected Setting()
        {

        }

        /// <summary>
        /// When null, the default provider is the shared ConfigBase.ApplicationSettings; assigning
        /// a provider redirects only settings created afterwards.
        /// </summary>
        private static DentalConfig.ApplicationSettingsProviderBase _ApplicationSettingsDefaultOverridden = null;
        public static DentalConfig.ApplicationSettingsProviderBase ApplicationSettingsDefault
        {
            get
            {
                if (_ApplicationSettingsDefaultOverridden == null)
                    return DentalConfig.ConfigBase.ApplicationSettings;
                else
                    return _ApplicationSettingsDefaultOverridden;
            }
            set { _ApplicationSettingsDefaultOverridden = value; }
        }
        /// <summary>
        /// Default true: any setting that actually writes its file reports that a restart is needed
        /// unless the OnStoreUserSettingOnApply hook supplies an explicit answer.
        /// </summary>
        public bool SettingNeedsRestartAfterChange = true;
        /// <summary>
        /// Value read from the files or provider at construction; CancelEventForSettings puts it
        /// back into the provider and into CurrentValue.
        /// </summary>
        public object CurrentValueFromApplicationSettingsProviderBackup { get; set; }
        public override string ToString()
        {
            return ApplicationSettingName;
        }

        /// <summary>
        /// Item placed into the combo box: Key is the displayed text, Value is what becomes
        /// CurrentValue on selection.
        /// </summary>
        public class ComboBoxItem
        {
            public string Key { get; set; }
            public Object Value { get; set; }

            /// <summary>
            /// Equal when keys match exactly and the values are the same reference, both null, or
            /// equal by Value.Equals; a null and a non-null value never match.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is ComboBoxItem))
                    return false;
                var other = obj as ComboBoxItem;
                if (this.Key != other.Key)
                    return false;
                if (this.Value == other.Value)
                    return true;
                if (this.Value == null && other.Value != null)
                    return false;
                if (this.Value != null && other.Value == null)
                    return false;

                return this.Value.Equals(other.Value);
            }
            public override int GetHashCode()
            {
                int hc1 = this.Key == null ? 0 : this.Key.GetHashCode();
                int hc2 = this.Value == null ? 0 : this.Value.GetHashCode();
                // Combines both hashes consistently with Equals, using 0 for a null key or value.
                return hc1 * 13 + hc2;
            }

            public bool IsStarred { get; set; }
            public string TextPostFix { get; set; }

            /// <summary>
            /// Shows Key, then " [TextPostFix]" when the postfix has non-whitespace content, then
            /// "*" when starred; Key "Blue", TextPostFix "default" and starred give "Blue
            /// [default]*".
            /// </summary>
            public override string ToString()
            {
                string resultString = this.Key;
                if (this.TextPostFix != null && this.TextPostFix.Trim() != "")
                {
                    resultString += " [" + this.TextPostFix + "]";
                }
                if (this.IsStarred)
                    return resultString += "*";

                return resultString;
            }
        }

        /// <summary>
        /// Replaces all combo box items with new key/value pairs and redoes the preselection, using
        /// the same rules as when the setting was created.
        /// </summary>
        public delegate void UpdateKeyValueList(IReadOnlyList<KeyValuePair<string, object>> keyValues, object overrideSettingByThisValue);
        /// <summary>
        /// Builds a combo box setting whose display name is the translation of its setting name;
        /// selection follows the stored value.
        /// </summary>
        public static Setting FromKeyValueList(string ApplicationSettingName, List<KeyValuePair<string, object>> keyValues, List<KeyValuePair<string, string>> ApplicationSettingsProviderClassNameAndFileName = null)
        {
            var control = FromKeyValueList(ApplicationSettingName, keyValues, null, ApplicationSettingsProviderClassNameAndFileName);
            control.DisplayName = DentalConfig.ConfigBase.Translation[ApplicationSettingName];
            return control;
        }
        /// <summary>
        /// Builds a combo box setting; a non-null overrideSettingByThisValue preselects the item
        /// with that value instead of the stored one. The optional handler sees selection changes,
        /// including the initial preselection.
        /// </summary>
        public static Setting FromKeyValueList(string ApplicationSettingName, List<KeyValuePair<string, object>> keyValues, object overrideSettingByThisValue, List<KeyValuePair<string, string>> ApplicationSettingsProviderClassNameAndFileName = null, WPF.Controls.SelectionChangedEventHandler OnSelectionChangedHandler = null)
        {
            return FromKeyValueListCore(ApplicationSettingName, keyValues, overrideSettingByThisValue, ApplicationSettingsProviderClassNameAndFileName, OnSelectionChangedHandler, false).control;
        }
        /// <summary>
        /// Also hands out a callback that refills the same combo box later; see
        /// CreateKeyValueListUpdateCallback.
        /// </summary>
        public static Setting FromKeyValueList(string ApplicationSettingName, List<KeyValuePair<string, object>> keyValues, object overrideSettingByThisValue, List<KeyValuePair<string, string>> ApplicationSettingsProviderClassNameAndFileName, WPF.Controls.SelectionChangedEventHandler OnSelectionChangedHandler, out UpdateKeyValueList updateKeyValueList)
        {
            var ret = FromKeyValueListCore(ApplicationSettingName, keyValues, overrideSettingByThisValue, ApplicationSettingsProviderClassNameAndFileName, OnSelectionChangedHandler, true);
            updateKeyValueList = ret.updateKeyValueList;
            return ret.control;
        }
        public static Setting FromKeyValueList(string ApplicationSettingName, List<KeyValuePair<string, object>> keyValues, object overrideSettingByThisValue, out UpdateKeyValueList updateKeyValueList)
        {
            var ret = FromKeyValueListCore(ApplicationSettingName, keyValues, overrideSettingByThisValue, ApplicationSettingsProviderClassNameAndFileName: null, OnSelectionChangedHandler: null, createUpdateKeyValueListCallback: true);
            updateKeyValueList = ret.updateKeyValueList;
            return ret.control;
        }
        /// <summary>
        /// Shared builder behind the FromKeyValueList overloads; the refill callback is only
        /// created when asked for.
        /// </summary>
        static (Setting control, UpdateKeyValueList updateKeyValueList) FromKeyValueListCore(string ApplicationSettingName, List<KeyValuePair<string, object>> keyValues, object overrideSettingByThisValue, List<KeyValuePair<string, string>> ApplicationSettingsProviderClassNameAndFileName = null, WPF.Controls.SelectionChangedEventHandler OnSelectionChangedHandler = null, bool createUpdateKeyValueListCallback = true)
        {
            Setting result = new Setting(ApplicationSettingName, ApplicationSettingsProviderClassNameAndFileName);

            System.Windows.Controls.ComboBox control = new System.Windows.Controls.ComboBox();
            object preselection;
            FillComboBox(result, control, keyValues, overrideSettingByThisValue, out preselection);

            if (OnSelectionChangedHandler != null)
                control.SelectionChanged += OnSelectionChangedHandler;

            // select after registering the selection handler, because event won't fire after selecting and would update the misleading result:
            control.SelectedItem = preselection;

            // The internal handler is attached only after the preselection, so showing the initial
            // value neither sets WasModifiedByUser nor fills CurrentValue.
            control.SelectionChanged += result.cb_SelectionChanged;

            result._WPFControl = control;
            return (result, createUpdateKeyValueListCallback ? CreateKeyValueListUpdateCallback(result, control) : null);

        }
        /// <summary>
        /// Adds one ComboBoxItem per pair and returns through preselection the item to select. With
        /// an override value, items equal to it are chosen; otherwise items equal to the stored
        /// value, or to a second lookup made with the type of the first item's value. The loop does
        /// not stop on a match, so with duplicate values the last matching item is preselected;
        /// with no match preselection stays null.
        /// </summary>
        static void FillComboBox(Setting s, WPF.Controls.ComboBox control, IReadOnlyList<KeyValuePair<string, object>> keyValues, object overrideSettingByThisValue, out object preselection)
        {
            var curr = s.CurrentValueFromApplicationSettingsProvider;
            object currentValueAsItemType = null;
            // The second lookup is skipped when an override is given, the list is empty or the
            // first value is null.
            if (overrideSettingByThisValue == null && keyValues.Count > 0)
                if (keyValues[0].Value != null)
                    currentValueAsItemType = s.CurrentValueFromApplicationSettingsProviderAndPreferThisObjectType(keyValues[0].Value.GetType());
            preselection = null;
            foreach (KeyValuePair<string, object> kv in keyValues)
            {
                var cb = new ComboBoxItem() { Key = kv.Key, Value = kv.Value };
                control.Items.Add(cb);
                if (overrideSettingByThisValue != null)
                {
                    if (overrideSettingByThisValue.Equals(kv.Value))
                        preselection = cb;
                }
                else
                {
                    if (curr != null && curr.Equals(kv.Value))
                        preselection = cb;
                    else if (currentValueAsItemType != null && currentValueAsItemType != curr && currentValueAsItemType.Equals(kv.Value))
                        preselection = cb;
                }

            }
        }
        /// <summary>
        /// The returned delegate keeps the setting and the control. Clearing and reselecting raises
        /// the combo box's SelectionChanged handlers, so unless IgnoreUIEvents is set the refill
        /// counts as a user edit.
        /// </summary>
        static UpdateKeyValueList CreateKeyValueListUpdateCallback(Setting setting, WPF.Controls.ComboBox control)
        {
            return (keyValues, overrideSettingByThisValue) =>
            {
                control.Items.Clear();
                object preselection;
                FillComboBox(setting, control, keyValues, overrideSettingByThisValue, out preselection);
                control.SelectedItem = preselection;
            };
        }
        /// <summary>
        /// Finds the first item whose Key equals key by ordinal string comparison; null for a null
        /// key, for a setting whose control is not a combo box, or when nothing matches.
        /// </summary>
        public ComboBoxItem GetComboBoxSettingsItemForKey(string key)
        {
            if (key == null)
                return null;
            var control = this._WPFControl as System.Windows.Controls.ComboBox;
            if (control == null)
                return null;

            foreach (var item in control.Items)
            {
                var typedItem = item as ComboBoxItem;

                if (typedItem != null && typedItem.Key == key)
                    return typedItem;

            }
            return null;
        }
        /// <summary>
        /// Builds a slider setting with limits dmin and dmax. A null decimalsInTextbox hides the
        /// numeric text box; otherwise the text box shows that many decimals. A null unitString
        /// hides the unit label.
        /// </summary>
        public static Setting FromNumberRange(string ApplicationSettingName, double dmin, double dmax, double step, int? decimalsInTextbox, string unitString, List<KeyValuePair<string, string>> ApplicationSettingsProviderClassNameAndFileName = null)
        {
            Setting result = new Setting(ApplicationSettingName, ApplicationSettingsProviderClassNameAndFileName);

            DentalGUIHelper.ValueSlider valueSlider = new DentalGUIHelper.ValueSlider();
            result._WPFControl = valueSlider;

            // Starts empty; only a readable stored value of the setting's type replaces it below.
            valueSlider.Value = null;
            valueSlider.MaxSlider = dmax;
            valueSlider.MinSlider = dmin;

            object settingValueRaw = result.CurrentValueFromApplicationSettingsProvider;
            if (settingValueRaw == null)
            {
                valueSlider.Value = null;
            }
            else
            {
                try
                {
                    // The stored value is cast to the type the provider reports; int, double and
                    // float are handled, and any other type leaves the slider empty.
                    if (result.ApplicationSettingType == typeof(int))
                    {
                        valueSlider.Value = (int)settingValueRaw;
                    }
                    else
                    if (result.ApplicationSettingType == typeof(double))
                    {
                        // A NaN stored value means "not set" and leaves the slider empty rather
                        // than placing the thumb.
                        if (double.IsNaN((double)settingValueRaw) == false)
                        {
                            valueSlider.Value = (double)settingValueRaw;
                        }
                        else
                        {
                            valueSlider.Value = null;
                        }
                    }
                    else
                    if (result.ApplicationSettingType == typeof(float))
                    {
                        if (float.IsNaN((float)settingValueRaw) == false)
                        {
                            valueSlider.Value = (float)settingValueRaw;
                        }
                        else
                        {
                            valueSlider.Value = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    valueSlider.Value = null;
                }
            }
            if (decimalsInTextbox.HasValue)
            {
                valueSlider.Decimals = decimalsInTextbox.Value;
            }
            else
            {
                valueSlider.TextBoxVisible = false;
            }

            // Attached after the initial value is set, so loading does not count as a user edit.
            valueSlider.ValueChanged += result.vs_ValueChanged;

            valueSlider.UnitLabelVisible = (unitString != null);
            valueSlider.Description = null;
            if (unitString != null)
            {
                valueSlider.Unit = unitString;
            }

            return result;
        }
        /// <summary>
        /// Stores the slider value as a double, even for int or float settings, and notifies
        /// listeners. A cleared slider (null value) is ignored entirely, so CurrentValue keeps its
        /// last value.
        /// </summary>
        private void vs_ValueChanged(object sender, WPF.RoutedPropertyChangedEventArgs<double?> e)
        {
            if (this.IgnoreUIEvents)
                return;
            DentalGUIHelper.ValueSlider vs = sender as DentalGUIHelper.ValueSlider;
            if (vs.Value == null)
                return;
            WasModifiedByUser = true;
            CurrentValue = vs.Value ?? double.NaN;
            if (this.SettingsUpdateToApplicationInRealtime && CurrentValue != null)
                this.ApplySettingsToApplicationWithoutWriting();
            if (OnValueChanged != null)
                OnValueChanged(this);
        }
        /// <summary>
        /// Pushes CurrentValue into the in-memory provider without writing any file. Provider
        /// errors are swallowed in normal runs and surface only as a generic exception while a
        /// debugger is attached.
        /// </summary>
        void ApplySettingsToApplicationWithoutWriting()
        {
            try
            {
                _ApplicationSettingsProvider.SetValue(this.ApplicationSettingName, this.CurrentValue);
            }
            catch
            {
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    throw new Exception("ApplyApplicationSettings failed");
                }
            }
        }
        /// <summary>
        /// Builds a boolean setting, then wraps its check box or toggle button into a cache control
        /// with a clear button for the given cache files. The inner control keeps its Checked and
        /// Unchecked handlers.
        /// </summary>
        public static Setting FromActivateCacheWithClearButton(string ApplicationSettingName, IEnumerable<string> relevantCacheFiles, List<KeyValuePair<string, string>> ApplicationSettingsProviderClassNameAndFileName = null)
        {
            Setting result = Setting.FromBoolean(ApplicationSettingName, ApplicationSettingsProviderClassNameAndFileName);
            result.WpfControl = new EnableCacheWithClearButton(relevantCacheFiles, DentalConfig.ConfigBase.Translation[ApplicationSettingName], ConfigBase.ApplicationSettings.ShowNewSettingsPage)
            {
                Checkbox = result.WpfControl
            };
            return result;
        }
        /// <summary>
        /// Boolean setting whose checked and unchecked states map to onValue and offValue; the
        /// check state follows the stored value.
        /// </summary>
        public static Setting FromBoolean(string ApplicationSettingName, object onValue, object offValue, List<KeyValuePair<string, string>> ApplicationSettingsProviderClassNameAndFileName = null)
        {
            return Setting.FromBoolean(ApplicationSettingName, onValue, offValue, null, ApplicationSettingsProviderClassNameAndFileName);
        }
        /// <summary>
        /// The int argument forces the initial state instead of reading the stored value: below 0
        /// makes the control three-state and indeterminate, 0 unchecks it, above 0 checks it. For
        /// example -1 shows an empty three-state box.
        /// </summary>
        public static Setting FromBoolean(string ApplicationSettingName, object onValue, object offValue, int? forceToUseThisCurrentValue_where_0_means_off_1_means_on_minus_one_means_null, List<KeyValuePair<string, string>> ApplicationSettingsProviderClassNameAndFileName = null)
        {
            Setting result = new Setting(ApplicationSettingName, ApplicationSettingsProviderClassNameAndFileName);

            System.Windows.Controls.Primitives.ToggleButton control;
            // The new settings page uses a plain ToggleButton; the classic page uses a CheckBox,
            // which derives from ToggleButton, so the rest of the method treats both the same.
            if (ConfigBase.ApplicationSettings.ShowNewSettingsPage)
                control = new System.Windows.Controls.Primitives.ToggleButton();
            else
                control = new System.Windows.Controls.CheckBox();

            result._WPFControl = control;

            if (forceToUseThisCurrentValue_where_0_means_off_1_means_on_minus_one_means_null != null)
            {
                if (forceToUseThisCurrentValue_where_0_means_off_1_means_on_minus_one_means_null.Value < 0)
                {
                    control.IsThreeState = true;
                    control.IsChecked = null;
                }
                else if (forceToUseThisCurrentValue_where_0_means_off_1_means_on_minus_one_means_null.Value == 0)
                {
                    control.IsChecked = false;
                }
                else
                {
                    control.IsChecked = true;
                }
            }
            else
            {
                object currVal = result.CurrentValueFromApplicationSettingsProvider;

                if (currVal != null)
                {
                    {
                        try
                        {
                            // The stored value is compared with Equals, so the type must match: a
                            // stored int 1 does not equal an onValue of true. A stored value
                            // matching neither value leaves the control indeterminate even without
                            // three-state.
                            if (currVal.Equals(onValue))
                                control.IsChecked = true;
                            else if (currVal.Equals(offValue))
                                control.IsChecked = false;
                            else
                            {
                                control.IsChecked = null;
                            }
                        }
                        catch (Exception)
                        {
                            // If comparing with onValue throws, a match with offValue is still
                            // tried; a second failure leaves the control unchanged.
                            try
                            {
                                if (currVal.Equals(offValue))
                                    control.IsChecked = false;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                else
                {
                    control.IsChecked = null;
                }
            }

            // The Tag carries the pair (onValue, offValue) that cb_Checked and cb_Unchecked read
            // back.
            control.Tag = new KeyValuePair<object, object>(onValue, offValue);
            control.Checked += result.cb_Checked;
            control.Unchecked += result.cb_Unchecked;
            // Only three-state controls need the Click handler, which catches changes to the
            // indeterminate state that Checked and Unchecked do not report.
            if (control.IsThreeState)
                control.Click += result.cb_Click;

            return result;
        }
        /// <summary>
        /// The setting whose checked state drives this setting's visibility; set by
        /// MakeVisibilityDependendOnCheckedState.
        /// </summary>
        Setting _VisibilityIsDependendOnCheckedState = null;
        public Setting VisibilityIsDependendOnCheckedState
        {
            get
            {
                return _VisibilityIsDependendOnCheckedState;
            }
        }

        /// <summary>
        /// Set by MakeVisibilityDependendOnValue.
        /// </summary>
        public Setting VisibilityIsDependentOnSetting { get; private set; }
        /// <summary>
        /// When true, the checked state is negated before deciding visibility.
        /// </summary>
        public bool VisibilityIsDependentOnSettingIsInverted { get; private set; }

        /// <summary>
        /// Optional rule called with (this, controlling setting); a non-null result replaces the
        /// controlling setting's checked state.
        /// </summary>
        public Func<Setting, Setting, bool?> VisibilityIsDependentOnSetting_CustomDecisionMakingForVisibility { get; private set; }

        /// <summary>
        /// Reads or writes the check state of this setting's control. The required control type
        /// depends on the settings page mode; a setting without a suitable control throws
        /// ArgumentException.
        /// </summary>
        public bool? IsCheckBoxCheckedRightNow
        {
            get
            {
                if (ConfigBase.ApplicationSettings.ShowNewSettingsPage)
                {
                    var toggleButton = this._WPFControl as WPF.Controls.Primitives.ToggleButton;
                    if (toggleButton == null)
                        throw new ArgumentException("Invalid Setting requires ToggleButton");

                    return toggleButton.IsChecked;
                }
                else
                {
                    var checkBox = this._WPFControl as WPF.Controls.CheckBox;
                    if (checkBox == null)
                        throw new ArgumentException("Invalid Setting requires CheckBox");

                    return checkBox.IsChecked;
                }
            }
            set 
            {
                if (ConfigBase.ApplicationSettings.ShowNewSettingsPage)
                {
                    var toggleButton = this._WPFControl as WPF.Controls.Primitives.ToggleButton;
                    if (toggleButton == null)
                        throw new ArgumentException("Invalid Setting requires ToggleButton");
                    
                    toggleButton.IsChecked = value;
                }

                else
                {
                    var checkBox = this._WPFControl as WPF.Controls.CheckBox;
                    if (checkBox == null)
                        throw new ArgumentException("Invalid Setting requires CheckBox");

                    checkBox.IsChecked = value;
                }
               
            }
        }
        /// <summary>
        /// must be implemented by hand when s changes its value
        /// </summary>
        public void UpdateVisibilityDependendOnCheckedState(Setting s)
        {
            // Requires a prior MakeVisibilityDependendOnCheckedState call on this instance.
            if (_VisibilityIsDependendOnCheckedState == null)
                throw new Exception("MakeVisibilityDependendOnCheckedState was not called before");

            bool? visibility = null;
            if(this.VisibilityIsDependentOnSetting_CustomDecisionMakingForVisibility!=null)
                visibility = this.VisibilityIsDependentOnSetting_CustomDecisionMakingForVisibility(this, s);
            if (visibility == null) {
                // Without a custom rule, or when the rule returns null, the checked state of s
                // decides.
                visibility = s.IsCheckBoxCheckedRightNow;
            }

            // Uses lifted bool? XOR, so an indeterminate state yields null, and null differs from
            // false, making the control visible. Checked with no inversion gives true, Visible;
            // checked with inversion gives false, Collapsed; indeterminate gives Visible either
            // way.
            this._WPFControl.Visibility = ((visibility ^ this.VisibilityIsDependentOnSettingIsInverted) != false) ? WPF.Visibility.Visible : WPF.Visibility.Collapsed;

        }
        /// <summary>
        /// s must be a checkbox or a toggle button - in both cases it is result.IsChecked
        /// </summary>
        public void MakeVisibilityDependendOnCheckedState(Setting s, bool visibilityIsDependentOnSettingIsInverted = false, Func<Setting, Setting, bool?> CustomDecisionMakingForVisibility = null)
        {
            // Stores the dependency, applies visibility at once, then re-evaluates it whenever s
            // reports a value change. Each call adds another handler to s.OnValueChanged; none is
            // ever removed.
            this.VisibilityIsDependentOnSettingIsInverted = visibilityIsDependentOnSettingIsInverted;
            _VisibilityIsDependendOnCheckedState = s;
            this.VisibilityIsDependentOnSetting_CustomDecisionMakingForVisibility = CustomDecisionMakingForVisibility;
            this.UpdateVisibilityDependendOnCheckedState(s);
            s.OnValueChanged += (Setting s3) =>
                {
                    // The handler only reacts when the notifying setting is s itself.
                    if (s == s3)
                    {
                        if (this._WPFControl != null)
                            try
                            {
                                this.UpdateVisibilityDependendOnCheckedState(s);
                            }
                            catch
                            {
                                // already destroyed, ignore
                            }
                    }
                };
        }

        /// <summary>
        /// Shows this setting while at least one of the given settings is checked, or while none is
        /// when inverted. An empty list changes nothing; a single setting uses the plain dependency
        /// without a custom rule.
        /// </summary>
        public void MakeVisibilityDependendOnCheckedStateOfAnyOfTheseSettings(List<Setting> anySetting, bool visibilityIsDependentOnSettingIsInverted = false)
        {
            if (anySetting.Count == 0)
                return;
            if (anySetting.Count == 1)
            {
                MakeVisibilityDependendOnCheckedState(anySetting[0], visibilityIsDependentOnSettingIsInverted);
                return;
            }
            this.VisibilityIsDependentOnSettingIsInverted = visibilityIsDependentOnSettingIsInverted;
            
                    // Ignores its two arguments and checks every setting in the list, so a change
                    // in any of them gives the same result; indeterminate counts as unchecked, and
                    // it never returns null, so the fallback to one setting's own state is never
                    // used.
                    var anyOfTheseSettingsIsChecked = new Func<Setting, Setting, bool?>((Setting s1, Setting s2) =>
                    {
                        foreach (var s in anySetting)
                        {
                            var sr = s.IsCheckBoxCheckedRightNow;
                            if (sr == true)
                                return true;
                        }
                        return false;

                    });

            // Subscribing to each setting makes a change in any of them re-evaluate the whole
            // list; the last setting in the list remains stored as the controlling one.
            foreach (Setting s in anySetting)
            {
                MakeVisibilityDependendOnCheckedState(s, visibilityIsDependentOnSettingIsInverted, anyOfTheseSettingsIsChecked);
            }
        }
        /// <summary>
        /// Shows this setting while visibilityDecision accepts the other setting's value: first the
        /// stored value, later its pending CurrentValue. The initial cast to T runs outside any
        /// try, so a stored value that is not a T, including null for a value type, throws here.
        /// </summary>
        public void MakeVisibilityDependendOnValue<T>(Setting s, Func<T, bool> visibilityDecision)
        {
            this.VisibilityIsDependentOnSetting = s;

            _WPFControl.Visibility = visibilityDecision((T)s.CurrentValueFromApplicationSettingsProvider) ? WPF.Visibility.Visible : WPF.Visibility.Collapsed;
            s.OnValueChanged += (Setting s3) =>
            {
                if (s == s3)
                {
                    if (this._WPFControl != null)
                        try
                        {
                            // After a change, cast or decision errors are swallowed and the
                            // visibility stays as it was.
                            _WPFControl.Visibility = visibilityDecision((T)s.CurrentValue) ? WPF.Visibility.Visible : WPF.Visibility.Collapsed;
                        }
                        catch
                        {
                            // already destroyed, ignore
                        }
                 }
            };

        }

        /// <summary>
        /// When true, CancelEventForSettings resets CurrentValue to the backup and raises
        /// OnValueChanged so dependents follow.
        /// </summary>
        public bool CancelSendsOnValueChanged = true;

        /// <summary>
        /// Placeholder shown while the real control is prepared elsewhere: an indeterminate
        /// progress bar with no value handling.
        /// </summary>
        public static Setting FromPlaceholderForAsync(string ApplicationSettingName, List<KeyValuePair<string, string>> ApplicationSettingsProviderClassNameAndFileName = null)
        {
            Setting result = new Setting(ApplicationSettingName, ApplicationSettingsProviderClassNameAndFileName);

            DentalGUIHelper.ExostyleProgressBar progressbar = new DentalGUIHelper.ExostyleProgressBar();

            progressbar.IsIndeterminate = true;

            result.WpfControl = progressbar;
            return result;
        }
        /// <summary>
        /// Integer text box: the text input filter, the space key block and the paste filter keep
        /// the text to an optional minus and digits, and tbint_TextChanged turns the text into an
        /// int.
        /// </summary>
        public static Setting FromInt(string ApplicationSettingName, List<KeyValuePair<string, string>> ApplicationSettingsProviderClassNameAndFileName = null)
        {
            Setting result = new Setting(ApplicationSettingName, ApplicationSettingsProviderClassNameAndFileName);

            System.Windows.Controls.TextBox control;

            control = new System.Windows.Controls.TextBox();
            result._WPFControl = control;
            control.Text = result.CurrentValueFromApplicationSettingsProvider?.ToString();
            control.PreviewTextInput += result.tbint_PreviewTextInput;

            control.PreviewKeyDown += result.tbint_PreviewKeyDown;
            control.TextChanged += result.tbint_TextChanged;

            System.Windows.DataObject.AddPastingHandler(control, result.tbint_Pasting);
            return result;
        }
        /// <summary>
        /// Free text box; every text change, including emptying it, becomes the pending string
        /// value.
        /// </summary>
        public static Setting FromString(string ApplicationSettingName, List<KeyValuePair<string, string>> ApplicationSettingsProviderClassNameAndFileName = null)
        {
            Setting result = new Setting(ApplicationSettingName, ApplicationSettingsProviderClassNameAndFileName);

            System.Windows.Controls.TextBox control;

            control = new System.Windows.Controls.TextBox();

            result._WPFControl = control;
            var storedValue = result.CurrentValueFromApplicationSettingsProvider;
            control.Text = storedValue == null ? "" : storedValue.ToString();
            control.TextChanged += result.tb_Changed;

            return result;
        }
        /// <summary>
        /// Like FromString, but empty or whitespace-only text becomes a null value.
        /// </summary>
        public static Setting FromStringIgnoringWhitespace(string ApplicationSettingName, List<KeyValuePair<string, string>> ApplicationSettingsProviderClassNameAndFileName = null)
        {
            Setting result = new Setting(ApplicationSettingName, ApplicationSettingsProviderClassNameAndFileName);

            System.Windows.Controls.TextBox control;

            control = new System.Windows.Controls.TextBox();

            result._WPFControl = control;
            var storedValue = result.CurrentValueFromApplicationSettingsProvider;
            control.Text = storedValue == null ? null : storedValue.ToString();
            control.TextChanged += (object sender, System.Windows.Controls.TextChangedEventArgs args) =>
            {
                // Clearing the text here raises TextChanged again, so the inner call sees empty
                // text and stores null; the outer call then repeats the same result.
                if (String.IsNullOrWhiteSpace(control.Text))
                {
                    control.Text = null;
                }
                result.tbIgnoreEmpty_Changed(sender, args);
            };

            return result;

        }
        /// <summary>
        /// Password box for a setting; the display name always comes from the
        /// "WebViewExportPassword" translation, whatever the setting name.
        /// </summary>
        public static Setting FromPassword(string ApplicationSettingName, List<KeyValuePair<string, string>> ApplicationSettingsProviderClassNameAndFileName = null)
        {
            Setting result = new Setting(ApplicationSettingName, ApplicationSettingsProviderClassNameAndFileName);

            result.DisplayName = DentalConfig.ConfigBase.Translation["WebViewExportPassword"];

            System.Windows.Controls.PasswordBox control;

            control = new System.Windows.Controls.PasswordBox();

            result._WPFControl = control;
            var storedValue = result.CurrentValueFromApplicationSettingsProvider;
            control.Password = storedValue == null ? "" : storedValue.ToString();

            control.PasswordChanged += result.pw_Changed;
            return result;
        }


        /// <summary>
        /// Reads one setting from a user XML file and converts it to ApplicationSettingType.
        /// Returns null with existed false when the file is missing or its root element is not
        /// named after applicationSettingsClassName. Every element with the setting name anywhere
        /// in the document is tried in order; the first that converts wins, and one that fails to
        /// convert moves on to the next. existed becomes true as soon as an element is found, so it
        /// can be true while null is returned.
        /// </summary>
        public static object QueryUserConfigFile(string userFileName, string applicationSettingsClassName, string ApplicationSettingName, Type ApplicationSettingType, out bool existed)
        {
            existed = false;
            try
            {
                if (userFileName == null || !File.Exists(userFileName))
                {
                    existed = false;
                    return null;
                }
                var doc = new XmlDocument();
                using (var fs = File.OpenRead(userFileName))
                {
                    try
                    {
                        doc.Load(fs);

                        var rootElement = doc.DocumentElement;
                        if (rootElement != null && rootElement.Name != applicationSettingsClassName)
                            return null;
                        // root with wrong name, new will be created by caller
                        // otherwise continue
                        foreach (var item in rootElement.GetElementsByTagName(ApplicationSettingName).OfType<XmlElement>())
                        {
                            string content = item.InnerText;
                            if (content == null)
                            {
                                continue;
                            }
                            existed = true;
                            // A null type or string returns the element text as it is.
                            if (ApplicationSettingType != null && ApplicationSettingType != typeof(string))
                            {
                                Type underlyingType = Nullable.GetUnderlyingType(ApplicationSettingType);
                                if (underlyingType != null)
                                {
                                    // For a nullable type, blank content means "not set" and
                                    // returns null while existed stays true.
                                    if (string.IsNullOrWhiteSpace(content))
                                        return null; // not set
                                }
                                else
                                    underlyingType = ApplicationSettingType;
                                if (underlyingType == typeof(double))
                                {
                                    double d;
                                    // Numbers use the invariant culture with the Number style, so
                                    // "1,234.5" parses as 1234.5 regardless of the user's locale.
                                    if (double.TryParse(content, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out d))
                                        return d;
                                    else
                                        continue;
                                }
                                if (underlyingType == typeof(float))
                                {
                                    float f;
                                    if (float.TryParse(content, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out f))
                                        return f;
                                    else
                                        continue;
                                }
                                if (underlyingType == typeof(int))
                                {
                                    int i;
                                    if (int.TryParse(content, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out i))
                                        return i;
                                    else
                                        continue;
                                }
                                if (underlyingType == typeof(uint))
                                {
                                    uint i;
                                    if (uint.TryParse(content, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out i))
                                        return i;
                                    else
                                        continue;
                                }
                                // Booleans accept integers, nonzero being true, or "true" in any
                                // case; anything else is false, so "2" gives true and "yes" gives
                                // false.
                                if (underlyingType == typeof(bool))
                                {
                                    int i;
                                    bool b = false;
                                    if (int.TryParse(content, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out i))
                                        b = (i != 0);
                                    else if (content.ToLowerInvariant() == "true")
                                        b = true;
                                    else b = false;
                                    return b;
                                }

                                // An unparseable DentalNotation returns the raw text instead of an
                                // enum value.
                                if (underlyingType == typeof(DentalNotation))
                                {
                                    DentalNotation dn;
                                    if (Enum.TryParse(content, out dn))
                                        return dn;
                                    else
                                        return content;
                                }
                                if (underlyingType.IsEnum)
                                {
                                    long val;
                                    // A numeric text such as "3" becomes the enum member with that
                                    // value, whether or not one is defined.
                                    if (long.TryParse(content, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out val))
                                    {
                                        // compatibility for data written with ValueConverters:

                                        return Enum.ToObject(underlyingType, val);
                                    }
                                    else
                                    {
                                        try
                                        {
                                            return Enum.Parse(underlyingType, content);
                                        }
                                        catch (Exception ex)
                                        {
                                            // An unknown enum name throws; the catch below reports
                                            // it and the whole lookup returns null.
                                            throw new Exception("Error parsing value '" + content + "' for Enum of type " + underlyingType.FullName, ex);
                                        }
                                    }
                                }

                                // Only non-nullable complex types get here; they are read with the
                                // reflection-based deserializer when they carry XmlType or
                                // XmlRoot, or lack GenerateXmlSerializerInclude.
                                if (ApplicationSettingType != null && ApplicationSettingType == underlyingType)
                                {
                                    // new version: don't depend anymore on generated XmlSerializer for the whole assembly -> way faster
                                    if (ApplicationSettingType.GetCustomAttributes(typeof(XmlTypeAttribute), true).Count() > 0 ||
                                        ApplicationSettingType.GetCustomAttributes(typeof(XmlRootAttribute), true).Count() > 0 ||
                                        ApplicationSettingType.GetCustomAttributes(typeof(GenerateXmlSerializerIncludeAttribute), true).Count() == 0)
                                    {
                                        // Kept in contentString so the failure report can show the
                                        // element.
                                        var contentString = item.OuterXml;
                                        try
                                        {
                                            using (var ms = new MemoryStream())
                                            using (var xw = XmlWriter.Create(ms, new XmlWriterSettings { Indent = true, ConformanceLevel = ConformanceLevel.Fragment }))
                                            {
                                                item.WriteTo(xw);
                                                xw.Close();
                                                // The element is written into the stream and read
                                                // back by an XmlReader positioned at its start, so
                                                // the deserializer sees the element as a standalone
                                                // fragment.
                                                ms.Seek(0, SeekOrigin.Begin);
                                                contentString = System.Text.Encoding.UTF8.GetString(ms.ToArray());
                                                using (var xr = XmlReader.Create(ms))
                                                {
                                                    var res = XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer.DeserializeXmlObjectDirect(ApplicationSettingType, xr);
                                                    if (res == null)
                                                        throw new Exception("DeserializeXmlObjectDirect failed with null");
                                                    return res;
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failed element is reported and the next element
                                            // with the same name is tried.
                                            ErrorReporting.HandleException(new Exception("User Settings deserialization failed for type: " + underlyingType.ToString() + " with xml content " + contentString, ex), BuildInfo.BuildNumberDay != 0);
                                            continue;
                                        }
                                    }
                                }
                                // Other types stop with an exception while a debugger is attached;
                                // otherwise a decimal parse and Convert.ChangeType are tried, and
                                // content that does not parse moves on to the next element.
                                if (Debugger.IsAttached)
                                {
                                    throw new Exception("Unknown Settings-Type, please add an if here above: " + underlyingType.ToString());
                                }
                                decimal dec;
                                if (decimal.TryParse(content, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out dec))
                                {
                                    return Convert.ChangeType(dec, ApplicationSettingType);
                                }
                                continue;
                            }
                            return content;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any XML or conversion error inside the open file is reported and ends
                        // the lookup with null.
                        ErrorReporting.HandleException(ex, true);
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failing to open the file is only traced; existed stays false and null is
                // returned.
                Trace.WriteLine("ErrorOpeningUserFile:" + ex);
            }
            return null;
        }
        /// <summary>
        /// Returns the value from the first class-name/file pair whose file contains the setting,
        /// in list order; null when none does.
        /// </summary>
        public object CurrentValueFromUserSettingsFile
        {
            get
            {
                foreach (var kvp in ApplicationSettingsProviderClassNameAndFileName)
                {

                    var applicationSettingsClassName = kvp.Key;
                    var appSettingFileName = kvp.Value;

                    bool existed;
                    var result = QueryUserConfigFile(appSettingFileName, applicationSettingsClassName, ApplicationSettingName, ApplicationSettingType, out existed);
                    if (existed)
                        return result;
                }
                return null;
            }
        }
        /// <summary>
        /// Asks the provider for the value type only if some pair's class name is a suffix of the
        /// provider's full type name; otherwise null.
        /// </summary>
        public Type CurrentTypeFromApplicationSettingsProvider
        {
            get
            {
                foreach (var kvp in ApplicationSettingsProviderClassNameAndFileName)
                {

                    var applicationSettingsClassName = kvp.Key;

                    if (applicationSettingsClassName != null && _ApplicationSettingsProvider.GetType().ToString().EndsWith(applicationSettingsClassName))
                    {
                        return _ApplicationSettingsProvider.GetValueType(ApplicationSettingName);
                    }

                }
                return null;

            }
        }
        public object CurrentValueFromApplicationSettingsProvider
        {
            get
            {
                return CurrentValueFromApplicationSettingsProviderAndPreferThisObjectType(null);
            }
        }

        /// <summary>
        /// Returns the value from the user files when one is found there; otherwise the provider's
        /// value, if the provider matches one of the class names by type-name suffix; otherwise
        /// null.
        /// </summary>
        public object CurrentValueFromApplicationSettingsProviderAndPreferThisObjectType(Type preferredObjectType)
        {
            object fromFile = CurrentValueFromUserSettingsFile;
            if (fromFile != null)
                return fromFile;
            foreach (var kvp in ApplicationSettingsProviderClassNameAndFileName)
            {

                var applicationSettingsClassName = kvp.Key;

                if (applicationSettingsClassName != null && _ApplicationSettingsProvider.GetType().ToString().EndsWith(applicationSettingsClassName))
                {
                    return _ApplicationSettingsProvider.GetValue(ApplicationSettingName);
                }

            }
            return null;
        }


        public static Setting FromStringList(string ApplicationSettingName, IEnumerable<string> stringList)
        {
            return FromStringList(ApplicationSettingName, stringList, null);
        }
        /// <summary>
        /// Items show the translation of each string and carry the string itself as value; a
        /// non-null overrideSelectedString preselects the item whose value equals it. The display
        /// name is not set here.
        /// </summary>
        public static Setting FromStringList(string ApplicationSettingName, IEnumerable<string> stringList, string overrideSelectedString)
        {
            List<KeyValuePair<string, object>> keyValues = new List<KeyValuePair<string, object>>();
            foreach (string s in stringList)
                keyValues.Add(new KeyValuePair<string, object>(DentalConfig.ConfigBase.Translation[s], s));

            return Setting.FromKeyValueList(ApplicationSettingName, keyValues, overrideSelectedString, null, null);
        }
        /// <summary>
        /// Marks the setting modified on every selection change, even one that ends with no item
        /// selected, as when items are cleared.
        /// </summary>
        private void cb_SelectionChanged(object sender, WPF.Controls.SelectionChangedEventArgs e)
        {
            if (this.IgnoreUIEvents)
                return;

            WasModifiedByUser = true;
            var cb = sender as ComboBox;
            ComboBoxItem ci = cb.SelectedItem as ComboBoxItem;

            if (OnComboBoxSettingSelectionChanged != null)
            {
                bool cancelSelection = false;
                OnComboBoxSettingSelectionChanged(this, ci, ref cancelSelection);
                // Clearing the selection raises this handler again with no item; CurrentValue
                // keeps its previous value.
                if (cancelSelection)
                {
                    cb.SelectedItem = null;
                    return;
                }
            }

            // A null item leaves CurrentValue and listeners untouched. The realtime push is
            // skipped when the chosen item's value is null.
            if (ci != null)
            {
                CurrentValue = ci.Value;
                if (this.SettingsUpdateToApplicationInRealtime && CurrentValue != null)
                    this.ApplySettingsToApplicationWithoutWriting();
                if (OnValueChanged != null)
                    OnValueChanged(this);
            }
        }



        public static Setting FromIOPathDirectory(string ApplicationSettingName)
        {
            return FromIOPathDirectory(ApplicationSettingName, null, null);
        }
        public static Setting FromIOPathDirectory(string ApplicationSettingName, bool useVistaInsteadOfPrevistaFolderSelectionDialog)
        {
            return FromIOPathDirectory(ApplicationSettingName, null, null, useVistaInsteadOfPrevistaFolderSelectionDialog, false);
        }
        /// <summary>
        /// A non-blank default directory must be an absolute path or ArgumentException is thrown.
        /// The DirSelector control is only created when the stored value is a string or the setting
        /// is string-typed; otherwise no control exists and reading WpfControl shows a developer
        /// message.
        /// </summary>
        public static Setting FromIOPathDirectory(string ApplicationSettingName, string handleThisDirNameAsDefault, List<KeyValuePair<string, string>> ApplicationSettingsProviderClassNameAndFileName = null, bool useVistaInsteadOfPrevistaFolderSelectionDialog = false, bool isResetable = false)
        {
            if (!String.IsNullOrWhiteSpace(handleThisDirNameAsDefault))
                if (!System.IO.Path.IsPathRooted(handleThisDirNameAsDefault))
                    throw new ArgumentException("handleThisDirNameAsDefault is not rooted!");
            Setting result = new Setting(ApplicationSettingName, ApplicationSettingsProviderClassNameAndFileName);

            // Marks the setting so WpfControl can detect a directory setting that ended up without
            // a control.
            result.IsDirectorySelector = true;

            var val = result.CurrentValueFromApplicationSettingsProvider;

            if ((val is string) || result.ApplicationSettingType == typeof(string))
            {
                DirSelector dirSelector = new DirSelector(isResetable);
                dirSelector.DirectoryToBeHandledAsDefault = handleThisDirNameAsDefault;
                dirSelector.IOPathSetting = result;
                dirSelector.UseVistaStyleDialogInsteadOfKinkyWinformsOne = useVistaInsteadOfPrevistaFolderSelectionDialog;
                string v = val == null ? "" : val.ToString();
                dirSelector.CurrentDirectory = v;
                result.WpfControl = dirSelector;
            }

            return result;
        }
        /// <summary>
        /// Boolean setting storing true and false, with its translated name as display name.
        /// </summary>
        public static Setting FromBoolean(string ApplicationSettingName, List<KeyValuePair<string, string>> ApplicationSettingsProviderClassNameAndFileName = null)
        {
            Setting result = Setting.FromBoolean(ApplicationSettingName, true, false, ApplicationSettingsProviderClassNameAndFileName);
            result.DisplayName = DentalConfig.ConfigBase.Translation[ApplicationSettingName];
            return result;
        }
        /// <summary>
        /// Returns a button entry that applies graphics driver settings for the given card without
        /// asking the user, or null when the entry is switched off or the tool cannot be used for
        /// that card. It holds no value, so applying it has no effect unless it is marked modified.
        /// </summary>
        public static Setting CreateNVDriverWorkaroundEntry(string graphicsCardInfoOfLastRenderer)
        {
            if (ConfigBase.ApplicationSettings.GraphicsCardNVSettingsToolShowButtonInSettingsWindow && DentalConfig.NVDriverHelper.IsToolExeUsable(graphicsCardInfoOfLastRenderer, out _, out _))
            {
                var btnsetting = new Setting("nvidiaDriverSettingsTool", null)
                {
                    DisplayName = DentalConfig.ConfigBase.Translation["NVSettings_SettingsWindowEntry"],
                    ToolTipContent = DentalConfig.ConfigBase.Translation["NVSettings_SettingsWindowEntry.ToolTip"]
                };

                var btn = new Button
                {
                    Content = DentalConfig.ConfigBase.Translation["Apply"]
                };
                btn.Click += (object sender, WPF.RoutedEventArgs e) =>
                {
                    DentalConfig.NVDriverHelper.ApplyDriverSettingsWithoutUserInteraction(graphicsCardInfoOfLastRenderer);
                };
                btnsetting.WpfControl = btn;
                return btnsetting;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Turns the text into an int in CurrentValue. Empty text becomes 0 and the box shows "0".
        /// Text out of int range is clamped: "99999999999" gives 2147483647, and with a minus
        /// int.MinValue. Text that is not a number, such as "-" left after deleting "-5" back to
        /// "-", is replaced by the previous value's text ("-5") without notifying anyone.
        /// IgnoreUIEvents guards the handler against its own text rewrites.
        /// </summary>
        private void tbint_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (this.IgnoreUIEvents)
                return;
            this.IgnoreUIEvents = true;
            var tb = sender as System.Windows.Controls.TextBox;
            if (tb.Text.Length == 0)
            {
                CurrentValue = 0;
                WasModifiedByUser = true;
                tb.Text = "0";
            }
            else
            {
                try
                {
                    // do not use CurrentValueFromApplicationSettingsProvider that may deliver double and would throw an exception that caused bug #6665
                    CurrentValue = Convert.ToInt32(tb.Text);
                    WasModifiedByUser = true;
                }
                catch (OverflowException ex)
                {
                    CurrentValue = tb.Text.Contains('-') ? int.MinValue : int.MaxValue;
                    tb.Text = CurrentValue.ToString();
                    WasModifiedByUser = true;
                }
                catch (FormatException ex)
                {
                    tb.Text = CurrentValue?.ToString();
                    this.IgnoreUIEvents = false;
                    return;
                }


            }
            this.IgnoreUIEvents = false;
            // The realtime push here runs even when the value did not change.
            if (this.SettingsUpdateToApplicationInRealtime)
                this.ApplySettingsToApplicationWithoutWriting();
            if (OnValueChanged != null)
                OnValueChanged(this);

        }
        /// <summary>
        /// Rejects the space key in the integer box; all other keys pass.
        /// </summary>
        private void tbint_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (IgnoreUIEvents)
                return;
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }
        }
        /// <summary>
        /// Builds the text as it would be after the input, replacing the active selection or
        /// inserting at the caret, and rejects the input unless the result is an optional leading
        /// minus followed by digits. Typing "-" before "12" gives "-12" and is accepted; typing "a"
        /// anywhere is rejected.
        /// </summary>
        private void tbint_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            if (this.IgnoreUIEvents)
                return;
            var tb = sender as System.Windows.Controls.TextBox;
            string text = tb.Text;
            if (tb.IsSelectionActive)
            {
                text = text.Remove(tb.SelectionStart, tb.SelectionLength);
                text = text.Insert(tb.SelectionStart, e.Text);
            }
            else
                text = text.Insert(tb.CaretIndex, e.Text);

            var validationRegex = new Regex("^\\-?[0-9]+$");
            if (!validationRegex.IsMatch(text))
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Same check as typing, applied to the pasted text at the caret or selection. Pastes that
        /// are not text are cancelled.
        /// </summary>
        private void tbint_Pasting(object sender, System.Windows.DataObjectPastingEventArgs e)
        {
            if (this.IgnoreUIEvents)
                return;
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                string text = (string)e.DataObject.GetData(typeof(string));
                var tb = sender as System.Windows.Controls.TextBox;
                string tbText = tb.Text;
                if (tb.IsSelectionActive)
                {
                    tbText = tbText.Remove(tb.SelectionStart, tb.SelectionLength);
                    tbText = tbText.Insert(tb.SelectionStart, text);
                }
                else
                    tbText = tbText.Insert(tb.CaretIndex, text);

                var validationRegex = new Regex("^\\-?[0-9]+$");
                if (!validationRegex.IsMatch(tbText))
                {
                    e.CancelCommand();
                }

            }
            else
            {
                e.CancelCommand();
            }
        }
        /// <summary>
        /// Stores the text exactly as typed, including an empty string.
        /// </summary>
        private void tb_Changed(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (this.IgnoreUIEvents)
                return;
            WasModifiedByUser = true;
            var tb = sender as System.Windows.Controls.TextBox;
            CurrentValue = tb.Text;
            if (this.SettingsUpdateToApplicationInRealtime)
                this.ApplySettingsToApplicationWithoutWriting();
            if (OnValueChanged != null)
                OnValueChanged(this);

        }

        /// <summary>
        /// Empty text is stored as null, so ApplySetting writes no element for it.
        /// </summary>
        private void tbIgnoreEmpty_Changed(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (this.IgnoreUIEvents)
                return;
            WasModifiedByUser = true;
            var tb = sender as System.Windows.Controls.TextBox;
            CurrentValue = String.IsNullOrEmpty(tb.Text) ? null : tb.Text;
            if (this.SettingsUpdateToApplicationInRealtime)
                this.ApplySettingsToApplicationWithoutWriting();
            if (OnValueChanged != null)
                OnValueChanged(this);

        }

        /// <summary>
        /// Stores the password text as the pending value.
        /// </summary>
        private void pw_Changed(object sender, WPF.RoutedEventArgs e)
        {
            if (this.IgnoreUIEvents)
                return;
            WasModifiedByUser = true;
            var pw = sender as System.Windows.Controls.PasswordBox;
            CurrentValue = pw.Password;
            
            if (this.SettingsUpdateToApplicationInRealtime)
                this.ApplySettingsToApplicationWithoutWriting();
            if (OnValueChanged != null)
                OnValueChanged(this);

        }

        /// <summary>
        /// Checked stores the on-value from the control's Tag; the realtime push is skipped when
        /// that value is null.
        /// </summary>
        private void cb_Checked(object sender, WPF.RoutedEventArgs e)
        {
            if (this.IgnoreUIEvents)
                return;
            WasModifiedByUser = true;
            WPF.Controls.Primitives.ToggleButton toggle = null;
            if (ConfigBase.ApplicationSettings.ShowNewSettingsPage)
                toggle = sender as WPF.Controls.Primitives.ToggleButton;
            else
                toggle = sender as WPF.Controls.CheckBox;
            if (toggle.IsChecked == null)
            {
                CurrentValue = null;
            }
            else
            {
                CurrentValue = (toggle.Tag as KeyValuePair<object, object>?).Value.Key;
                if (this.SettingsUpdateToApplicationInRealtime && CurrentValue != null)
                    this.ApplySettingsToApplicationWithoutWriting();      

            }
            if (OnValueChanged != null)
                OnValueChanged(this);

        }

        /// <summary>
        /// Reacts only when a click leaves a three-state control indeterminate; it then stores
        /// null, which ApplySetting writes as an absent element.
        /// </summary>
        private void cb_Click(object sender, WPF.RoutedEventArgs e)
        {
            if (this.IgnoreUIEvents)
                return;

            WPF.Controls.Primitives.ToggleButton toggle = null;
            if (ConfigBase.ApplicationSettings.ShowNewSettingsPage)
                toggle = sender as WPF.Controls.Primitives.ToggleButton;
            else
                toggle = sender as WPF.Controls.CheckBox;
            if (toggle.IsChecked == null)
            {

                WasModifiedByUser = true;
                CurrentValue = null;
                if (this.SettingsUpdateToApplicationInRealtime)
                    this.ApplySettingsToApplicationWithoutWriting();      
                
                if (OnValueChanged != null)
                    OnValueChanged(this);
            }

        }


        /// <summary>
        /// Unchecked stores the off-value from the Tag, pairing with cb_Checked.
        /// </summary>
        private void cb_Unchecked(object sender, WPF.RoutedEventArgs e)
        {
            if (this.IgnoreUIEvents)
                return;
            WasModifiedByUser = true;
            WPF.Controls.Primitives.ToggleButton toggle = null;
            if (ConfigBase.ApplicationSettings.ShowNewSettingsPage)
                toggle = sender as WPF.Controls.Primitives.ToggleButton;
            else
                toggle = sender as WPF.Controls.CheckBox;
            if (toggle.IsChecked == null)
            {
                CurrentValue = null;
            }
            else
            {
                CurrentValue = (toggle.Tag as KeyValuePair<object, object>?).Value.Value;
                if (this.SettingsUpdateToApplicationInRealtime && CurrentValue != null)
                    this.ApplySettingsToApplicationWithoutWriting();      
            }
            if (OnValueChanged != null)
                OnValueChanged(this);

        }


        /// <summary>
        /// The editor control created by the factories; null for settings built through the
        /// protected constructor until one is assigned.
        /// </summary>
        System.Windows.UIElement _WPFControl;
        public object ToolTipContent;
        public System.Windows.UIElement WpfControl
        {
            // Without a control, a new empty Label is returned on each read and not kept, so
            // changes to it are lost.
            get
            {
                if (IsDirectorySelector && _WPFControl == null)
                    SolverenMessageBox.Show("DEVELOPER: FromIOPathDirectory needs to create a TextBox or Button as _WPFControl to show the current directory, where you can click to create a System.Windows.Forms.FolderBrowserDialog, where you can chose the directiory");

                if (_WPFControl != null)
                    return _WPFControl;
                return new System.Windows.Controls.Label();
            }
            set { this._WPFControl = value; }
        }
        public bool IsDirectorySelector;
        /// <summary>
        /// Pending value from the last user edit; stays null until an edit or a cancel assigns it,
        /// and ApplySetting writes nothing for null.
        /// </summary>
        object _CurrentValue = null;
        public virtual object CurrentValue
        {
            get
            {
                return _CurrentValue;
            }
            set
            {
                _CurrentValue = value;
            }
        }
        /// <summary>
        /// When true, ApplySetting stops after the hook and leaves files and provider untouched.
        /// </summary>
        public bool DoNotApply = false;
        bool _WasModifiedByUser = false;
        public virtual bool WasModifiedByUser
        {
            get
            {
                return _WasModifiedByUser;
            }
            set
            {
                _WasModifiedByUser = value;
            }
        }
        /// <summary>
        /// Marks the setting for deletion from the user files: ApplySetting removes its elements,
        /// skips missing files and writes no new value.
        /// </summary>
        bool _MarkForRemovalFromUserSettings = false;
        public virtual bool MarkForRemovalFromUserSettings
        {
            get
            {
                return _MarkForRemovalFromUserSettings;
            }
            set
            {
                _MarkForRemovalFromUserSettings = value;
            }
        }
        /// <summary>
        /// When true, each edit is pushed straight into the provider without writing files, and
        /// CancelEventForSettings pushes the backup back.
        /// </summary>
        public bool SettingsUpdateToApplicationInRealtime = false;

        public string ExplainingText { get; set; }
        public string ExplainingURLOrOnlineHelpString { get; set; }

        /// <summary>
        /// Explicit type that takes precedence over the provider's; string is the fallback when
        /// neither gives one.
        /// </summary>
        public Type _ApplicationSettingTypeOverridden;
        public System.Type ApplicationSettingType
        {
            get
            {
                if (_ApplicationSettingTypeOverridden != null)
                    return _ApplicationSettingTypeOverridden;
                var ret = _ApplicationSettingsProvider.GetValueType(ApplicationSettingName);
                if (ret != null)
                    return ret;
                return typeof(string);
            }
            set
            {
                _ApplicationSettingTypeOverridden = value;
            }
        }



        /// <summary>
        /// Writes the pending value into every class-name/file pair and into the provider. The hook
        /// runs first and may skip everything or fix needRestart. Nothing is written unless the
        /// setting was modified or marked for removal and DoNotApply is false. Errors in one file
        /// throw at once with the setting name and file path, so later pairs are not processed.
        /// </summary>
        public virtual void ApplySetting(out bool needRestart)
        {
            needRestart = false;
            bool? out_need_restart = null;
            if (this.OnStoreUserSettingOnApply != null)
            {
                bool out_skip_any_further_operation = false;
                OnStoreUserSettingOnApply(this, MarkForRemovalFromUserSettings, WasModifiedByUser, DoNotApply, ref out_need_restart, ref out_skip_any_further_operation);
                if (out_skip_any_further_operation)
                    return;
                if (out_need_restart != null)
                    needRestart = (bool)out_need_restart;
            }

            if (!MarkForRemovalFromUserSettings && !WasModifiedByUser)
                return;
            if (DoNotApply)
                return;

            foreach (var kvp in ApplicationSettingsProviderClassNameAndFileName)
            {

                var applicationSettingsClassName = kvp.Key;
                var appSettingFileName = kvp.Value;

                // load
                // go through Setting
                // modify XML
                // save as
                try
                {
                    // A missing file is created from scratch, except when the setting is only
                    // being removed, in which case there is nothing to remove.
                    bool fileExists = true;
                    if (appSettingFileName == null || !File.Exists(appSettingFileName))
                    {
                        fileExists = false;
                        if (MarkForRemovalFromUserSettings)
                            continue;
                    }

                    var doc = new XmlDocument();

                    XmlElement rootElement = null;
                    if (fileExists)
                        using (var fs = File.OpenRead(appSettingFileName))
                        {
                            try
                            {
                                doc.Load(fs);
                            }
                            catch (Exception)
                            {
                                // An unreadable file is treated as an empty document and rebuilt
                                // below.
                                doc = new XmlDocument();
                            }
                        }
                    rootElement = doc.DocumentElement;
                    if (rootElement != null && rootElement.Name != applicationSettingsClassName)
                        rootElement = null; // root with wrong name, new will be created
                    // A file that is unreadable or has a foreign root element is deleted with all
                    // its other entries, and a fresh document replaces it.
                    if (rootElement == null && fileExists)
                    {
                        // delete for Markfordeletion or invalid root name
                        try
                        {
                            // Deleting the file counts as a change needing a restart, unless the
                            // hook gave an explicit answer.
                            needRestart = needRestart || this.SettingNeedsRestartAfterChange;
                            if (out_need_restart != null)
                                needRestart = (bool)out_need_restart;
                            File.Delete(appSettingFileName);
                            fileExists = false;
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    if (!fileExists)
                        rootElement = null;
                    if (rootElement == null)
                    {
                        // create new document
                        doc = new XmlDocument();
                        XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
                        doc.AppendChild(xmldecl);

                        rootElement = doc.CreateElement(applicationSettingsClassName);
                        doc.AppendChild(rootElement);
                    }

                    var nodes = rootElement.GetElementsByTagName(this.ApplicationSettingName);
                    // Walks backwards and removes every existing element with this setting's name,
                    // so duplicates left in the file disappear before at most one new element is
                    // added.
                    for (int i = nodes.Count - 1; i >= 0; i--)
                        try
                        {
                            rootElement.RemoveChild(nodes[i]);
                        }
                        catch (Exception ex)
                        {
                        }

                    bool invalidValue = false;
                    if (this.CurrentValue != null)
                    {
                        if (this.CurrentValue.GetType() == typeof(bool?))
                        {
                            if (((bool?)this.CurrentValue).HasValue == false)
                                invalidValue = true;
                        }
                        if (this.CurrentValue.GetType() == typeof(int?))
                        {
                            if (((int?)this.CurrentValue).HasValue == false)
                                invalidValue = true;
                        }
                        if (this.CurrentValue.GetType() == typeof(double?))
                        {
                            if (((double?)this.CurrentValue).HasValue == false)
                                invalidValue = true;
                        }
                    }
                    // A null value, or a setting marked for removal, leaves the element removed
                    // and the provider untouched.
                    if (!invalidValue && !MarkForRemovalFromUserSettings && this.CurrentValue != null)
                    {
                        XmlElement settingHolder = doc.CreateElement(ApplicationSettingName);
                        if (this.CurrentValue.GetType() == typeof(bool))
                        {
                            // Booleans are written as "1" and "0", which QueryUserConfigFile reads
                            // back through its integer branch.
                            settingHolder.InnerText = ((bool)this.CurrentValue) ? "1" : "0";
                        }
                        else if (this.CurrentValue.GetType() == typeof(bool?))
                        {
                            if (((bool?)this.CurrentValue).HasValue)
                                settingHolder.InnerText = ((bool)this.CurrentValue) ? "1" : "0";
                        }
                        else if (this.CurrentValue is IXmlConvertible && (this.CurrentValue as IXmlConvertible).IsConvertible)
                        {
                            var conv = this.CurrentValue as IXmlConvertible;
                            // Values that can turn themselves into XML either supply inner XML or
                            // write into the element directly; NotApplicable leaves the element
                            // empty.
                            switch (conv.WriteType)
                            {
                                case XmlConvertibleWriteType.WriteXml:
                                    settingHolder.InnerXml = conv.GetObjectAsXML();
                                    break;
                                case XmlConvertibleWriteType.WriteObject:
                                    conv.WriteObjectInNode(settingHolder);
                                    break;
                                case XmlConvertibleWriteType.NotApplicable:
                                default:
                                    break;

                            }

                        }
                        else
                        {
                            try
                            {
                                if (this.CurrentValue is IConvertible)
                                {
                                    // IConvertible values such as numbers are written in invariant
                                    // culture, so 1.5 becomes "1.5" in any locale; if that throws,
                                    // plain ToString is used. Values that are neither convertible
                                    // type leave the element empty.
                                    settingHolder.InnerText = (this.CurrentValue as IConvertible).ToString(NumberFormatInfo.InvariantInfo);
                                }
                            }

                            catch (Exception ex)
                            {
                                settingHolder.InnerText = this.CurrentValue.ToString();
                            }
                        }

                        rootElement.AppendChild(settingHolder);
                        try
                        {
                            // The new value also goes into the in-memory provider; failures are
                            // swallowed outside a debugger.
                            _ApplicationSettingsProvider.SetValue(ApplicationSettingName, CurrentValue);
                        }
                        catch (Exception ex)
                        {
                            if (Debugger.IsAttached)
                            {
                                throw new Exception("ApplySettingsFailed " + ex);
                            }
                        }
                    }
                    // The document is first written to a temporary file next to the target and
                    // only then moved over it, so a failed write leaves the previous file in
                    // place.
                    string tempFile = appSettingFileName + ".confNew";
                    try
                    {
                        if (!Directory.Exists(Path.GetDirectoryName(tempFile)))
                            Directory.CreateDirectory(Path.GetDirectoryName(tempFile));
                        try
                        {
                            if (File.Exists(tempFile))
                                File.Delete(tempFile);
                        }
                        catch (Exception)
                        {

                        }
                        using (var fs = File.OpenWrite(tempFile))
                        using (var w = XmlWriter.Create(fs, new XmlWriterSettings() { Indent = true }))
                        {
                            doc.WriteTo(w);
                            // Writing counts as a change needing a restart when
                            // SettingNeedsRestartAfterChange is set, unless the hook gave an
                            // explicit answer.
                            needRestart = needRestart || this.SettingNeedsRestartAfterChange;
                            if (out_need_restart != null)
                                needRestart = (bool)out_need_restart;
                        }

                        if (File.Exists(appSettingFileName)) // has been deleted before in some cases, e.g. if there is nothing to write here
                            File.Delete(appSettingFileName);
                        File.Move(tempFile, appSettingFileName);
                    }
                    finally
                    {
                        // A temporary file left over by a failed write or move is removed; failure
                        // to remove it is ignored.
                        try
                        {
                            if (File.Exists(tempFile))
                                File.Delete(tempFile);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Error writing Setting:" + ApplicationSettingName + " to " + appSettingFileName, ex);
                }
            }
        }
        /// <summary>
        /// Applies every setting in order and reports a restart if any of them needs one; flags
        /// false, true, false give true. A null list does nothing, and an exception from one
        /// setting stops the rest.
        /// </summary>
        public static void ApplySettings(IEnumerable<Setting> settings, out bool needRestart)
        {
            needRestart = false;
            if (settings == null)
                return;
            bool need_restart;
            foreach (var s in settings)
            {
                need_restart = false;
                s.ApplySetting(out need_restart);
                needRestart = needRestart || need_restart;
            }
        }
        /// <summary>
        /// Undoes unapplied edits: realtime settings get their backup value pushed into the default
        /// provider, and settings with listeners and a pending value get CurrentValue reset to the
        /// backup before OnValueChanged is raised, so dependent visibility follows. Settings never
        /// edited keep CurrentValue null and are not notified.
        /// </summary>
        public static void CancelEventForSettings(List<Setting> settings)
        {
            if (settings == null)
                return;
            foreach (var s in settings)
            {
                if (s.SettingsUpdateToApplicationInRealtime)
                    try
                    {
                        // Goes to the static default provider rather than the provider captured by
                        // the setting.
                        Setting.ApplicationSettingsDefault.SetValue(s.ApplicationSettingName, s.CurrentValueFromApplicationSettingsProviderBackup);
                    }
                    catch (Exception)
                    {
                        if (Debugger.IsAttached)
                        {
                            throw new Exception("ApplyApplicationSettings failed");
                        }
                    }
                if (s.CancelSendsOnValueChanged)
                {
                    // A null pending value means the setting was never edited, so no reset is
                    // needed.
                    if (s.OnValueChanged != null && s.CurrentValue != null)
                    {
                        s.CurrentValue = s.CurrentValueFromApplicationSettingsProviderBackup;
                        s.OnValueChanged(s);
                    }
                }
            }
        }
    }
}
