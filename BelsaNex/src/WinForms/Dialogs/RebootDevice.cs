/*
 * Shows a device's name and IP address read-only, takes a password and sends a reboot. A
 * TechNodeDevice reboots through its own RebootDevice call; any other device is treated as a
 * TechPointDevice and gets a Restart message, whose reply DeviceReply.GetFailureReason reads.
 * Reboot returns null on success or a reason otherwise. The click handler turns that reason, or
 * any exception, into a message with the dialog left open; on success it sets DialogResult.Yes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BelsaNex.TechPoint;
using BelsaNex.ViewModels;

namespace BelsaNex.WinForms.Dialogs
{
    /// <summary>
    /// Asks for the device's password and reboots it. Closes with DialogResult.Yes once the
    /// device accepted the reboot; on a failure it shows the reason and stays open.
    /// </summary>
    public class RebootDevice : Form
    {
        #region Private members

        private System.ComponentModel.IContainer components = null;
        private Label _lblDevice;
        private TextBox _tbDevice;
        private Label _lblIPAddress;
        private TextBox _tbIPAddress;
        private Label _lblPassword;
        private TextBox _tbPassword;
        private Button _btnReboot;
        private Button _btnCancel;

        /// <summary>
        /// The device to reboot, fixed by the constructor; Reboot chooses its path by this object's
        /// runtime type.
        /// </summary>
        private TechDevice _device;

        #endregion

        #region Ctor & destructor

        public RebootDevice(TechDevice device)
        {
            _device = device;

            // Must run first: the text boxes filled below are created in InitializeComponent.
            InitializeComponent();

            _tbDevice.Text = device.Name;
            _tbIPAddress.Text = device.IpAddress;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this._lblDevice = new Label();
            this._tbDevice = new TextBox();
            this._lblIPAddress = new Label();
            this._tbIPAddress = new TextBox();
            this._lblPassword = new Label();
            this._tbPassword = new TextBox();
            this._btnReboot = new Button();
            this._btnCancel = new Button();
            this.SuspendLayout();
            // 
            // _lblDevice
            // 
            this._lblDevice.Location = new Point(12, 15);
            this._lblDevice.Name = "_lblDevice";
            this._lblDevice.Size = new Size(90, 20);
            this._lblDevice.TabIndex = 0;
            this._lblDevice.Text = "Device";
            // 
            // _tbDevice
            // 
            this._tbDevice.Location = new Point(108, 12);
            this._tbDevice.Name = "_tbDevice";
            this._tbDevice.ReadOnly = true;
            this._tbDevice.Size = new Size(180, 20);
            this._tbDevice.TabIndex = 1;
            // 
            // _lblIPAddress
            // 
            this._lblIPAddress.Location = new Point(12, 41);
            this._lblIPAddress.Name = "_lblIPAddress";
            this._lblIPAddress.Size = new Size(90, 20);
            this._lblIPAddress.TabIndex = 2;
            this._lblIPAddress.Text = "IP Address";
            // 
            // _tbIPAddress
            // 
            this._tbIPAddress.Location = new Point(108, 38);
            this._tbIPAddress.Name = "_tbIPAddress";
            this._tbIPAddress.ReadOnly = true;
            this._tbIPAddress.Size = new Size(180, 20);
            this._tbIPAddress.TabIndex = 3;
            // 
            // _lblPassword
            // 
            this._lblPassword.Location = new Point(12, 67);
            this._lblPassword.Name = "_lblPassword";
            this._lblPassword.Size = new Size(90, 20);
            this._lblPassword.TabIndex = 4;
            this._lblPassword.Text = "Password";
            // 
            // _tbPassword
            // 
            this._tbPassword.Location = new Point(108, 64);
            this._tbPassword.Name = "_tbPassword";
            this._tbPassword.Size = new Size(180, 20);
            this._tbPassword.TabIndex = 5;
            this._tbPassword.UseSystemPasswordChar = true;
            // 
            // _btnReboot
            // 
            this._btnReboot.Location = new Point(132, 100);
            this._btnReboot.Name = "_btnReboot";
            this._btnReboot.Size = new Size(75, 23);
            this._btnReboot.TabIndex = 6;
            this._btnReboot.Text = "Reboot";
            this._btnReboot.UseVisualStyleBackColor = true;
            this._btnReboot.Click += new EventHandler(this._btnReboot_Click);
            // 
            // _btnCancel
            // 
            this._btnCancel.DialogResult = DialogResult.Cancel;
            this._btnCancel.Location = new Point(213, 100);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new Size(75, 23);
            this._btnCancel.TabIndex = 7;
            this._btnCancel.Text = "Cancel";
            this._btnCancel.UseVisualStyleBackColor = true;
            // 
            // RebootDevice
            // 
            this.AcceptButton = this._btnReboot;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this._btnCancel;
            this.ClientSize = new Size(300, 135);
            this.Controls.Add(this._btnCancel);
            this.Controls.Add(this._btnReboot);
            this.Controls.Add(this._tbPassword);
            this.Controls.Add(this._lblPassword);
            this.Controls.Add(this._tbIPAddress);
            this.Controls.Add(this._lblIPAddress);
            this.Controls.Add(this._tbDevice);
            this.Controls.Add(this._lblDevice);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RebootDevice";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Reboot device";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Sends the reboot; returns null when the device accepted it, else the reason it did not.
        /// </summary>
        private string Reboot(string password)
        {
            TechNodeDevice techNode = _device as TechNodeDevice;
            if (techNode != null)
            {
                if (techNode.RebootDevice(password))
                    return null;

                techNode.getLastCOMError();
                return techNode.LastError;
            }

            // Any device that is not a TechNodeDevice must be a TechPointDevice; otherwise this
            // cast throws InvalidCastException, which the click handler shows as the failure
            // reason.
            TechPointDevice techPoint = (TechPointDevice)_device;
            TpMsg_SimpleMessage restart = new TpMsg_SimpleMessage(TpMsg_SimpleMessageEnum.Restart) { Password = password };
            return DeviceReply.GetFailureReason(techPoint.Send(restart));
        }

        #endregion

        #region Events

        private void _btnReboot_Click(object sender, EventArgs e)
        {
            // An empty password is refused before anything is sent to the device, and the dialog
            // stays open.
            if (_tbPassword.Text.Length == 0)
            {
                MessageBox.Show("Please enter the device password.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            string failure;
            try
            {
                failure = Reboot(_tbPassword.Text);
            }
            catch (Exception ex)
            {
                failure = ex.Message;
            }

            if (failure != null)
            {
                MessageBox.Show(string.Format("The device was not rebooted.\r\nReason: {0}", failure), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            MessageBox.Show("The device is rebooting.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            // The Reboot button has no DialogResult of its own, so only this line gives the caller
            // Yes; every failure returns above and leaves the form open.
            this.DialogResult = DialogResult.Yes;
            Close();
        }

        #endregion
    }
}
