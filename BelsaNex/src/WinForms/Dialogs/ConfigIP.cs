/*
 * A dialog that fills its fields from the device's current IP settings and lets the user pick DHCP
 * or static addressing. Apply checks the password and, for static, all three addresses, then sends
 * the change. A TechNodeDevice is changed through the ADDP COM calls with packed 32-bit addresses.
 * Any other device is sent a TpMsg_ChangeIpConfig message as a TechPointDevice. Any exception
 * during the send is shown as the failure reason.
 */
using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using BelsaNex.TechPoint;
using BelsaNex.ViewModels;

namespace BelsaNex.WinForms.Dialogs
{
    /// <summary>
    /// Changes a device's IP settings: automatic (DHCP) or a static address, mask and gateway.
    /// Closes with DialogResult.Yes once the device accepted them; on a failure it shows the
    /// reason and stays open.
    /// </summary>
    public class ConfigIP : Form
    {
        #region Private members

        private System.ComponentModel.IContainer components = null;
        private RadioButton _rbAutomatic;
        private RadioButton _rbStatic;
        private Label _lblIPAddress;
        private TextBox _tbIPAddress;
        private Label _lblSubnetMask;
        private TextBox _tbSubnetMask;
        private Label _lblGateway;
        private TextBox _tbGateway;
        private Label _lblPassword;
        private TextBox _tbPassword;
        private Button _btnApply;
        private Button _btnCancel;

        /// <summary>
        /// ChangeIp uses this as a TechNodeDevice when it is one, and otherwise casts it to
        /// TechPointDevice.
        /// </summary>
        private TechDevice _device;

        #endregion

        #region Ctor & destructor

