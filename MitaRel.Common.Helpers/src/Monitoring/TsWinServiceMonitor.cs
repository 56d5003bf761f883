/*
 * Watches one Windows service on a given machine through a ServiceController and turns its state
 * into a readable status string. Init records the service and machine names and builds the
 * controller once, and ReInit rebuilds it from those names. Refresh re-reads the service and
 * publishes the result through StatusStr. Refresh failures go to the optional diagnostics provider
 * and switch Monitoring off instead of propagating.
 */
using System;

using System.ServiceProcess;

namespace MitaRel.Common.Helpers.Monitoring
{
    public class TsWinServiceMonitor : TsServiceMonitor
    {
        public ServiceController ServiceController
        {
            get { return _serviceController; }
        }

        /// <summary>
        /// The provider may be null; Refresh then swallows failures without reporting them.
        /// </summary>
        public TsWinServiceMonitor(ITsDiagnostics diagnosticProvider)
        {
            _diagnosticProvider = diagnosticProvider; 
        }

        /// <summary>
        /// Only the first call takes effect: once a controller exists, later calls are ignored even
        /// with other names. Since ReInit reuses the stored names, the target cannot be changed
        /// afterwards.
        /// </summary>
        public void Init(string serviceName, string machineName)
        {
            if (_serviceController == null)
            {
                _serviceName = serviceName;
                _machineName = machineName;
                ReInit();   
            }
        }

        /// <summary>
        /// Builds a fresh controller from the stored names, releasing the one it replaces. Calling
        /// this before Init passes null names to the ServiceController constructor.
        /// </summary>
        public void ReInit()
        {
            if (_serviceController != null)
            {
                _serviceController.Dispose();
            }
            // The new controller is refreshed right away, so its cached state matches the service
            // from the start.
            _serviceController = new ServiceController(_serviceName, _machineName);
            _serviceController.Refresh();
        }

        /// <summary>
        /// Matches how ServiceController reports a refused query: an InvalidOperationException
        /// wrapping a Win32Exception whose native code is 5, the Win32 access-denied error.
        /// </summary>
        public static bool IsAccessDeniedException(Exception e)
        {
            // There is a problem where the machine throws an exception when trying to view properties 
            // of a localsystem account with high permissions than the agent monitoring it
            // This is a known limitation
            // http://msdn.microsoft.com/en-us/library/system.serviceprocess.servicecontroller.servicename.aspx

            return e is InvalidOperationException && e.InnerException is System.ComponentModel.Win32Exception && (e.InnerException as System.ComponentModel.Win32Exception).NativeErrorCode == 5;
        }

        public override void Refresh()
        {
            try
            {
                // Does nothing before Init, leaving StatusStr as it was.
                if (_serviceController != null)
                {
                    // Drops the controller's cached values so the Status read next is current.
                    // Reading Status can throw, for example when the service does not exist, and
                    // that lands in the catch below.
                    _serviceController.Refresh();
                    StatusStr = GetCurrentStatusString();
                }

            }
            catch (Exception e)
            {
                if (_diagnosticProvider != null)
                {
                    _diagnosticProvider.WrapAndHandleException(this, "Error while refreshing windows service", e);
                }

                // Monitoring is switched off after any failure, whether or not a provider reported
                // it.
                Monitoring = false;
            }
        }

        protected string GetCurrentStatusString()
        {

            if (_serviceController != null)
            {
                switch (_serviceController.Status)
                {
                    case ServiceControllerStatus.Stopped:
                        return "Stopped";
                    case ServiceControllerStatus.Running:
                        return "Running";
                    case ServiceControllerStatus.Paused:
                        return "Paused";
                    case ServiceControllerStatus.StopPending:
                        return "Stop pending";
                    case ServiceControllerStatus.StartPending:
                        return "Start pending";
                    case ServiceControllerStatus.ContinuePending:
                        return "Continue pending";
                    case ServiceControllerStatus.PausePending:
                        return "Pause pending";
                }
            }

            // Returned when there is no controller, and for any status value the switch does not
            // list.
            return "N/A";
        }

        private ITsDiagnostics _diagnosticProvider;
        private ServiceController _serviceController;
        private string _serviceName;
        private string _machineName;
    }
}
