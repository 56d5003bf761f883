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
    /// Device discovery; SearchDevices returns an int count and keeps earlier devices in the list.
    /// </summary>
    public interface ITechDeviceService
    {
        /// <summary>Search for devices and add them to the devices list.
        /// This is done like so:
        /// * Only unique new devices are added to the list (i.e. can exist in list, without having been found in this search).
        /// * Existing devices are found in the new search are updated (status propties).
        /// </summary>
        int SearchDevices();

        TechDevice GetDeviceAt(int index);

        TechDevice GetDeviceById(string id);
    }
}
