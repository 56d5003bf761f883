using BelsaNex.ViewModels;
using ObroVel;

namespace BelsaNex.Services
{
    /// <summary>
    /// Variant backed by the COM wrapper, exposing typed node lookups by id or index.
    /// </summary>
    public interface IAddpService : ITechDeviceService
    {
        TechNodeDevice GetTechNodeDeviceById(string id);
        TechNodeDevice GetTechNodeDeviceAt(int index);
        AddpCOMWrapperClass AddpComWrapper { get; }
    }

    /// <summary>
    /// Variant that finds TechPoint units by its own UDP broadcast protocol.
    /// </summary>
    public interface ITechPointDeviceService : ITechDeviceService
    {
    }

    /// <summary>
    /// Device discovery; SearchDevices returns an int count and rebuilds the list from that search.
    /// </summary>
    public interface ITechDeviceService
    {
        /// <summary>Search for devices and replace the devices list with them.
        /// Devices of earlier searches are dropped, because a device reads by its index in the
        /// last scan; the list holds exactly the devices found by this search.
        /// </summary>
        int SearchDevices();

        TechDevice GetDeviceAt(int index);

        TechDevice GetDeviceById(string id);
    }
}
