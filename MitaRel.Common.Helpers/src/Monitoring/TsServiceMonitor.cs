/*
 * Gives derived monitors a polling loop on its own background thread. Monitoring switches the loop
 * on and off, Refresh is the work done on each pass, and StatusStr and Monitoring report their
 * changes through PropertyChanged. Each pass costs Refresh's run time plus the interval, so a 200
 * ms Refresh with the default 1000 ms repeats about every 1200 ms.
 */
using System.ComponentModel;
using System.Threading;

namespace MitaRel.Common.Helpers.Monitoring
{
    /// <summary>
    /// Setting Monitoring to true starts a background loop that calls Refresh every
    /// MonitoringInterval_MilliSec until Monitoring is set to false, by a caller or by Refresh
    /// itself.
    /// </summary>
    public abstract class TsServiceMonitor : ITsServiceMonitor
    {
        public const int DEFAULT_MONITORING_INTERVAL_MILLISEC = 1000;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool Monitoring
        {
            get { return _monitoring; }
            set
            {
                // Setting the current value again starts no second thread and raises no event.
                if (_monitoring == value)
                {
                    return;
                }

                _monitoring = value;
                if (_monitoring)
                {
                    // A new loop replaces any earlier one, which ends at its next check.
                    _monitoringThread = new Thread(MonitoringLoop) { IsBackground = true, Name = GetType().Name };
                    _monitoringThread.Start();
                }
                OnPropertyChanged("Monitoring");
            }
        }

        public int MonitoringInterval_MilliSec
        {
            get { return _monitoringInterval_MilliSec; }
            set { _monitoringInterval_MilliSec = value; }
        }

        public string StatusStr
        {
            get { return _statusStr; }
            protected set
            {
                if (_statusStr == value)
                {
                    return;
                }

                _statusStr = value;
                OnPropertyChanged("StatusStr");
            }
        }

        public abstract void Refresh();

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                // Raised on the thread that made the change; for a StatusStr set inside Refresh,
                // that is the monitoring thread.
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void MonitoringLoop()
        {
            Thread thisThread = Thread.CurrentThread;
            // Both fields are volatile, so a change made on another thread is seen here; the
            // thread check ends a loop that a newer one has replaced.
            while (_monitoring && _monitoringThread == thisThread)
            {
                Refresh();

                // Checked again after Refresh, so a stop, including one made by Refresh itself,
                // takes effect without one more sleep.
                if (!_monitoring || _monitoringThread != thisThread)
                {
                    break;
                }

                // The interval is read afresh on each pass, so a new value applies from the next
                // sleep.
                Thread.Sleep(_monitoringInterval_MilliSec);
            }
        }

        private volatile bool _monitoring;
        private volatile Thread _monitoringThread;
        private int _monitoringInterval_MilliSec = DEFAULT_MONITORING_INTERVAL_MILLISEC;
        private string _statusStr;
    }
}
