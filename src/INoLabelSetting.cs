namespace DentalConfigControl
{
    /// <summary>
    /// Marks a setting control that shows its own text, so ConfigControl gives it no separate
    /// label column.
    /// </summary>
    public interface INoLabelSetting
    {
    }
}