        public ConfigIP(TechDevice device)
        {
            _device = device;

            InitializeComponent();

            this.Text = string.Format("Change IP - {0}", device.Name);
            _tbIPAddress.Text = device.IpAddress;
            _tbSubnetMask.Text = device.SubnetMask;
            _tbGateway.Text = device.GatewayAddress;
            // Only DhcpMode Enabled selects automatic; any other mode selects static.
            _rbAutomatic.Checked = (device.DhcpMode == TechDevice.enDHCPMode.Enabled);
            // The static button is set explicitly so that exactly one of the two buttons starts
            // checked.
            _rbStatic.Checked = !_rbAutomatic.Checked;
            // CheckedChanged does not fire when _rbAutomatic stays unchecked, so the address
            // fields are enabled or disabled here directly.
            EnableControls();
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
            this._rbAutomatic = new RadioButton();
            this._rbStatic = new RadioButton();
            this._lblIPAddress = new Label();
            this._tbIPAddress = new TextBox();
            this._lblSubnetMask = new Label();
            this._tbSubnetMask = new TextBox();
            this._lblGateway = new Label();
            this._tbGateway = new TextBox();
            this._lblPassword = new Label();
            this._tbPassword = new TextBox();
            this._btnApply = new Button();
            this._btnCancel = new Button();
            this.SuspendLayout();
            // 
            // _rbAutomatic
            // 
            this._rbAutomatic.AutoSize = true;
            this._rbAutomatic.Location = new Point(12, 12);
            this._rbAutomatic.Name = "_rbAutomatic";
            this._rbAutomatic.TabIndex = 1;
            this._rbAutomatic.Text = "Obtain an IP address automatically (DHCP)";
            this._rbAutomatic.UseVisualStyleBackColor = true;
            this._rbAutomatic.CheckedChanged += new EventHandler(this._rbAutomatic_CheckedChanged);
            // 
            // _rbStatic
            // 
            this._rbStatic.AutoSize = true;
            this._rbStatic.Location = new Point(12, 35);
            this._rbStatic.Name = "_rbStatic";
            this._rbStatic.TabIndex = 2;
            this._rbStatic.Text = "Use the following IP address";
            this._rbStatic.UseVisualStyleBackColor = true;
            // 
            // _lblIPAddress
            // 
            this._lblIPAddress.Location = new Point(30, 64);
            this._lblIPAddress.Name = "_lblIPAddress";
            this._lblIPAddress.Size = new Size(90, 20);
            this._lblIPAddress.TabIndex = 3;
            this._lblIPAddress.Text = "IP Address";
            // 
            // _tbIPAddress
            // 
            this._tbIPAddress.Location = new Point(128, 61);
            this._tbIPAddress.Name = "_tbIPAddress";
            this._tbIPAddress.Size = new Size(180, 20);
            this._tbIPAddress.TabIndex = 4;
            // 
            // _lblSubnetMask
            // 
            this._lblSubnetMask.Location = new Point(30, 90);
            this._lblSubnetMask.Name = "_lblSubnetMask";
            this._lblSubnetMask.Size = new Size(90, 20);
            this._lblSubnetMask.TabIndex = 5;
            this._lblSubnetMask.Text = "Subnet Mask";
            // 
            // _tbSubnetMask
            // 
            this._tbSubnetMask.Location = new Point(128, 87);
            this._tbSubnetMask.Name = "_tbSubnetMask";
            this._tbSubnetMask.Size = new Size(180, 20);
            this._tbSubnetMask.TabIndex = 6;
            // 
            // _lblGateway
            // 
            this._lblGateway.Location = new Point(30, 116);
            this._lblGateway.Name = "_lblGateway";
            this._lblGateway.Size = new Size(90, 20);
            this._lblGateway.TabIndex = 7;
            this._lblGateway.Text = "Gateway";
            // 
            // _tbGateway
            // 
            this._tbGateway.Location = new Point(128, 113);
            this._tbGateway.Name = "_tbGateway";
            this._tbGateway.Size = new Size(180, 20);
            this._tbGateway.TabIndex = 8;
            // 
            // _lblPassword
            // 
            this._lblPassword.Location = new Point(12, 152);
            this._lblPassword.Name = "_lblPassword";
            this._lblPassword.Size = new Size(108, 20);
            this._lblPassword.TabIndex = 9;
            this._lblPassword.Text = "Device password";
            // 
            // _tbPassword
            // 
            this._tbPassword.Location = new Point(128, 149);
            this._tbPassword.Name = "_tbPassword";
            this._tbPassword.Size = new Size(180, 20);
            this._tbPassword.TabIndex = 10;
            this._tbPassword.UseSystemPasswordChar = true;
            // 
            // _btnApply
            // 
            this._btnApply.Location = new Point(152, 184);
            this._btnApply.Name = "_btnApply";
            this._btnApply.Size = new Size(75, 23);
            this._btnApply.TabIndex = 11;
            this._btnApply.Text = "Apply";
            this._btnApply.UseVisualStyleBackColor = true;
            this._btnApply.Click += new EventHandler(this._btnApply_Click);
            // 
            // _btnCancel
            // 
            this._btnCancel.DialogResult = DialogResult.Cancel;
            this._btnCancel.Location = new Point(233, 184);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new Size(75, 23);
            this._btnCancel.TabIndex = 12;
            this._btnCancel.Text = "Cancel";
            this._btnCancel.UseVisualStyleBackColor = true;
            // 
            // ConfigIP
            // 
            this.AcceptButton = this._btnApply;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this._btnCancel;
            this.ClientSize = new Size(320, 219);
            this.Controls.Add(this._btnCancel);
            this.Controls.Add(this._btnApply);
            this.Controls.Add(this._tbPassword);
            this.Controls.Add(this._lblPassword);
            this.Controls.Add(this._tbGateway);
            this.Controls.Add(this._lblGateway);
            this.Controls.Add(this._tbSubnetMask);
            this.Controls.Add(this._lblSubnetMask);
            this.Controls.Add(this._tbIPAddress);
            this.Controls.Add(this._lblIPAddress);
            this.Controls.Add(this._rbStatic);
            this.Controls.Add(this._rbAutomatic);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigIP";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Change IP";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Private methods

        private void EnableControls()
        {
            // The address boxes are editable only in static mode.
            _tbIPAddress.Enabled = _tbSubnetMask.Enabled = _tbGateway.Enabled = _rbStatic.Checked;
        }

        /// <summary>
        /// Parses an IPv4 address; tells the user and returns null when the text is not one.
        /// </summary>
        private IPAddress ParseAddress(TextBox textBox, string fieldName)
        {
            IPAddress address;
            // Trim drops surrounding spaces. The family check rejects IPv6 text that TryParse
            // would otherwise accept.
            if (!IPAddress.TryParse(textBox.Text.Trim(), out address) || address.AddressFamily != AddressFamily.InterNetwork)
            {
                MessageBox.Show(string.Format("Please enter a valid {0}.", fieldName), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                textBox.Focus();
                return null;
            }
            return address;
        }

        /// <summary>
        /// Packs an IPv4 address into the 32-bit value the ADDP server takes: the first octet of
        /// the dotted address in the least significant byte.
        /// </summary>
        private static uint PackAddress(IPAddress address)
        {
            byte[] bytes = address.GetAddressBytes();
            return (uint)(bytes[0] | (bytes[1] << 8) | (bytes[2] << 16) | (bytes[3] << 24));
        }

        /// <summary>
        /// Sends the settings; returns null when the device accepted them, else the reason it did
        /// not. Static addresses are null for automatic.
        /// </summary>
        private string ChangeIp(IPAddress ip, IPAddress mask, IPAddress gateway, string password)
        {
            TechNodeDevice techNode = _device as TechNodeDevice;
            if (techNode != null)
            {
                // With no IP, the device is switched to automatic. ChangeIpAddress takes the
                // gateway before the mask.
                bool changed = (ip == null)
                    ? techNode.ChangeIpAddress_AutoChange(password)
                    : techNode.ChangeIpAddress(PackAddress(ip), PackAddress(gateway), PackAddress(mask), password);
                if (changed)
                    return null;

                // On a refusal, getLastCOMError is called before LastError is read as the reason.
                techNode.getLastCOMError();
                return techNode.LastError;
            }

            TechPointDevice techPoint = (TechPointDevice)_device;
            // For DHCP, the message still carries the device's current address, mask and gateway,
            // because all three parsed values are null.
            TpMsg_ChangeIpConfig change = new TpMsg_ChangeIpConfig
            {
                MAC = techPoint.MacAddress,
                Password = password,
                IPv4 = new IPV4
                {
                    IsDhcp = (ip == null),
                    Address = (ip == null) ? techPoint.IpAddress : ip.ToString(),
                    Netmask = (mask == null) ? techPoint.SubnetMask : mask.ToString(),
                    Gateway = (gateway == null) ? techPoint.GatewayAddress : gateway.ToString(),
                    Mac = techPoint.MacAddress,
                },
            };
            // The reply to Send is turned into a reason string, or null when it reports
            // acceptance.
            return DeviceReply.GetFailureReason(techPoint.Send(change));
        }

        #endregion

        #region Events

        /// <summary>
        /// The two radio buttons toggle together, so this single handler covers a change of either
        /// one.
        /// </summary>
        private void _rbAutomatic_CheckedChanged(object sender, EventArgs e)
        {
            EnableControls();
        }

        private void _btnApply_Click(object sender, EventArgs e)
        {
            // A password is required for both modes.
            if (_tbPassword.Text.Length == 0)
            {
                MessageBox.Show("Please enter the device password.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            IPAddress ip = null, mask = null, gateway = null;
            if (_rbStatic.Checked)
            {
                // The checks short-circuit: the first invalid field stops the chain, and
                // ParseAddress has already told the user and focused that field.
                if ((ip = ParseAddress(_tbIPAddress, "IP address")) == null ||
                    (mask = ParseAddress(_tbSubnetMask, "subnet mask")) == null ||
                    (gateway = ParseAddress(_tbGateway, "gateway address")) == null)
                    return;
            }

            string failure;
            // Exceptions from the cast, the COM calls or the send all become the failure text, so
            // the dialog stays open.
            try
            {
                failure = ChangeIp(ip, mask, gateway, _tbPassword.Text);
            }
            catch (Exception ex)
            {
                failure = ex.Message;
            }

            if (failure != null)
            {
                MessageBox.Show(string.Format("The IP settings were not changed.\r\nReason: {0}", failure), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            MessageBox.Show("The IP settings were changed.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Yes tells the caller that the settings changed; the Cancel button closes the dialog
            // with Cancel instead.
            this.DialogResult = DialogResult.Yes;
            Close();
        }

        #endregion
    }
}
