/*
 * Contract for creating, naming and closing an installer event.
 */
namespace IXVEVO.InstallManager.CSI
{
    public interface IInstallerEvent
    {
        string EventName { get; }
        void CloseEvent();
        string CreateEvent(bool isEventFromInstallerConfig, string eventName);
    }
}
