namespace DentalConfigControl
{
    /// <summary>
    /// Receives the control whose manually edited settings were applied.
    /// </summary>
    public delegate void ManualSettingsAppliedHandler(ConfigControl ctrl);
}
