/*
 * Contract for a switchable, interval-polled service monitor with a status string and change
 * notifications.
 */
using System.ComponentModel;

namespace MitaRel.Common.Helpers.Monitoring
{
    public interface ITsServiceMonitor : INotifyPropertyChanged
    {
        bool Monitoring { get; set; }
        int MonitoringInterval_MilliSec { get; set; }
        string StatusStr { get; }

        void Refresh();
    }
}
