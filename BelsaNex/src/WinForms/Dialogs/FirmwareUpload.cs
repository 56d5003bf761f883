/*
 * A modal Windows Forms dialog that sends a firmware image file to a device over FTP or secure
 * FTP, then waits for the device to restart and answer again. The image path, address and
 * credentials come from the user, from a device service looked up by ID, or from saved connection
 * settings passed in by a caller. Progress is driven by a stage value: each MoveOperationStage_
 * method sets the next stage, and the stage setter re-evaluates which controls are enabled. Upload
 * completion arrives on a library callback and is marshalled back to the form thread, after which
 * a BackgroundWorker polls the device until it has gone down and come back, or until four minutes
 * pass. Closing or cancelling asks for confirmation during the upload and wait stages and shuts
 * the connection down.
 */
using System;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Net.NetworkInformation;

using EnterpriseDT.Net.Ftp;
using EnterpriseDT.Net.Ftp.Forms;

using BelsaNex;
using BelsaNex.Properties;
using BelsaNex.Services;
using BelsaNex.ViewModels;

namespace BelsaNex.WinForms.Dialogs
{
    public class FirmwareUpload : Form
    {
        #region Constants

        /// <summary>
        /// Unit of MySleep in milliseconds, so MySleep(1) pauses the calling thread for half a
        /// second.
        /// </summary>
        private const int THREAD_WAIT_INTERVAL = 500;
        /// <summary>
        /// Reply timeout in milliseconds for both the Ping button and the restart poll, so one poll
        /// round can take up to 4 s before its 500 ms sleep.
        /// </summary>
        private const int PING_REPLY_TIME_OUT = 4000;
        /// <summary>
        /// Upper bound on the restart wait: 1000 * 60 * 4 = 240000 ms, which is four minutes
        /// measured from the start of the background wait.
        /// </summary>
        private const int TECH_NODE_WAIT_FOR_REBOOT_INTERVAL = (1000 * 60 * 4);

        /// <summary>
        /// Remote file name every upload is written under, whatever the local file is called; it is
        /// also the only file name the Browse dialog filter offers.
        /// </summary>
        private const string DEVICE_IMAGE_FILE_NAME = "image.bin";
        /// <summary>
        /// Remote directory that IsUploadedFileDeviceImage compares against, ignoring case.
        /// </summary>
        private const string DEVICE_ROOT_DIRECTORY = @"\FLASH0\/";

        #endregion

        #region Private Members

        private System.ComponentModel.IContainer components;
        private ProgressBar _pbWait;
        private Button _btnCancel;
        private FTPStatusBar _ftpStatusBar;
        private TextBox _tbStatus;
        private GroupBox _gbStatus;
        private Panel _pnlProgress;
        private Panel pnlStatus;
        private Panel _panelFtpStatus;
        /// <summary>
        /// Created with the components container, so Dispose releases it together with the tooltip.
        /// </summary>
        private SecureFTPConnection _exFTPConnection;
        private Panel _pnlConnSettings;
        private TextBox _tbUsername;
        private Label _lblUsername;
        private Label _lblPassword;
        private TextBox _tbPassword;
        private TextBox _tbImagePath;
        private Label _lblImagePath;
        private Button _btnUpload;
        private Label _lblTitle;
        private Button _btnBrowse;
        private Button _btnClose;
        private Panel _pnlStatus;
        private Label _lblIPAddress;
        private TextBox _tbIPAddress;
        private Button _btnPing;
        private Button _btnNewSession;
        private ToolTip _toolTip1;
        private CheckBox _cbValidateServerCert;
        private CheckBox _cbSecureConnection;

