/*
 * A plain Button tagged with INoLabelSetting, adding no members.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalConfigControl
{
    public class SettingNoLabelButton : Button, INoLabelSetting
    {
    }
}
