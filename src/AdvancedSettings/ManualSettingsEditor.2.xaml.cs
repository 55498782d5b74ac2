using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DentalConfigControl.AdvancedSettings
{
    /// <summary>
    /// Interaction logic for ManualSettingsEditor.xaml
    /// </summary>
    public partial class ManualSettingsEditor : UserControl
    {
        public ManualSettingsEditor()
        {
            InitializeComponent();
        }

        public void StartSaveAsDraftButtonHighlightAnimation()
        {
            // The resource lookup returns null or another type if the key is missing, so the
            // pattern match makes this call do nothing instead of throwing.
            if (this.saveAsDraftHighlightBorder.Resources["animatedBorder"] is Storyboard highlightAnimation)
            {
                highlightAnimation.Begin();
            }
        }
    }
}
