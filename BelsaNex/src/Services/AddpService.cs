/*
 * Builds the ADDP COM wrapper once and reports an initialization failure as an Error event.
 * SearchDevices replaces the device list with one TechNodeDevice per index of the wrapper's latest
 * scan, and each device gets this service as its back-reference. Lookups by position or ID read
 * that same list. All list access is under a lock on _devices, so a lookup never sees a list that
 * is half rebuilt. Search failures are reported as events and are not thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using BelsaNex.ViewModels;
using ObroVel;

namespace BelsaNex.Services
{
    /// <summary>
    /// Finds TechNode units through the ADDP discovery COM server.
    /// </summary>
    public class AddpService : TechDeviceService, IAddpService
    {
        AddpCOMWrapperClass _addpComWrapper;
        List<TechNodeDevice> _devices = new List<TechNodeDevice>();

        public AddpService(IUnityContainer container)
            : base(container)
        {
            _addpComWrapper = new AddpCOMWrapperClass();
            // A zero result is only reported; construction goes on and the wrapper is kept.
            if (_addpComWrapper.Initialize() == 0)
                FireEvent(EventSeverityLevel.Error, "Failed to initialize ADDP: " + _addpComWrapper.GetLastError());
        }

        public AddpCOMWrapperClass AddpComWrapper
        {
            get { return _addpComWrapper; }
        }

        public override int SearchDevices()
        {
            // The lock is held for the whole scan, so lookups wait until the new list is complete.
            lock (_devices)
            {
                // A TechNodeDevice reads by its index in the wrapper's last scan, so devices of
                // earlier scans are dropped.
                _devices.Clear();
                try
                {
                    FireEvent(EventSeverityLevel.Info, "Searching for TechNodes");
                    int count = _addpComWrapper.SearchDevices();
                    // A negative count is the wrapper's failure signal. Throwing sends it to the
                    // catch below, which logs the GetLastError text, and the search then returns
                    // 0.
                    if (count < 0)
                        throw new Exception(_addpComWrapper.GetLastError());

                    for (int index = 0; index < count; index++)
                        _devices.Add(new TechNodeDevice(this, index));

                    FireEvent(EventSeverityLevel.Info, string.Format("Found {0} TechNode(s)", _devices.Count));
                }
                catch (Exception ex)
                {
                    FireEvent(EventSeverityLevel.Error, "TechNode search failed: " + ex.Message);
                }
                // This is the number of devices found, or 0 after a failed scan.
                return _devices.Count;
            }
        }

        public override TechDevice GetDeviceAt(int index)
        {
            return GetTechNodeDeviceAt(index);
        }

        public override TechDevice GetDeviceById(string id)
        {
            return GetTechNodeDeviceById(id);
        }

        public TechNodeDevice GetTechNodeDeviceAt(int index)
        {
            lock (_devices)
            {
                // An index that is negative or past the end gives null rather than throwing.
                return (index >= 0 && index < _devices.Count) ? _devices[index] : null;
            }
        }

        public TechNodeDevice GetTechNodeDeviceById(string id)
        {
            lock (_devices)
            {
                // Gives the first device whose ID matches exactly, or null when none does.
                return _devices.FirstOrDefault(a => a.ID == id);
            }
        }
    }
}
