/*
 * Shows a device's user name and FTP password for editing and, only when OK is clicked, writes
 * both back into the device object; Cancel closes without touching it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BelsaNex.ViewModels;

namespace BelsaNex.WinForms.Dialogs
{
    /// <summary>
    /// Edits the login that the FTP client and the firmware upload use for a device. OK stores
    /// it in the device, Cancel leaves it as it was.
    /// </summary>
    public class SetPassword : Form
    {
        #region Private members

        private System.ComponentModel.IContainer components = null;
        private Label _lblUsername;
        private TextBox _tbUsername;
        private Label _lblPassword;
        private TextBox _tbPassword;
        private Button _btnOK;
        private Button _btnCancel;

        private TechDevice _device;

        #endregion

        #region Ctor & destructor

        public SetPassword(TechDevice device)
        {
            _device = device;

            InitializeComponent();

            // Set after InitializeComponent, which would otherwise overwrite this title with its
            // plain "FTP login".
            this.Text = string.Format("FTP login - {0} ({1})", device.Name, device.IpAddress);
            _tbUsername.Text = device.UserName;
            _tbPassword.Text = device.FtpPassword;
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
            this._lblUsername = new Label();
            this._tbUsername = new TextBox();
            this._lblPassword = new Label();
            this._tbPassword = new TextBox();
            this._btnOK = new Button();
            this._btnCancel = new Button();
            this.SuspendLayout();
            // 
            // _lblUsername
            // 
            this._lblUsername.Location = new Point(12, 15);
            this._lblUsername.Name = "_lblUsername";
            this._lblUsername.Size = new Size(90, 20);
            this._lblUsername.TabIndex = 0;
            this._lblUsername.Text = "User name";
            // 
            // _tbUsername
            // 
            this._tbUsername.Location = new Point(108, 12);
            this._tbUsername.Name = "_tbUsername";
            this._tbUsername.Size = new Size(180, 20);
            this._tbUsername.TabIndex = 1;
            // 
            // _lblPassword
            // 
            this._lblPassword.Location = new Point(12, 41);
            this._lblPassword.Name = "_lblPassword";
            this._lblPassword.Size = new Size(90, 20);
            this._lblPassword.TabIndex = 2;
            this._lblPassword.Text = "Password";
            // 
            // _tbPassword
            // 
            this._tbPassword.Location = new Point(108, 38);
            this._tbPassword.Name = "_tbPassword";
            this._tbPassword.Size = new Size(180, 20);
            this._tbPassword.TabIndex = 3;
            this._tbPassword.UseSystemPasswordChar = true;
            // 
            // _btnOK
            // 
            this._btnOK.DialogResult = DialogResult.OK;
            this._btnOK.Location = new Point(132, 74);
            this._btnOK.Name = "_btnOK";
            this._btnOK.Size = new Size(75, 23);
            this._btnOK.TabIndex = 4;
            this._btnOK.Text = "OK";
            this._btnOK.UseVisualStyleBackColor = true;
            this._btnOK.Click += new EventHandler(this._btnOK_Click);
            // 
            // _btnCancel
            // 
            this._btnCancel.DialogResult = DialogResult.Cancel;
            this._btnCancel.Location = new Point(213, 74);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new Size(75, 23);
            this._btnCancel.TabIndex = 5;
            this._btnCancel.Text = "Cancel";
            this._btnCancel.UseVisualStyleBackColor = true;
            // 
            // SetPassword
            // 
            this.AcceptButton = this._btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this._btnCancel;
            this.ClientSize = new Size(300, 109);
            this.Controls.Add(this._btnCancel);
            this.Controls.Add(this._btnOK);
            this.Controls.Add(this._tbPassword);
            this.Controls.Add(this._lblPassword);
            this.Controls.Add(this._tbUsername);
            this.Controls.Add(this._lblUsername);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetPassword";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "FTP login";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Events

        private void _btnOK_Click(object sender, EventArgs e)
        {
            // Runs before the form closes, because _btnOK's DialogResult.OK closes the form after
            // Click; pressing Enter reaches here too, since OK is the AcceptButton. Empty boxes
            // store empty strings.
            _device.UserName = _tbUsername.Text;
            _device.FtpPassword = _tbPassword.Text;
        }

        #endregion
    }
}
