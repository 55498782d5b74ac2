// Stand-in for the maker's DentalConfig library (not available): replaces NVDriverHelper. The
// graphics driver's own settings tool is a device program and is not rebuilt.
namespace DentalConfig;

using System;
using System.Diagnostics;

public static class NVDriverHelper
{
    /// <summary>
    /// True only where the graphics card info names an NVIDIA card.
    /// </summary>
    public static bool IsToolExeUsable(string graphicsCardInfo, out string toolExePath, out string reason)
    {
        toolExePath = null;
        bool usable = graphicsCardInfo != null && graphicsCardInfo.Contains("NVIDIA", StringComparison.OrdinalIgnoreCase);
        reason = usable ? null : "No NVIDIA graphics card";
        return usable;
    }

    public static void ApplyDriverSettingsWithoutUserInteraction(string graphicsCardInfo)
    {
        Trace.WriteLine("Driver settings requested for: " + graphicsCardInfo);
    }
}
