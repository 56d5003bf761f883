/*
 * Forwards events from registered sources to the shell's log. The shell service is resolved from
 * the Unity container on first need and then cached. Events that arrive while it cannot be
 * resolved are dropped.
 */
using Unity;

namespace BelsaNex.Services
{
	public class EventMonitorService : IEventMonitorService
	{
		IUnityContainer _container;
		IShellService _shellService = null;

		public EventMonitorService(IUnityContainer container)
		{
			_container = container;
		}

		#region IEventMonitorService Members
		void IEventMonitorService.RegisterEventSource(IEventSource eventSource)
		{
			eventSource.OnEvent += new dlgEventMessage(_eventSource_OnEvent);
		}

		void IEventMonitorService.UnRegisterEventSource(IEventSource eventSource)
		{
			// A new delegate for the same method on the same instance compares equal, so this
			// detaches the one added earlier.
			eventSource.OnEvent -= new dlgEventMessage(_eventSource_OnEvent);
		}
		#endregion

		bool IsShellServiceReady()
		{
			if (_shellService != null)
				return true;

			try
			{
				_shellService = _container.Resolve<IShellService>();
			}
			catch
			{
				// _shellService stays null, so the next event tries resolving again.
				return false;
			}

			return true;
		}

		private void _eventSource_OnEvent(EventSeverityLevel level, string msg, object sender)
		{
			if (!IsShellServiceReady())
				return;

			_shellService.ShowLogMessage(level, msg);
		}
	}
}