        /// <summary>
        /// Disposes the designer container, which owns the FTP connection and tooltip, before the
        /// base form releases its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._pbWait = new System.Windows.Forms.ProgressBar();
            this._btnCancel = new System.Windows.Forms.Button();
            this._ftpStatusBar = new EnterpriseDT.Net.Ftp.Forms.FTPStatusBar();
            this._exFTPConnection = new EnterpriseDT.Net.Ftp.SecureFTPConnection(this.components);
            this._tbStatus = new System.Windows.Forms.TextBox();
            this._gbStatus = new System.Windows.Forms.GroupBox();
            this._pnlProgress = new System.Windows.Forms.Panel();
            this.pnlStatus = new System.Windows.Forms.Panel();
            this._pnlStatus = new System.Windows.Forms.Panel();
            this._panelFtpStatus = new System.Windows.Forms.Panel();
            this._pnlConnSettings = new System.Windows.Forms.Panel();
            this._cbValidateServerCert = new System.Windows.Forms.CheckBox();
            this._cbSecureConnection = new System.Windows.Forms.CheckBox();
            this._btnNewSession = new System.Windows.Forms.Button();
            this._btnPing = new System.Windows.Forms.Button();
            this._lblIPAddress = new System.Windows.Forms.Label();
            this._tbIPAddress = new System.Windows.Forms.TextBox();
            this._btnClose = new System.Windows.Forms.Button();
            this._lblTitle = new System.Windows.Forms.Label();
            this._btnBrowse = new System.Windows.Forms.Button();
            this._btnUpload = new System.Windows.Forms.Button();
            this._tbImagePath = new System.Windows.Forms.TextBox();
            this._lblImagePath = new System.Windows.Forms.Label();
            this._tbUsername = new System.Windows.Forms.TextBox();
            this._lblUsername = new System.Windows.Forms.Label();
            this._lblPassword = new System.Windows.Forms.Label();
            this._tbPassword = new System.Windows.Forms.TextBox();
            this._toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this._gbStatus.SuspendLayout();
            this._pnlProgress.SuspendLayout();
            this.pnlStatus.SuspendLayout();
            this._pnlStatus.SuspendLayout();
            this._panelFtpStatus.SuspendLayout();
            this._pnlConnSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // _pbWait
            // 
            this._pbWait.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this._pbWait.Location = new System.Drawing.Point(12, 12);
            this._pbWait.MarqueeAnimationSpeed = 50;
            this._pbWait.Name = "_pbWait";
            this._pbWait.Size = new System.Drawing.Size(587, 23);
            this._pbWait.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this._pbWait.TabIndex = 0;
            // 
            // _btnCancel
            // 
            this._btnCancel.Location = new System.Drawing.Point(237, 177);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(75, 23);
            this._btnCancel.TabIndex = 11;
            this._btnCancel.Text = "Cancel";
            this._btnCancel.UseVisualStyleBackColor = true;
            this._btnCancel.Click += new System.EventHandler(this._btnCancel_Click);
            // 
            // _ftpStatusBar
            // 
            this._ftpStatusBar.Connection = this._exFTPConnection;
            this._ftpStatusBar.FileSizeLabel.BackColor = System.Drawing.SystemColors.Control;
            this._ftpStatusBar.FileSizeLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._ftpStatusBar.FileSizeLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this._ftpStatusBar.FileSizeLabel.Location = new System.Drawing.Point(0, 0);
            this._ftpStatusBar.FileSizeLabel.Name = "sizeLabel";
            this._ftpStatusBar.FileSizeLabel.Size = new System.Drawing.Size(56, 20);
            this._ftpStatusBar.FileSizeLabel.TabIndex = 18;
            this._ftpStatusBar.FileSizeLabel.Text = "12 KB";
            this._ftpStatusBar.FileSizeLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this._ftpStatusBar.Location = new System.Drawing.Point(2, 3);
            this._ftpStatusBar.Name = "_ftpStatusBar";
            this._ftpStatusBar.PercentageLabel.BackColor = System.Drawing.SystemColors.Control;
            this._ftpStatusBar.PercentageLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._ftpStatusBar.PercentageLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this._ftpStatusBar.PercentageLabel.Location = new System.Drawing.Point(122, 0);
            this._ftpStatusBar.PercentageLabel.Name = "percentageLabel";
            this._ftpStatusBar.PercentageLabel.Size = new System.Drawing.Size(35, 20);
            this._ftpStatusBar.PercentageLabel.TabIndex = 21;
            this._ftpStatusBar.PercentageLabel.Text = "28%";
            this._ftpStatusBar.PercentageLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // _ftpStatusBar.ProgressBar
            // 
            this._ftpStatusBar.ProgressBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this._ftpStatusBar.ProgressBar.Location = new System.Drawing.Point(216, 0);
            this._ftpStatusBar.ProgressBar.Name = "progressBar";
            this._ftpStatusBar.ProgressBar.Size = new System.Drawing.Size(116, 20);
            this._ftpStatusBar.ProgressBar.TabIndex = 24;
            this._ftpStatusBar.ProgressBar.Value = 28;
            this._ftpStatusBar.Size = new System.Drawing.Size(607, 20);
            this._ftpStatusBar.SpeedLabel.BackColor = System.Drawing.SystemColors.Control;
            this._ftpStatusBar.SpeedLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._ftpStatusBar.SpeedLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this._ftpStatusBar.SpeedLabel.Location = new System.Drawing.Point(56, 0);
            this._ftpStatusBar.SpeedLabel.Name = "speedLabel";
            this._ftpStatusBar.SpeedLabel.Size = new System.Drawing.Size(66, 20);
            this._ftpStatusBar.SpeedLabel.TabIndex = 20;
            this._ftpStatusBar.SpeedLabel.Text = "3 KB/s";
            this._ftpStatusBar.SpeedLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // _ftpStatusBar.StatusLabel
            // 
            this._ftpStatusBar.StatusLabel.AutoEllipsis = true;
            this._ftpStatusBar.StatusLabel.BackColor = System.Drawing.SystemColors.Control;
            this._ftpStatusBar.StatusLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._ftpStatusBar.StatusLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._ftpStatusBar.StatusLabel.Location = new System.Drawing.Point(0, 0);
            this._ftpStatusBar.StatusLabel.Name = "statusLabel";
            this._ftpStatusBar.StatusLabel.Size = new System.Drawing.Size(275, 20);
            this._ftpStatusBar.StatusLabel.TabIndex = 19;
            this._ftpStatusBar.StatusLabel.Text = "Downloading filename";
            this._ftpStatusBar.StopButton.Dock = System.Windows.Forms.DockStyle.Left;
            this._ftpStatusBar.StopButton.Location = new System.Drawing.Point(216, 0);
            this._ftpStatusBar.StopButton.Name = "stopButton";
            this._ftpStatusBar.StopButton.Size = new System.Drawing.Size(17, 20);
            this._ftpStatusBar.StopButton.TabIndex = 23;
            this._ftpStatusBar.StopButton.Visible = false;
            this._ftpStatusBar.TabIndex = 0;
            this._ftpStatusBar.TabStop = true;
            this._ftpStatusBar.TimeLeftLabel.BackColor = System.Drawing.SystemColors.Control;
            this._ftpStatusBar.TimeLeftLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._ftpStatusBar.TimeLeftLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this._ftpStatusBar.TimeLeftLabel.Location = new System.Drawing.Point(157, 0);
            this._ftpStatusBar.TimeLeftLabel.Name = "timeLeftLabel";
            this._ftpStatusBar.TimeLeftLabel.Size = new System.Drawing.Size(59, 20);
            this._ftpStatusBar.TimeLeftLabel.TabIndex = 22;
            this._ftpStatusBar.TimeLeftLabel.Text = "00:03:45";
            this._ftpStatusBar.TimeLeftLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // _ftpStatusBar.TransferPanel
            // 
            this._ftpStatusBar.TransferPanel.Controls.Add(this._ftpStatusBar.ProgressBar);
            this._ftpStatusBar.TransferPanel.Controls.Add(this._ftpStatusBar.StopButton);
            this._ftpStatusBar.TransferPanel.Controls.Add(this._ftpStatusBar.TimeLeftLabel);
            this._ftpStatusBar.TransferPanel.Controls.Add(this._ftpStatusBar.PercentageLabel);
            this._ftpStatusBar.TransferPanel.Controls.Add(this._ftpStatusBar.SpeedLabel);
            this._ftpStatusBar.TransferPanel.Controls.Add(this._ftpStatusBar.FileSizeLabel);
            this._ftpStatusBar.TransferPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this._ftpStatusBar.TransferPanel.Location = new System.Drawing.Point(275, 0);
            this._ftpStatusBar.TransferPanel.Name = "transferPanel";
            this._ftpStatusBar.TransferPanel.Size = new System.Drawing.Size(332, 20);
            this._ftpStatusBar.TransferPanel.TabIndex = 17;
            this._ftpStatusBar.VisibleWhenIdle = false;
            // 
            // _exFTPConnection
            // 
            this._exFTPConnection.ClientPrivateKeyBytes = null;
            // 
            // _exFTPConnection.DefaultSyncRules
            // 
            this._exFTPConnection.DefaultSyncRules.FilterCallback = null;
            this._exFTPConnection.LicenseKey = "<LICENSE_KEY>";
            this._exFTPConnection.LicenseOwner = "<LICENSE_OWNER>";
            this._exFTPConnection.ParentControl = this;
            // 
            // _tbStatus
            // 
            this._tbStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this._tbStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._tbStatus.Location = new System.Drawing.Point(3, 16);
            this._tbStatus.Multiline = true;
            this._tbStatus.Name = "_tbStatus";
            this._tbStatus.ReadOnly = true;
            this._tbStatus.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this._tbStatus.Size = new System.Drawing.Size(605, 150);
            this._tbStatus.TabIndex = 0;
            // 
            // _gbStatus
            // 
            this._gbStatus.Controls.Add(this._tbStatus);
            this._gbStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this._gbStatus.Location = new System.Drawing.Point(0, 0);
            this._gbStatus.Name = "_gbStatus";
            this._gbStatus.Size = new System.Drawing.Size(611, 169);
            this._gbStatus.TabIndex = 0;
            this._gbStatus.TabStop = false;
            this._gbStatus.Text = "Status";
            // 
            // _pnlProgress
            // 
            this._pnlProgress.Controls.Add(this._pbWait);
            this._pnlProgress.Dock = System.Windows.Forms.DockStyle.Top;
            this._pnlProgress.Location = new System.Drawing.Point(0, 0);
            this._pnlProgress.Name = "_pnlProgress";
            this._pnlProgress.Size = new System.Drawing.Size(611, 49);
            this._pnlProgress.TabIndex = 0;
            // 
            // pnlStatus
            // 
            this.pnlStatus.Controls.Add(this._pnlStatus);
            this.pnlStatus.Controls.Add(this._panelFtpStatus);
            this.pnlStatus.Controls.Add(this._pnlProgress);
            this.pnlStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlStatus.Location = new System.Drawing.Point(0, 212);
            this.pnlStatus.Name = "pnlStatus";
            this.pnlStatus.Size = new System.Drawing.Size(611, 243);
            this.pnlStatus.TabIndex = 8;
            // 
            // _pnlStatus
            // 
            this._pnlStatus.Controls.Add(this._gbStatus);
            this._pnlStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlStatus.Location = new System.Drawing.Point(0, 49);
            this._pnlStatus.Name = "_pnlStatus";
            this._pnlStatus.Size = new System.Drawing.Size(611, 169);
            this._pnlStatus.TabIndex = 1;
            // 
            // _panelFtpStatus
            // 
            this._panelFtpStatus.Controls.Add(this._ftpStatusBar);
            this._panelFtpStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._panelFtpStatus.Location = new System.Drawing.Point(0, 218);
            this._panelFtpStatus.Name = "_panelFtpStatus";
            this._panelFtpStatus.Padding = new System.Windows.Forms.Padding(2);
            this._panelFtpStatus.Size = new System.Drawing.Size(611, 25);
            this._panelFtpStatus.TabIndex = 6;
            // 
            // _pnlConnSettings
            // 
            this._pnlConnSettings.Controls.Add(this._cbValidateServerCert);
            this._pnlConnSettings.Controls.Add(this._cbSecureConnection);
            this._pnlConnSettings.Controls.Add(this._btnNewSession);
            this._pnlConnSettings.Controls.Add(this._btnPing);
            this._pnlConnSettings.Controls.Add(this._lblIPAddress);
            this._pnlConnSettings.Controls.Add(this._tbIPAddress);
            this._pnlConnSettings.Controls.Add(this._btnClose);
            this._pnlConnSettings.Controls.Add(this._btnCancel);
            this._pnlConnSettings.Controls.Add(this._lblTitle);
            this._pnlConnSettings.Controls.Add(this._btnBrowse);
            this._pnlConnSettings.Controls.Add(this._btnUpload);
            this._pnlConnSettings.Controls.Add(this._tbImagePath);
            this._pnlConnSettings.Controls.Add(this._lblImagePath);
            this._pnlConnSettings.Controls.Add(this._tbUsername);
            this._pnlConnSettings.Controls.Add(this._lblUsername);
            this._pnlConnSettings.Controls.Add(this._lblPassword);
            this._pnlConnSettings.Controls.Add(this._tbPassword);
            this._pnlConnSettings.Dock = System.Windows.Forms.DockStyle.Top;
            this._pnlConnSettings.Location = new System.Drawing.Point(0, 0);
            this._pnlConnSettings.Name = "_pnlConnSettings";
            this._pnlConnSettings.Size = new System.Drawing.Size(611, 212);
            this._pnlConnSettings.TabIndex = 1;
            // 
            // _cbValidateServerCert
            // 
            this._cbValidateServerCert.AutoSize = true;
            this._cbValidateServerCert.Location = new System.Drawing.Point(411, 98);
            this._cbValidateServerCert.Name = "_cbValidateServerCert";
            this._cbValidateServerCert.Size = new System.Drawing.Size(145, 17);
            this._cbValidateServerCert.TabIndex = 16;
            this._cbValidateServerCert.Text = "Validate server certificate";
            this._cbValidateServerCert.UseVisualStyleBackColor = true;
            this._cbValidateServerCert.Click += new System.EventHandler(this._cbValidateServerCert_Click);
            // 
            // _cbSecureConnection
            // 
            this._cbSecureConnection.AutoSize = true;
            this._cbSecureConnection.Checked = true;
            this._cbSecureConnection.CheckState = System.Windows.Forms.CheckState.Checked;
            this._cbSecureConnection.Location = new System.Drawing.Point(411, 75);
            this._cbSecureConnection.Name = "_cbSecureConnection";
            this._cbSecureConnection.Size = new System.Drawing.Size(116, 17);
            this._cbSecureConnection.TabIndex = 15;
            this._cbSecureConnection.Text = "Secure connection";
            this._cbSecureConnection.UseVisualStyleBackColor = true;
            this._cbSecureConnection.Click += new System.EventHandler(this._cbSecureConnection_Click);
            // 
            // _btnNewSession
            // 
            this._btnNewSession.Location = new System.Drawing.Point(34, 177);
            this._btnNewSession.Name = "_btnNewSession";
            this._btnNewSession.Size = new System.Drawing.Size(116, 23);
            this._btnNewSession.TabIndex = 14;
            this._btnNewSession.Text = "New Session";
            this._toolTip1.SetToolTip(this._btnNewSession, "(re)enable firmware program options on the form");
            this._btnNewSession.UseVisualStyleBackColor = true;
            this._btnNewSession.Visible = false;
            this._btnNewSession.Click += new System.EventHandler(this._btnNewSession_Click);
            // 
            // _btnPing
            // 
            this._btnPing.Location = new System.Drawing.Point(318, 75);
            this._btnPing.Name = "_btnPing";
            this._btnPing.Size = new System.Drawing.Size(75, 23);
            this._btnPing.TabIndex = 13;
            this._btnPing.Text = "Ping";
            this._btnPing.UseVisualStyleBackColor = true;
            this._btnPing.Click += new System.EventHandler(this._btnPing_Click);
            // 
            // _lblIPAddress
            // 
            this._lblIPAddress.BackColor = System.Drawing.SystemColors.Info;
            this._lblIPAddress.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._lblIPAddress.ForeColor = System.Drawing.SystemColors.ControlText;
            this._lblIPAddress.Location = new System.Drawing.Point(16, 75);
            this._lblIPAddress.Name = "_lblIPAddress";
            this._lblIPAddress.Size = new System.Drawing.Size(134, 20);
            this._lblIPAddress.TabIndex = 4;
            this._lblIPAddress.Text = "IP Address";
            this._lblIPAddress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _tbIPAddress
            // 
            this._tbIPAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._tbIPAddress.ForeColor = System.Drawing.SystemColors.Highlight;
            this._tbIPAddress.Location = new System.Drawing.Point(156, 75);
            this._tbIPAddress.Name = "_tbIPAddress";
            this._tbIPAddress.Size = new System.Drawing.Size(155, 21);
            this._tbIPAddress.TabIndex = 5;
            this._tbIPAddress.TextChanged += new System.EventHandler(this._tbIPAddress_TextChanged);
            // 
            // _btnClose
            // 
            this._btnClose.Location = new System.Drawing.Point(318, 177);
            this._btnClose.Name = "_btnClose";
            this._btnClose.Size = new System.Drawing.Size(75, 23);
            this._btnClose.TabIndex = 12;
            this._btnClose.Text = "Close";
            this._btnClose.UseVisualStyleBackColor = true;
            this._btnClose.Click += new System.EventHandler(this._btnClose_Click);
            // 
            // _lblTitle
            // 
            this._lblTitle.AutoSize = true;
            this._lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblTitle.Location = new System.Drawing.Point(13, 9);
            this._lblTitle.Name = "_lblTitle";
            this._lblTitle.Size = new System.Drawing.Size(53, 16);
            this._lblTitle.TabIndex = 0;
            this._lblTitle.Text = "[TITLE]";
            // 
            // _btnBrowse
            // 
            this._btnBrowse.Location = new System.Drawing.Point(522, 40);
            this._btnBrowse.Name = "_btnBrowse";
            this._btnBrowse.Size = new System.Drawing.Size(75, 23);
            this._btnBrowse.TabIndex = 3;
            this._btnBrowse.Text = "Load..";
            this._btnBrowse.UseVisualStyleBackColor = true;
            this._btnBrowse.Click += new System.EventHandler(this._btnBrowse_Click);
            // 
            // _btnUpload
            // 
            this._btnUpload.Location = new System.Drawing.Point(156, 177);
            this._btnUpload.Name = "_btnUpload";
            this._btnUpload.Size = new System.Drawing.Size(75, 23);
            this._btnUpload.TabIndex = 10;
            this._btnUpload.Text = "Program";
            this._btnUpload.UseVisualStyleBackColor = true;
            this._btnUpload.Click += new System.EventHandler(this._btnUpload_Click);
            // 
            // _tbImagePath
            // 
            this._tbImagePath.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._tbImagePath.ForeColor = System.Drawing.SystemColors.Highlight;
            this._tbImagePath.Location = new System.Drawing.Point(156, 40);
            this._tbImagePath.Name = "_tbImagePath";
            this._tbImagePath.Size = new System.Drawing.Size(360, 21);
            this._tbImagePath.TabIndex = 2;
            this._tbImagePath.TextChanged += new System.EventHandler(this._tbImagePath_TextChanged);
            // 
            // _lblImagePath
            // 
            this._lblImagePath.BackColor = System.Drawing.SystemColors.Info;
            this._lblImagePath.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._lblImagePath.ForeColor = System.Drawing.SystemColors.ControlText;
            this._lblImagePath.Location = new System.Drawing.Point(16, 40);
            this._lblImagePath.Name = "_lblImagePath";
            this._lblImagePath.Size = new System.Drawing.Size(134, 20);
            this._lblImagePath.TabIndex = 1;
            this._lblImagePath.Text = "Image file";
            this._lblImagePath.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _tbUsername
            // 
            this._tbUsername.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._tbUsername.ForeColor = System.Drawing.SystemColors.Highlight;
            this._tbUsername.Location = new System.Drawing.Point(156, 108);
            this._tbUsername.Name = "_tbUsername";
            this._tbUsername.Size = new System.Drawing.Size(155, 21);
            this._tbUsername.TabIndex = 7;
            this._tbUsername.TextChanged += new System.EventHandler(this._tbUsername_TextChanged);
            // 
            // _lblUsername
            // 
            this._lblUsername.BackColor = System.Drawing.SystemColors.Info;
            this._lblUsername.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._lblUsername.ForeColor = System.Drawing.SystemColors.ControlText;
            this._lblUsername.Location = new System.Drawing.Point(16, 108);
            this._lblUsername.Name = "_lblUsername";
            this._lblUsername.Size = new System.Drawing.Size(134, 20);
            this._lblUsername.TabIndex = 6;
            this._lblUsername.Text = "Username";
            this._lblUsername.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _lblPassword
            // 
            this._lblPassword.BackColor = System.Drawing.SystemColors.Info;
            this._lblPassword.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._lblPassword.ForeColor = System.Drawing.SystemColors.ControlText;
            this._lblPassword.Location = new System.Drawing.Point(16, 139);
            this._lblPassword.Name = "_lblPassword";
            this._lblPassword.Size = new System.Drawing.Size(134, 20);
            this._lblPassword.TabIndex = 8;
            this._lblPassword.Text = "Password";
            this._lblPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _tbPassword
            // 
            this._tbPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._tbPassword.ForeColor = System.Drawing.SystemColors.Highlight;
            this._tbPassword.Location = new System.Drawing.Point(156, 139);
            this._tbPassword.Name = "_tbPassword";
            this._tbPassword.PasswordChar = '*';
            this._tbPassword.Size = new System.Drawing.Size(155, 21);
            this._tbPassword.TabIndex = 9;
            this._tbPassword.TextChanged += new System.EventHandler(this._tbPassword_TextChanged);
            // 
            // FirmwareUpload
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(611, 455);
            this.Controls.Add(this.pnlStatus);
            this.Controls.Add(this._pnlConnSettings);
            this.Name = "FirmwareUpload";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WaitForDevice_FormClosing);
            this._gbStatus.ResumeLayout(false);
            this._gbStatus.PerformLayout();
            this._pnlProgress.ResumeLayout(false);
            this.pnlStatus.ResumeLayout(false);
            this._pnlStatus.ResumeLayout(false);
            this._panelFtpStatus.ResumeLayout(false);
            this._pnlConnSettings.ResumeLayout(false);
            this._pnlConnSettings.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Stages in the order a successful run passes through them: Construction or
        /// ExternalFtpConstruction, then FtpConnect, Upload, UploadDone, WaitDevice and
        /// WaitDeviceDone. Each step can branch off to its Error or Cancelled stage instead.
        /// </summary>
        private enum OperationStages
        {
            Construction,
            ExternalFtpConstruction,
            FtpConnect,
            Upload,
            UploadError,
            UploadCancelled,
            UploadDone,
            WaitDevice,
            WaitDeviceError,
            WaitDeviceCancelled,
            WaitDeviceDone,
        }
        private OperationStages _operationStage = OperationStages.Construction;
        /// <summary>
        /// Assigning a new stage refreshes control states through EnableControls; assigning the
        /// current stage again does nothing, so text and checkbox handlers call EnableControls
        /// themselves.
        /// </summary>
        private OperationStages OperationStage
        {
            get { return _operationStage; }
            set
            {
                if (_operationStage != value)
                {
                    _operationStage = value;
                    EnableControls();
                }
            }
        }

