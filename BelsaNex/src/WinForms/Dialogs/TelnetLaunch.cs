/*
 * Dialog that starts puttytel against a host and port typed by the user. When built with an
 * IAddpService and device id, Init looks the device up and prefills its IP address, closing the
 * dialog if the device is not found. Text changes in either field re-run EnableControls. The
 * Telnet button checks the port and host before RunExe starts the process, and the dialog closes
 * only on success.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using BelsaNex.Services;
using BelsaNex.ViewModels;

namespace BelsaNex.WinForms.Dialogs
{
    public partial class TelnetLaunch : Form
    {
        #region -=[ Internal members ]=-

        private bool _useDeviceAPI;
        private IAddpService _addpService;
        private string _deviceID;

        #endregion

        #region -=[ Constructors ]=-

        public TelnetLaunch(IAddpService addpService, string deviceId)
        {
            _addpService = addpService;
            _deviceID = deviceId;

            Init();
        }

        public TelnetLaunch()
        {
            _addpService = null;
            _deviceID = null;

            Init();
        }
        #endregion

        private void Init()
        {
            _useDeviceAPI = (_addpService != null);
            // Controls exist only after this call, so the prefill and EnableControls must come
            // after it.
            InitializeComponent();
            if (_useDeviceAPI) 
            {
                TechDevice d = _addpService.GetDeviceById(_deviceID);
                if (d == null)
                {
                    CommonMessageBox.CantFindDeviceById(_deviceID);
                    // The return skips both the prefill and EnableControls.
                    Close();
                    return;
                }

                _tbIPAddress.Text = d.IpAddress;
            }
            
            EnableControls();
        }

        /// <summary>
        /// Runs the process provided by name.
        /// </summary>
        /// <param name="exeName">The executable file.</param>
        /// <returns>True if the process was started; otherwise - false</returns>
        private bool RunExe(string exeName, string args, bool showErr)
        {
            try
            {
                ProcessStartInfo si = new ProcessStartInfo(exeName, args);
                // The inner catch adds the executable name and arguments to any start failure. The
                // outer catch turns that into an optional message box and a false result.
                try
                {
                    Process.Start(si);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("Failed executing [{0}] with params: \r\n [{1}]", exeName, args), ex);
                }
            }
            catch (Exception ex)
            {
                if (showErr)
                {
                    MessageBox.Show(
                        string.Format("Error [{0}] \r\n Details:\r\n{1}", ex.Message, ex.ToString()),
                        Application.ProductName, 
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                        );
                }
                return false; // failed executing
            }

            return true;
        }

        /// <summary>
        /// Enables/Disables controls
        /// </summary>
        private void EnableControls()
        {
            // The port text is checked as a number only on click, not here.
            _btnOK.Enabled = !string.IsNullOrEmpty(_tbIPAddress.Text) && !string.IsNullOrEmpty(_cbPort.Text);
        }

        private void _btnOK_Click(object sender, EventArgs e)
        {
            int port;
            // For example, "1002" parses to 1002, while "abc" shows this prompt and returns.
            if (int.TryParse(_cbPort.Text, out port) == false)
            {
                MessageBox.Show("Please enter port number.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            string host = _tbIPAddress.Text.Trim();
            // A leading dash, spaces, tabs or quotes are refused, so the host reaches puttytel as
            // one plain argument and not as an option.
            if (host.StartsWith("-") || host.IndexOfAny(new[] { ' ', '\t', '"' }) >= 0)
            {
                MessageBox.Show("Please enter a valid IP address.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // For host h and port 1000, the arguments are "h -P 1000". On failure the dialog stays
            // open.
            if(RunExe("puttytel.exe", string.Format(@"{0} -P {1}", host, port), true))
                Close();
        }

        private void _tbIPAddress_TextChanged(object sender, EventArgs e)
        {
            EnableControls();
        }

        private void _cbPort_TextChanged(object sender, EventArgs e)
        {
            EnableControls();
        }

        private void _btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
