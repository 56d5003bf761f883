using Unity;

namespace BelsaNex.Services
{
    /// <summary>
    /// Base of the device services: it registers itself with the container's event monitor, so
    /// the events raised through FireEvent reach the shell's log.
    /// </summary>
    public abstract class TechDeviceService : ITechDeviceService, IEventSource
    {
        protected IUnityContainer _container;

        public event dlgEventMessage OnEvent = delegate { };

        public TechDeviceService(IUnityContainer container)
        {
            _container = container;
            _container.Resolve<IEventMonitorService>().RegisterEventSource(this);
        }

        /// <summary>
        /// The message is prefixed with the service's type name, e.g. "[AddpService]->message".
        /// </summary>
        protected void FireEvent(EventSeverityLevel level, string message)
        {
            OnEvent(level, string.Format("[{0}]->{1}", GetType().Name, message), this);
        }

        #region ITechDeviceService Members
        public abstract int SearchDevices();

        public abstract ViewModels.TechDevice GetDeviceAt(int index);

        public abstract ViewModels.TechDevice GetDeviceById(string id);
        #endregion
    }
}
