/*
 * Lays out a list of Setting objects as labelled rows in a WPF grid, optionally nested in group
 * boxes and expanders, and applies, cancels, resets, imports or exports them. SetUp stores the
 * list and save set and builds the rows through UpdateGridFromSettings and GenerateUIForSettings.
 * AppendOrReplaceSetting later splices rows in place, with FindLocalSettingsGridAndRowId and
 * MoveChildRows keeping every child's Grid.Row consistent as rows come and go. Apply writes
 * pending manual XML edits after checking them against a schema built from the settings names,
 * then saves the Setting objects. Import checks a chosen XML file against the same kind of schema,
 * strips unknown elements and writes it over the settings file, and a search filter,
 * scroll-to-result highlight and system information dialog complete the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using DentalConfigControl.AdvancedSettings;
using DentalConfig;
using DentalConfig.SolverenDentalApplicationRegisterer;
using DentalConfig.UI;
using DentalConfig.Utils;
using DentalGUIHelper;
using GalaSoft.MvvmLight;

namespace DentalConfigControl
{
	/// <summary>
	/// Interaction logic for ConfigControl.xaml
	/// </summary>
	public partial class ConfigControl : UserControl, IDisposable
	{
		#region Public properties. 

		/// <summary>
		/// Registered as a dependency property so the XAML can bind to the list. Only
		/// ConfigureAndShowApplicationRegisterer sets it, and it holds no view model at all in XP
		/// association mode.
		/// </summary>
		public static readonly DependencyProperty AppRegistererListProperty = DependencyProperty.Register("AppRegistererList", typeof(IList<ViewModelBase>), typeof(ConfigControl));

		/// <summary>
		/// Set to true only by ConfigureAndShowApplicationRegisterer in XP or forced-XP mode.
		/// bApply_Click reads it to decide whether the registerer control applies its associations.
		/// </summary>
		public static readonly DependencyProperty ShowXPFileAssociationsManagerProperty = DependencyProperty.Register("ShowXPFileAssociationsManager", typeof(bool), typeof(ConfigControl));

		/// <summary>
		/// Gets the settings the control has been set up with.
		/// </summary>
		/// <value>The settings.</value>
		public List<Setting> Settings { get { return _Settings; } }

		/// <summary>
		/// The settings handed to Setting.ApplySettings on apply. SetUp unions the whole list in,
		/// AppendOrReplaceSetting adds new settings and drops a replaced one, and being a set it
		/// holds each setting once even when added twice.
		/// </summary>
		public HashSet<Setting> SettingsToConsiderForSaving { get { return _SettingsToConsiderForSaving; } }

		/// <summary>
		/// Gets the extensions the control has been set up with for OEM Setting Variables. 
		/// </summary>
		/// <value>The extensions.</value>
		public List<string> Extensions
		{
			get
			{
				return _extensions;
			}
			private set
			{
				_extensions = value;
			}
		}

		/// <summary>
		/// A convenience method to determine whether application register settings is required at all. 
		/// </summary>
		/// <value><c>true</c> if application register settings are required; otherwise, <c>false</c>.</value>
		public bool AppRegisterSettingsRequired
		{
			get
			{
				// False until ConfigureAndShowApplicationRegisterer stores a list, because the
				// field starts as an empty list; that method rejects empty lists, so after it runs
				// this is true.
				return _extensions != null && _extensions.Count > 0;
			}
		}

		public IList<ViewModelBase> AppRegistererList
		{
			get { return (IList<ViewModelBase>)GetValue(AppRegistererListProperty); }
			private set { SetValue(AppRegistererListProperty, value); }
		}

		public bool ShowXPFileAssociationsManager
		{
			get { return (bool)GetValue(ShowXPFileAssociationsManagerProperty); }
			private set { SetValue(ShowXPFileAssociationsManagerProperty, value); }
		}

		/// <summary>
		/// Gets the Setting with the specified application setting name.
		/// </summary>
		public Setting this[string ApplicationSettingsName]
		{
			get
			{
				// Linear scan over the current list in order; the first setting whose name matches
				// by ordinal string equality wins, and null comes back when none matches or the
				// name differs only in case.
				foreach (Setting setting in _Settings)
				{
					// Make sure that we are properly case sensitive here:
					if (setting.ApplicationSettingName == ApplicationSettingsName)
						return setting;
				}
				return null;
			}
		}

		#endregion

		#region Public events. 

		// Make sure to prevent CS0067 warning if some events are not reasonably used.
#pragma warning disable 0067
		/// <summary>
		/// Occurs when the "Apply" button has been clicked. 
		/// Note that any normal GUI control given in the list of settings should automatically save/apply their settings when changed. 
		/// This event is meant to do other stuff. 
		/// </summary>
		public event SettingsAppliedHandler SettingsApplied;

		/// <summary>
		/// Occurs when the "Cancel" button has been clicked. 
		/// Typically, this means that the whole application needs to close, because any user changes to the settings can no longer be taken for granted.
		/// </summary>
		public event SettingsEditCanceledHandler SettingsEditCanceled;

		/// <summary>
		/// Raised by OnManualSettingsApplied from bApply_Click once the manual XML edits have been
		/// confirmed and written, before the Setting objects are saved.
		/// </summary>
		public event ManualSettingsAppliedHandler ManualSettingsApplied;

#pragma warning restore 0067

		#endregion

		#region Private variables. 

		// Hold a copy of all settings name so we can add any non-important variable setting in settings later.
		private HashSet<string> applicationSettingsName = new HashSet<string>();

		/// <summary>
		/// Root element name used by XsdMarkup when no configuration is passed in. While empty, the
		/// schema falls back to the short type name of ApplicationSettingsDefault; ImportSettings
		/// sets it from the configuration it picks.
		/// </summary>
		private string xmlRootName = string.Empty;

		// This 'xmlSequenceString' string is used for detecting tampered elements.
		private string xmlSequenceString = string.Empty;

		/// <summary>
		/// SetUp replaces this with the caller's own list object, so the additions and removals
		/// made by AppendOrReplaceSetting change that caller's list as well.
		/// </summary>
		private List<Setting> _Settings = new List<Setting>();

		private HashSet<Setting> _SettingsToConsiderForSaving = new HashSet<Setting>();

		private List<string> _extensions = new List<string>();

		/// <summary>
		/// One entry per XML file shown in the manual editor, each holding the text as loaded and
		/// the text as edited. Apply, draft-save and discard all walk this list.
		/// </summary>
		private List<XmlSettingsConfiguration> manualEditorSettings = new List<XmlSettingsConfiguration>();

		/// <summary>
		/// Keyed by GroupBoxName; the empty-string key holds the single shared box that the new
		/// settings page uses for grouped settings without a box name. Cleared on each full
		/// rebuild.
		/// </summary>
		private Dictionary<string, GroupBox> _groupBoxes = new Dictionary<string, GroupBox>();

		/// <summary>
		/// Keyed by ExpanderName so every setting with the same name lands in one expander; cleared
		/// on each full rebuild.
		/// </summary>
		private Dictionary<string, Expander> _expandersBoxes = new Dictionary<string, Expander>();

		/// <summary>
		/// The grid that holds each shown setting's row: the top grid or the inner grid of a group
		/// box or expander. FindLocalSettingsGridAndRowId reads it to find the row to remove or to
		/// insert at.
		/// </summary>
		private Dictionary<Setting, Grid> _localSettingsGrids = new Dictionary<Setting, Grid>();

		/// <summary>
		/// Header labels made for SpecialSettingHeader, kept per setting so that removing the
		/// setting also removes its header row.
		/// </summary>
		private Dictionary<Setting, List<UIElement>> _otherUIElementsForSettingThatShouldBeRemovedWithSetting = new Dictionary<Setting, List<UIElement>>();

		/// <summary>
		/// True only while the click handler awaits a running generator, so a second click during
		/// the wait returns at once instead of starting a second await.
		/// </summary>
		private bool _systemInformationButton_Click_AwaitRunning;

		public string _SystemInformationStringToShow;

		/// <summary>
		/// Set through the SystemInformationStringGenerator property, whose setter attaches the
		/// continuation that fills the text when the task ends.
		/// </summary>
		private Task<string> _SystemInformationStringGenerator;

		public ManualSettingsEditor manualSettingsEditor;

		/// <summary>
		/// Set by any text change in the manual editor and cleared by a successful draft save, a
		/// discard or a fresh editor initialisation. bApply_Click uses it to decide whether the
		/// manual XML must be checked and written.
		/// </summary>
		public bool xmlTextEditorContentChanged = false;

		#endregion

		#region Public constructors.

		/// <summary>
		/// Initializes a new instance of the <see cref="ConfigControl"/> class.
		/// </summary>
		public ConfigControl()
		{
			// Must run first, because settingsScrollViewer and bCancel below are elements created
			// by the XAML.
			InitializeComponent();

			// The classic page is 500 wide. The new page is 592 wide with a 600 high scroll area,
			// raised to 680 when the OS major version is 10 or above.
			if (!ConfigBase.ApplicationSettings.ShowNewSettingsPage)
				this.Width = 500;
			else
			{
				this.Width = 592;
				settingsScrollViewer.MaxHeight = 600;
				settingsScrollViewer.Height = 600;
				if (Environment.OSVersion.Version.Major >= 10)
				{
					settingsScrollViewer.MaxHeight = 680;
					settingsScrollViewer.Height = 680;
				}
			}

			// The cancel caption comes from the translation table rather than the XAML.
			bCancel.Content = ConfigBase.Translation["Cancel"];
		}
		#endregion

		#region Public functions.

		/// <summary>
		/// Detaches one setting's row from whatever grid holds it by asking
		/// FindLocalSettingsGridAndRowId to remove it; a null setting, or one without a WPF
		/// control, does nothing.
		/// </summary>
		private bool RemoveThisSettingFromVisualDisplayTree(Setting setting)
		{
			if (setting == null)
				return false;

			if (setting.WpfControl != null)
			{
				Grid grid;
				int? rowId;
				return FindLocalSettingsGridAndRowId(setting, out grid, out rowId, true);
			}

			return false;
		}

		/// <summary>
		/// Updates the grid setting controls layout from supplied settings.
		/// </summary>
		public void UpdateGridFromSettings()
		{
			// A control inside a wrapper grid (new page) or a group box's or expander's grid is not
			// detached by clearing the top grid. A WPF element can have only one visual parent, so
			// the controls are pulled out first to be placed again.
			if (_Settings != null)
			{
				// This walk has to happen before the maps below are cleared, because the removal
				// looks each setting up in _localSettingsGrids to find its wrapper row.
				foreach (var setting in _Settings)
				{
					RemoveThisSettingFromVisualDisplayTree(setting);
				}
			}

			// With every control detached, the per-build lookups are emptied so the rebuild starts
			// with no group boxes, expanders, grids or header labels on record.
			_groupBoxes.Clear();
			_expandersBoxes.Clear();
			_localSettingsGrids.Clear();
			_otherUIElementsForSettingThatShouldBeRemovedWithSetting.Clear();

			// Drops the remaining containers, wrapper grids and labels and all row definitions, so
			// GenerateUIForSettings starts again at row 0.
			settingsGrid.Children.Clear();

			settingsGrid.Margin = new Thickness(8);

			settingsGrid.RowDefinitions.Clear();

			//If user specify an empty settings list, it crashes. 
			if (_Settings == null)
				return;

			// On the classic page the system information button takes the first row.
			// CreateSpecialDedicatedButtonInSettingsMenu adds its row definition, so the settings
			// start at row 1.
			if (!string.IsNullOrEmpty(SystemInformationStringToShow) && !ConfigBase.ApplicationSettings.ShowNewSettingsPage)
			{
				CreateSystemInformationButton(settingsGrid, false);
			}

			GenerateUIForSettings(_Settings);
		}

		/// <summary>
		/// Builds the rows for a list of settings. Without insertAtRow every setting is appended
		/// below the existing rows; with it, settings go in at that row of the given grid (the top
		/// grid when none is given), and rows below are pushed down. With insertIntoInternalList
		/// the settings are also added to _Settings.
		/// </summary>
		private void GenerateUIForSettings(List<Setting> settings, int? insertAtRow = null, bool insertIntoInternalList = false, Grid insertAtRowCorrespondsToThisGrid = null)
		{
			if (settings == null)
				return;

			// curRow is the next free row of the top-level grid and defaults to appending after
			// the rows already there.
			int curRow = settingsGrid.RowDefinitions.Count;
			if (insertAtRow != null && insertAtRowCorrespondsToThisGrid == null)
				insertAtRowCorrespondsToThisGrid = this.settingsGrid;

			// Only an insert aimed at the top grid moves curRow; an insert into a nested grid
			// still appends any new top-level containers.
			if (insertAtRow != null && insertAtRowCorrespondsToThisGrid == this.settingsGrid)
				curRow = (int)insertAtRow;

			for (int i = 0; i < settings.Count; i++)
			{
				var setting = settings[i];
				// AppendOrReplaceSetting passes true. SetUp's list already is _Settings, so a full
				// rebuild must not add the settings again.
				if (insertIntoInternalList)
				{
					if (_Settings == null)
						_Settings = new List<Setting>();

					_Settings.Add(setting);
				}

				// An invisible setting gets no row and no entry in _localSettingsGrids, though it
				// is still added to _Settings when requested.
				if (setting.Visible)
				{
					// Only an explicit false disables the control; a true value leaves the
					// control's own IsEnabled as it is.
					if (setting.IsEnabled == false)
						setting.WpfControl.IsEnabled = false;

					Label label = new Label();
					TextBlock settingGeneralTextBlock = new TextBlock();
					settingGeneralTextBlock.TextWrapping = TextWrapping.Wrap;
					// The label carries its setting in Tag so the right-click handler can toggle
					// that setting's removal mark.
					label.Tag = setting;
					settingGeneralTextBlock.Text = ConfigBase.Translation[setting.DisplayName];
					settingGeneralTextBlock.FontWeight = setting.SettingFontWeight;

					label.Content = settingGeneralTextBlock;
					label.VerticalAlignment = setting.DescriptionlabelVerticalAlignment;
					label.VerticalContentAlignment = VerticalAlignment.Center;
					label.Margin = setting.Margin;

					var actualGrid = settingsGrid;
					HeaderedContentControl createdVisualParent = null;

					// The condition reduces to "GroupBoxName or GroupName is set"; settings with
					// neither stay in the top grid unless an expander takes them.
					if (!string.IsNullOrEmpty(setting.GroupBoxName) || (!string.IsNullOrEmpty(setting.GroupName) && string.IsNullOrEmpty(setting.GroupBoxName)))
					{
						GroupBox groupBox = null;
						// On the new page a grouped setting without a box name joins the one
						// shared box under the empty key, unless its DisplayName is empty or
						// contains the translated network copying text, in which case it stays in
						// the top grid.
						if (!string.IsNullOrEmpty(setting.GroupName) && string.IsNullOrEmpty(setting.GroupBoxName) && ConfigBase.ApplicationSettings.ShowNewSettingsPage && !string.IsNullOrEmpty(setting.DisplayName) && !setting.DisplayName.Contains(ConfigBase.Translation["NetworkCopyingSettings"]))
						{
							// The first such setting creates the box and marks it as newly created
							// so it gets a top-level row; later ones reuse the inner grid of the
							// existing box.
							if (_groupBoxes.TryGetValue(string.Empty, out groupBox) == false)
							{
								groupBox = new GroupBox();
								_groupBoxes[string.Empty] = groupBox;
								createdVisualParent = groupBox;
							}
							else
							{
								actualGrid = groupBox.Content as Grid;
							}
						}
						else if (!string.IsNullOrEmpty(setting.GroupBoxName) && _groupBoxes.TryGetValue(setting.GroupBoxName, out groupBox) == false)
						{
							groupBox = new GroupBox();
							_groupBoxes[setting.GroupBoxName] = groupBox;
							createdVisualParent = groupBox;
						}
						else if (groupBox != null)
						{
							actualGrid = groupBox.Content as Grid;
						}
					}

					// The expander is checked after the group box, so a setting naming both is
					// placed in the expander's grid.
					if (!string.IsNullOrEmpty(setting.ExpanderName))
					{
						Expander expander = null;
						if (_expandersBoxes.TryGetValue(setting.ExpanderName, out expander) == false)
						{
							expander = new Expander();
							_expandersBoxes[setting.ExpanderName] = expander;
							createdVisualParent = expander;
						}
						else
						{
							actualGrid = expander.Content as Grid;
						}
					}

					// A new container gets an inner grid that copies the top grid's column widths
					// so labels and controls line up with the top-level rows; the container spans
					// both columns in one auto-height top row.
					if (createdVisualParent != null)
					{
						var panel = new Grid();
						foreach (var item in settingsGrid.ColumnDefinitions)
						{
							panel.ColumnDefinitions.Add(new ColumnDefinition() { Width = item.Width });
						}

						if (ConfigBase.ApplicationSettings.ShowNewSettingsPage)
						{
							createdVisualParent.Margin = new Thickness(0, 0, 0, 12);
						}

						// On the new page a group box gets a header only when both GroupName and
						// GroupBoxName are set, keyed by the box name. Every other new container
						// takes its header from the "Settings.Header" key plus ExpanderName.
						if (ConfigBase.ApplicationSettings.ShowNewSettingsPage && createdVisualParent is GroupBox)
						{
							if (!string.IsNullOrEmpty(setting.GroupName) && !string.IsNullOrEmpty(setting.GroupBoxName))
							{
								createdVisualParent.Header = ConfigBase.Translation["Settings.Header" + setting.GroupBoxName];
							}
						}
						else
						{
							createdVisualParent.Header = ConfigBase.Translation["Settings.Header" + setting.ExpanderName];
						}

						createdVisualParent.Content = panel;
						actualGrid = panel;

						// When inserting, the top-level children from curRow down move one row
						// lower before the container takes curRow.
						if (insertAtRow != null)
							MoveChildRows(settingsGrid, curRow, 1);
						this.settingsGrid.Children.Add(createdVisualParent);
						Grid.SetColumn(createdVisualParent, 0);
						Grid.SetRow(createdVisualParent, curRow);
						Grid.SetColumnSpan(createdVisualParent, 2);

						var rowDef = new RowDefinition();
						rowDef.Height = GridLength.Auto;
						settingsGrid.RowDefinitions.Add(rowDef);
					}

					// Recorded so a later replace or rebuild can find this setting's row in the
					// right grid.
					_localSettingsGrids[setting] = actualGrid;

					// In the top grid the setting uses curRow; in a nested grid it is appended
					// after the rows that grid already has.
					int newCurRow = actualGrid == settingsGrid ? curRow : actualGrid.RowDefinitions.Count;
					// A replacement inside a nested grid uses the freed row, and insertAtRow moves
					// one row on so the next setting of the list goes below this one. For example,
					// a replaced row 3 puts the first new setting at 3 and the second at 4.
					if (insertAtRow != null && insertAtRowCorrespondsToThisGrid != settingsGrid && insertAtRowCorrespondsToThisGrid == actualGrid)
					{
						newCurRow = (int)insertAtRow;
						insertAtRow = newCurRow + 1;
					}

					// An insert moves the rows from newCurRow on down by the header's and the
					// setting's rows, so the settings below stay below.
					if (insertAtRow != null)
						MoveChildRows(actualGrid, newCurRow, string.IsNullOrEmpty(setting.SpecialSettingHeader) ? 1 : 2);

					// The header takes its own row above the setting's row: newCurRow is advanced
					// past it, and the top-grid counter too when the header sits in the top grid.
					if (!string.IsNullOrEmpty(setting.SpecialSettingHeader))
					{
						var settingHeaderLabel = new TextBlock();
						settingHeaderLabel.Text = ConfigBase.Translation[setting.SpecialSettingHeader];
						settingHeaderLabel.FontWeight = System.Windows.FontWeights.Bold;
						settingHeaderLabel.VerticalAlignment = VerticalAlignment.Center;
						settingHeaderLabel.HorizontalAlignment = HorizontalAlignment.Left;

						actualGrid.Children.Add(settingHeaderLabel);
						Grid.SetColumn(settingHeaderLabel, 0);
						Grid.SetRow(settingHeaderLabel, newCurRow);
						Grid.SetColumnSpan(settingHeaderLabel, 2);

						var rowDef = new RowDefinition();
						rowDef.Height = GridLength.Auto;

						// Inserting only works within the existing rows; an insert at the end,
						// such as replacing the last setting, falls back to Add.
						if (insertAtRow != null && newCurRow >= 0 && newCurRow < actualGrid.RowDefinitions.Count)
							actualGrid.RowDefinitions.Insert(newCurRow, rowDef);
						else
							actualGrid.RowDefinitions.Add(rowDef);

						// Recorded so FindLocalSettingsGridAndRowId removes this header row
						// together with the setting.
						if (_otherUIElementsForSettingThatShouldBeRemovedWithSetting.ContainsKey(setting) == false)
							_otherUIElementsForSettingThatShouldBeRemovedWithSetting[setting] = new List<UIElement>();

						_otherUIElementsForSettingThatShouldBeRemovedWithSetting[setting].Add(settingHeaderLabel);

						newCurRow++;
						if (actualGrid == settingsGrid)
							curRow++;
						if (insertAtRow != null && insertAtRowCorrespondsToThisGrid != settingsGrid && insertAtRowCorrespondsToThisGrid == actualGrid)
						{
							insertAtRow = newCurRow + 1;
						}
					}

					// The search highlight frame starts at opacity 0 and is only faded in by
					// PlayHighlightBorderSearchResultAnimation. Its name drops the dots of
					// ApplicationSettingName, so "A.B" gives "AB_Border", and the lookup there
					// builds the same name.
					Border highLightBorderSearchResult = null;

					// Read once and used for both the wrapper margins and the link button margin
					// below.
					var helperBackgroundBoolean = ConfigBase.ApplicationSettings.SettingsMenuShowHelperBackgroundOnToggleSwitch;

					if (ConfigBase.ApplicationSettings.ShowNewSettingsPage && !string.IsNullOrEmpty(setting.ApplicationSettingName))
					{
						highLightBorderSearchResult = new Border();
						highLightBorderSearchResult.BorderThickness = new Thickness(2);
						highLightBorderSearchResult.BorderBrush = TryFindResource("BrandBrush2") as SolidColorBrush;
						highLightBorderSearchResult.Margin = new Thickness(-4);
						highLightBorderSearchResult.Name = setting.ApplicationSettingName.Replace(".", string.Empty) + "_Border";
						highLightBorderSearchResult.Opacity = 0.0;
						highLightBorderSearchResult.CornerRadius = new CornerRadius(2);
					}

					// Ordinary controls get their label in column 0 and the control in column 1.
					// Toggle buttons and INoLabelSetting controls are handled in the else branch,
					// where the label sits inside the toggle or is not placed at all.
					if ((setting.WpfControl is ToggleButton) == false && setting.WpfControl is INoLabelSetting == false)
					{
						// Handle dependency visibility of text of a control/setting if the setting has that specified. Wrap in equality operator since the OEM may assign a Set('OtherSetting')
						// after having assigned a OEM generated UIElement that he may have overtaken from a different setting:
						if (setting.VisibilityIsDependendOnCheckedState != null)
						{
							var settingThatControlsVisibility = setting.VisibilityIsDependendOnCheckedState;
							// The label starts with the control's current visibility and is then
							// kept in step by the handler.
							label.Visibility = setting.WpfControl.Visibility;
							ToggleButton checkVisibility = null;
							if (ConfigBase.ApplicationSettings.ShowNewSettingsPage)
								checkVisibility = settingThatControlsVisibility.WpfControl as ToggleButton;
							else
								checkVisibility = settingThatControlsVisibility.WpfControl as CheckBox;

							if (checkVisibility != null)
							{
								// The label shows when IsChecked XOR the inverted flag is true:
								// checked and not inverted shows, checked and inverted hides. A
								// null IsChecked becomes the opposite of the inverted flag, so
								// that case always shows.
								settingThatControlsVisibility.OnValueChanged += (s3) =>
								{
									// Be sure this is still the relevant/current setting that controls visibility of this setting. 
									if (settingThatControlsVisibility == s3)
										label.Visibility = (checkVisibility.IsChecked ?? !setting.VisibilityIsDependentOnSettingIsInverted) ^ setting.VisibilityIsDependentOnSettingIsInverted ? Visibility.Visible : Visibility.Collapsed;
								};
							}
						}

						// Handle dependency visibility of text of a control.
						if (setting.VisibilityIsDependentOnSetting != null)
						{
							// Here the label simply mirrors the control's visibility, both now and
							// on every later IsVisibleChanged.
							label.Visibility = setting.WpfControl.Visibility;
							setting.WpfControl.IsVisibleChanged += delegate (object sender, DependencyPropertyChangedEventArgs e)
							{
								label.Visibility = setting.WpfControl.Visibility;
							};
						}

						// Does nothing when the setting has no tooltip content.
						SetToolTipToFrameworkElement(label, setting.ToolTipContent);

						// The classic page places the label and control straight into the target
						// grid, sharing the row newCurRow.
						if (!ConfigBase.ApplicationSettings.ShowNewSettingsPage)
						{
							actualGrid.Children.Add(label);
							Grid.SetColumn(label, 0);
							Grid.SetRow(label, newCurRow);
							actualGrid.Children.Add(setting.WpfControl);
							Grid.SetColumn(setting.WpfControl, 1);
							Grid.SetRow(setting.WpfControl, newCurRow);
						}
						else
						{
							// The new page wraps the label and control in a one-row grid of their
							// own, and only the wrapper gets a row in the target grid.
							// FindLocalSettingsGridAndRowId later walks up from the control to
							// reach this wrapper.
							Grid grid = new Grid();

							grid.Margin = setting is SettingUIElement ? new Thickness(0, 2, 0, 2) : new Thickness(0, 4, 0, 4);
							grid.ColumnDefinitions.Add(new ColumnDefinition());

							ColumnDefinition column = new ColumnDefinition();
							// The first column keeps its default of one star, so the label gets
							// two thirds of the width and the control one third.
							column.Width = new GridLength(0.5, GridUnitType.Star);

							grid.ColumnDefinitions.Add(column);

							Grid.SetColumn(label, 0);
							Grid.SetRow(label, 0);

							// A SettingUIElement, such as a separator or sub-header, starts in
							// column 0 and spans both columns, with a thinner vertical margin.
							Grid.SetColumn(setting.WpfControl, setting is SettingUIElement ? 0 : 1);
							Grid.SetRow(setting.WpfControl, 0);

							Grid.SetColumnSpan(setting.WpfControl, setting is SettingUIElement ? 2 : 1);

							Grid.SetColumnSpan(grid, 2);

							Grid.SetColumn(grid, 0);
							Grid.SetRow(grid, newCurRow);

							grid.Children.Add(label);
							grid.Children.Add(setting.WpfControl);

							if (highLightBorderSearchResult != null)
							{
								grid.Children.Add(highLightBorderSearchResult);
								Grid.SetColumnSpan(highLightBorderSearchResult, 2);
							}

							actualGrid.Children.Add(grid);
						}

						// The control gets the same tooltip as the label; with no tooltip content
						// the control's own tooltip stays as it was.
						if (setting.WpfControl is FrameworkElement elem)
						{
							elem.VerticalAlignment = VerticalAlignment.Center;

							// Overwrite framework element tooltip with label tooltip value if provided. 
							SetToolTipToFrameworkElement(elem, setting.ToolTipContent);
						}
					}
					else
					{
						// Right alignment applies to the label wherever it ends up; for a toggle
						// button it becomes the toggle's content.
						label.HorizontalAlignment = HorizontalAlignment.Right;

						label.HorizontalContentAlignment = HorizontalAlignment.Right;

						// An INoLabelSetting control that is not a toggle button gets no label in
						// the tree; the label is still built and wired but never shown.
						var settingToggleButton = setting.WpfControl as ToggleButton;
						if (settingToggleButton != null)
						{
							//We need it to set the label inside the togglebutton, instead of separated row:
							settingToggleButton.Content = label;
						}

						SetToolTipToFrameworkElement(setting.WpfControl, setting.ToolTipContent);

						// Without the label column the control spans both columns of its row.
						if (!ConfigBase.ApplicationSettings.ShowNewSettingsPage)
						{
							actualGrid.Children.Add(setting.WpfControl);
							Grid.SetColumn(setting.WpfControl, 0);
							Grid.SetRow(setting.WpfControl, newCurRow);
							Grid.SetColumnSpan(setting.WpfControl, 2);
						}
						else
						{
							Grid grid = new Grid();
							grid.Margin = new Thickness(0, 4, 0, 4);
							grid.ColumnDefinitions.Add(new ColumnDefinition());
							grid.ColumnDefinitions.Add(new ColumnDefinition());

							Grid.SetColumn(setting.WpfControl, 0);
							Grid.SetRow(setting.WpfControl, 0);

							Grid.SetColumnSpan(setting.WpfControl, 2);
							Grid.SetColumnSpan(grid, 2);
							if (highLightBorderSearchResult != null)
								Grid.SetColumnSpan(highLightBorderSearchResult, 2);

							// With the helper background the wrapper reaches 8 past each side,
							// toggles get 8 of vertical padding, and SettingNoLabelButton controls
							// get no margin.
							if (helperBackgroundBoolean)
							{
								grid.Margin = new Thickness(-8, 0, -8, 0);

								if (setting.WpfControl is ToggleButton toggleButton)
								{
									toggleButton.Padding = new Thickness(0, 8, 0, 8);
								}
								else if (setting.WpfControl is SettingNoLabelButton)
								{
									grid.Margin = new Thickness(0, 0, 0, 0);
								}
							}

							Grid.SetColumn(grid, 0);
							Grid.SetRow(grid, newCurRow);

							grid.Children.Add(setting.WpfControl);
							if (highLightBorderSearchResult != null)
								grid.Children.Add(highLightBorderSearchResult);

							// Fix spacing issue of NetworkCopyingSettings.
							if (setting.DisplayName.Contains(ConfigBase.Translation["NetworkCopyingSettings"]))
							{
								// The name lets ScrollToSelectedSettings find this wrapper among
								// the top grid's children, since it sits outside any group box.
								grid.Name = "NetworkCopyingSettings";
								if (highLightBorderSearchResult != null)
									highLightBorderSearchResult.Margin = new Thickness(-4, 0, -4, 0);
								grid.Margin = new Thickness(0, 0, 0, 12);
							}

							// Explaining text adds a second wrapper row. The link-style button is
							// placed there only when a URL or help string is also set; without one
							// the row stays empty.
							if (!string.IsNullOrWhiteSpace(setting.ExplainingText))
							{
								grid.RowDefinitions.Add(new RowDefinition());
								grid.RowDefinitions.Add(new RowDefinition());

								Button actionButton = new Button();
								actionButton.Content = ConfigBase.Translation[setting.ExplainingText];
								actionButton.SetResourceReference(Button.StyleProperty, "LinkButton");
								actionButton.HorizontalAlignment = HorizontalAlignment.Left;

								if (!string.IsNullOrWhiteSpace(setting.ExplainingURLOrOnlineHelpString))
								{
									// The click opens online help for the setting's URL or help
									// string.
									actionButton.Click += (x, o) => OnlineHelpButton.OpenHelpForURLTranslation(setting.ExplainingURLOrOnlineHelpString);

									Grid.SetRow(actionButton, 1);
									Grid.SetColumnSpan(actionButton, 2);
									Grid.SetColumnSpan(grid, 2);

									grid.Children.Add(actionButton);

									if (helperBackgroundBoolean)
									{
										actionButton.Margin = new Thickness(8, 0, 8, 0);
									}
								}
							}
							actualGrid.Children.Add(grid);
						}
					}

					// A right click toggles the setting's mark for removal from the user settings
					// file; see l_MouseRightButtonDown.
					label.MouseRightButtonDown += new MouseButtonEventHandler(l_MouseRightButtonDown);

					var settingRowDef = new RowDefinition();
					settingRowDef.Height = GridLength.Auto;

					// Same insert-or-append rule as for the header row, so the new row definition
					// lines up with the children that were pushed down.
					if (insertAtRow != null && newCurRow >= 0 && newCurRow < actualGrid.RowDefinitions.Count)
						actualGrid.RowDefinitions.Insert(newCurRow, settingRowDef);
					else
						actualGrid.RowDefinitions.Add(settingRowDef);

					// Moves the nested-grid insert point past this setting so the next setting of
					// the list follows it.
					if (insertAtRow != null && insertAtRowCorrespondsToThisGrid != settingsGrid && insertAtRowCorrespondsToThisGrid == actualGrid)
					{
						insertAtRow = newCurRow + 1;
					}

					// A setting in an existing container uses that container's rows, so the
					// top-level counter only moves when the setting itself or a new container took
					// a top-level row.
					if (actualGrid == settingsGrid || createdVisualParent != null)
						curRow++;
				}
			}

			// Runs the visual tree configurator over the whole grid after each build.
			VisualTreeConfigurator.Walk(settingsGrid);
		}

		/// <summary>
		/// Returns the first setting whose name matches by ordinal equality, or null for a blank
		/// name, a null list or no match.
		/// </summary>
		public Setting FindSettingByApplicationSettingName(string applicationSettingName)
		{
			if (_Settings == null || string.IsNullOrWhiteSpace(applicationSettingName))
				return null;

			return _Settings.FirstOrDefault(s => s.ApplicationSettingName == applicationSettingName);
		}

		/// <summary>
		/// Finds the grid and row a setting occupies and hands them back through the out
		/// parameters. With removeTheUIOfTheGivenSetting it also deletes every element in that row
		/// and the row itself, moves the rows below up, and removes the setting's header rows,
		/// adjusting rowId so it still points at the freed position.
		/// </summary>
		private bool FindLocalSettingsGridAndRowId(Setting s, out Grid grid, out int? rowId, bool removeTheUIOfTheGivenSetting)
		{
			grid = null;
			rowId = null;

			if (s.WpfControl != null)
			{
				Grid localSettingsGridNamed;
				if (_localSettingsGrids.TryGetValue(s, out localSettingsGridNamed) && localSettingsGridNamed != null)
				{
					grid = localSettingsGridNamed;
					// This is the control's own row. The loop then climbs the visual tree to the
					// ancestor that is a direct child of the recorded grid, which on the new page
					// is the wrapper grid.
					rowId = Grid.GetRow(s.WpfControl);

					UIElement parent = s.WpfControl;
					while (parent != null)
					{
						if (grid.Children.Contains(parent))
						{
							rowId = Grid.GetRow(parent);
							break;
						}

						parent = VisualTreeHelper.GetParent(parent) as UIElement;
					}

					if (removeTheUIOfTheGivenSetting)
					{
						// The map entry goes with the UI, so a later lookup for this setting falls
						// back to the visual parent.
						_localSettingsGrids.Remove(s);
					}
				}

				// Fallback for settings that are not in the map, such as invisible ones: their
				// nearest Grid ancestor and the control's row in it.
				var parentGridOfSetting = s.WpfControl.GetVisualParent<Grid>();
				if (grid == null)
				{
					grid = parentGridOfSetting;
					if (grid != null)
					{
						rowId = Grid.GetRow(s.WpfControl);
					}
				}

				if (removeTheUIOfTheGivenSetting)
				{
					// Removes every child sharing that row, such as the label and control on the
					// classic page or the whole wrapper on the new page.
					if (grid != null && rowId >= 0 && grid.RowDefinitions.Count > 0)
					{
						List<UIElement> removeTheseChildUIElements = new List<UIElement>();
						foreach (var child in grid.Children)
						{
							var childAsUIElement = child as UIElement;
							if (Grid.GetRow(childAsUIElement) == rowId)
							{
								removeTheseChildUIElements.Add(childAsUIElement);
							}
						}

						foreach (var child in removeTheseChildUIElements)
						{
							grid.Children.Remove(child);
						}

						// The children below then move up one. For example, removing row 2 of five
						// moves the children at rows 3 and 4 to 2 and 3.
						if (grid.RowDefinitions.Count > rowId)
						{
							grid.RowDefinitions.RemoveAt((int)rowId);
							MoveChildRows(grid, (int)rowId + 1, -1);
						}
					}

					if (parentGridOfSetting != null)
					{
						// Also detaches the control from its own nearest grid, since an element
						// can have only one visual parent and may be placed again later.
						parentGridOfSetting.Children.Remove(s.WpfControl);
					}

					List<UIElement> otherElements = null;
					if (_otherUIElementsForSettingThatShouldBeRemovedWithSetting.TryGetValue(s, out otherElements))
					{
						foreach (var otherUIElement in otherElements)
						{
							var localSettingsGridOtherUIElement = otherUIElement.GetVisualParent<Grid>();
							if (localSettingsGridOtherUIElement != null)
							{
								int rowIdOtherUiElement = Grid.GetRow(otherUIElement);
								if (rowIdOtherUiElement >= 0)
								{
									// The header sat above the setting in the same grid. Once the
									// header row is gone, the freed setting row has moved up, so
									// rowId is lowered by one. For example, a header at 2 and a
									// setting at 3 leave rowId at 2.
									if (rowId != null && localSettingsGridOtherUIElement == grid && rowIdOtherUiElement < rowId)
									{
										rowId = rowId.Value - 1;
									}

									List<UIElement> removeTheseChildUIElements = new List<UIElement>();
									foreach (var child in localSettingsGridOtherUIElement.Children)
									{
										var childAsUIElement = child as UIElement;
										if (Grid.GetRow(childAsUIElement) == rowIdOtherUiElement)
										{
											removeTheseChildUIElements.Add(childAsUIElement);
										}
									}

									foreach (var child in removeTheseChildUIElements)
									{
										localSettingsGridOtherUIElement.Children.Remove(child);
									}

									// The header's row definition goes too, and the rows below it
									// move up one.
									localSettingsGridOtherUIElement.RowDefinitions.RemoveAt(rowIdOtherUiElement);
									MoveChildRows(localSettingsGridOtherUIElement, rowIdOtherUiElement + 1, -1);
								}
							}
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Moves each child of the grid in row fromRow or below by offset rows. Inserting or
		/// removing a RowDefinition leaves the children's Grid.Row as it is, so this moves the rows
		/// below with it.
		/// </summary>
		private static void MoveChildRows(Grid grid, int fromRow, int offset)
		{
			foreach (UIElement child in grid.Children)
			{
				if (Grid.GetRow(child) >= fromRow)
					Grid.SetRow(child, Grid.GetRow(child) + offset);
			}
		}

		/// <summary>
		/// Adds settings to the page, to _Settings and to the save set. With replacesSettingName,
		/// the named setting's row is removed first, and the new settings go into that grid at that
		/// row. An unknown name appends instead. The replaced setting leaves _Settings and the save
		/// set.
		/// </summary>
		public void AppendOrReplaceSetting(List<Setting> settings, string replacesSettingName = null)
		{
			// A null or empty list does nothing, and in that case a named setting is not removed
			// either.
			if (settings == null || settings.Count == 0)
				return;

			int? insertAtRow = null;
			Grid insertAtRowCorrespondingToThisGrid = null;
			if (!string.IsNullOrWhiteSpace(replacesSettingName))
			{
				var settingToReplace = FindSettingByApplicationSettingName(replacesSettingName);
				if (settingToReplace != null)
				{
					// The old row is removed before the new UI is built, so the returned grid and
					// row are the free slot the new settings go into. An unknown name leaves both
					// null and the settings are appended.
					FindLocalSettingsGridAndRowId(settingToReplace, out insertAtRowCorrespondingToThisGrid, out insertAtRow, true);
					_Settings.Remove(settingToReplace);
					_SettingsToConsiderForSaving.Remove(settingToReplace);
				}
			}

			foreach (var setting in settings)
			{
				// The new settings join the save set, including invisible ones that will get no
				// row.
				_SettingsToConsiderForSaving.Add(setting);
			}

			GenerateUIForSettings(settings, insertAtRow: insertAtRow, insertIntoInternalList: true, insertAtRowCorrespondsToThisGrid: insertAtRowCorrespondingToThisGrid);
		}

		public async void systemInformationButton_Click(object sender, RoutedEventArgs e)
		{
			// The wait cursor is released explicitly before the modal dialog opens; the using
			// declaration releases it again when the method ends.
			using var glassHolder = new HourGlassHolder();

			// A click while an earlier click is still awaiting the generator is ignored.
			if (_systemInformationButton_Click_AwaitRunning)
				return;

			// Text is fetched only when none is present yet. A finished generator has already
			// supplied its text through the continuation attached in the property setter, so only
			// a still-running generator is awaited here.
			if (string.IsNullOrWhiteSpace(_SystemInformationStringToShow))
			{
				Task<string> systemInformationStringGenerator = SystemInformationStringGenerator;
				if (systemInformationStringGenerator != null)
				{
					if (systemInformationStringGenerator.IsCompleted == false)
					{
						if (!systemInformationStringGenerator.IsFaulted)
						{
							try
							{
								_systemInformationButton_Click_AwaitRunning = true;
								_SystemInformationStringToShow = await systemInformationStringGenerator;
							}
							catch (Exception ex)
							{
								// A failed generator is reported, and the dialog then shows the
								// failure key text instead of information.
								ErrorReporting.HandleException(new Exception("SystemInformationStringGeneratorFailed", ex));
								_SystemInformationStringToShow = "SystemInformationStringGeneratorFailed";
							}
							finally
							{
								_systemInformationButton_Click_AwaitRunning = false;
							}
						}
						else
						{
							_SystemInformationStringToShow = await systemInformationStringGenerator;
						}
					}
				}
			}

			LongTextDialog sysInfoDialog = new LongTextDialog(SystemInformationStringToShow);
			// For online submission the traceability metadata and error data are built on the
			// first click and reused on later clicks.
			if (ConfigBase.ApplicationSettings.SystemInformationSubmitOnlineEnabled)
			{
				if (SystemInformationErrorReportTraceabilityMetaData == null)
					SystemInformationErrorReportTraceabilityMetaData = new ErrorReportTraceabilityMetaData();

				if (SystemInformationErrorOnlineErrorData == null)
					SystemInformationErrorOnlineErrorData = ErrorReporting.GenerateReportErrorInfo("Show SystemInformation in Settings Window (No Error)", SystemInformationErrorReportTraceabilityMetaData);

				string qrContent = null;
				BitmapSource image = null;

				// A QR code is made only when both the system information and error QR options are
				// on. The bitmap is converted to a WPF image and then disposed.
				if (ConfigBase.ApplicationSettings.SystemInformationQRCodeEnabled && ConfigBase.ApplicationSettings.ErrorQRCodeEnabled)
				{
					var qrResult = ErrorReportBox.GetQRCode(SystemInformationErrorReportTraceabilityMetaData, true);
					var bitmap = qrResult.qrImage;
					qrContent = qrResult.qrContent;

					if (bitmap != null)
					{
						image = ImageHelper.ToBitmapSource(bitmap);
						bitmap.Dispose();
					}
				}

				sysInfoDialog.AdditionalContent = new DentalGUIHelper.SubmitOnlineControl
				{
					SubmitOnlineErrorData = SystemInformationErrorOnlineErrorData,
					QRImage = image,
					QRImageContent = qrContent
				};
			}

			// The tool window's owner is the window that holds this control, with a resizable
			// minimum size of 800 by 600.
			var dtw = new DentalToolWindowBase(Window.GetWindow(this), sysInfoDialog, ConfigBase.Translation["SystemInformation"])
			{
				MinWidth = 800,
				MinHeight = 600,
			};
			dtw.ResizeMode = ResizeMode.CanResize;
			glassHolder?.Dispose();
			dtw.ShowDialog();
		}

		/// <summary>
		/// Created on the first click with online submission enabled and reused afterwards.
		/// </summary>
		public ErrorReportTraceabilityMetaData SystemInformationErrorReportTraceabilityMetaData { get; set; }

		/// <summary>
		/// Built on the first click from the metadata above and shown in the submission control.
		/// </summary>
		public System.Collections.Specialized.NameValueCollection SystemInformationErrorOnlineErrorData { get; set; }

		public string SystemInformationStringToShow
		{
			get
			{
				return _SystemInformationStringToShow;
			}
			set
			{
				_SystemInformationStringToShow = value;
			}
		}

		/// <summary>
		/// Assigning a task attaches a continuation on the default scheduler, which runs on a
		/// thread pool thread. It stores the task's result, or the failure key after reporting the
		/// exception, but only when no text has been set by then, so text assigned earlier takes
		/// priority.
		/// </summary>
		public Task<string> SystemInformationStringGenerator
		{
			get
			{
				return _SystemInformationStringGenerator;
			}
			set
			{
				_SystemInformationStringGenerator = value;
				if (_SystemInformationStringGenerator != null)
				{
					_SystemInformationStringGenerator.ContinueWith((t) =>
					{
						string systemInformationString = "";
						if (t.Exception != null)
						{
							ErrorReporting.HandleException(new Exception("SystemInformationStringGeneratorFailed", t.Exception));
							systemInformationString = "SystemInformationStringGeneratorFailed";
						}
						else
						{
							systemInformationString = t.Result;
						}

						if (string.IsNullOrWhiteSpace(_SystemInformationStringToShow))
						{
							_SystemInformationStringToShow = systemInformationString;
						}
					}, TaskScheduler.Default);
				}
			}
		}

		/// <summary>
		/// Creates the button, wires it to systemInformationButton_Click and adds it to the given
		/// panel.
		/// </summary>
		public void CreateSystemInformationButton(Panel parentElement, bool newSettingsPage = false)
		{
			var systemInformationButton = CreateSpecialDedicatedButtonInSettingsMenu(ConfigBase.Translation["SystemInformation"], ConfigBase.Icon["SystemInformation_28x28"], parentElement, newSettingsPage);
			systemInformationButton.Click += new RoutedEventHandler(systemInformationButton_Click);

			parentElement.Children.Add(systemInformationButton);
		}

		/// <summary>
		/// Unlike the system information button, this one is returned without a click handler and
		/// without being added to the panel.
		/// </summary>
		public Button CreateLicenseManagementButton(Panel parentElement, bool newSettingsPage = false)
		{
			return CreateSpecialDedicatedButtonInSettingsMenu(ConfigBase.Translation["WebPortalSettings.LicenseManagement"], ConfigBase.Icon["SoftwareLicenseManagement_28x28"], parentElement, newSettingsPage);
		}

		/// <summary>
		/// With a classic page and a Grid parent, the button is a 32 high text button in a new auto
		/// row at the bottom, spanning both columns. On the new page it is 38 high and flat-styled,
		/// holding an icon and the text. Any other combination returns an empty 32 high button. The
		/// caller adds the button to the panel.
		/// </summary>
		public Button CreateSpecialDedicatedButtonInSettingsMenu(string buttonText, ImageSource buttonImage, Panel parentElement, bool newSettingsPage = false)
		{
			var button = new Button();
			button.Height = 32;

			if (!newSettingsPage && parentElement is Grid parentGrid)
			{
				button.Content = buttonText;
				button.Margin = new Thickness(0, 0, 0, 4);
				Grid.SetColumn(button, 0);
				Grid.SetRow(button, parentGrid.RowDefinitions.Count);
				Grid.SetColumnSpan(button, 2);

				var rowDef = new RowDefinition();
				rowDef.Height = GridLength.Auto;
				parentGrid.RowDefinitions.Add(rowDef);
			}
			else if (newSettingsPage)
			{
				button.Height = 38;
				button.Margin = new Thickness(8, 0, 8, 8);
				Image colorButtonImage = new Image
				{
					Source = buttonImage,
					Width = 16,
					Height = 16,
					VerticalAlignment = VerticalAlignment.Center,
					HorizontalAlignment = HorizontalAlignment.Center,
				};

				TextBlock buttonHeaderTextBlock = new TextBlock
				{
					Text = buttonText,
					VerticalAlignment = VerticalAlignment.Center,
					HorizontalAlignment = HorizontalAlignment.Left,
				};

				RecoloredPresenter imagePresenter = new RecoloredPresenter()
				{
					Content = colorButtonImage,
					Margin = new Thickness(4, 0, 8, 0),
					VerticalAlignment = VerticalAlignment.Center,
					HorizontalAlignment = HorizontalAlignment.Left
				};

				// The icon's fill is bound to the text's Foreground, so the icon takes the same
				// colour as the caption in every button state.
				Binding myBinding = new Binding("Foreground");
				myBinding.Source = buttonHeaderTextBlock;

				imagePresenter.SetBinding(RecoloredPresenter.FillProperty, myBinding);

				StackPanel stackPanel = new StackPanel
				{
					Orientation = Orientation.Horizontal,
					VerticalAlignment = VerticalAlignment.Center,
					HorizontalAlignment = HorizontalAlignment.Left,
				};

				stackPanel.Children.Add(imagePresenter);
				stackPanel.Children.Add(buttonHeaderTextBlock);

				button.Content = stackPanel;
				button.Style = TryFindResource("MaterialDesignFlatButton") as Style;
				button.HorizontalContentAlignment = HorizontalAlignment.Left;
			}

			return button;
		}

		public void FilterSettingsList(AutoCompleteComboBoxV2 searchBox)
		{
			// Works on the default view of the combo box's items; without one, nothing happens.
			CollectionView itemsViewOriginal = (CollectionView)CollectionViewSource.GetDefaultView(searchBox.ItemsSource);
			if (itemsViewOriginal == null)
				return;

			// Sets the filter, refreshes the view and opens the drop-down so the matches show
			// while typing.
			RunSearch(itemsViewOriginal, searchBox.Text);
			itemsViewOriginal.Refresh();
			searchBox.IsDropDownOpen = true;
		}

		public void FilterSettingsList(SearchBox searchBox)
		{
			if (searchBox.CollectionView == null)
				return;

			// Same search for the other search box type, using the collection view it exposes.
			RunSearch(searchBox.CollectionView, searchBox.Text);
		}

		/// <summary>
		/// Case-insensitive substring match on DisplayName or ApplicationSettingName. Settings
		/// without an ApplicationSettingName or with VisibleInSearch false never show, and empty
		/// text shows all the rest.
		/// </summary>
		public void RunSearch(CollectionView itemsViewOriginal, string text)
		{
			// Apply the filter
			itemsViewOriginal.Filter = (object o) =>
			{
				// Anything that is not a Setting, or a Setting without an ApplicationSettingName
				// or hidden from search, is filtered out whatever the text.
				Setting result = o as Setting;
				if (result == null || String.IsNullOrEmpty(result.ApplicationSettingName) || !result.VisibleInSearch)
					return false;

				if (string.IsNullOrEmpty(text))
					return true;

				// Both sides are lowercased before the substring test. The lambda keeps the text
				// from this call, so each new call replaces the filter.
				if (result.DisplayName.ToLower().Contains(text.ToLower()) ||
					result.ApplicationSettingName.ToLower().Contains(text.ToLower()))
					return true;

				return false;
			};
		}

		/// <summary>
		/// Requires InitializeManualSettingsEditor to have run. Every entry's edited text is set
		/// back to the loaded text, the change flag is cleared and the list selection is removed.
		/// </summary>
		public void DiscardAllManualSettingsEditorChanges()
		{
			foreach (var setting in manualEditorSettings)
			{
				setting.ModifiedSettingXmlString = setting.OriginalSettingXmlString;
			}

			xmlTextEditorContentChanged = false;
			manualSettingsEditor.manualSettingsListBox.SelectedItem = null;
		}

		/// <summary>
		/// The editor is built only once. With no list given, it gets one entry for the user
		/// settings file whose root name is the part of the defaults type name after the last dot
		/// and whose allowed elements come from GetDefaultApplicationSettingsName. Its original
		/// text is loaded from that file.
		/// </summary>
		public ManualSettingsEditor InitializeManualSettingsEditor(Panel parentElement, List<XmlSettingsConfiguration> manualEditorSettingsList = null)
		{
			if (manualSettingsEditor == null)
			{
				if (manualEditorSettingsList == null || manualEditorSettingsList.Count == 0)
				{
					manualEditorSettings = new List<XmlSettingsConfiguration>() { new XmlSettingsConfiguration(ConfigBase.ApplicationSettings.UserSettingsFileFullName, Setting.ApplicationSettingsDefault.GetType().ToString().Substring(Setting.ApplicationSettingsDefault.GetType().ToString().LastIndexOf('.') + 1), GetDefaultApplicationSettingsName()) { OriginalSettingXmlString = System.Xml.Linq.XDocument.Load(ConfigBase.ApplicationSettings.UserSettingsFileFullName).Document.ToString() } };
				}
				else
				{
					manualEditorSettings = manualEditorSettingsList;
				}

				manualSettingsEditor = new ManualSettingsEditor(manualEditorSettings);

				// Save, cancel and draft buttons are wired on PreviewMouseLeftButtonDown, so the
				// handlers run on press rather than on click.
				manualSettingsEditor.saveButton.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(bApply_Click);
				manualSettingsEditor.cancelButton.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(EditSettingsCancelButton_PreviewMouseLeftButtonDown);
				manualSettingsEditor.saveAsDraftButton.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(EditSettingsSaveTemporarilyButton_PreviewMouseLeftButtonDown);

				parentElement.Children.Add(manualSettingsEditor);
			}

			// Each showing selects the first file and makes the editor visible, including when it
			// was already built.
			manualSettingsEditor.manualSettingsListBox.SelectedIndex = 0;
			manualSettingsEditor.Visibility = System.Windows.Visibility.Visible;

			// Removing the handler before adding it keeps exactly one TextChanged handler however
			// often this method runs.
			manualSettingsEditor.textBoxEditor.TextChanged -= XmlTextEditor_TextChanged;
			manualSettingsEditor.textBoxEditor.TextChanged += XmlTextEditor_TextChanged;

			// The editor starts each showing counted as unchanged.
			xmlTextEditorContentChanged = false;
			return manualSettingsEditor;
		}

		private void XmlTextEditor_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Any keystroke marks the manual edits as pending, updates the editor's draft texts
			// and highlights the save-as-draft button.
			xmlTextEditorContentChanged = true;
			manualSettingsEditor.UpdateTemporaryXmlStringList();
			manualSettingsEditor.StartSaveAsDraftButtonHighlightAnimation();
		}

		/// <summary>
		/// When every entry validates, the edits are kept as a draft and no longer count as
		/// unsaved. Otherwise the validator has already shown its error, and every entry's edits
		/// revert to the loaded text.
		/// </summary>
		private void EditSettingsSaveTemporarilyButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (AreAllManualSettingsEditorTextsCorrect())
			{
				xmlTextEditorContentChanged = false;
				return;
			}

			foreach (var setting in manualEditorSettings)
			{
				setting.ModifiedSettingXmlString = setting.OriginalSettingXmlString;
			}
		}

		/// <summary>
		/// Check settings for change and validity before we apply it.
		/// </summary>
		/// <returns>true if passed all checks</returns>
		private bool CheckManualSettings()
		{
			if (AreAllManualSettingsEditorTextsCorrect())
			{
				if (SolverenMessageBox.Show(ConfigBase.Translation["UnsavedChanges.Settings.Caption"], ConfigBase.Translation["UnsavedChanges.Settings.Title"], MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				{
					foreach (var setting in manualEditorSettings)
					{
						if (File.Exists(setting.SettingFileFullName) == false)
						{
							SolverenNotification.Show(ConfigBase.Translation.StringFormat("UserExceptionFileNotFound", setting.SettingFileFullName));
							continue;
						}

						try
						{
							File.WriteAllText(setting.SettingFileFullName, setting.ModifiedSettingXmlString ?? setting.OriginalSettingXmlString);
						}
						catch (Exception ex)
						{
							SolverenNotification.Show(string.Format(ConfigBase.Translation["UserSettings.Import.IOError"], setting.SettingFileFullName) + Environment.NewLine + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex), "UserSettings.Import.IOError.Title", "Error.SolverenNotification");
						}
					}

					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Stops at the first entry that fails, so at most one error dialog appears. An empty list
		/// returns false, because the flag starts false and no entry sets it.
		/// </summary>
		private bool AreAllManualSettingsEditorTextsCorrect()
		{
			bool isSettingCorrect = false;
			foreach (var setting in manualEditorSettings)
			{
				isSettingCorrect = XMLValidator(setting.ModifiedSettingXmlString ?? setting.OriginalSettingXmlString, true, setting);
				if (isSettingCorrect == false)
					break;
			}

			return isSettingCorrect;
		}

		/// <summary>
		/// The manual editor's cancel button raises the same cancel path as the main cancel button.
		/// </summary>
		private void EditSettingsCancelButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.OnSettingsEditCanceled();
		}

		/// <summary>
		/// The method to reset default settings.
		/// </summary>
		/// <param name="settingsWindowType">The type used to close the settings window.</param>
		/// <param name="userSettingsFullFileNames">File path of XML settings to back up and delete. Accepts multiple file paths.</param>
		/// <returns>True if the settings were successfully restore to defaults.</returns>
		public async Task<bool> ResetSettings(Type settingsWindowType, params string[] userSettingsFullFileNames)
		{
			// With no file names given, the user settings file is the only candidate. Reset goes
			// ahead when at least one of the candidates exists.
			bool shouldResetSettings = false;

			if (userSettingsFullFileNames.Length == 0)
			{
				userSettingsFullFileNames = new string[] { ConfigBase.ApplicationSettings.UserSettingsFileFullName };
			}

			foreach (var filePath in userSettingsFullFileNames)
			{
				shouldResetSettings |= File.Exists(filePath);
			}

			#region shouldResetSettings == true

			if (shouldResetSettings == true)
			{
				// On Yes, a usage statistic is recorded and each existing file is backed up and
				// then deleted. On No, the method returns false with nothing changed.
				if (SolverenMessageBox.Show(Window.GetWindow(this),ConfigBase.Translation["UserSettings.Reset.RestartToApplyChanges.Prompt.Description"],ConfigBase.Translation["UserSettings.Reset.RestartToApplyChanges.Prompt.Title"], MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				{
					welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("UserSettingsDeleteFileByUser");
					string oneOfbackedUpFullFileName = string.Empty;
					try
					{
						foreach (var settingsFileName in userSettingsFullFileNames)
						{
							if (File.Exists(settingsFileName))
							{
								//backup current user settings
								// Keeps the last backup path for the open-folder action.
								oneOfbackedUpFullFileName = await BackUpCurrentSettings(settingsFileName);

								// A file is deleted only after its backup finished. If the user
								// cancels after a backup error, the backup rethrows and the file
								// stays in place.
								File.Delete(settingsFileName);
							}
						}
					}
					catch (System.IO.IOException ioex)
					{
						// An IO or access error stops the loop and returns false; files handled
						// before the failure stay deleted and backed up.
						SolverenNotification.Show(string.Format(ConfigBase.Translation["UserSettings.Reset.LoadIOError"], ConfigBase.ApplicationSettings.UserSettingsFileFullName) + ":" + Environment.NewLine + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ioex), "UserSettings.Reset.LoadIOError.Title", "Error.SolverenNotification");

						return false;
					}
					catch (UnauthorizedAccessException uex)
					{
						SolverenNotification.Show(string.Format(ConfigBase.Translation["UserSettings.Reset.AccessDenied"], ConfigBase.ApplicationSettings.UserSettingsFileFullName) + Environment.NewLine + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(uex), "UserSettings.Reset.AccessDenied.Title", "Error.SolverenNotification");

						return false;
					}
					catch (Exception ex)
					{
						ErrorReporting.HandleException(new Exception("Resetting user settings file by deleting " + ConfigBase.ApplicationSettings.UserSettingsFileFullName + " failed", ex));
						return false;
					}

					//Close settings window
					UIHelper.CloseToolWindow(System.Windows.Application.Current.MainWindow, settingsWindowType , false);

					//Success and restart to apply the changes
					SolverenMessageBox.Show(Window.GetWindow(this), ConfigBase.Translation["UserSettings.Reset.RestartToApplyChanges.Success.Description"], ConfigBase.Translation["UserSettings.Reset.RestartToApplyChanges.Success.Title"]);

					// The notification offering to open the backup folder appears only when at
					// least one backup path was recorded.
					if (!string.IsNullOrWhiteSpace(oneOfbackedUpFullFileName))
					{
						RelayCommand openFolderCommand = new RelayCommand(param => FileUtil.OpenInExplorer(oneOfbackedUpFullFileName));
						SolverenNotificationAction openFolderAction = new SolverenNotificationAction(ConfigBase.Translation["SolverenNotification.ResetSettings.Successful.ButtonText"], openFolderCommand);

						var actions = new List<SolverenNotificationAction>() { openFolderAction };

						SolverenNotification.Show(ConfigBase.Translation["SolverenNotification.ResetSettings.Successful.Text"], ConfigBase.Translation["SolverenNotification.ResetSettings.Successful.Title"], MessageBoxImage.Information, true, actions);
					}

					return true;
				}
			}


			#endregion
			else
			{
				//Settings should not be restored optherwise no changes happen in a restart drive scenario
				SolverenMessageBox.Show(ConfigBase.Translation["SettingsWindow.ResetSettings.RestartRequired.Text"]);

				//Close settings window
				UIHelper.CloseToolWindow(System.Windows.Application.Current.MainWindow, settingsWindowType, false);
			}

			return false;
		}

		/// <summary>
		/// Copies each file into the backup directory under a name prefixed by the current time
		/// formatted "yyyy-MM-dd_HH-mm-ss" in the invariant culture, and returns the path of the
		/// last backup written.
		/// </summary>
		public async Task<string> BackUpCurrentSettings(params string[] userSettingsFullFileNames)
		{
			string backedUpFullFileName = string.Empty;
			try
			{
				foreach (var settingsFileName in userSettingsFullFileNames)
				{
					// Opening with FileMode.Open throws when the file is missing, which lands in
					// the IO handler below.
					using (Stream source = File.Open(settingsFileName, FileMode.Open))
					{
						//backup current user.config settings in the same folder. 
						Directory.CreateDirectory(ConfigBase.ApplicationSettings.UserSettingsBackedUpDirectory);

						string currentDateTimeString = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture);
						backedUpFullFileName = ConfigBase.ApplicationSettings.UserSettingsBackedUpDirectory + "\\" + currentDateTimeString + "_" + Path.GetFileName(settingsFileName);

						using (Stream destination = File.Create(backedUpFullFileName))
						{
							await source.CopyToAsync(destination);
						}
					}
				}
			}
			catch (System.IO.IOException ioex)
			{
				List<MultiMessageBoxItemData> continueCancel = new List<MultiMessageBoxItemData>()
				{
					new MultiMessageBoxItemData(ConfigBase.Translation["UserSettings.BackupSetting.IOError.Continue.Title"], ConfigBase.Translation["UserSettings.BackupSetting.IOError.Continue.Description"], ConfigBase.Icon["Continue.Icon"]),
					new MultiMessageBoxItemData(ConfigBase.Translation["Cancel"], "", ConfigBase.Icon["Cancel.Icon"]),
				};

				// After an IO error the user picks Continue or Cancel. Cancel, at index 1,
				// rethrows to the caller; Continue returns whatever path was set by then, which
				// may be empty. Any other exception is reported and rethrown.
				if (MultiMessageBox.Show(
					ConfigBase.Translation["UserSettings.BackupSetting.IOError.Title"],
					string.Format(ConfigBase.Translation["UserSettings.BackupSetting.IOError"], ConfigBase.ApplicationSettings.UserSettingsFileFullName, backedUpFullFileName) + Environment.NewLine + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ioex),
					continueCancel) == 1)
				{
					throw;
				}
			}
			catch (Exception ex)
			{
				ErrorReporting.HandleException(new Exception("Creating user settings backup has failed.", ex));
				throw;
			}

			return backedUpFullFileName;
		}

		public void ImportSettings(List<XmlSettingsConfiguration> xmlSettingsConfigurationList = null)
		{
			// Manual Settings handling. Keep for compatibility.
			System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
			openFileDialog.Multiselect = false;
			openFileDialog.Filter = "XML|*.xml";
			openFileDialog.Title = ConfigBase.Translation["ImportSettingsDialog.Title"];

			if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// Without a list, the import target is the user settings file with the default
				// root name and element names, plus the theme keyword. The set already holds that
				// keyword, so adding it again changes nothing.
				if (xmlSettingsConfigurationList == null || xmlSettingsConfigurationList.Count == 0)
				{
					var xmlSettingsConfig = new XmlSettingsConfiguration(
						ConfigBase.ApplicationSettings.UserSettingsFileFullName,
						Setting.ApplicationSettingsDefault.GetType().ToString().Substring(Setting.ApplicationSettingsDefault.GetType().ToString().LastIndexOf('.') + 1),
						GetDefaultApplicationSettingsName());

					xmlSettingsConfig.ApplicationSettingsName.Add(ConfigBase.ApplicationSettings.ThemeFile_UserPreferenceXmlKeyword);

					xmlSettingsConfigurationList = new List<XmlSettingsConfiguration>()
					{
						xmlSettingsConfig
					};
				}

				// If the user doesn't select a file from OpenFileFialog.
				if (openFileDialog.FileName.Length <= 0)
				{
					SolverenMessageBox.Show(Window.GetWindow(this),ConfigBase.Translation["Import.Settings.Error.Invalid"]);
					return;
				}

				// Check for the location if the user uses the default welnoDor user.config to import settings from there
				foreach (var setting in xmlSettingsConfigurationList)
				{
					// The comparison ignores case, so importing the target file onto itself is
					// refused whatever the case of the path.
					if (string.Equals(openFileDialog.FileName, setting.SettingFileFullName, StringComparison.OrdinalIgnoreCase))
					{
						SolverenMessageBox.Show(Window.GetWindow(this),ConfigBase.Translation["Import.Settings.Error.IdenticalFile"]);
						return;
					}
				}

				var nonExistentApplicationSettingsList = new HashSet<string>();
				XmlSettingsConfiguration chosenConfiguration = null;
				string correctedXmlString = null;
				try
				{
					var xmlDocument = System.Xml.Linq.XDocument.Load(openFileDialog.FileName);
					// The unformatted text is what CleanUpXmlDocument searches when it cuts out an
					// unknown element's exact markup.
					string xmlDocumentString = xmlDocument.Document.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);

					bool chosenConfigFound = false;
					// The first configuration whose root name matches the file's root element is
					// chosen.
					foreach (var setting in xmlSettingsConfigurationList)
					{
						if (xmlDocument.Document.Root.Name == setting.XmlRootName)
						{
							chosenConfiguration = setting;
							chosenConfigFound = true;
							break;
						}
					}

					#region Settings root element validation
					if (chosenConfigFound == false)
					{
						SolverenMessageBox.Show(Window.GetWindow(this), ConfigBase.Translation.StringFormat("Import.Settings.Error.InvalidRootName", "<" + xmlRootName + ">"));
						return;
					}

					// Import switches the control's schema state to the chosen configuration. The
					// element list is rebuilt from scratch, and later validations without a
					// configuration reuse it.
					applicationSettingsName = chosenConfiguration?.ApplicationSettingsName ?? applicationSettingsName;
					xmlRootName = chosenConfiguration?.XmlRootName;
					UpdateXMLSequenceString(applicationSettingsName, true);
					// Unknown elements are removed and their names collected for the prompt below.
					// A malformed file throws and is shown by the catch.
					correctedXmlString = CleanUpXmlDocument(xmlDocumentString, nonExistentApplicationSettingsList);
					#endregion

				}
				catch (Exception ex)
				{
					SolverenMessageBox.Show(ex.Message, ConfigBase.Translation["UserSettings.Import.XmlContent.Invalid"], MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				// Save the correct XML to the configuration item.
				chosenConfiguration.OriginalSettingXmlString = correctedXmlString;

				// The cleaned text is validated again before anything is written.
				if (XMLValidator(chosenConfiguration.OriginalSettingXmlString, true, chosenConfiguration))
				{
					try
					{
						if (nonExistentApplicationSettingsList.Count > 0)
						{
							List<MultiMessageBoxItemData> continueCancel = new List<MultiMessageBoxItemData>()
							{
								new MultiMessageBoxItemData(ConfigBase.Translation["UserSettings.Import.Continue"], ConfigBase.Translation["UserSettings.Import.Continue.Description"], ConfigBase.Icon["Continue.Icon"]),
								new MultiMessageBoxItemData(ConfigBase.Translation["Cancel"], ConfigBase.Translation["UserSettings.Import.Cancel.Description"], ConfigBase.Icon["Cancel.Icon"]),
							};

							// When elements were dropped, choosing Cancel, at index 1, aborts the
							// import before anything is written.
							if (MultiMessageBox.Show(ConfigBase.Translation["Import.Settings.NonExistentApplicationSettingsFound.Title"],
							string.Format(ConfigBase.Translation["Import.Settings.NonExistentApplicationSettingsFound.Description"], string.Join(Environment.NewLine, nonExistentApplicationSettingsList)),
							Window.GetWindow(this), continueCancel,
							MessageBoxImage.Question) == 1)
							{
								return;
							}
						}

						// The cleaned XML overwrites the target file, the settings window closes
						// and the user is told to restart.
						File.WriteAllText(chosenConfiguration.SettingFileFullName, correctedXmlString);
						UIHelper.CloseToolWindow(System.Windows.Application.Current.MainWindow, "DentalCADApp.SettingsWindow", false);
						SolverenMessageBox.Show(Window.GetWindow(this),ConfigBase.Translation["Import.Settings.RestartToApplyChanges.Description"],ConfigBase.Translation["Import.Settings.RestartToApplyChanges.Title"]);
					}
					catch (System.IO.IOException ioex)
					{
						SolverenMessageBox.Show(Window.GetWindow(this),string.Format(ConfigBase.Translation["UserSettings.Import.IOError"], chosenConfiguration.SettingFileFullName) + ":" + Environment.NewLine + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ioex),"UserSettings.Import.IOError.Title");
					}
					catch (UnauthorizedAccessException uex)
					{
						SolverenMessageBox.Show(Window.GetWindow(this),string.Format(ConfigBase.Translation["UserSettings.Import.AccessDenied"], chosenConfiguration.SettingFileFullName) + Environment.NewLine + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(uex),"UserSettings.Reset.AccessDenied.Title");
					}
					catch (Exception ex)
					{
						ErrorReporting.HandleException(new Exception("ImportSettingsException", ex));
					}
				}
				else
				{
					SolverenMessageBox.Show(Window.GetWindow(this), ConfigBase.Translation["UserSettings.Import.XmlContent.Invalid"]);
				}
			}
		}

		public void ExportSettings(string settingFileFullName = "")
		{
			try
			{
				// The suggested name is the default user settings file name, or the given file's
				// name when one is passed.
				var saveFileDialog = new SaveFileDialog();
				saveFileDialog.RestoreDirectory = true;
				saveFileDialog.FileName = string.IsNullOrWhiteSpace(settingFileFullName) ? ConfigBase.ApplicationSettings.UserSettingsFileName : Path.GetFileName(settingFileFullName);
				saveFileDialog.OverwritePrompt = true;
				saveFileDialog.DefaultExt = "xml";
				saveFileDialog.Filter = "XML|*.xml";
				saveFileDialog.AddExtension = true;

				if (saveFileDialog.ShowDialog())
				{
					// Copies the source file to the chosen path, overwriting it; the source is the
					// given file, or the user settings file when none is given.
					File.Copy(string.IsNullOrWhiteSpace(settingFileFullName) ? ConfigBase.ApplicationSettings.UserSettingsFileFullName : settingFileFullName, saveFileDialog.FileName, true);

					// Open exported settings file location in explorer upon exporting.
					string openThisFileName = "\"" + saveFileDialog.FileName + "\"";
					RelayCommand openFileLocationCommand = new RelayCommand(param => FileUtil.OpenInExplorer(openThisFileName));
					SolverenNotificationAction openFileLocationAction = new SolverenNotificationAction(ConfigBase.Translation["ExportSettings.OpenInExplorer"], openFileLocationCommand);

					// Show success notification.
					List<SolverenNotificationAction> actions = new List<SolverenNotificationAction>() { openFileLocationAction };
					SolverenNotification.Show(ConfigBase.Translation.StringFormat("Export.Settings.Success.Description", saveFileDialog.FileName), ConfigBase.Translation["Export.Settings.Success.Title"], ConfigBase.Icon["ActionButton.Load.Icon"], true, "ActionButton.Load.Icon", actions);

					// Open exported settings file location in explorer upon exporting.
					FileUtil.OpenInExplorer(openThisFileName);
				}
			}
			catch (Exception ex)
			{
				// Any failure, including a failed copy, shows the full exception text.
				SolverenMessageBox.Show("Settings Export error:\n\n" + ex);
			}
		}

		/// <summary>
		/// Searches the top grid's children in order and stops at the first container in which the
		/// setting is found. A group box or expander is searched by element name; the network
		/// copying wrapper is scrolled to first and then checked for the setting's highlight frame.
		/// </summary>
		public void ScrollToSelectedSettings(Setting selectedSetting)
		{
			foreach (var child in settingsGrid.Children)
			{
				if (child is GroupBox groupBox)
				{
					if (ScrollVerticallyToSearchResult(groupBox, selectedSetting))
					{
						break;
					}
				}
				else if (child is Expander expander)
				{
					if (ScrollVerticallyToSearchResult(expander, selectedSetting))
					{
						break;
					}
				}
				else if (child is Grid grid)
				{
					// Special settings cell.
					if (grid.Name == "NetworkCopyingSettings")
					{
						GeneralTransform transform = grid.TransformToVisual(settingsScrollViewer);
						Point scrollTo = transform.Transform(new Point(0, 0));

						settingsScrollViewer.ScrollToVerticalOffset(settingsScrollViewer.VerticalOffset + scrollTo.Y);
						if (PlayHighlightBorderSearchResultAnimation(grid, selectedSetting))
						{
							break;
						}
					}
				}
			}
		}

		private bool ScrollVerticallyToSearchResult(FrameworkElement parentElement, Setting selectedSetting)
		{
			// Looks for a descendant whose name equals the setting's ApplicationSettingName.
			var foundSetting = UIHelper.FindVisualChildByName(selectedSetting.ApplicationSettingName, parentElement);
			if (foundSetting != null)
			{
				// The transform gives the element's position relative to the scroll viewer's
				// visible area, and adding the current offset scrolls it to the top of that area.
				GeneralTransform transform = foundSetting.TransformToVisual(settingsScrollViewer);
				Point scrollTo = transform.Transform(new Point(0, 0));

				settingsScrollViewer.ScrollToVerticalOffset(settingsScrollViewer.VerticalOffset + scrollTo.Y);

				// Success requires the found element's parent to be a Grid; a collapsed expander
				// is opened before its highlight plays.
				if (foundSetting.Parent is Grid grid)
				{
					if (parentElement is Expander expander)
						expander.IsExpanded = true;

					PlayHighlightBorderSearchResultAnimation(grid, selectedSetting);
					return true;
				}
			}

			return false;
		}

		private bool PlayHighlightBorderSearchResultAnimation(FrameworkElement parentElement, Setting selectedSetting)
		{
			// The frame name is built the same way as in GenerateUIForSettings, dots removed and
			// "_Border" appended.
			var foundBorder = UIHelper.FindChild<Border>(parentElement, selectedSetting.ApplicationSettingName.Replace(".", string.Empty) + "_Border");
			if (foundBorder != null)
			{
				Storyboard storyboard = new Storyboard();
				// Fades the frame from 0 to 1 in 0.33 s and back, three times, about 2 s in all,
				// ending at opacity 0 again.
				DoubleAnimation animation = new DoubleAnimation(0.0d, 1.0d, new Duration(TimeSpan.FromSeconds(0.33)));
				animation.AutoReverse = true;
				animation.RepeatBehavior = new RepeatBehavior(3);
				Storyboard.SetTargetProperty(animation, new PropertyPath(Border.OpacityProperty));
				storyboard.Children.Add(animation);
				foundBorder.BeginStoryboard(storyboard);

				return true;
			}

			return false;
		}

		public void AddSeparator(string groupName, string expanderName, List<Setting> settings)
		{
			// Appends a separator row to the caller's list, then puts that new last entry in the
			// named group.
			SettingUIElement separatorSetting = new SettingUIElement(new Separator() { UseLayoutRounding = true });
			separatorSetting.ExpanderName = expanderName;
			settings.Add(separatorSetting);
			Setting.AddSettingsToGroupAndSubgroup(settings.LastOrDefault(), groupName);
		}

		public void AddHeaderWithinAGroupBox(string displayText, string groupName, string expanderName, List<Setting> settings)
		{
			// Appends a sub-header text row in the given expander to the caller's list, styled
			// from the MidSubHeaderTextBlock resource when it exists, and then puts it in the
			// named group.
			SettingUIElement textblock = new SettingUIElement(new TextBlock() { Text = displayText, Style = TryFindResource("MidSubHeaderTextBlock") as Style });
			textblock.ExpanderName = expanderName;
			settings.Add(textblock);
			Setting.AddSettingsToGroupAndSubgroup(settings.LastOrDefault(), groupName);
		}

		#endregion

		#region Protected functions.


		/// <summary>
		/// Raises the <see cref="E:SettingsApplied"/> event.
		/// May also be called from outside the DLL, e.g. from test code.
		/// </summary>
		protected void OnSettingsApplied()
		{
			if (SettingsApplied != null)
			{
				SettingsApplied(this);
			}
		}

		/// <summary>
		/// Raises the <see cref="E:SettingsEditCanceled"/> event.
		/// May also be called from outside the DLL, e.g. from test code.
		/// </summary>
		protected void OnSettingsEditCanceled()
		{
			// The settings get their cancel handling before listeners of the cancel event run.
			Setting.CancelEventForSettings(_Settings);

			if (SettingsEditCanceled != null)
			{
				SettingsEditCanceled(this);
			}
		}

		/// <summary>
		/// Raises the <see cref="E:ManualSettingsApplied"/> event.
		/// May also be called from outside the DLL, e.g. from test code.
		/// </summary>
		protected void OnManualSettingsApplied()
		{
			if (ManualSettingsApplied != null)
			{
				ManualSettingsApplied(this);
			}
		}

		#endregion

		#region Private/Internal functions.

		/// <summary>
		/// Applies in a fixed order: manual XML edits first, then the Setting objects, then file
		/// associations, then the applied event, and finally the restart prompt. Both the Apply
		/// button and the manual editor's save button use this handler.
		/// </summary>
		private void bApply_Click(object sender, RoutedEventArgs e)
		{
			if (Settings == null || SettingsToConsiderForSaving == null)
				return;

			// Usually we can assume that we don't know about changes yet. 
			// But we may be in the editing-mode, where we want to postpone the
			// restart warning dialog until the editing mode is left.
			// Therefore we accumulate the restart flag from several sources.
			// Namely: XML manual settings & Setting-Class settings.
			bool shouldRestartDHSettings = false;
			bool shouldRestartXMLSettings = false;

			// The && binds tighter than ||, so the manual path runs when the text changed or when
			// any entry holds edited text. For example, a draft-saved edit clears the flag but
			// keeps its edited text, so it still goes through here.
			if (xmlTextEditorContentChanged || manualEditorSettings != null && manualEditorSettings.All(item => string.IsNullOrEmpty(item.ModifiedSettingXmlString)) == false)
			{
				// Manual settings only one-off.
				shouldRestartXMLSettings = this.CheckManualSettings();
				// A refused prompt or an invalid text stops the whole apply, so the Setting
				// objects are not saved either.
				if (shouldRestartXMLSettings == false)
				{
					return;
				}

				this.OnManualSettingsApplied();
			}

			try
			{
				// The save set takes priority; the full list is used only when the save set is
				// empty. A save error is shown and the remaining steps still run.
				if (SettingsToConsiderForSaving.Count > 0)
				{
					Setting.ApplySettings(SettingsToConsiderForSaving, out shouldRestartDHSettings);
				}
				else if (Settings.Count > 0)
				{
					Setting.ApplySettings(Settings, out shouldRestartDHSettings);
				}
			}
			catch (Exception ex)
			{
				string message = "An error occured while saving user settings.";
				ConfigBase.Translation.TryTranslate("ErrorSavingUserSettings", ref message);

				SolverenMessageBox.Show(message + Environment.NewLine + Environment.NewLine + ex.ToString());
			}

			// Only in XP association mode with extensions configured does the registerer control
			// apply its file associations.
			if (AppRegisterSettingsRequired == true && ShowXPFileAssociationsManager == true)
				appRegistererControl.Apply(true);

			this.OnSettingsApplied();

			// A restart needed by either source shows one message and closes the settings window.
			if (shouldRestartDHSettings || shouldRestartXMLSettings)
			{
				string message = "You have to restart application to apply changes.";
				ConfigBase.Translation.TryTranslate("RestartToApplyChanges", ref message);

				// Inform the user about restart and restart locking of changed settings: 
				SolverenMessageBox.Show(Window.GetWindow(this), message);
				UIHelper.CloseToolWindow(System.Windows.Application.Current.MainWindow, "DentalCADApp.SettingsWindow", false);
			}
		}

		private void bCancel_Click(object sender, RoutedEventArgs e)
		{
			this.OnSettingsEditCanceled();
		}

		/// <summary>
		/// Returns the cached element list when there are names and the list is built. With no
		/// names it first loads the defaults, and it appends without clearing, which only happens
		/// while the list is still blank.
		/// </summary>
		private string XmlElementsStringForValidation()
		{
			if (applicationSettingsName.Count > 0 && !string.IsNullOrWhiteSpace(xmlSequenceString))
				return xmlSequenceString;

			if (applicationSettingsName.Count == 0)
				applicationSettingsName = GetDefaultApplicationSettingsName();

			UpdateXMLSequenceString(applicationSettingsName);
			return xmlSequenceString;
		}

		/// <summary>
		/// Collects the names of every public field and property of the application settings
		/// object's runtime type, plus the theme keyword. These are the element names allowed under
		/// the root.
		/// </summary>
		public HashSet<string> GetDefaultApplicationSettingsName()
		{
			HashSet<string> applicationSettings = new HashSet<string>();
			foreach (FieldInfo fieldInfo in ConfigBase.ApplicationSettings.GetType().GetFields())
			{
				applicationSettings.Add(fieldInfo.Name);
			}

			foreach (PropertyInfo fieldInfo in ConfigBase.ApplicationSettings.GetType().GetProperties())
			{
				applicationSettings.Add(fieldInfo.Name);
			}

			applicationSettings.Add(ConfigBase.ApplicationSettings.ThemeFile_UserPreferenceXmlKeyword);

			return applicationSettings;
		}

		/// <summary>
		/// Each name becomes one optional element declaration. Without startNew the new
		/// declarations are appended to the existing ones.
		/// </summary>
		private void UpdateXMLSequenceString(HashSet<string> stringSet, bool startNew = false)
		{
			if (startNew)
				xmlSequenceString = string.Empty; // We are replacing the value in the set. We need to empty it.

			foreach (string settingItem in stringSet)
			{
				xmlSequenceString += " <xsd:element name='" + settingItem + "' minOccurs='0' maxOccurs='1'/> ";
			}
		}

		/// <summary>
		/// Creates the required XML Schema Definition by a per-xml-hidden-element <para/>
		/// and setting-based group-browse so that the whole XML can now be validated.
		/// </summary>
		/// <returns></returns>
		private string XsdMarkup(XmlSettingsConfiguration xmlSettingsConfig = null)
		{
			// Root name order: the given configuration's root, then the stored xmlRootName, then
			// the short type name of ApplicationSettingsDefault.
			string xmlRoot = xmlSettingsConfig != null && !string.IsNullOrWhiteSpace(xmlSettingsConfig.XmlRootName) ? xmlSettingsConfig.XmlRootName : string.IsNullOrEmpty(xmlRootName) ? Setting.ApplicationSettingsDefault.GetType().ToString().Substring(Setting.ApplicationSettingsDefault.GetType().ToString().LastIndexOf('.') + 1) : xmlRootName;

			// The element list comes from the cached names when no configuration is given, or is
			// rebuilt from scratch from the configuration's names.
			if (xmlSettingsConfig == null)
				XmlElementsStringForValidation();
			else
				UpdateXMLSequenceString(xmlSettingsConfig.ApplicationSettingsName, true);

			// The elements sit in a repeatable choice, so children may come in any order and may
			// repeat. The elements declare no type, so under the XML Schema rules their content is
			// not checked; only their names are.
			return @"<xsd:schema xmlns:xsd='http://www.w3.org/2001/XMLSchema'>
                <xsd:element name='" + xmlRoot + @"'>
                <xsd:complexType>
                    <xsd:choice minOccurs=""1"" maxOccurs=""unbounded"">" + xmlSequenceString + @"</xsd:choice>
                </xsd:complexType>
                </xsd:element>
                </xsd:schema>";
		}

		/// <summary>
		/// Loads an XML validation schema with the string given by/from <see cref="XsdMarkup"/>
		/// </summary>
		/// <returns></returns>
		private XmlSchemaSet SettingsXmlSchemaSet(XmlSettingsConfiguration xmlSettingsConfig = null)
		{
			// A fresh schema set is built on every call from the current markup, so it follows the
			// latest root name and element list.
			string xsdMarkup = XsdMarkup(xmlSettingsConfig);
			XmlSchemaSet schema = new XmlSchemaSet();
			schema.Add("", XmlReader.Create(new StringReader(xsdMarkup)));
			return schema;
		}

		/// <summary>
		/// Validates a string as an XML against a custom schema definition. 
		/// See also <see cref="XsdMarkup"/>
		/// </summary>
		/// <param name="xmlToValidate"></param>
		/// <returns></returns>
		public bool XMLValidator(string xmlToValidate, bool isStringInsteadOfFile, XmlSettingsConfiguration xmlSettingsConfig)
		{
			// This is used in editing mode XML file - so we can return a correct and valid result.
			bool errors = false;
			string errorMessageDuringValidation = "";

			try
			{
				System.Xml.Linq.XDocument xmlDocument;
				if (isStringInsteadOfFile)
				{
					xmlDocument = System.Xml.Linq.XDocument.Parse(xmlToValidate);
				}
				else
				{
					xmlDocument = System.Xml.Linq.XDocument.Load(xmlToValidate);
				}
				// Each schema error overwrites the stored message, so only the last one is shown,
				// cut to its first sentence. The split is after '.', '!' or '?' followed by
				// whitespace, so "Element X is invalid. Expected Y." becomes "Element X is
				// invalid.".
				xmlDocument.Validate(SettingsXmlSchemaSet(xmlSettingsConfig), (o, e) =>
				{
					// Split message by lines for simpler error message.
					string[] sentences = System.Text.RegularExpressions.Regex.Split(e.Message, @"(?<=[\.!\?])\s+");
					// Use first line of the error split for a simpler user error message.
					errorMessageDuringValidation = sentences[0];
					errors = true;
				});

			}
			catch (Exception ex)
			{
				errors = true;
				if (isStringInsteadOfFile)
				{
					SolverenMessageBox.Show(ex.Message, ConfigBase.Translation["Settings.NotSaved.Text"], MessageBoxButton.OK, MessageBoxImage.Error);
				}
				else
				{
					SolverenMessageBox.Show(ConfigBase.Translation["Settings.NotImported.Description"] + Environment.NewLine + Environment.NewLine + ex.Message, ConfigBase.Translation["Settings.NotImported.Text"], MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			finally
			{
				// Only display validation error result when we have one from XSD validation.
				if (errors && !string.IsNullOrWhiteSpace(errorMessageDuringValidation))
				{
					if (isStringInsteadOfFile)
					{
						SolverenMessageBox.Show(errorMessageDuringValidation, ConfigBase.Translation["Settings.NotSaved.Text"], MessageBoxButton.OK, MessageBoxImage.Error);
					}
					else
					{
						SolverenMessageBox.Show(errorMessageDuringValidation, ConfigBase.Translation["Settings.NotImported.Text"], MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}
			}

			return !errors;
		}

		/// <summary>
		/// Validates the document and, for each element the schema rejects, records its name and
		/// cuts its exact unformatted markup out of the text with Replace, which removes every
		/// identical copy. It then repeats the whole cleanup on the shorter text and returns the
		/// last corrected string. Malformed XML throws from Parse to the caller.
		/// </summary>
		private string CleanUpXmlDocument(string xmlString, HashSet<string> removedApplicationSettings)
		{
			string correctedXmlString = xmlString;
			var xmlDocument = System.Xml.Linq.XDocument.Parse(xmlString);
			xmlDocument.Validate(SettingsXmlSchemaSet(), (o, e) =>
			{
				var currentUnknownNode = o as System.Xml.Linq.XElement;
				if (currentUnknownNode != null)
				{
					if (currentUnknownNode.Name != null)
					{
						// Remove current validation-failed node and repeat the whole validation.
						removedApplicationSettings.Add(currentUnknownNode.Name.ToString());
						var xElementString = currentUnknownNode.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
						var modifiedXmlString = xmlString.Replace(xElementString, string.Empty);
						correctedXmlString = CleanUpXmlDocument(modifiedXmlString, removedApplicationSettings);
					}
				}
			});

			return correctedXmlString;
		}

		private void l_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			Label label = (sender as Label);
			if (label != null)
			{
				Setting setting = label.Tag as Setting;
				// First click marks the setting and shades the label with the selection brush, or
				// light gray when the resource is missing; a second click unmarks it and clears
				// the shading.
				if (setting.MarkForRemovalFromUserSettings == false)
				{
					SolidColorBrush brush = TryFindResource("MaterialDesignSelection") as SolidColorBrush;
					label.Background = brush ?? new SolidColorBrush(Colors.LightGray);
					setting.MarkForRemovalFromUserSettings = true;
				}
				else
				{
					setting.MarkForRemovalFromUserSettings = false;
					label.ClearValue(BackgroundProperty);
				}
			}
		}

		/// <summary>
		/// No content, or an element that is not a FrameworkElement, leaves the tooltip untouched;
		/// otherwise the content is wrapped in a new tooltip at most 600 wide.
		/// </summary>
		private void SetToolTipToFrameworkElement(UIElement uIElement, object toolTipContent)
		{
			if (toolTipContent == null)
				return;

			FrameworkElement frameworkElement = uIElement as FrameworkElement;
			if (frameworkElement == null)
				return;

			ToolTip toolTip = new ToolTip() { MaxWidth = 600 };
			toolTip.Content = toolTipContent;
			frameworkElement.ToolTip = toolTip;
		}

		/// <summary>
		/// Sets the up the <see cref="ConfigControl"/> with the specified <see cref="Setting"/>s.
		/// </summary>
		/// <param name="settings">The settings.</param>
		public void SetUp(List<Setting> settings)
		{
			// Must run before the control is used. The list is kept by reference, and UnionWith
			// adds to the save set without clearing it, so a second SetUp keeps the earlier
			// settings in that set.
			_Settings = settings;

			_SettingsToConsiderForSaving.UnionWith(settings);

			// The control is its own binding source, so the XAML can bind to properties such as
			// AppRegistererList and ShowXPFileAssociationsManager.
			this.DataContext = this;

			VisualTreeConfigurator.Walk(this);

			UpdateGridFromSettings();
		}

		public void ConfigureAndShowApplicationRegisterer(List<string> extensions)
		{
			if (extensions == null)
				throw new ArgumentNullException("extensions");

			if (extensions.Count == 0)
				throw new ArgumentException("extensions");

			string executablePath = Environment.ProcessPath;

			// Builds an open command with the quoted process path and a quoted "%1" placeholder
			// for the file argument, and uses the executable's name without extension as the
			// program group.
			string executablePathCommand = "\"" + executablePath + "\" \"%1\"";
			string executableNameWithoutExtension = Path.GetFileNameWithoutExtension(Path.GetFileName(executablePath));

			ConfigureAndShowApplicationRegisterer(extensions, executablePathCommand, executableNameWithoutExtension);
		}

		/// <summary>
		/// Checks every argument, then hands the extensions, executable command and program group
		/// to the registerer control with its action panel hidden.
		/// </summary>
		public void ConfigureAndShowApplicationRegisterer(List<string> extensions, string executablePath, string programGroupName)
		{
			if (extensions == null)
				throw new ArgumentNullException("extensions");

			// For the most part, the treatment of the number of given extensions is type specific and may therefore 
			// occur even outside the scope of the control. 
			if (extensions.Count == 0)
				throw new ArgumentException("extensions");

			if (programGroupName == null)
				throw new ArgumentNullException("programGroupName");

			if (string.IsNullOrWhiteSpace(programGroupName))
				throw new ArgumentException("programGroupName");

			if (executablePath == null)
				throw new ArgumentNullException("executablePath");

			if (string.IsNullOrWhiteSpace(executablePath))
				throw new ArgumentException("executablePath");

			//Set the collection of the registered extensions
			Extensions = extensions;

			appRegistererControl.ProgramGroupName = programGroupName;
			appRegistererControl.ExecutablePath = executablePath;
			appRegistererControl.Extensions = extensions;

			// The actions are always hidden inside the settings dialog - in the list of buttons inside the Application Association control.
			appRegistererControl.IsActionsPanelVisible = false;

			List<ViewModelBase> list = new List<ViewModelBase>();
			// XP or forced-XP mode only raises the XP flag and leaves the view model list empty;
			// otherwise the list holds one Win7 associations view model built from the same
			// arguments.
			if (ConfigBase.ApplicationSettings.IsWindowsXPOrEarlier ||
				ConfigBase.ApplicationSettings.ForceWindowsXPFileAssociationMode == true)
			{
				// On XP we don't need the Windows-7 specific file associations manager.
				ShowXPFileAssociationsManager = true;
			}
			else
			{
				// On windows 7 we definitely have a way to check for file association via the Registry API and can therefore
				// use the setting accordingly:
				list.Add(new FileAssociationsWin7ViewModel(extensions, programGroupName, executablePath));
			}

			// Assigned last, so the bound view models appear only once the registerer control has
			// been configured.
			AppRegistererList = list;
		}

		#endregion

		public void Dispose()
		{
			// Disposes the first FileAssociationsWin7Control found in this control's tree; when
			// there is none, nothing happens.
			UIHelper.FindChild<FileAssociationsWin7Control>(this)?.Dispose();
		}
	}
}
