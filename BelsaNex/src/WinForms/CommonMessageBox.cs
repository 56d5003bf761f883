/*
 * Shows a modal error box reporting that the device with the given MAC was not found. The box is
 * titled with the application's product name, and device details are added when supplied.
 */
using System.Windows.Forms;

namespace BelsaNex.WinForms
{
    public class CommonMessageBox
    {
        public static void CantFindDeviceById(string deviceId)
        {
            CantFindDeviceById(deviceId, null);
        }

        public static void CantFindDeviceById(string deviceId, string deviceDetails)
        {
            string message = string.Format("Can't access device API. Device not found.\n\rDevice MAC:[{0}]", deviceId);
            // Only null skips the details line. An empty string still adds "Device details:" with
            // nothing after it.
            if (deviceDetails != null)
            {
                message += string.Format("\n\rDevice details:{0}", deviceDetails);
            }
            MessageBox.Show(message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
