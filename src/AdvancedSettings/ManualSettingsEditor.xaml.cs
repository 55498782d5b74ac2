/*
 * Lets the user hand-edit the XML of settings files: the list box picks a file, the text box shows
 * its XML, and edits are stored back as that entry's modified XML string. Selection is resolved by
 * position, so list box indexes must match ManualEditorSettings indexes.
 */
#nullable disable
namespace DentalConfigControl.AdvancedSettings;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using EnumerableExtensions;

public partial class ManualSettingsEditor : UserControl
{
    public List<XmlSettingsConfiguration> ManualEditorSettings = [];


    public ManualSettingsEditor(List<XmlSettingsConfiguration> manualEditorSettings = null)
    {
        this.InitializeComponent();

        // With zero or one file there is nothing to choose, so the list is hidden; a single file
        // shows its name instead.
        if (manualEditorSettings.IsNullOrEmpty() || manualEditorSettings.Count == 1)
        {
            this.manualSettingsListBox.Visibility = Visibility.Collapsed;
            if (manualEditorSettings?.Count == 1)
            {
                this.singleFileNameTextBlock.Visibility = Visibility.Visible;
                this.singleFileNameTextBlock.Text = Path.GetFileName(manualEditorSettings[0].SettingFileFullName);
            }
        }

        this.ManualEditorSettings = manualEditorSettings ?? [];
        List<string> FileNames = new();

        foreach (XmlSettingsConfiguration item in this.ManualEditorSettings)
        {
            FileNames.Add(Path.GetFileName(item.SettingFileFullName));
        }

        this.manualSettingsListBox.ItemsSource = FileNames;
        // Detaching before attaching keeps the handler from being registered twice.
        this.manualSettingsListBox.SelectionChanged -= this.manualSettingsListBox_SelectionChanged;
        this.manualSettingsListBox.SelectionChanged += this.manualSettingsListBox_SelectionChanged;
        // Because the handler is already attached, setting the index here loads the first file's
        // XML into the editor.
        this.manualSettingsListBox.SelectedIndex = 0;
    }

    public void StartSaveAsDraftButtonHighlightAnimation()
    {
        Storyboard AnimationSB = this.saveAsDraftHighlightBorder.Resources["animatedBorder"] as Storyboard;
        if (AnimationSB != null)
        {
            AnimationSB.Begin();
        }
    }

    private void manualSettingsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (this.manualSettingsListBox.SelectedIndex >= 0 && this.manualSettingsListBox.SelectedIndex < this.ManualEditorSettings.Count)
        {
            // Prefers the user's modified XML; a null, empty or whitespace-only modified string
            // falls back to the original.
            this.textBoxEditor.Text = string.IsNullOrWhiteSpace(this.ManualEditorSettings[this.manualSettingsListBox.SelectedIndex].ModifiedSettingXmlString) ? this.ManualEditorSettings[this.manualSettingsListBox.SelectedIndex].OriginalSettingXmlString : this.ManualEditorSettings[this.manualSettingsListBox.SelectedIndex].ModifiedSettingXmlString;
        }
    }

    public void UpdateTemporaryXmlStringList()
    {
        // Must run before the selection changes, because the SelectionChanged handler overwrites
        // the text box with the newly selected entry's XML.
        this.ManualEditorSettings[this.manualSettingsListBox.SelectedIndex].ModifiedSettingXmlString = this.textBoxEditor.Text;
    }
}
