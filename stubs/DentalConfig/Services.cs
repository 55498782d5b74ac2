// Stand-in for the maker's DentalConfig library (not available): replaces the service
// interfaces of DentalConfig.Services and the Windows messaging service.
namespace DentalConfig.Services
{
    /// <summary>
    /// Handed in by the library's caller: names the settings class of the user settings file.
    /// </summary>
    public interface IApplicationSettingsFactoryService
    {
        string SettingClassName { get; }
    }
}

namespace DentalConfig.Services.UI
{
    using System.Diagnostics;

    public interface IUIMessagingService
    {
        void TraceAssert(string message);
    }

    public class UIWindowsMessagingService : IUIMessagingService
    {
        public void TraceAssert(string message)
        {
            Trace.TraceError(message);
        }
    }
}
