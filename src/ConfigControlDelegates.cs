/*
 * Delegate types: three callbacks that receive the ConfigControl, plus a parameterless internal
 * invoker.
 */
namespace DentalConfigControl;

public delegate void SettingsAppliedHandler(ConfigControl ctrl);
public delegate void SettingsEditCanceledHandler(ConfigControl ctrl);
public delegate void ManualSettingsAppliedHandler(ConfigControl ctrl);
internal delegate void VoidInvoker();