        /// <summary>
        /// True only when an ADDP service was supplied; it switches the IP box to read-only mode,
        /// stores credentials back to the device and lets the restart poll query the device instead
        /// of pinging it.
        /// </summary>
        private bool _useDeviceAPI = false;
        private IAddpService _addpService = null;
        private string _deviceID = null;
        /// <summary>
        /// Address used for pinging during the restart wait; Init fills it from the device and
        /// InitateUpload refreshes it from the IP text box.
        /// </summary>
        private string _deviceIP = null;
        /// <summary>
        /// Non-null only between MoveOperationStage_WaitDevice and a cancelled wait; the cancel
        /// path clears it after detaching the completion handler.
        /// </summary>
        private BackgroundWorker _bWorker = null;

        #endregion

        #region Consructor

        /// <summary>
        /// Opens the dialog for one device known to the service; if the ID cannot be resolved, Init
        /// closes the form before it is shown.
        /// </summary>
        public FirmwareUpload(IAddpService addpService, string deviceId)
        {
            _addpService = addpService;
            _deviceID = deviceId;
            Init();
        }
        /// <summary>
        /// Opens the dialog with no device service, so the address and credentials are typed in by
        /// the user.
        /// </summary>
        public FirmwareUpload()
        {
            _addpService = null;
            _deviceID = null;
            Init();
        }
        /// <summary>
        /// Order matters here: controls must exist before settings are loaded into them, and a
        /// device's HTTPS flag is applied after the saved protocol so it wins over the user
        /// setting. The connection events are wired last, followed by a final control refresh.
        /// </summary>
        private void Init()
        {
            _useDeviceAPI = (_addpService != null);

            InitializeComponent();

            _deviceIP = String.Empty;
            string deviceDesc = string.Empty;

            LoadUserSettings();

            bool? isRunningHttps = null;
            if (_useDeviceAPI)
            {
                // A missing device ends construction early: a message is shown and the form is
                // closed, so none of the remaining setup runs.
                TechNodeDevice device = _addpService.GetTechNodeDeviceById(_deviceID);
                if (device == null)
                {
                    CommonMessageBox.CantFindDeviceById(_deviceID);
                    Close();
                    return;
                }

                _deviceIP = device.IpAddress;
                _tbIPAddress.Text = _deviceIP;

                deviceDesc = String.Format("{0} - {1}", device.NodeName, device.IpAddress);

                // With saveToDevice false, the device's stored user name and FTP password are
                // copied into the text boxes, not the other way round.
                SaveDeviceFtpCredentials(device, false);

                isRunningHttps = device.IsRunningHttps;
            }
            else
            {
                // Without a device service the credential boxes start with fixed defaults that the
                // user can overwrite.
                _tbUsername.Text = "root";
                _tbPassword.Text = "<DEFAULT_PASSWORD>";
            }
            string formDesc = String.Format("Firmware image upload {0}", deviceDesc);
            this.Text = formDesc;
            _lblTitle.Text = formDesc;

            GlobalSettings.FTP_Init(_exFTPConnection);

            // Only a device lookup yields a value here; in manual mode the checkbox keeps what
            // LoadUserSettings set from the saved protocol.
            if (isRunningHttps != null) {
                _cbSecureConnection.Checked = isRunningHttps.Value;
            }
            UpdateConnectionSecuritySettings();

            _exFTPConnection.Closed += new FTPConnectionEventHandler(_exFTPConnection_Closed);
            _exFTPConnection.Error += new FTPErrorEventHandler(_exFTPConnection_Error);
            _exFTPConnection.LoggedIn += new FTPLogInEventHandler(_exFTPConnection_LoggedIn);
            // Cleared so the upload is not sent to a previously configured server directory.
            _exFTPConnection.ServerDirectory = null;

            EnableControls();
        }
        /// <summary>
        /// Restores the last FTP protocol and ticks the validation box only when that protocol is
        /// secure and validation was saved as on; with a plain protocol both boxes end up cleared.
        /// </summary>
        private void LoadUserSettings()
        {
            _exFTPConnection.Protocol = Settings.Default.FTPClient_FTPProtocol;

            bool secureConnection = FTPCommon.IsSecureProtocol(_exFTPConnection.Protocol);
            _cbSecureConnection.Checked = secureConnection;
            _cbValidateServerCert.Checked = (secureConnection &&
                                             Settings.Default.FTPClient_ValidateServerCertificate);

            UpdateConnectionSecuritySettings();
        }
        /// <summary>
        /// Called when the form closes; validation is saved as off whenever the current protocol is
        /// not secure, whatever the checkbox shows.
        /// </summary>
        private void SaveUserSettings()
        {
            Settings.Default.FTPClient_FTPProtocol = _exFTPConnection.Protocol;
            
            bool secureConnection = FTPCommon.IsSecureProtocol(_exFTPConnection.Protocol);
            Settings.Default.FTPClient_ValidateServerCertificate = (secureConnection &&
                                                                    _cbValidateServerCert.Checked);

            Settings.Default.Save();
        }
        /// <summary>
        /// Copies FTP credentials in either direction between a device record and the text boxes:
        /// true writes the form values into the device, false loads the device values into the
        /// form. A null device is ignored.
        /// </summary>
        private void SaveDeviceFtpCredentials(TechNodeDevice device, bool saveToDevice)
        {
            if (device == null)
                return;

            if (saveToDevice) {
                device.UserName = _tbUsername.Text;
                device.FtpPassword = _tbPassword.Text;
            }
            else {
                _tbUsername.Text = device.UserName;
                _tbPassword.Text = device.FtpPassword;
            }
        }
        /// <summary>
        /// Recomputes every control's enabled and visible state from the current stage and text box
        /// contents. It is skipped once the form is being disposed, since callbacks can still
        /// arrive after closing.
        /// </summary>
        private void EnableControls()
        {
            if (this.Disposing || this.IsDisposed)
                return;

            // Settings can only be edited before a connection attempt; after that they stay locked
            // until New Session returns to Construction.
            bool imageSelectControlsEnabled = ((OperationStage == OperationStages.Construction) ||
                                               (OperationStage == OperationStages.ExternalFtpConstruction));

            _btnBrowse.Enabled =
                            _tbImagePath.Enabled =
                            _lblImagePath.Enabled = imageSelectControlsEnabled;
            // In device mode the address comes from the device record, so it is never editable.
            _tbIPAddress.Enabled = 
                            _lblIPAddress.Enabled = (!_useDeviceAPI && imageSelectControlsEnabled);
            _btnPing.Enabled = (imageSelectControlsEnabled && (_tbIPAddress.Text.Length > 0));
            _tbUsername.Enabled = 
                            _lblUsername.Enabled =
                            _tbPassword.Enabled =
                            _lblPassword.Enabled = imageSelectControlsEnabled;
            // Program needs an image path, an address and a user name; an empty password is
            // allowed.
            _btnUpload.Enabled = (imageSelectControlsEnabled &&
                                  (_tbImagePath.Text.Length > 0) && 
                                  (_tbIPAddress.Text.Length > 0) &&
                                  (_tbUsername.Text.Length > 0));
            _cbSecureConnection.Enabled = imageSelectControlsEnabled;
            _cbValidateServerCert.Enabled = imageSelectControlsEnabled;

            bool waitControlsEnabled = ((OperationStage == OperationStages.FtpConnect) ||
                                        (OperationStage == OperationStages.Upload) ||
                                        (OperationStage == OperationStages.WaitDevice));

            // Cancel works while connecting and while waiting for the restart, but not during the
            // upload itself; there the form's close path is the only way to interrupt, behind a
            // confirmation.
            _btnCancel.Enabled = (waitControlsEnabled && (OperationStage != OperationStages.Upload));
            _btnClose.Enabled = !waitControlsEnabled;

            // New Session appears only in manual mode and only once a run has ended in an Error,
            // Cancelled or Done stage.
            bool newSessionControlsEnabled = !_useDeviceAPI && 
                                             (!waitControlsEnabled &&
                                              OperationStage != OperationStages.Construction &&
                                              OperationStage != OperationStages.ExternalFtpConstruction);
            _btnNewSession.Visible = (newSessionControlsEnabled);
            _btnNewSession.Enabled = (newSessionControlsEnabled);

            // The marquee shows activity of unknown length; when idle, the bar is full only after
            // WaitDeviceDone and empty in every other stage.
            if (waitControlsEnabled) {
                _pbWait.Style = ProgressBarStyle.Marquee;
            }
            else {
                _pbWait.Style = ProgressBarStyle.Continuous;
                _pbWait.Value = (OperationStage == OperationStages.WaitDeviceDone) ?
                                                        _pbWait.Maximum : _pbWait.Minimum;
            }
        }
        /// <summary>
        /// Brings the connection's protocol and server validation in line with the two checkboxes.
        /// For example, unticking Secure while the protocol is secure switches to plain FTP and
        /// clears validation. Ticking it resets the protocol to the default secure one on each
        /// call, then turns validation on or off to match the second box.
        /// </summary>
        private void UpdateConnectionSecuritySettings()
        {
            bool secureConnectionWanted = _cbSecureConnection.Checked;
            bool secureConnectionInplace = FTPCommon.IsSecureProtocol(_exFTPConnection.Protocol);

            if (!secureConnectionWanted && secureConnectionInplace) {
                _exFTPConnection.Protocol = FileTransferProtocol.FTP;
            }
            else if (secureConnectionWanted) {
                _exFTPConnection.Protocol = GlobalSettings.FTP_GetDefaultSecureProtocol(typeof(TechNodeDevice));
            }

            if (secureConnectionWanted) {
                bool validateServerCertWanted = _cbValidateServerCert.Checked;
                bool validateServerCertInplace = (_exFTPConnection.ServerValidation != SecureFTPServerValidationType.None);

                if (validateServerCertWanted && !validateServerCertInplace) {
                    _exFTPConnection.ServerValidation = GlobalSettings.FTP_GetDefaultSecureServerValidation();
                }
                else if (!validateServerCertWanted && validateServerCertInplace) {
                    _exFTPConnection.ServerValidation = SecureFTPServerValidationType.None;
                }
            }
            else if (_exFTPConnection.ServerValidation != SecureFTPServerValidationType.None){
                _exFTPConnection.ServerValidation = SecureFTPServerValidationType.None;
            }
        }
        /// <summary>
        /// Appends one line to the status log and scrolls to it; calls after disposal are dropped.
        /// </summary>
        private void ShowStatusText(String text)
        {
            if (this.Disposing || this.IsDisposed)
                return;

            _tbStatus.Text += text;
            _tbStatus.Text += "\r\n";
            _tbStatus.ScrollToCaret();
        }
        private void ClearStatusText()
        {
            if (this.Disposing || this.IsDisposed)
                return;
            
            _tbStatus.Text = "";
        }
        /// <summary>
        /// Runs when Program is clicked. It checks that the address is non-empty, that the image
        /// file exists and that the user accepts the image's validity check, and returns without
        /// changing stage if any check fails.
        /// </summary>
        private void InitateUpload()
        {
            ClearStatusText();

            if ((OperationStage == OperationStages.Construction) || 
                (OperationStage == OperationStages.ExternalFtpConstruction)) 
            {
                // The typed address is taken here even in external mode, because the restart poll
                // pings _deviceIP.
                _deviceIP = _tbIPAddress.Text;
                if (String.IsNullOrEmpty(_deviceIP)) {
                    MessageBox.Show("Please enter device IP address.", Application.ProductName, 
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                String imagePath = _tbImagePath.Text;
                if (!File.Exists(imagePath)) {
                    MessageBox.Show("Please enter valid image path.", Application.ProductName, 
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    _tbImagePath.Focus();
                    return;
                }

                if (!UserEnsureDeviceImageValid(imagePath, false)) {
                    return;
                }

                // Connecting and the upload start run on the UI thread from here, so the form
                // stays busy until Connect returns.
                MoveOperationStage_FtpConnect();
            }
            else {
                ShowStatusText("Error during form construction.");
            }
        }
        /// <summary>
        /// Returns a finished run to the editable start state, closing any open connection and
        /// ignoring errors from the close.
        /// </summary>
        private void MoveOperationStage_Construction()
        {
            try {
                if (_exFTPConnection.IsConnected) {
                    _exFTPConnection.Close();
                }
            }
            catch {
            }

            OperationStage = OperationStages.Construction;
        }
        /// <summary>
        /// Prepares the form from a caller's saved connection settings and image path. When a
        /// stream is given, the connection is loaded from it and the address and credential boxes
        /// are filled from the loaded values.
        /// </summary>
        public void MoveOperationStage_ExternalFtpConstruction(String imageLocalPath, 
                                                               MemoryStream connSettingsStream)
        {
            if (connSettingsStream != null) {
                // Rewinds first so Load reads the whole stream regardless of where the caller left
                // its position.
                connSettingsStream.Seek(0, SeekOrigin.Begin);
                _exFTPConnection.Load(connSettingsStream);

                _tbIPAddress.Text = _exFTPConnection.ServerAddress;
                _tbUsername.Text = _exFTPConnection.UserName;
                _tbPassword.Text = _exFTPConnection.Password;
            }

            _tbImagePath.Text = imageLocalPath;

            OperationStage = OperationStages.ExternalFtpConstruction;
        }
        /// <summary>
        /// Connects synchronously, then starts the upload. Only in Construction are the form fields
        /// copied into the connection; in external mode the loaded address and credentials are used
        /// as they are.
        /// </summary>
        private void MoveOperationStage_FtpConnect()
        {
            if (OperationStage == OperationStages.Construction) {
                _exFTPConnection.ServerAddress = _deviceIP;
                _exFTPConnection.UserName = _tbUsername.Text;
                _exFTPConnection.Password = _tbPassword.Text;
            }

            OperationStage = OperationStages.FtpConnect;
            ShowStatusText(this.Text);
            ShowStatusText("Connecting..");

            try { 
                _exFTPConnection.Connect();
            }
            catch (Exception ex) {
                ShowStatusText("Connection failed.");
                this.OperationStage = OperationStages.Construction;
                try {
                    _exFTPConnection.Close();
                }
                catch {
                }
                MessageBox.Show(String.Format("Connection failed. Error:\r\n{0}", ex.Message), 
                                Application.ProductName, 
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            MoveOperationStage_Upload();
        }
        /// <summary>
        /// Starts an asynchronous upload of the chosen file to the fixed remote name. The library
        /// calls back on another thread, so the completion logic is marshalled onto the form's
        /// thread with Invoke before any stage or control is touched.
        /// </summary>
        private void MoveOperationStage_Upload()
        {
            this.OperationStage = OperationStages.Upload;
            ShowStatusText("Sending image..");

            String imagePath = _tbImagePath.Text;
            String imageFileName = Path.GetFileName(imagePath);

            _exFTPConnection.BeginUploadFile(imagePath, DEVICE_IMAGE_FILE_NAME,
                                             (ar) => {
                                                this.Invoke(new AsyncCallback((ar2) => {
                                                    try {
                                                        // The connection arrives as the async state because
                                                        // it is passed as the last argument of
                                                        // BeginUploadFile.
                                                        var exFTPConnection = (SecureFTPConnection)ar2.AsyncState;
                                                        // EndUploadFile surfaces any transfer failure as an
                                                        // exception, which the catch below turns into
                                                        // UploadError with the message.
                                                        exFTPConnection.EndUploadFile(ar2);
                                                        if (ar2.IsCompleted) { 
                                                            MoveOperationStage_UploadDone();
                                                        }
                                                        else {
                                                            MoveOperationStage_UploadError(null);
                                                        }
                                                    }
                                                    catch (Exception ex) {
                                                        MoveOperationStage_UploadError(
                                                            String.Format("Error while uploading: {0}", ex.Message)
                                                        );
                                                    }
                                                }), ar);
                                            }, 
                                            _exFTPConnection);
        }
        /// <summary>
        /// Stops a running transfer if one is in progress, then records the cancelled stage; the
        /// connection itself is closed afterwards by UserTerminateOperations.
        /// </summary>
        private void MoveOperationStage_UploadCancelled()
        {
            if (_exFTPConnection.IsConnected && _exFTPConnection.IsTransferring) {
                _exFTPConnection.CancelTransfer();
            }
            ShowStatusText("Sending cancelled.");
            this.OperationStage = OperationStages.UploadCancelled;
        }
        /// <summary>
        /// A null error selects a generic message; either way the text is logged and the stage
        /// becomes UploadError.
        /// </summary>
        private void MoveOperationStage_UploadError(String error)
        {
            if (error == null) {
                error = "Error while uploading";
            }
            ShowStatusText(error);
            this.OperationStage = OperationStages.UploadError;
        }
        private void MoveOperationStage_UploadDone()
        {
            ShowStatusText("Sending image done.");

            // The stage moves past Upload before the connection is closed, so the Closed handler
            // does not report this deliberate disconnect as an upload error.
            OperationStage = OperationStages.UploadDone;

            ShowStatusText("Disconnecting..");
            try {
                _exFTPConnection.Close();
            }
            catch {
            }

            ShowStatusText("Device will restart automatically.");
            MoveOperationStage_WaitDevice();
        }
        /// <summary>
        /// Starts a new cancellable BackgroundWorker that polls the device; its result comes back
        /// through _bWorker_RunWorkerCompleted.
        /// </summary>
        private void MoveOperationStage_WaitDevice()
        {
            ShowStatusText("Waiting for device to restart and come online..");
            OperationStage = OperationStages.WaitDevice;
            
            _bWorker = new BackgroundWorker();
            _bWorker.DoWork += new DoWorkEventHandler(_bWorker_DoWork);
            _bWorker.WorkerSupportsCancellation = true;
            _bWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_bWorker_RunWorkerCompleted);
            _bWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Requests cancellation and waits at most three half-second sleeps for the worker to stop.
        /// It then detaches the completion handler so a late finish cannot report success or
        /// failure after the cancel.
        /// </summary>
        private void MoveOperationStage_WaitDeviceCancelled()
        {
            ShowStatusText("Cancelling waiting for device..");
            OperationStage = OperationStages.WaitDeviceCancelled;

            if (_bWorker == null)
                return;
            try {
                _bWorker.CancelAsync();                         // Ask to interrupt
                // Blocks the UI thread for up to 1.5 s; a worker still in a 4 s ping may not have
                // stopped when the loop ends.
                for (int i = 0; ((_bWorker.IsBusy) && i < 3); ++ i) {
                    MySleep(1);
                }
                _bWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(_bWorker_RunWorkerCompleted);
            }
            catch {
            }
            _bWorker = null;
            ShowStatusText("Cancelling wait for device done.");
        }
        /// <summary>
        /// Final success stage: fills the progress bar through EnableControls and tells the user
        /// the update worked.
        /// </summary>
        private void MoveOperationStage_WaitDeviceDone()
        {
            ShowStatusText("Device is online.");
            OperationStage = OperationStages.WaitDeviceDone;
            MessageBox.Show("Successfully updated.", Application.ProductName,
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
        /// <summary>
        /// Logs the worker's status text, such as the timeout message, as the reason and records
        /// the error stage.
        /// </summary>
        private void MoveOperationStage_WaitDeviceError(String error)
        {
            ShowStatusText("Device NOT found.");
            ShowStatusText(String.Format("Reason:{0}", error));
            OperationStage = OperationStages.WaitDeviceError;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Ignores closed events that still report a connection. A real disconnect during the
        /// Upload stage is turned into an upload error, since a completed or cancelled upload has
        /// already left that stage.
        /// </summary>
        private void _exFTPConnection_Closed(object sender, FTPConnectionEventArgs e)
        {
            if (e.IsConnected) {
                return;
            }
            ShowStatusText("Disconnecting done.");
            if (this.OperationStage == OperationStages.Upload) {
                MoveOperationStage_UploadError("Error: connection closed while sending");
            }
        }
        /// <summary>
        /// Runs only after a successful login; in device mode the credentials that worked are
        /// written back into the device record, so failed attempts never overwrite stored values.
        /// </summary>
        private void _exFTPConnection_LoggedIn(object sender, FTPLogInEventArgs e)
        {
            if (!e.HasLoggedIn) {
                return;
            }
            if (_useDeviceAPI) {
                SaveDeviceFtpCredentials(_addpService.GetTechNodeDeviceById(_deviceID), true);
            }
            ShowStatusText("Connecting done.");
        }

        /// <summary>
        /// Library errors are only logged here; stage changes come from the connect and upload
        /// paths.
        /// </summary>
        private void _exFTPConnection_Error(object sender, FTPErrorEventArgs e)
        {
            ShowStatusText(String.Format("FTP error:{0}", e.Exception.Message));
        }
        /// <summary>
        /// Runs on the worker thread and loops until cancelled, succeeded or timed out. Success
        /// needs a restart to be seen: the device must first stop answering and then answer again.
        /// For example, replies of yes, yes, no, no, yes end on the fifth round with success, while
        /// a device that never stops answering ends in the timeout.
        /// </summary>
        private void _bWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var backgroundWorder = (sender as BackgroundWorker);
            
            DateTime operationStartDateTime = DateTime.Now;
            bool wasPinging = true;

            var backWorkerResult = new BackgroudWorkerResult();
            // The result object is attached before the loop, so the completion handler finds it on
            // every return path.
            e.Result = backWorkerResult;

            while (true) {
                if (backgroundWorder.CancellationPending) {
                    e.Cancel = true;
                    backWorkerResult.Status = "Interrupted while waiting";
                    return;
                }

                // Determine reply via API or ping
                bool replyReceived = false;
                bool pingNeeded = true;
                // In device mode the service's node query replaces the ping when the device can be
                // found; if the lookup returns null or throws, an ICMP ping is used for that
                // round.
                if (_useDeviceAPI) {
                    try {
                        TechNodeDevice device = _addpService.GetTechNodeDeviceById(_deviceID);
                        if (device != null) {
                            replyReceived = device.QueryNode();
                            pingNeeded = false;
                        }
                    }
                    catch {
                    }
                }
                if (pingNeeded) {
                    using (Ping ping = new Ping()) {
                        try {
                            var reply = ping.Send(_deviceIP, PING_REPLY_TIME_OUT);
                            // Any exception from Send counts as no reply rather than ending the
                            // wait.
                            replyReceived = (reply.Status == IPStatus.Success);
                        }
                        catch {
                        }
                    }
                }

                // Check reply
                if (wasPinging) {
                    // While still in the first phase, a missed reply switches to the second phase,
                    // in which the next reply ends the wait.
                    wasPinging = replyReceived;
                }
                else if (replyReceived) {
                    backWorkerResult.Success = true;
                    backWorkerResult.Status = "Succeeded";
                    return;
                }

                // Check if timed out
                var diff = (DateTime.Now - operationStartDateTime);
                if (diff.TotalMilliseconds > TECH_NODE_WAIT_FOR_REBOOT_INTERVAL) {
                    // With 240000 ms this gives 240 s, reported as 4 minutes and 0 seconds.
                    var waitTimeSec = (TECH_NODE_WAIT_FOR_REBOOT_INTERVAL / 1000);
                    backWorkerResult.Status = String.Format("Device did not reboot in {0} minutes and {1} seconds.",
                                                            (waitTimeSec / 60), (waitTimeSec % 60));
                    return;
                }

                // Sleep            
                MySleep(1);      
            }
        }
        /// <summary>
        /// Sleeps the calling thread for times * 500 ms; it is used both on the worker thread and,
        /// during a wait cancel, on the UI thread.
        /// </summary>
        private void MySleep(int times)
        {
            Thread.Sleep(times * THREAD_WAIT_INTERVAL);
        }
        /// <summary>
        /// Runs when the worker returns without having been detached; it chooses the done or error
        /// stage from the Success flag.
        /// </summary>
        private void _bWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var backWorkerResult = (e.Result as BackgroudWorkerResult);
            if (backWorkerResult.Success) {
                MoveOperationStage_WaitDeviceDone();
            }
            else {
                MoveOperationStage_WaitDeviceError(backWorkerResult.Status);
            }
        }
        /// <summary>
        /// Carries the worker's outcome: Success stays false unless the device came back, and
        /// Status holds the text shown to the user.
        /// </summary>
        private class BackgroudWorkerResult
        {
            public bool Success = false;
            public String Status = "";
        }

        /// <summary>
        /// Asks before interrupting an upload or a restart wait and returns false only when the
        /// user answers No. In every other stage, or after Yes, it closes any open connection and
        /// returns true.
        /// </summary>
        private bool UserTerminateOperations()
        {
            if (OperationStage == OperationStages.Upload) {
                var result = MessageBox.Show(
                    "You are about to cancel image upload which might be dangerous.\r\nAre you sure?", 
                    Application.ProductName, 
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.No)
                    return false;
                MoveOperationStage_UploadCancelled();
            }
            else if (OperationStage == OperationStages.WaitDevice) {
                var result = MessageBox.Show(
                    "Waiting for device to restart and come online.\r\nCancel?", 
                    Application.ProductName,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.No)
                    return false;
                MoveOperationStage_WaitDeviceCancelled();
            }
            try {
                if (_exFTPConnection.IsConnected) {
                    _exFTPConnection.Close();
                }
            }
            catch {
            }

            return true;
        }
        /// <summary>
        /// Returns whether the user accepts the image. An image reported invalid is used if the
        /// user answers Yes. A valid image is confirmed when the caller asks for it or when its
        /// board type is unknown, and an unknown type gets the exclamation icon.
        /// </summary>
        private bool UserEnsureDeviceImageValid(String path, bool alwaysAskForConfirmation)
        {
            TechNodeImageInfo imageInfo = TechNodeImageInfo.GetImageInfo(path);
            if (!imageInfo.IsValid) {
                var result = MessageBox.Show("The image seems to be invalid.\n\rDo you still want to use it?", 
                                             Application.ProductName,
                                             MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result == DialogResult.No)
                    return false;
                return true;
            }

            // ShowMessageBox if invalid or asked to
            bool showMessageBox = !imageInfo.BoardType.HasValue;
            if (alwaysAskForConfirmation || showMessageBox) {
                var icon = (showMessageBox ? MessageBoxIcon.Exclamation : MessageBoxIcon.Information);
                var result = MessageBox.Show(String.Format("{0}.\n\rUse this image?", imageInfo.BoardTypeDisplayStr),
                                             Application.ProductName,
                                             MessageBoxButtons.YesNo, icon);
                if (result == DialogResult.No)
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Lets the user pick an image file. The path is set only if the user accepts it, but the
        /// folder is remembered as the next starting directory either way.
        /// </summary>
        private void BrowseImage()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = String.Format("Image files ({0})|{0}", DEVICE_IMAGE_FILE_NAME);
            String lastDirectory = Settings.Default.FirmwareUpload_LastDirectory;
            if (Directory.Exists(lastDirectory)) {
                openFileDialog.InitialDirectory = lastDirectory;
            }

            if (openFileDialog.ShowDialog() == DialogResult.OK) {
                String selectedPath = openFileDialog.FileName;

                if (UserEnsureDeviceImageValid(selectedPath, true)) {
                    _tbImagePath.Text = selectedPath;
                }

                Settings.Default.FirmwareUpload_LastDirectory = Path.GetDirectoryName(selectedPath);
                Settings.Default.Save();
            }
        }
        /// <summary>
        /// Sends one asynchronous ping and reports the outcome in the log and a message box. The
        /// Ping object is disposed in the completion handler, or right away if SendAsync throws.
        /// </summary>
        private void Ping(String ip)
        {          
            Ping pingSender = new Ping();

            pingSender.PingCompleted += new PingCompletedEventHandler((sender, e) => {
                pingSender.Dispose();
                bool success = (e.Reply != null && e.Reply.Status == IPStatus.Success);
                String str = String.Format("Ping {0} {1}.", ip, (success ? "succeeded" : "failed"));
                // Invoke runs the log update on the form's thread before the message box is shown.
                this.Invoke(new dlgSimple(() => {
                    ShowStatusText(str);
                }));
                MessageBox.Show(str, Application.ProductName,
                                MessageBoxButtons.OK, (success ? MessageBoxIcon.Asterisk : MessageBoxIcon.Warning));
            });
            try { 
                ShowStatusText(String.Format("Pinging {0} ...", ip));
                pingSender.SendAsync(ip, PING_REPLY_TIME_OUT, null);
            }
            catch {
                pingSender.Dispose();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Entry point for a known device combined with caller-supplied connection settings and
        /// image path; the dialog is disposed when it closes.
        /// </summary>
        public static void CreateDialog(IAddpService addpService, string deviceId, String imageLocalPath, 
                                        MemoryStream connSettingsStream)
        {
            using (var instance = new FirmwareUpload(addpService, deviceId)) {
                // The dialog closes itself when the device is not found.
                if (instance.IsDisposed)
                    return;
                instance.MoveOperationStage_ExternalFtpConstruction(imageLocalPath, connSettingsStream);
                instance.ShowDialog();
            }
        }
        /// <summary>
        /// Entry point in manual mode that pre-fills the form from saved connection settings and an
        /// image path.
        /// </summary>
        public static void CreateDialog(String imageLocalPath, MemoryStream connSettingsStream)
        {
            using (var instance = new FirmwareUpload()) {
                instance.MoveOperationStage_ExternalFtpConstruction(imageLocalPath, connSettingsStream);
                instance.ShowDialog();
            }
        }
        /// <summary>
        /// Entry point in manual mode with an empty form.
        /// </summary>
        public static void CreateDialog()
        {
            using (var instance = new FirmwareUpload()) {
                instance.ShowDialog();
            }
        }
        /// <summary>
        /// True only when a transfer's local file name and remote directory both match the device
        /// image name and device root directory, ignoring case.
        /// </summary>
        public static bool IsUploadedFileDeviceImage(FTPFileTransferEventArgs e)
        {
            return ((String.Compare(e.LocalFile, DEVICE_IMAGE_FILE_NAME, true) == 0) &&
                    (String.Compare(e.RemoteDirectory, DEVICE_ROOT_DIRECTORY, true) == 0));
        }

        #endregion

        #region Events Handlers for controls

        private void _btnUpload_Click(object sender, EventArgs e)
        {
            InitateUpload();
        }
        private void _btnCancel_Click(object sender, EventArgs e)
        {
            UserTerminateOperations();
        }
        private void _btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Refreshes controls after browsing because the Program button depends on the image path.
        /// </summary>
        private void _btnBrowse_Click(object sender, EventArgs e)
        {
            BrowseImage();
            EnableControls();
        }
        private void _tbIPAddress_TextChanged(object sender, EventArgs e)
        {
            EnableControls();
        }
        private void _tbUsername_TextChanged(object sender, EventArgs e)
        {
            EnableControls();
        }
        private void _tbPassword_TextChanged(object sender, EventArgs e)
        {
            EnableControls();
        }
        private void _tbImagePath_TextChanged(object sender, EventArgs e)
        {
            EnableControls();
        }
        /// <summary>
        /// Keeps the form open if the user declines to interrupt an upload or wait. Otherwise it
        /// saves the FTP preferences and closes any connection still open.
        /// </summary>
        private void WaitForDevice_FormClosing(object sender, FormClosingEventArgs e)
        {
            bool successTermination = UserTerminateOperations();
            e.Cancel = !successTermination;

            if (!e.Cancel) {
                SaveUserSettings();
                if (_exFTPConnection.IsConnected) {
                    _exFTPConnection.Close();
                }
            }
        }
        private void _btnPing_Click(object sender, EventArgs e)
        {
            Ping(_tbIPAddress.Text);
        }
        private void _btnNewSession_Click(object sender, EventArgs e)
        {
            MoveOperationStage_Construction();
        }
        /// <summary>
        /// Applies the new choice to the connection first. Unticking Secure also clears the
        /// validation box, so the display matches the validation the connection has already
        /// dropped.
        /// </summary>
        private void _cbSecureConnection_Click(object sender, EventArgs e)
        {
            UpdateConnectionSecuritySettings();
            EnableControls();

            if (!_cbSecureConnection.Checked && _cbValidateServerCert.Checked) {
                _cbValidateServerCert.Checked = false;
            }
        }
        /// <summary>
        /// Pushes the validation choice into the connection; it only has an effect while Secure is
        /// ticked.
        /// </summary>
        private void _cbValidateServerCert_Click(object sender, EventArgs e)
        {
            UpdateConnectionSecuritySettings();
            EnableControls();
        }
        #endregion
    }
}
