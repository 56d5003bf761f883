namespace BelsaNex.WinForms.Dialogs
{
    partial class TelnetLaunch
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this._lblIPAddress = new System.Windows.Forms.Label();
            this._tbIPAddress = new System.Windows.Forms.TextBox();
            this._btnOK = new System.Windows.Forms.Button();
            this._lblPort = new System.Windows.Forms.Label();
            this._cbPort = new System.Windows.Forms.ComboBox();
            this._btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _lblIPAddress
            // 
            this._lblIPAddress.BackColor = System.Drawing.SystemColors.Info;
            this._lblIPAddress.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._lblIPAddress.ForeColor = System.Drawing.SystemColors.ControlText;
            this._lblIPAddress.Location = new System.Drawing.Point(12, 9);
            this._lblIPAddress.Name = "_lblIPAddress";
            this._lblIPAddress.Size = new System.Drawing.Size(134, 20);
            this._lblIPAddress.TabIndex = 12;
            this._lblIPAddress.Text = "IP Address";
            this._lblIPAddress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _tbIPAddress
            // 
            this._tbIPAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._tbIPAddress.ForeColor = System.Drawing.SystemColors.Highlight;
            this._tbIPAddress.Location = new System.Drawing.Point(152, 9);
            this._tbIPAddress.Name = "_tbIPAddress";
            this._tbIPAddress.Size = new System.Drawing.Size(155, 21);
            this._tbIPAddress.TabIndex = 13;
            this._tbIPAddress.TextChanged += new System.EventHandler(this._tbIPAddress_TextChanged);
            // 
            // _btnOK
            // 
            this._btnOK.Location = new System.Drawing.Point(152, 84);
            this._btnOK.Name = "_btnOK";
            this._btnOK.Size = new System.Drawing.Size(75, 23);
            this._btnOK.TabIndex = 18;
            this._btnOK.Text = "Telnet";
            this._btnOK.UseVisualStyleBackColor = true;
            this._btnOK.Click += new System.EventHandler(this._btnOK_Click);
            // 
            // _lblPort
            // 
            this._lblPort.BackColor = System.Drawing.SystemColors.Info;
            this._lblPort.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._lblPort.ForeColor = System.Drawing.SystemColors.ControlText;
            this._lblPort.Location = new System.Drawing.Point(12, 42);
            this._lblPort.Name = "_lblPort";
            this._lblPort.Size = new System.Drawing.Size(134, 20);
            this._lblPort.TabIndex = 14;
            this._lblPort.Text = "Port";
            this._lblPort.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _cbPort
            // 
            this._cbPort.FormattingEnabled = true;
            this._cbPort.Items.AddRange(new object[] {
            "900",
            "1000",
            "1002"});
            this._cbPort.Location = new System.Drawing.Point(152, 43);
            this._cbPort.Name = "_cbPort";
            this._cbPort.Size = new System.Drawing.Size(155, 21);
            this._cbPort.TabIndex = 19;
            this._cbPort.TextChanged += new System.EventHandler(this._cbPort_TextChanged);
            // 
            // _btnCancel
            // 
            this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnCancel.Location = new System.Drawing.Point(233, 84);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(75, 23);
            this._btnCancel.TabIndex = 20;
            this._btnCancel.Text = "Cancel";
            this._btnCancel.UseVisualStyleBackColor = true;
            this._btnCancel.Click += new System.EventHandler(this._btnCancel_Click);
            // 
            // TelnetLaunch
            // 
            this.AcceptButton = this._btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(317, 130);
            this.Controls.Add(this._btnCancel);
            this.Controls.Add(this._cbPort);
            this.Controls.Add(this._lblIPAddress);
            this.Controls.Add(this._tbIPAddress);
            this.Controls.Add(this._btnOK);
            this.Controls.Add(this._lblPort);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "TelnetLaunch";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Telnet";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label _lblIPAddress;
        private System.Windows.Forms.TextBox _tbIPAddress;
        private System.Windows.Forms.Button _btnOK;
        private System.Windows.Forms.Label _lblPort;
        private System.Windows.Forms.ComboBox _cbPort;
        private System.Windows.Forms.Button _btnCancel;
    }
}
