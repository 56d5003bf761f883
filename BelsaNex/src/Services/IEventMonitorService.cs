/*
 * Lets components attach or detach their log events with an event monitor.
 */
using System.Windows.Forms;

namespace BelsaNex.Services
{
    public interface IEventMonitorService
    {
        void RegisterEventSource(IEventSource eventSource);
        void UnRegisterEventSource(IEventSource eventSource);
    }
}
