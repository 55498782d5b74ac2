// Stand-in for the maker's DentalConfig library (not available): replaces DentalConfig.UI's
// SaveFileDialog, shown here through Windows' own save dialog.
namespace DentalConfig.UI;

public class SaveFileDialog
{
    public bool RestoreDirectory { get; set; }
    public string FileName { get; set; }
    public bool OverwritePrompt { get; set; }
    public string DefaultExt { get; set; }
    public string Filter { get; set; }
    public bool AddExtension { get; set; }

    /// <summary>
    /// True where the user chose a file, which is then in FileName.
    /// </summary>
    public bool ShowDialog()
    {
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            RestoreDirectory = RestoreDirectory,
            FileName = FileName,
            OverwritePrompt = OverwritePrompt,
            DefaultExt = DefaultExt,
            Filter = Filter,
            AddExtension = AddExtension,
        };
        if (dialog.ShowDialog() != true)
            return false;

        FileName = dialog.FileName;
        return true;
    }
}
