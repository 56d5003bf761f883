/*
 * Hosts a WinForms FTP client window whose file lists, log views, status bar, controller and
 * connection editor all share one SecureFTPConnection. InitFormForDevice points that connection at
 * a TechDevice by loading the device's IP and credentials. Device mode lasts only while the server
 * address still equals that IP. The connection's Connected and Closed events refresh the GUI and,
 * in device mode, copy the credentials back to the device. The secure-connection and
 * validate-certificate check boxes drive the protocol and server-validation settings, and an
 * upload recognised as a device image is cancelled and passed to a firmware-upload dialog.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using EnterpriseDT.Net.Ftp;
using EnterpriseDT.Net.Ftp.Forms;
using BelsaNex.Services;
using BelsaNex.ViewModels;
using BelsaNex.WinForms.Dialogs;

namespace BelsaNex.WinForms
{
    /// <summary> FTP Client form. </summary>
    public class FTPClient : System.Windows.Forms.Form
    {
        /// <summary>
        /// The title starts from this text, and GUI_UpdateFormTitle appends the device name and
        /// server address when they are set.
        /// </summary>
        private const string FORM_CAPTION_PREFIX = "FTP Client";

        private System.ComponentModel.IContainer components;
        private FTPConnectionEditor _ftpConnectionEditor;
        /// <summary>
        /// This is the single connection object. Every FTP control on the form binds to it, so any
        /// change here shows up in all of them.
        /// </summary>
        private SecureFTPConnection _exFTPConnection;
        private System.Windows.Forms.SplitContainer _scDirectories;
        private FTPLocalFileList _ftpLocalFileList;
        private FTPRemoteFileList _ftpRemoteFileList;
        private FTPStatusBar _ftpStatusBar;
        private System.Windows.Forms.Panel _pnlBottom;
        private System.Windows.Forms.Panel _pnlSettings;
        private System.Windows.Forms.Panel _pnlMain;
        private System.Windows.Forms.Panel _pnlCommands;
        private System.Windows.Forms.SplitContainer _scSettings;
        private FTPLogView _ftpLogView;
        private System.Windows.Forms.GroupBox _gbLog;
        /// <summary>
        /// The controller reacts to the Connect and Disconnect buttons, which are set as its event
        /// sources. That is why neither button has a Click handler in this class.
        /// </summary>
        private FTPController _ftpController;
        private System.Windows.Forms.Button _btnDisconnect;
        private System.Windows.Forms.Button _btnConnect;
        private System.Windows.Forms.GroupBox _gbSettings;
        private System.Windows.Forms.Label _lblServerAddress;
        private System.Windows.Forms.Label _lblUsername;
        private System.Windows.Forms.Label _lblPassword;
        private System.Windows.Forms.TextBox _tbPassword;
        private System.Windows.Forms.TextBox _tbServerAddress;
        private System.Windows.Forms.TextBox _tbUsername;
        private System.Windows.Forms.CheckBox _cbShowAdvancedSettings;
        private System.Windows.Forms.Panel _pnlBasicConnSettings;
        private System.Windows.Forms.Panel _pnlAdvancedConnSettings;
        /// <summary>
        /// Panel1 holds the basic settings and Panel2 the advanced editor.
        /// GUI_EnableConnectionSettings collapses exactly one of the two, based on the
        /// advanced-settings check box.
        /// </summary>
        private System.Windows.Forms.SplitContainer _scConnSetttings;
        private System.Windows.Forms.Splitter _splitterLeft;
        private FTPCommandView _ftpCommandView;
        private System.Windows.Forms.Panel _pnlLogSetttings;
        /// <summary>
        /// Panel1 holds the command view and Panel2 the event log. GUI_EnableLogView collapses one
        /// of them when only the other is wanted.
        /// </summary>
        private System.Windows.Forms.SplitContainer _scLog;
        private System.Windows.Forms.Panel _pnlDirectories;
        private System.Windows.Forms.Splitter _splitterBottom;
        private System.Windows.Forms.CheckBox _cbShowCommandView;
        private System.Windows.Forms.CheckBox _cbShowLogView;
        private System.Windows.Forms.Panel _pnlLog;
        private System.Windows.Forms.Panel _pnlTitle;
        private System.Windows.Forms.Label _lblTitle;
        /// <summary>
        /// This label is visible whenever _isDeviceUsed is false.
        /// </summary>
        private System.Windows.Forms.Label _lblNoDeviceApi;
        private System.Windows.Forms.CheckBox _cbSecureConnection;
        private System.Windows.Forms.CheckBox _cbValidateServerCert;

        /// <summary> A delegate. </summary>
        private delegate void dlgSimple();

        /// <summary>   The shell service. </summary>
        IShellService _shellService;

        /// <summary>   ADDP service. </summary>
        IAddpService _addpService;

        /// <summary>   Identifier for the device. </summary>
        private string _deviceID;

        /// <summary>   The device's IP address. </summary>
        private string _deviceIP;

        /// <summary>   Name of the device. </summary>
        private string _deviceName;

        /// <summary>   The device. </summary>
        private TechDevice _device;

        /// <summary>   true if this FTP instance is for a specific device. </summary>
        private bool _isDeviceUsed;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            // The component container is disposed only on an explicit Dispose, not from the
            // finalizer path. It owns the connection and controller that were created with it.
            if ( disposing && (components != null) )
            {
                components.Dispose();
            }
            // The base class disposes the child controls and releases the window handle.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            EnterpriseDT.Net.Ftp.Forms.FTPConnectionProperties ftpConnectionProperties1 = new EnterpriseDT.Net.Ftp.Forms.FTPConnectionProperties();
            this._exFTPConnection = new EnterpriseDT.Net.Ftp.SecureFTPConnection(this.components);
            this._ftpRemoteFileList = new EnterpriseDT.Net.Ftp.Forms.FTPRemoteFileList();
            this._ftpLocalFileList = new EnterpriseDT.Net.Ftp.Forms.FTPLocalFileList();
            this._scDirectories = new System.Windows.Forms.SplitContainer();
            this._pnlMain = new System.Windows.Forms.Panel();
            this._splitterLeft = new System.Windows.Forms.Splitter();
            this._pnlDirectories = new System.Windows.Forms.Panel();
            this._pnlSettings = new System.Windows.Forms.Panel();
            this._scSettings = new System.Windows.Forms.SplitContainer();
            this._gbSettings = new System.Windows.Forms.GroupBox();
            this._scConnSetttings = new System.Windows.Forms.SplitContainer();
            this._pnlBasicConnSettings = new System.Windows.Forms.Panel();
            this._cbValidateServerCert = new System.Windows.Forms.CheckBox();
            this._cbSecureConnection = new System.Windows.Forms.CheckBox();
            this._lblServerAddress = new System.Windows.Forms.Label();
            this._tbUsername = new System.Windows.Forms.TextBox();
            this._lblUsername = new System.Windows.Forms.Label();
            this._tbServerAddress = new System.Windows.Forms.TextBox();
            this._lblPassword = new System.Windows.Forms.Label();
            this._tbPassword = new System.Windows.Forms.TextBox();
            this._pnlAdvancedConnSettings = new System.Windows.Forms.Panel();
            this._ftpConnectionEditor = new EnterpriseDT.Net.Ftp.Forms.FTPConnectionEditor();
            this._cbShowAdvancedSettings = new System.Windows.Forms.CheckBox();
            this._pnlCommands = new System.Windows.Forms.Panel();
            this._btnDisconnect = new System.Windows.Forms.Button();
            this._btnConnect = new System.Windows.Forms.Button();
            this._ftpController = new EnterpriseDT.Net.Ftp.Forms.FTPController(this.components);
            this._splitterBottom = new System.Windows.Forms.Splitter();
            this._pnlTitle = new System.Windows.Forms.Panel();
            this._lblNoDeviceApi = new System.Windows.Forms.Label();
            this._lblTitle = new System.Windows.Forms.Label();
            this._pnlBottom = new System.Windows.Forms.Panel();
            this._gbLog = new System.Windows.Forms.GroupBox();
            this._pnlLog = new System.Windows.Forms.Panel();
            this._scLog = new System.Windows.Forms.SplitContainer();
            this._ftpCommandView = new EnterpriseDT.Net.Ftp.Forms.FTPCommandView();
            this._ftpLogView = new EnterpriseDT.Net.Ftp.Forms.FTPLogView();
            this._pnlLogSetttings = new System.Windows.Forms.Panel();
            this._cbShowLogView = new System.Windows.Forms.CheckBox();
            this._cbShowCommandView = new System.Windows.Forms.CheckBox();
            this._ftpStatusBar = new EnterpriseDT.Net.Ftp.Forms.FTPStatusBar();
            this._scDirectories.Panel1.SuspendLayout();
            this._scDirectories.Panel2.SuspendLayout();
            this._scDirectories.SuspendLayout();
            this._pnlMain.SuspendLayout();
            this._pnlDirectories.SuspendLayout();
            this._pnlSettings.SuspendLayout();
            this._scSettings.Panel1.SuspendLayout();
            this._scSettings.Panel2.SuspendLayout();
            this._scSettings.SuspendLayout();
            this._gbSettings.SuspendLayout();
            this._scConnSetttings.Panel1.SuspendLayout();
            this._scConnSetttings.Panel2.SuspendLayout();
            this._scConnSetttings.SuspendLayout();
            this._pnlBasicConnSettings.SuspendLayout();
            this._pnlAdvancedConnSettings.SuspendLayout();
            this._pnlCommands.SuspendLayout();
            this._pnlTitle.SuspendLayout();
            this._pnlBottom.SuspendLayout();
            this._gbLog.SuspendLayout();
            this._pnlLog.SuspendLayout();
            this._scLog.Panel1.SuspendLayout();
            this._scLog.Panel2.SuspendLayout();
            this._scLog.SuspendLayout();
            this._pnlLogSetttings.SuspendLayout();
            this.SuspendLayout();
            // 
            // _exFTPConnection
            // 
            this._exFTPConnection.ClientPrivateKeyBytes = null;
            this._exFTPConnection.DefaultSyncRules.FilterCallback = null;
            this._exFTPConnection.LicenseKey = "YOUR-LICENSE-KEY";
            this._exFTPConnection.LicenseOwner = "trialuser";
            this._exFTPConnection.LocalDirectory = "C:";
            this._exFTPConnection.ParentControl = this;
            // 
            // _ftpRemoteFileList
            // 
            this._ftpRemoteFileList.AllowDrop = true;
            this._ftpRemoteFileList.ColumnDate.DisplayIndex = 2;
            this._ftpRemoteFileList.ColumnDate.Text = "Date";
            this._ftpRemoteFileList.ColumnDate.Width = 120;
            this._ftpRemoteFileList.ColumnName.DisplayIndex = 0;
            this._ftpRemoteFileList.ColumnName.Text = "Name";
            this._ftpRemoteFileList.ColumnName.Width = 139;
            this._ftpRemoteFileList.ColumnSize.DisplayIndex = 1;
            this._ftpRemoteFileList.ColumnSize.Text = "Size";
            this._ftpRemoteFileList.ColumnSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._ftpRemoteFileList.Connection = _exFTPConnection;
            this._ftpRemoteFileList.CurrentDirectory = null;
            // 
            // _ftpRemoteFileList.DirectoryLabel
            // 
            this._ftpRemoteFileList.DirectoryLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this._ftpRemoteFileList.DirectoryLabel.Location = new System.Drawing.Point(0, 0);
            this._ftpRemoteFileList.DirectoryLabel.Name = "DirectoryLabel";
            this._ftpRemoteFileList.DirectoryLabel.Size = new System.Drawing.Size(97, 20);
            this._ftpRemoteFileList.DirectoryLabel.TabIndex = 0;
            this._ftpRemoteFileList.DirectoryLabel.Text = "Remote Directory:";
            this._ftpRemoteFileList.DirectoryLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _ftpRemoteFileList.DirectoryPanel
            // 
            this._ftpRemoteFileList.DirectoryPanel.Controls.Add(this._ftpRemoteFileList.DirectoryTextBox);
            this._ftpRemoteFileList.DirectoryPanel.Controls.Add(this._ftpRemoteFileList.DirectoryLabel);
            this._ftpRemoteFileList.DirectoryPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this._ftpRemoteFileList.DirectoryPanel.Location = new System.Drawing.Point(0, 0);
            this._ftpRemoteFileList.DirectoryPanel.Name = "DirectoryPanel";
            this._ftpRemoteFileList.DirectoryPanel.Size = new System.Drawing.Size(340, 20);
            this._ftpRemoteFileList.DirectoryPanel.TabIndex = 7;
            this._ftpRemoteFileList.DirectoryPanelVisible = true;
            this._ftpRemoteFileList.Dock = System.Windows.Forms.DockStyle.Fill;
            this._ftpRemoteFileList.ListBackColor = System.Drawing.SystemColors.Window;
            this._ftpRemoteFileList.Location = new System.Drawing.Point(0, 0);
            this._ftpRemoteFileList.MenuItemCreateDirectory.Index = 3;
            this._ftpRemoteFileList.MenuItemCreateDirectory.Text = "New Folder";
            this._ftpRemoteFileList.MenuItemDelete.Index = 2;
            this._ftpRemoteFileList.MenuItemDelete.Text = "Delete";
            this._ftpRemoteFileList.MenuItemDownload.Index = 0;
            this._ftpRemoteFileList.MenuItemDownload.Text = "Download";
            this._ftpRemoteFileList.MenuItemRename.Index = 1;
            this._ftpRemoteFileList.MenuItemRename.Text = "Rename";
            this._ftpRemoteFileList.MenuItemUpload.Index = -1;
            this._ftpRemoteFileList.MenuItemUpload.Text = "Upload";
            this._ftpRemoteFileList.Name = "_ftpRemoteFileList";
            this._ftpRemoteFileList.PromptOnDelete = true;
            this._ftpRemoteFileList.Size = new System.Drawing.Size(340, 303);
            this._ftpRemoteFileList.TabIndex = 0;
            // 
            // _ftpLocalFileList
            // 
            this._ftpLocalFileList.AllowDrop = true;
            this._ftpLocalFileList.ColumnDate.DisplayIndex = 2;
            this._ftpLocalFileList.ColumnDate.Text = "Date";
            this._ftpLocalFileList.ColumnDate.Width = 120;
            this._ftpLocalFileList.ColumnName.DisplayIndex = 0;
            this._ftpLocalFileList.ColumnName.Text = "Name";
            this._ftpLocalFileList.ColumnName.Width = 170;
            this._ftpLocalFileList.ColumnSize.DisplayIndex = 1;
            this._ftpLocalFileList.ColumnSize.Text = "Size";
            this._ftpLocalFileList.ColumnSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._ftpLocalFileList.Connection = _exFTPConnection;
            // 
            // _ftpLocalFileList.DirectoryButton
            // 
            this._ftpLocalFileList.DirectoryButton.Dock = System.Windows.Forms.DockStyle.Right;
            this._ftpLocalFileList.DirectoryButton.Location = new System.Drawing.Point(315, 0);
            this._ftpLocalFileList.DirectoryButton.Name = "DirectoryButton";
            this._ftpLocalFileList.DirectoryButton.Size = new System.Drawing.Size(56, 20);
            this._ftpLocalFileList.DirectoryButton.TabIndex = 1;
            this._ftpLocalFileList.DirectoryButton.Text = "Browse";
            // 
            // _ftpLocalFileList.DirectoryLabel
            // 
            this._ftpLocalFileList.DirectoryLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this._ftpLocalFileList.DirectoryLabel.Location = new System.Drawing.Point(0, 0);
            this._ftpLocalFileList.DirectoryLabel.Name = "DirectoryLabel";
            this._ftpLocalFileList.DirectoryLabel.Size = new System.Drawing.Size(85, 20);
            this._ftpLocalFileList.DirectoryLabel.TabIndex = 0;
            this._ftpLocalFileList.DirectoryLabel.Text = "Local Directory:";
            this._ftpLocalFileList.DirectoryLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _ftpLocalFileList.DirectoryPanel
            // 
            this._ftpLocalFileList.DirectoryPanel.BackColor = System.Drawing.SystemColors.Control;
            this._ftpLocalFileList.DirectoryPanel.Controls.Add(this._ftpLocalFileList.DirectoryTextBox);
            this._ftpLocalFileList.DirectoryPanel.Controls.Add(this._ftpLocalFileList.DirectoryButton);
            this._ftpLocalFileList.DirectoryPanel.Controls.Add(this._ftpLocalFileList.DirectoryLabel);
            this._ftpLocalFileList.DirectoryPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this._ftpLocalFileList.DirectoryPanel.Location = new System.Drawing.Point(0, 0);
            this._ftpLocalFileList.DirectoryPanel.Name = "DirectoryPanel";
            this._ftpLocalFileList.DirectoryPanel.Size = new System.Drawing.Size(371, 20);
            this._ftpLocalFileList.DirectoryPanel.TabIndex = 7;
            this._ftpLocalFileList.DirectoryPanelVisible = true;
            this._ftpLocalFileList.Dock = System.Windows.Forms.DockStyle.Fill;
            this._ftpLocalFileList.ListBackColor = System.Drawing.SystemColors.Window;
            this._ftpLocalFileList.Location = new System.Drawing.Point(0, 0);
            this._ftpLocalFileList.MenuItemCreateDirectory.Index = 3;
            this._ftpLocalFileList.MenuItemCreateDirectory.Text = "New Folder";
            this._ftpLocalFileList.MenuItemDelete.Index = 2;
            this._ftpLocalFileList.MenuItemDelete.Text = "Delete";
            this._ftpLocalFileList.MenuItemDownload.Index = -1;
            this._ftpLocalFileList.MenuItemDownload.Text = "Download";
            this._ftpLocalFileList.MenuItemRename.Index = 1;
            this._ftpLocalFileList.MenuItemRename.Text = "Rename";
            this._ftpLocalFileList.MenuItemUpload.Index = 0;
            this._ftpLocalFileList.MenuItemUpload.Text = "Upload";
            this._ftpLocalFileList.Name = "_ftpLocalFileList";
            this._ftpLocalFileList.PromptOnDelete = true;
            this._ftpLocalFileList.Size = new System.Drawing.Size(371, 303);
            this._ftpLocalFileList.TabIndex = 0;
            // 
            // _scDirectories
            // 
            this._scDirectories.Dock = System.Windows.Forms.DockStyle.Fill;
            this._scDirectories.Location = new System.Drawing.Point(0, 0);
            this._scDirectories.Name = "_scDirectories";
            // 
            // _scDirectories.Panel1
            // 
            this._scDirectories.Panel1.Controls.Add(this._ftpLocalFileList);
            // 
            // _scDirectories.Panel2
            // 
            this._scDirectories.Panel2.Controls.Add(this._ftpRemoteFileList);
            this._scDirectories.Size = new System.Drawing.Size(715, 303);
            this._scDirectories.SplitterDistance = 371;
            this._scDirectories.TabIndex = 3;
            // 
            // _pnlMain
            // 
            this._pnlMain.Controls.Add(this._splitterLeft);
            this._pnlMain.Controls.Add(this._pnlDirectories);
            this._pnlMain.Controls.Add(this._pnlSettings);
            this._pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlMain.Location = new System.Drawing.Point(0, 56);
            this._pnlMain.Name = "_pnlMain";
            this._pnlMain.Size = new System.Drawing.Size(1015, 303);
            this._pnlMain.TabIndex = 1;
            // 
            // _splitterLeft
            // 
            this._splitterLeft.Location = new System.Drawing.Point(300, 0);
            this._splitterLeft.Name = "_splitterLeft";
            this._splitterLeft.Size = new System.Drawing.Size(3, 303);
            this._splitterLeft.TabIndex = 2;
            this._splitterLeft.TabStop = false;
            // 
            // _pnlDirectories
            // 
            this._pnlDirectories.Controls.Add(this._scDirectories);
            this._pnlDirectories.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlDirectories.Location = new System.Drawing.Point(300, 0);
            this._pnlDirectories.Name = "_pnlDirectories";
            this._pnlDirectories.Size = new System.Drawing.Size(715, 303);
            this._pnlDirectories.TabIndex = 0;
            // 
            // _pnlSettings
            // 
            this._pnlSettings.Controls.Add(this._scSettings);
            this._pnlSettings.DataBindings.Add(new System.Windows.Forms.Binding("Size", global::BelsaNex.Properties.Settings.Default, "FTPClient_PanelSettingsSize", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this._pnlSettings.Dock = System.Windows.Forms.DockStyle.Left;
            this._pnlSettings.Location = new System.Drawing.Point(0, 0);
            this._pnlSettings.Name = "_pnlSettings";
            this._pnlSettings.Size = global::BelsaNex.Properties.Settings.Default.FTPClient_PanelSettingsSize;
            this._pnlSettings.TabIndex = 3;
            // 
            // _scSettings
            // 
            this._scSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this._scSettings.Location = new System.Drawing.Point(0, 0);
            this._scSettings.Name = "_scSettings";
            this._scSettings.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // _scSettings.Panel1
            // 
            this._scSettings.Panel1.Controls.Add(this._gbSettings);
            // 
            // _scSettings.Panel2
            // 
            this._scSettings.Panel2.Controls.Add(this._pnlCommands);
            this._scSettings.Size = new System.Drawing.Size(300, 303);
            this._scSettings.SplitterDistance = 261;
            this._scSettings.TabIndex = 3;
            // 
            // _gbSettings
            // 
            this._gbSettings.Controls.Add(this._scConnSetttings);
            this._gbSettings.Controls.Add(this._cbShowAdvancedSettings);
            this._gbSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this._gbSettings.Location = new System.Drawing.Point(0, 0);
            this._gbSettings.Margin = new System.Windows.Forms.Padding(10);
            this._gbSettings.Name = "_gbSettings";
            this._gbSettings.Size = new System.Drawing.Size(300, 261);
            this._gbSettings.TabIndex = 0;
            this._gbSettings.TabStop = false;
            this._gbSettings.Text = "Settings";
            // 
            // _scConnSetttings
            // 
            this._scConnSetttings.Dock = System.Windows.Forms.DockStyle.Fill;
            this._scConnSetttings.Location = new System.Drawing.Point(3, 43);
            this._scConnSetttings.Name = "_scConnSetttings";
            // 
            // _scConnSetttings.Panel1
            // 
            this._scConnSetttings.Panel1.Controls.Add(this._pnlBasicConnSettings);
            // 
            // _scConnSetttings.Panel2
            // 
            this._scConnSetttings.Panel2.Controls.Add(this._pnlAdvancedConnSettings);
            this._scConnSetttings.Size = new System.Drawing.Size(294, 215);
            this._scConnSetttings.SplitterDistance = 165;
            this._scConnSetttings.TabIndex = 1;
            // 
            // _pnlBasicConnSettings
            // 
            this._pnlBasicConnSettings.Controls.Add(this._cbValidateServerCert);
            this._pnlBasicConnSettings.Controls.Add(this._cbSecureConnection);
            this._pnlBasicConnSettings.Controls.Add(this._lblServerAddress);
            this._pnlBasicConnSettings.Controls.Add(this._tbUsername);
            this._pnlBasicConnSettings.Controls.Add(this._lblUsername);
            this._pnlBasicConnSettings.Controls.Add(this._tbServerAddress);
            this._pnlBasicConnSettings.Controls.Add(this._lblPassword);
            this._pnlBasicConnSettings.Controls.Add(this._tbPassword);
            this._pnlBasicConnSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlBasicConnSettings.Location = new System.Drawing.Point(0, 0);
            this._pnlBasicConnSettings.Name = "_pnlBasicConnSettings";
            this._pnlBasicConnSettings.Size = new System.Drawing.Size(165, 215);
            this._pnlBasicConnSettings.TabIndex = 35;
            // 
            // _cbValidateServerCert
            // 
            this._cbValidateServerCert.AutoSize = true;
            this._cbValidateServerCert.Location = new System.Drawing.Point(3, 190);
            this._cbValidateServerCert.Name = "_cbValidateServerCert";
            this._cbValidateServerCert.Size = new System.Drawing.Size(145, 17);
            this._cbValidateServerCert.TabIndex = 7;
            this._cbValidateServerCert.Text = "Validate server certificate";
            this._cbValidateServerCert.UseVisualStyleBackColor = true;
            this._cbValidateServerCert.Click += new System.EventHandler(this._cbValidateServerCert_Click);
            // 
            // _cbSecureConnection
            // 
            this._cbSecureConnection.AutoSize = true;
            this._cbSecureConnection.Checked = true;
            this._cbSecureConnection.CheckState = System.Windows.Forms.CheckState.Checked;
            this._cbSecureConnection.Location = new System.Drawing.Point(3, 167);
            this._cbSecureConnection.Name = "_cbSecureConnection";
            this._cbSecureConnection.Size = new System.Drawing.Size(116, 17);
            this._cbSecureConnection.TabIndex = 6;
            this._cbSecureConnection.Text = "Secure connection";
            this._cbSecureConnection.UseVisualStyleBackColor = true;
            this._cbSecureConnection.Click += new System.EventHandler(this._cbSecureConnection_Click);
            // 
            // _lblServerAddress
            // 
            this._lblServerAddress.BackColor = System.Drawing.SystemColors.Info;
            this._lblServerAddress.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._lblServerAddress.ForeColor = System.Drawing.SystemColors.ControlText;
            this._lblServerAddress.Location = new System.Drawing.Point(3, 5);
            this._lblServerAddress.Name = "_lblServerAddress";
            this._lblServerAddress.Size = new System.Drawing.Size(134, 20);
            this._lblServerAddress.TabIndex = 0;
            this._lblServerAddress.Text = "Server Address";
            this._lblServerAddress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _tbUsername
            // 
            this._tbUsername.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._tbUsername.ForeColor = System.Drawing.SystemColors.Highlight;
            this._tbUsername.Location = new System.Drawing.Point(3, 84);
            this._tbUsername.Name = "_tbUsername";
            this._tbUsername.Size = new System.Drawing.Size(134, 21);
            this._tbUsername.TabIndex = 3;
            // 
            // _lblUsername
            // 
            this._lblUsername.BackColor = System.Drawing.SystemColors.Info;
            this._lblUsername.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._lblUsername.ForeColor = System.Drawing.SystemColors.ControlText;
            this._lblUsername.Location = new System.Drawing.Point(3, 61);
            this._lblUsername.Name = "_lblUsername";
            this._lblUsername.Size = new System.Drawing.Size(134, 20);
            this._lblUsername.TabIndex = 2;
            this._lblUsername.Text = "Username";
            this._lblUsername.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _tbServerAddress
            // 
            this._tbServerAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._tbServerAddress.ForeColor = System.Drawing.SystemColors.Highlight;
            this._tbServerAddress.Location = new System.Drawing.Point(3, 28);
            this._tbServerAddress.Name = "_tbServerAddress";
            this._tbServerAddress.Size = new System.Drawing.Size(134, 21);
            this._tbServerAddress.TabIndex = 1;
            // 
            // _lblPassword
            // 
            this._lblPassword.BackColor = System.Drawing.SystemColors.Info;
            this._lblPassword.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._lblPassword.ForeColor = System.Drawing.SystemColors.ControlText;
            this._lblPassword.Location = new System.Drawing.Point(3, 117);
            this._lblPassword.Name = "_lblPassword";
            this._lblPassword.Size = new System.Drawing.Size(134, 20);
            this._lblPassword.TabIndex = 4;
            this._lblPassword.Text = "Password";
            this._lblPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _tbPassword
            // 
            this._tbPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._tbPassword.ForeColor = System.Drawing.SystemColors.Highlight;
            this._tbPassword.Location = new System.Drawing.Point(3, 140);
            this._tbPassword.Name = "_tbPassword";
            this._tbPassword.PasswordChar = '*';
            this._tbPassword.Size = new System.Drawing.Size(134, 21);
            this._tbPassword.TabIndex = 5;
            // 
            // _pnlAdvancedConnSettings
            // 
            this._pnlAdvancedConnSettings.Controls.Add(this._ftpConnectionEditor);
            this._pnlAdvancedConnSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlAdvancedConnSettings.Location = new System.Drawing.Point(0, 0);
            this._pnlAdvancedConnSettings.Name = "_pnlAdvancedConnSettings";
            this._pnlAdvancedConnSettings.Size = new System.Drawing.Size(125, 215);
            this._pnlAdvancedConnSettings.TabIndex = 1;
            // 
            // _ftpConnectionEditor
            // 
            this._ftpConnectionEditor.Connection = _exFTPConnection;
            this._ftpConnectionEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this._ftpConnectionEditor.HelpBackColor = System.Drawing.SystemColors.Control;
            this._ftpConnectionEditor.HelpForeColor = System.Drawing.SystemColors.ControlText;
            this._ftpConnectionEditor.LineColor = System.Drawing.SystemColors.ScrollBar;
            this._ftpConnectionEditor.Location = new System.Drawing.Point(0, 0);
            this._ftpConnectionEditor.Name = "_ftpConnectionEditor";
            this._ftpConnectionEditor.Properties = ftpConnectionProperties1;
            this._ftpConnectionEditor.Size = new System.Drawing.Size(125, 215);
            this._ftpConnectionEditor.TabIndex = 0;
            this._ftpConnectionEditor.ViewBackColor = System.Drawing.SystemColors.Window;
            this._ftpConnectionEditor.ViewForeColor = System.Drawing.SystemColors.WindowText;
            this._ftpConnectionEditor.Properties = new FTPConnectionProperties(false);
            this._ftpConnectionEditor.Properties.AddCategory("Connection", "Connection", true);
            this._ftpConnectionEditor.Properties.AddProperty("Connection", "Protocol", "Protocol", "File transfer protocol to use.", true, 0);
            this._ftpConnectionEditor.Properties.AddProperty("Connection", "UserName", "User Name", "User-name of account on the server.", true, 3);
            this._ftpConnectionEditor.Properties.AddProperty("Connection", "Password", "Password", "Password of account on the server.", true, 4);
            this._ftpConnectionEditor.Properties.AddProperty("Connection", "ServerAddress", "Server Address", "The domain-name or IP address of the FTP server.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("Connection", "ServerDirectory", "Server Directory", "Current/initial working directory on server.", true, 5);
            this._ftpConnectionEditor.Properties.AddProperty("Connection", "LocalDirectory", "Local Directory", "Working directory on the local file-system into which files are downloaded.", true, 6);
            this._ftpConnectionEditor.Properties.AddProperty("Connection", "ProxySettings", "Proxy Settings", "Settings for HTTP and SOCKS proxies.", true, 9);
            this._ftpConnectionEditor.Properties.AddProperty("Connection", "KeepAliveIdle", "Keep Alive Idle", "If KeepAliveIdle is set then the client will periodically contact the server in idle time so that the connection doesn't time out.", true, 10);
            this._ftpConnectionEditor.Properties.AddProperty("Connection", "KeepAliveTransfer", "Keep Alive Transfer", "If KeepAliveTransfer is set then the client will periodically contact the server during large transfers so that the connection doesn't time out.", true, 11);
            this._ftpConnectionEditor.Properties.AddProperty("Connection", "KeepAlivePeriodSecs", "Keep Alive Period Secs", "KeepAlivePeriodSecs is the period (in seconds) at which the client contacts the server so that the connection doesn't time out.", true, 12);
            this._ftpConnectionEditor.Properties.AddProperty("Connection", "ServerPort", "Server Port", "Port on the server to which to connect the control-channel.", true, -1);
            this._ftpConnectionEditor.Properties.AddCategory("FTP/FTPS", "FTP/FTPS", true);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "AccountInfo", "Account Info", "Account information string used in FTP/FTPS.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "ActivePortRange", "Active Port Range", "Specifies the range of ports to be used for data-channels in active mode.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "AutoFeatures", "Auto Features", "Determines if the component will automatically send FEAT after logging in.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "AutoLogin", "Auto Login", "Determines if the component will automatically log in upon connection.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "AutoPassiveIPSubstitution", "Auto Passive IP Substitution", "Ensures that data-socket connections are made to the same IP address that the control socket is connected to.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "AutoSecure", "Auto Secure", " Determines if the component will automatically switch to SSL/TLS in upon connection.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "CipherSuites", "Cipher Suites", " Get/sets the cipher-suites permissible during establishment of a secure connection.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "ClientCertificate", "Client Certificate", " The certificate to be presented to the server.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "CommandEncoding", "Command Encoding", "The character-encoding to use for FTP control commands.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "ConnectMode", "Connect Mode", "The connection-mode of data-channels.  Usually passive when FTP client is behind a firewall.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "DirectoryEmptyMessages", "Directory Empty Messages", "Holds fragments of server messages that indicate a directory is empty.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "FileNotFoundMessages", "File Not Found Messages", "Holds fragments of server messages that indicate a file was not found.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "ForceConnectModeExtensions", "Force Connect Mode Extensions", "Force the use of EPRT and EPSV extensions even for IPv4.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "IntegrityCheckTransfers", "Integrity Check Transfers", "Enable integrity checking for transfers in binary mode.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "MultiTransferCountBeforeSleep", "Multi Transfer Count Before Sleep", "Number of transfers before \"sleeping\" during multiple FTP/FTPS data transfers.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "MultiTransferSleepEnabled", "Multi Transfer Sleep Enabled", "Determines whether or not \"sleeping\" is enabled during multiple FTP/FTPS data transfers.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "MultiTransferSleepTime", "Multi Transfer Sleep Time", "Number of seconds spent \"sleeping\" during multiple FTP/FTPS data transfers.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "ParsingCulture", "Parsing Culture", "The culture for parsing file listings.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "PublicIPAddress", "Public IP Address", "IP address of the client as the server sees it.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "ServerCommonName", "Server Common Name", " The name to be used when performing a name-check during the validation of the server certificate.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "ServerValidationCertificate", "Server Validation Certificate", "The certificate used to validate the server's certificate (only if it is self-signed).", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "ShowHiddenFiles", "Show Hidden Files", "Include hidden files in operations that involve directory listings.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "SSLVersion", "SSLVersion", " SSL/TLS version to use.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "StrictReturnCodes", "Strict Return Codes", "Controls whether or not checking of return codes is strict.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "SynchronizePassiveConnections", "Synchronize Passive Connections", "Used to synchronize the creation of passive data sockets.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "TimeDifference", "Time Difference", "Time difference between server and client (relative to client).", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS", "TransferCompleteMessages", "Transfer Complete Messages", "Holds fragments of server messages that indicate a transfer completed.", true, -1);
            this._ftpConnectionEditor.Properties.AddCategory("FTP/FTPS/HTTP", "FTP/FTPS/HTTP", true);
            this._ftpConnectionEditor.Properties.AddProperty("FTP/FTPS/HTTP", "DataEncoding", "Data Encoding", "The character-encoding to use for data transfers in ASCII mode only.", true, -1);
            this._ftpConnectionEditor.Properties.AddCategory("Transfer", "Transfer", true);
            this._ftpConnectionEditor.Properties.AddProperty("Transfer", "CloseStreamsAfterTransfer", "Close Streams After Transfer", "Determines if stream-based transfer-methods should close the stream once the transfer is completed.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("Transfer", "CompressionPreferred", "Compression Preferred", "Enable/disable MODE Z compression for transfers.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("Transfer", "DefaultSyncRules", "Default Sync Rules", "Rules that are used during synchronization operations when no other rules are specified.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("Transfer", "DeleteOnFailure", "Delete On Failure", "Controls whether or not a file is deleted when a failure occurs while it is transferred.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("Transfer", "DetectTransferMode", "Detect Transfer Mode", "Determines whether the transfer mode in operations involving multiple files is automatically changed between ASCII and binary as appropriate.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("Transfer", "MaxTransferRate", "Max Transfer Rate", "Controls maximum transfer rate in bytes/sec.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("Transfer", "RetryCount", "Retry Count", "Number of times to retry a failing file-transfer before giving up.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("Transfer", "RetryDelay", "Retry Delay", "Milliseconds to wait for before retrying a failing file-transfer (if RetryCount>0).", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("Transfer", "Timeout", "Timeout", "TCP timeout (in milliseconds) on the underlying sockets (0 means none).", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("Transfer", "TransferBufferSize", "Transfer Buffer Size", "The size of the buffers used in writing to and reading from the data sockets.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("Transfer", "TransferNotifyInterval", "Transfer Notify Interval", "The number of bytes transferred between each notification of the BytesTransferred event.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("Transfer", "TransferNotifyListings", "Transfer Notify Listings", "Controls if BytesTransferred event is triggered during directory listings.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("Transfer", "TransferType", "Transfer Type", "The type of file transfer to use, i.e. BINARY or ASCII.", true, -1);
            this._ftpConnectionEditor.Properties.AddCategory("Version", "Version", true);
            this._ftpConnectionEditor.Properties.AddProperty("Version", "BuildTimestamp", "Build Timestamp", "The build timestamp of the assembly.", true, -1);
            this._ftpConnectionEditor.Properties.AddProperty("Version", "Version", "Version", "The assembly's version string.", true, -1);
            // 
            // _cbShowAdvancedSettings
            // 
            this._cbShowAdvancedSettings.AutoSize = true;
            this._cbShowAdvancedSettings.Checked = global::BelsaNex.Properties.Settings.Default.FTPClient_ShowAdvanedConnSettings;
            this._cbShowAdvancedSettings.DataBindings.Add(new System.Windows.Forms.Binding("Checked", global::BelsaNex.Properties.Settings.Default, "FTPClient_ShowAdvanedConnSettings", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this._cbShowAdvancedSettings.Dock = System.Windows.Forms.DockStyle.Top;
            this._cbShowAdvancedSettings.Location = new System.Drawing.Point(3, 16);
            this._cbShowAdvancedSettings.Margin = new System.Windows.Forms.Padding(5);
            this._cbShowAdvancedSettings.Name = "_cbShowAdvancedSettings";
            this._cbShowAdvancedSettings.Padding = new System.Windows.Forms.Padding(5);
            this._cbShowAdvancedSettings.Size = new System.Drawing.Size(294, 27);
            this._cbShowAdvancedSettings.TabIndex = 36;
            this._cbShowAdvancedSettings.Text = "Show advanced settings";
            this._cbShowAdvancedSettings.UseVisualStyleBackColor = true;
            this._cbShowAdvancedSettings.CheckedChanged += new System.EventHandler(this._cbShowAdvancedSettings_CheckedChanged);
            // 
            // _pnlCommands
            // 
            this._pnlCommands.Controls.Add(this._btnDisconnect);
            this._pnlCommands.Controls.Add(this._btnConnect);
            this._pnlCommands.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlCommands.Location = new System.Drawing.Point(0, 0);
            this._pnlCommands.Name = "_pnlCommands";
            this._pnlCommands.Size = new System.Drawing.Size(300, 38);
            this._pnlCommands.TabIndex = 2;
            // 
            // _btnDisconnect
            // 
            this._btnDisconnect.Location = new System.Drawing.Point(97, 9);
            this._btnDisconnect.Name = "_btnDisconnect";
            this._btnDisconnect.Size = new System.Drawing.Size(75, 23);
            this._btnDisconnect.TabIndex = 1;
            this._btnDisconnect.Text = "Disconnect";
            this._btnDisconnect.UseVisualStyleBackColor = true;
            // 
            // _btnConnect
            // 
            this._btnConnect.Location = new System.Drawing.Point(16, 9);
            this._btnConnect.Name = "_btnConnect";
            this._btnConnect.Size = new System.Drawing.Size(75, 23);
            this._btnConnect.TabIndex = 0;
            this._btnConnect.Text = "Connect";
            this._btnConnect.UseVisualStyleBackColor = true;
            // 
            // _ftpController
            // 
            this._ftpController.CloseEventSource = this._btnDisconnect;
            this._ftpController.ConnectEventSource = this._btnConnect;
            this._ftpController.Connection = _exFTPConnection;
            this._ftpController.LoadDialog.DefaultExt = "ftp";
            this._ftpController.LoadDialog.Filter = "FTP Files (*.ftp)|*.ftp|All Files (*.*)|*.*";
            this._ftpController.LoadDialog.Title = "Load FTP Server Details";
            this._ftpController.MostRecentFile = null;
            this._ftpController.ParentForm = this;
            this._ftpController.SaveDialog.DefaultExt = "ftp";
            this._ftpController.SaveDialog.Filter = "FTP Files (*.ftp)|*.ftp|All Files (*.*)|*.*";
            this._ftpController.SaveDialog.Title = "Save FTP Server Details";
            // 
            // _splitterBottom
            // 
            this._splitterBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._splitterBottom.Location = new System.Drawing.Point(0, 356);
            this._splitterBottom.Name = "_splitterBottom";
            this._splitterBottom.Size = new System.Drawing.Size(1015, 3);
            this._splitterBottom.TabIndex = 2;
            this._splitterBottom.TabStop = false;
            // 
            // _pnlTitle
            // 
            this._pnlTitle.Controls.Add(this._lblNoDeviceApi);
            this._pnlTitle.Controls.Add(this._lblTitle);
            this._pnlTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this._pnlTitle.Location = new System.Drawing.Point(0, 0);
            this._pnlTitle.Name = "_pnlTitle";
            this._pnlTitle.Size = new System.Drawing.Size(1015, 56);
            this._pnlTitle.TabIndex = 37;
            // 
            // _lblNoDeviceApi
            // 
            this._lblNoDeviceApi.AutoSize = true;
            this._lblNoDeviceApi.Location = new System.Drawing.Point(13, 33);
            this._lblNoDeviceApi.Name = "_lblNoDeviceApi";
            this._lblNoDeviceApi.Size = new System.Drawing.Size(213, 13);
            this._lblNoDeviceApi.TabIndex = 5;
            this._lblNoDeviceApi.Text = "Device not selected. Acting as regular FTP.";
            this._lblNoDeviceApi.Visible = false;
            // 
            // _lblTitle
            // 
            this._lblTitle.AutoSize = true;
            this._lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblTitle.Location = new System.Drawing.Point(13, 9);
            this._lblTitle.Name = "_lblTitle";
            this._lblTitle.Size = new System.Drawing.Size(61, 17);
            this._lblTitle.TabIndex = 4;
            this._lblTitle.Text = "[TITLE]";
            // 
            // _pnlBottom
            // 
            this._pnlBottom.Controls.Add(this._gbLog);
            this._pnlBottom.Controls.Add(this._ftpStatusBar);
            this._pnlBottom.DataBindings.Add(new System.Windows.Forms.Binding("Size", global::BelsaNex.Properties.Settings.Default, "FTPClient_PanelBottomSize", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this._pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._pnlBottom.Location = new System.Drawing.Point(0, 359);
            this._pnlBottom.Name = "_pnlBottom";
            this._pnlBottom.Size = global::BelsaNex.Properties.Settings.Default.FTPClient_PanelBottomSize;
            this._pnlBottom.TabIndex = 4;
            // 
            // _gbLog
            // 
            this._gbLog.Controls.Add(this._pnlLog);
            this._gbLog.Controls.Add(this._pnlLogSetttings);
            this._gbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this._gbLog.Location = new System.Drawing.Point(0, 16);
            this._gbLog.Name = "_gbLog";
            this._gbLog.Size = new System.Drawing.Size(1015, 184);
            this._gbLog.TabIndex = 3;
            this._gbLog.TabStop = false;
            this._gbLog.Text = "Log";
            // 
            // _pnlLog
            // 
            this._pnlLog.Controls.Add(this._scLog);
            this._pnlLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlLog.Location = new System.Drawing.Point(3, 54);
            this._pnlLog.Name = "_pnlLog";
            this._pnlLog.Size = new System.Drawing.Size(1009, 127);
            this._pnlLog.TabIndex = 2;
            // 
            // _scLog
            // 
            this._scLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this._scLog.Location = new System.Drawing.Point(0, 0);
            this._scLog.Name = "_scLog";
            // 
            // _scLog.Panel1
            // 
            this._scLog.Panel1.Controls.Add(this._ftpCommandView);
            // 
            // _scLog.Panel2
            // 
            this._scLog.Panel2.Controls.Add(this._ftpLogView);
            this._scLog.Size = new System.Drawing.Size(1009, 127);
            this._scLog.SplitterDistance = 454;
            this._scLog.TabIndex = 0;
            // 
            // _ftpCommandView
            // 
            this._ftpCommandView.Connection = _exFTPConnection;
            this._ftpCommandView.Dock = System.Windows.Forms.DockStyle.Fill;
            this._ftpCommandView.HorizontalScrollbar = true;
            this._ftpCommandView.ItemHeight = 14;
            this._ftpCommandView.Location = new System.Drawing.Point(0, 0);
            this._ftpCommandView.MenuItemClearSelection.Index = 4;
            this._ftpCommandView.MenuItemClearSelection.Text = "Clear &Selection";
            this._ftpCommandView.MenuItemDownload.Index = 1;
            this._ftpCommandView.MenuItemDownload.Text = "&Copy";
            this._ftpCommandView.MenuItemFreeze.Index = 2;
            this._ftpCommandView.MenuItemFreeze.Text = "&Freeze";
            this._ftpCommandView.MenuItemSelectAll.Index = 3;
            this._ftpCommandView.MenuItemSelectAll.Text = "Select &All";
            this._ftpCommandView.MenuItemUpload.Index = 0;
            this._ftpCommandView.MenuItemUpload.Text = "C&lear";
            this._ftpCommandView.Name = "_ftpCommandView";
            this._ftpCommandView.Size = new System.Drawing.Size(454, 127);
            this._ftpCommandView.TabIndex = 1;
            // 
            // _ftpLogView
            // 
            this._ftpLogView.Connection = _exFTPConnection;
            this._ftpLogView.Dock = System.Windows.Forms.DockStyle.Fill;
            this._ftpLogView.HorizontalScrollbar = true;
            this._ftpLogView.ItemHeight = 14;
            this._ftpLogView.Location = new System.Drawing.Point(0, 0);
            this._ftpLogView.LogLevel = EnterpriseDT.Util.Debug.LogLevel.Error;
            this._ftpLogView.MenuItemClearSelection.Index = 4;
            this._ftpLogView.MenuItemClearSelection.Text = "Clear &Selection";
            this._ftpLogView.MenuItemDownload.Index = 1;
            this._ftpLogView.MenuItemDownload.Text = "&Copy";
            this._ftpLogView.MenuItemFreeze.Index = 2;
            this._ftpLogView.MenuItemFreeze.Text = "&Freeze";
            this._ftpLogView.MenuItemSelectAll.Index = 3;
            this._ftpLogView.MenuItemSelectAll.Text = "Select &All";
            this._ftpLogView.MenuItemUpload.Index = 0;
            this._ftpLogView.MenuItemUpload.Text = "C&lear";
            this._ftpLogView.Name = "_ftpLogView";
            this._ftpLogView.Size = new System.Drawing.Size(551, 127);
            this._ftpLogView.TabIndex = 0;
            // 
            // _pnlLogSetttings
            // 
            this._pnlLogSetttings.Controls.Add(this._cbShowLogView);
            this._pnlLogSetttings.Controls.Add(this._cbShowCommandView);
            this._pnlLogSetttings.Dock = System.Windows.Forms.DockStyle.Top;
            this._pnlLogSetttings.Location = new System.Drawing.Point(3, 16);
            this._pnlLogSetttings.Name = "_pnlLogSetttings";
            this._pnlLogSetttings.Size = new System.Drawing.Size(1009, 38);
            this._pnlLogSetttings.TabIndex = 2;
            // 
            // _cbShowLogView
            // 
            this._cbShowLogView.AutoSize = true;
            this._cbShowLogView.Checked = global::BelsaNex.Properties.Settings.Default.FTPClient_ShowEventLog;
            this._cbShowLogView.CheckState = System.Windows.Forms.CheckState.Checked;
            this._cbShowLogView.DataBindings.Add(new System.Windows.Forms.Binding("Checked", global::BelsaNex.Properties.Settings.Default, "FTPClient_ShowEventLog", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this._cbShowLogView.Location = new System.Drawing.Point(155, 12);
            this._cbShowLogView.Name = "_cbShowLogView";
            this._cbShowLogView.Size = new System.Drawing.Size(201, 17);
            this._cbShowLogView.TabIndex = 0;
            this._cbShowLogView.Text = "Show event log (warnings and errors)";
            this._cbShowLogView.UseVisualStyleBackColor = true;
            this._cbShowLogView.CheckedChanged += new System.EventHandler(this._cbShowLogView_CheckedChanged);
            // 
            // _cbShowCommandView
            // 
            this._cbShowCommandView.AutoSize = true;
            this._cbShowCommandView.Checked = global::BelsaNex.Properties.Settings.Default.FTPClient_ShowCommandLog;
            this._cbShowCommandView.DataBindings.Add(new System.Windows.Forms.Binding("Checked", global::BelsaNex.Properties.Settings.Default, "FTPClient_ShowCommandLog", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this._cbShowCommandView.Location = new System.Drawing.Point(5, 12);
            this._cbShowCommandView.Name = "_cbShowCommandView";
            this._cbShowCommandView.Size = new System.Drawing.Size(119, 17);
            this._cbShowCommandView.TabIndex = 0;
            this._cbShowCommandView.Text = "Show command log";
            this._cbShowCommandView.UseVisualStyleBackColor = true;
            this._cbShowCommandView.CheckedChanged += new System.EventHandler(this._cbShowCommandView_CheckedChanged);
            // 
            // _ftpStatusBar
            // 
            this._ftpStatusBar.Connection = _exFTPConnection;
            this._ftpStatusBar.Dock = System.Windows.Forms.DockStyle.Top;
            // 
            // FTPStatusBar.FileSizeLabel
            // 
            this._ftpStatusBar.FileSizeLabel.BackColor = System.Drawing.SystemColors.Control;
            this._ftpStatusBar.FileSizeLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._ftpStatusBar.FileSizeLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this._ftpStatusBar.FileSizeLabel.Location = new System.Drawing.Point(0, 0);
            this._ftpStatusBar.FileSizeLabel.Name = "sizeLabel";
            this._ftpStatusBar.FileSizeLabel.Size = new System.Drawing.Size(56, 16);
            this._ftpStatusBar.FileSizeLabel.TabIndex = 18;
            this._ftpStatusBar.FileSizeLabel.Text = "12 KB";
            this._ftpStatusBar.FileSizeLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this._ftpStatusBar.Location = new System.Drawing.Point(0, 0);
            this._ftpStatusBar.Name = "_ftpStatusBar";
            // 
            // FTPStatusBar.PercentageLabel
            // 
            this._ftpStatusBar.PercentageLabel.BackColor = System.Drawing.SystemColors.Control;
            this._ftpStatusBar.PercentageLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._ftpStatusBar.PercentageLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this._ftpStatusBar.PercentageLabel.Location = new System.Drawing.Point(122, 0);
            this._ftpStatusBar.PercentageLabel.Name = "percentageLabel";
            this._ftpStatusBar.PercentageLabel.Size = new System.Drawing.Size(35, 16);
            this._ftpStatusBar.PercentageLabel.TabIndex = 21;
            this._ftpStatusBar.PercentageLabel.Text = "28%";
            this._ftpStatusBar.PercentageLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // FTPStatusBar.ProgressBar
            // 
            this._ftpStatusBar.ProgressBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this._ftpStatusBar.ProgressBar.Location = new System.Drawing.Point(233, 0);
            this._ftpStatusBar.ProgressBar.Name = "progressBar";
            this._ftpStatusBar.ProgressBar.Size = new System.Drawing.Size(99, 16);
            this._ftpStatusBar.ProgressBar.TabIndex = 24;
            this._ftpStatusBar.ProgressBar.Value = 28;
            this._ftpStatusBar.Size = new System.Drawing.Size(1015, 16);
            // 
            // FTPStatusBar.SpeedLabel
            // 
            this._ftpStatusBar.SpeedLabel.BackColor = System.Drawing.SystemColors.Control;
            this._ftpStatusBar.SpeedLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._ftpStatusBar.SpeedLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this._ftpStatusBar.SpeedLabel.Location = new System.Drawing.Point(56, 0);
            this._ftpStatusBar.SpeedLabel.Name = "speedLabel";
            this._ftpStatusBar.SpeedLabel.Size = new System.Drawing.Size(66, 16);
            this._ftpStatusBar.SpeedLabel.TabIndex = 20;
            this._ftpStatusBar.SpeedLabel.Text = "3 KB/s";
            this._ftpStatusBar.SpeedLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // FTPStatusBar.StatusLabel
            // 
            this._ftpStatusBar.StatusLabel.AutoEllipsis = true;
            this._ftpStatusBar.StatusLabel.BackColor = System.Drawing.SystemColors.Control;
            this._ftpStatusBar.StatusLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._ftpStatusBar.StatusLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._ftpStatusBar.StatusLabel.Location = new System.Drawing.Point(0, 0);
            this._ftpStatusBar.StatusLabel.Name = "statusLabel";
            this._ftpStatusBar.StatusLabel.Size = new System.Drawing.Size(683, 16);
            this._ftpStatusBar.StatusLabel.TabIndex = 19;
            this._ftpStatusBar.StatusLabel.Text = "Downloading filename";
            // 
            // FTPStatusBar.StopButton
            // 
            this._ftpStatusBar.StopButton.Dock = System.Windows.Forms.DockStyle.Left;
            this._ftpStatusBar.StopButton.Location = new System.Drawing.Point(216, 0);
            this._ftpStatusBar.StopButton.Name = "stopButton";
            this._ftpStatusBar.StopButton.Size = new System.Drawing.Size(17, 16);
            this._ftpStatusBar.StopButton.TabIndex = 23;
            this._ftpStatusBar.TabIndex = 0;
            this._ftpStatusBar.TabStop = true;
            // 
            // FTPStatusBar.TimeLeftLabel
            // 
            this._ftpStatusBar.TimeLeftLabel.BackColor = System.Drawing.SystemColors.Control;
            this._ftpStatusBar.TimeLeftLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._ftpStatusBar.TimeLeftLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this._ftpStatusBar.TimeLeftLabel.Location = new System.Drawing.Point(157, 0);
            this._ftpStatusBar.TimeLeftLabel.Name = "timeLeftLabel";
            this._ftpStatusBar.TimeLeftLabel.Size = new System.Drawing.Size(59, 16);
            this._ftpStatusBar.TimeLeftLabel.TabIndex = 22;
            this._ftpStatusBar.TimeLeftLabel.Text = "00:03:45";
            this._ftpStatusBar.TimeLeftLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // FTPStatusBar.TransferPanel
            // 
            this._ftpStatusBar.TransferPanel.Controls.Add(this._ftpStatusBar.ProgressBar);
            this._ftpStatusBar.TransferPanel.Controls.Add(this._ftpStatusBar.StopButton);
            this._ftpStatusBar.TransferPanel.Controls.Add(this._ftpStatusBar.TimeLeftLabel);
            this._ftpStatusBar.TransferPanel.Controls.Add(this._ftpStatusBar.PercentageLabel);
            this._ftpStatusBar.TransferPanel.Controls.Add(this._ftpStatusBar.SpeedLabel);
            this._ftpStatusBar.TransferPanel.Controls.Add(this._ftpStatusBar.FileSizeLabel);
            this._ftpStatusBar.TransferPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this._ftpStatusBar.TransferPanel.Location = new System.Drawing.Point(683, 0);
            this._ftpStatusBar.TransferPanel.Name = "transferPanel";
            this._ftpStatusBar.TransferPanel.Size = new System.Drawing.Size(332, 16);
            this._ftpStatusBar.TransferPanel.TabIndex = 17;
            // 
            // FTPClient
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1015, 559);
            this.Controls.Add(this._splitterBottom);
            this.Controls.Add(this._pnlMain);
            this.Controls.Add(this._pnlBottom);
            this.Controls.Add(this._pnlTitle);
            this.Name = "FTPClient";
            this.Text = "FTPClient";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FTPClient_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FTPClient_FormClosing);
            this._scDirectories.Panel1.ResumeLayout(false);
            this._scDirectories.Panel2.ResumeLayout(false);
            this._scDirectories.ResumeLayout(false);
            this._pnlMain.ResumeLayout(false);
            this._pnlDirectories.ResumeLayout(false);
            this._pnlSettings.ResumeLayout(false);
            this._scSettings.Panel1.ResumeLayout(false);
            this._scSettings.Panel2.ResumeLayout(false);
            this._scSettings.ResumeLayout(false);
            this._gbSettings.ResumeLayout(false);
            this._gbSettings.PerformLayout();
            this._scConnSetttings.Panel1.ResumeLayout(false);
            this._scConnSetttings.Panel2.ResumeLayout(false);
            this._scConnSetttings.ResumeLayout(false);
            this._pnlBasicConnSettings.ResumeLayout(false);
            this._pnlBasicConnSettings.PerformLayout();
            this._pnlAdvancedConnSettings.ResumeLayout(false);
            this._pnlCommands.ResumeLayout(false);
            this._pnlTitle.ResumeLayout(false);
            this._pnlTitle.PerformLayout();
            this._pnlBottom.ResumeLayout(false);
            this._gbLog.ResumeLayout(false);
            this._pnlLog.ResumeLayout(false);
            this._scLog.Panel1.ResumeLayout(false);
            this._scLog.Panel2.ResumeLayout(false);
            this._scLog.ResumeLayout(false);
            this._pnlLogSetttings.ResumeLayout(false);
            this._pnlLogSetttings.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>   Constructor. </summary>
        /// <param name="shellService"> The shell service. </param>
        /// <param name="addpService">  The addp service. </param>
        public FTPClient( IShellService shellService, IAddpService addpService )
        {
            _shellService = shellService;
            _addpService = addpService;

            // The controls and the connection must exist before Init binds to them and hooks their
            // events.
            InitializeComponent();

            Init();
            // Settings are loaded before UpdateFormMode and GUI_Update, so that the first title,
            // check boxes and enable states reflect the stored protocol.
            LoadUserSettings();
            // _deviceID is still null at this point, so the form starts outside device mode and
            // the label saying no device is selected is shown.
            UpdateFormMode();
            GUI_Update();
        }

        /// <summary>   Initializes this object. </summary>
        private void Init()
        {
            // Share settings between dialogs.  Send debug to log view.
            GlobalSettings.FTP_Init(_exFTPConnection);

            // These bindings keep the basic text boxes and the connection's address, user name and
            // password in sync.
            this._tbServerAddress.DataBindings.Add("Text", _exFTPConnection, "ServerAddress");
            _tbUsername.DataBindings.Add("Text", _exFTPConnection, "UserName");
            _tbPassword.DataBindings.Add("Text", _exFTPConnection, "Password");

            // Both Connected and Closed lead to OnFTPIsConnectedChanged, which re-enables or locks
            // the settings to match the new connection state.
            this._exFTPConnection.Connected += new EnterpriseDT.Net.Ftp.FTPConnectionEventHandler(this._exFTPConnection_Connected);
            this._exFTPConnection.Closed += new EnterpriseDT.Net.Ftp.FTPConnectionEventHandler(this._exFTPConnection_Closed);
            this._exFTPConnection.Uploading += new EnterpriseDT.Net.Ftp.FTPFileTransferEventHandler(this._exFTPConnection_Uploading);

            this._ftpLogView.Clear();

            // This lets edits made in the advanced property editor keep the basic check box and
            // the certificate name in step.
            _ftpConnectionEditor.PropertyChanged += new PropertyChangedEventHandler(this._ftpConnectionEditor_PropertyChanged); 
        }

        /// <summary>   Handles property changes made in the connection editor. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Property changed event information. </param>
        private void _ftpConnectionEditor_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Changing the protocol in the editor syncs the secure check box. Setting Checked from
            // code raises CheckedChanged but not Click, so UpdateConnectionSecuritySettings does
            // not run again and overwrite the protocol just chosen.
            if (e.PropertyName == "Protocol")
            {
                bool isSecureProtocol = FTPCommon.IsSecureProtocol(_exFTPConnection.Protocol);
                if (this._cbSecureConnection.Checked != isSecureProtocol)
                {
                    this._cbSecureConnection.Checked = isSecureProtocol;
                }
            }
            else if (e.PropertyName == "ServerAddress")
            {
                // The certificate name-check then follows the new address, so a server certificate
                // is checked against the host actually dialled.
                _exFTPConnection.ServerCommonName = _exFTPConnection.ServerAddress;
            }
        }

        /// <summary>   Init FTP connection settings for this form. </summary>
        /// <param name="device">   The device. </param>
        public void InitFormForDevice( TechDevice device )
        {
            // A null device leaves the form and the connection unchanged.
            if (device == null)
            {
                return;
            }

            // On the first call _deviceID is null, and string.Compare(null, id) is non-zero. So an
            // open connection is closed both on a first device and on a device change, but not
            // when the same device is passed again.
            if (string.Compare(_deviceID, device.ID) != 0)
            {
                // close old connection, device changed
                if (_exFTPConnection.IsConnected)
                {
                    _exFTPConnection.Close();
                }
            }

            _device = device;
            _deviceID = device.ID;
            _deviceIP = device.IpAddress;
            _deviceName = device.NodeName;

            // With the address set to the device IP, UpdateFormMode below sees a match and turns
            // device mode on.
            _exFTPConnection.ServerAddress = _deviceIP;
            // The value false loads the device's stored user name and password into the connection
            // instead of writing them back.
            SaveDeviceFtpCredentials(device, false);
            UpdateFormMode();
            GUI_Update();

            // Checking the box from code does not raise Click. UpdateConnectionSecuritySettings is
            // therefore called explicitly to apply the matching protocol and validation.
            _cbSecureConnection.Checked = _device.IsRunningHttps;
            UpdateConnectionSecuritySettings();
        }

        /// <summary>   Updates the form mode. </summary>
        private void UpdateFormMode()
        {
            // Device mode requires both a chosen device and an unchanged address. If the user
            // types another server address, the next call after connecting turns device mode off,
            // so the credentials are not written back to the device.
            _isDeviceUsed = (_deviceID != null && _exFTPConnection.ServerAddress == _deviceIP);
        }

        /// <summary>   Saves the device ftp credentials. </summary>
        /// <param name="device">       The device. </param>
        /// <param name="saveToDevice"> true to save to device, false to load them into the connection. </param>
        private void SaveDeviceFtpCredentials( TechDevice device, bool saveToDevice )
        {
            if (device == null)
            {
                return;
            }

            if (saveToDevice)
            {
                // After a successful connection, the credentials that worked are written back into
                // the device object.
                device.UserName = _exFTPConnection.UserName;
                device.FtpPassword = _exFTPConnection.Password;
            }
            else
            {
                _exFTPConnection.UserName = device.UserName;
                _exFTPConnection.Password = device.FtpPassword;
                // The refresh repaints the basic settings so the text boxes bound to the
                // connection show the loaded values.
                _gbSettings.Refresh();
            }
        }

        #region GUI update

        /// <summary>   GUIs update. </summary>
        private void GUI_Update()
        {
            // This rebuilds the title, the settings panel and the log panel from the current
            // connection and check-box state.
            GUI_UpdateFormTitle();
            GUI_EnableConnectionSettings();
            GUI_EnableLogView();
        }

        /// <summary>   GUI update form title. </summary>
        private void GUI_UpdateFormTitle()
        {
            string title = FORM_CAPTION_PREFIX;

            // With no server address the title is just the prefix. With name N in device mode and
            // address S it becomes "FTP Client N - S"; outside device mode it is "FTP Client - S".
            if (!string.IsNullOrEmpty(_exFTPConnection.ServerAddress))
            {
                if (_isDeviceUsed && !string.IsNullOrEmpty(_deviceName))
                {
                    title += string.Format(" {0}", _deviceName); 
                }

                string serverAddressTitle = string.Format(" - {0}", _exFTPConnection.ServerAddress);
                title += serverAddressTitle; 
            }

            this._lblTitle.Text = title;
            this.Text = title;
            // The label and the window title are set from the same string. The warning label shows
            // only outside device mode.
            this._lblNoDeviceApi.Visible = !_isDeviceUsed;
        }

        private void GUI_EnableConnectionSettings()
        {
            // Exactly one panel stays visible: checked shows only the advanced editor, unchecked
            // shows only the basic fields.
            bool advancedConnSettings = this._cbShowAdvancedSettings.Checked;
            bool basicConnSettings = !advancedConnSettings;
            this._scConnSetttings.Panel1Collapsed = advancedConnSettings;
            this._scConnSetttings.Panel2Collapsed = basicConnSettings;

            // The text boxes are re-read from the connection so that values set in code or in the
            // editor appear in the basic panel.
            this._tbServerAddress.Text = _exFTPConnection.ServerAddress;
            this._tbUsername.Text = _exFTPConnection.UserName;
            this._tbPassword.Text = _exFTPConnection.Password;

            _ftpConnectionEditor.Refresh();

            // While connected, every connection field is locked, so the address and credentials
            // cannot change under a live session.
            bool isConnected = _exFTPConnection.IsConnected;
            bool enableEdit = !isConnected;
            this._tbServerAddress.Enabled = enableEdit;
            this._tbUsername.Enabled = enableEdit;
            this._tbPassword.Enabled = enableEdit;
            this._cbSecureConnection.Enabled = enableEdit;
            // Certificate validation can be edited only when the connection is secure and not
            // connected.
            this._cbValidateServerCert.Enabled = _cbSecureConnection.Checked && enableEdit;
        }

        private void GUI_EnableLogView()
        {
            bool showCommandLog = this._cbShowCommandView.Checked;
            bool showEvenLog = this._cbShowLogView.Checked;

            // Enable event log writings
            _ftpLogView.LogLevel = BelsaNex.Properties.Settings.Default.FTPClient_LogLevel;

            _ftpCommandView.Enabled = showCommandLog;

            // With both logs off, the whole log panel is hidden. With both on, neither half is
            // collapsed; with one on, the other half is collapsed.
            if (!showCommandLog && !showEvenLog)
            {
                _pnlLog.Visible = false;
            }
            else
            {
                _scLog.Panel1Collapsed = (!showCommandLog && showEvenLog);
                _scLog.Panel2Collapsed = (showCommandLog && !showEvenLog);

                _pnlLog.Visible = true;
            }
        }
        #endregion

        /// <summary>   Loads the user settings. </summary>
        private void LoadUserSettings()
        {
            // Switch local folder to last folder or default one
            string localFolder = BelsaNex.Properties.Settings.Default.FTPClient_LocalDirectory;
            // A stored folder that no longer exists is ignored, and the connection keeps its
            // initial local directory.
            if (System.IO.Directory.Exists(localFolder))
            {
                _exFTPConnection.LocalDirectory = localFolder;
            }

            // Connection & security settings
            _exFTPConnection.Protocol = BelsaNex.Properties.Settings.Default.FTPClient_FTPProtocol;
            bool isSecureProtocol = FTPCommon.IsSecureProtocol(_exFTPConnection.Protocol);
            this._cbSecureConnection.Checked = isSecureProtocol;
            // Validation is restored as on only when the stored protocol is secure, which matches
            // how SaveUserSettings stores it.
            this._cbValidateServerCert.Checked = isSecureProtocol && BelsaNex.Properties.Settings.Default.FTPClient_ValidateServerCertificate;
            // This call applies the restored check boxes to the connection's protocol and server
            // validation.
            UpdateConnectionSecuritySettings();
        }

        /// <summary>   Saves the user settings. </summary>
        private void SaveUserSettings()
        {
            // Save local folder
            BelsaNex.Properties.Settings.Default.FTPClient_LocalDirectory = _exFTPConnection.LocalDirectory;

            // Save connections setting
            BelsaNex.Properties.Settings.Default.FTPClient_FTPProtocol = _exFTPConnection.Protocol;

            // Save security settings
            bool isSecureProtocol = FTPCommon.IsSecureProtocol(_exFTPConnection.Protocol);
            // Validation is stored as true only together with a secure protocol, so a plain FTP
            // session always saves false.
            BelsaNex.Properties.Settings.Default.FTPClient_ValidateServerCertificate = isSecureProtocol && this._cbValidateServerCert.Checked;

            // Save to file
            BelsaNex.Properties.Settings.Default.Save();
        }

        /// <summary>   Executes the FTP is connected changed action. </summary>
        private void OnFTPIsConnectedChanged()
        {
            // The GUI refresh runs for both connect and close events. The rest of this method acts
            // only after a connect.
            GUI_Update();

            if (_exFTPConnection.IsConnected)
            {
                // Device mode is rechecked at connect time, because the address may have been
                // edited since the device was chosen.
                UpdateFormMode();

                // Save settings only for device type FTP
                if (_isDeviceUsed && _device != null)
                {
                    SaveDeviceFtpCredentials(_device, true);
                }
            }
        }

        #region events from FTP client

        private void _exFTPConnection_Closed(object sender, FTPConnectionEventArgs e)
        {
            OnFTPIsConnectedChanged();
        }

        private void _exFTPConnection_Connected(object sender, FTPConnectionEventArgs e)
        {
            OnFTPIsConnectedChanged();
        }

        /// <summary>   Event handler. Called by _exFTPConnection for uploading events. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Ftp file transfer event information. </param>
        private void _exFTPConnection_Uploading( object sender, FTPFileTransferEventArgs e )
        {
            // Uploads that are not recognised as device images continue as normal transfers.
            if (FirmwareUpload.IsUploadedFileDeviceImage(e))
            {
                if (!_isDeviceUsed)
                {
                    // Outside device mode the user decides. Answering No returns before Cancel is
                    // set, so the upload proceeds as a plain FTP transfer.
                    if (MessageBox.Show(
                        "Show special form for TN image update? \n\r " +
                        "Choose Yes if you are sending image to TN device. \n\r " +
                        "Choose No to treat this as regular FTP upload.",
                        Application.ProductName, MessageBoxButtons.YesNo,
                        MessageBoxIcon.Exclamation) == DialogResult.No)
                    {
                        return;
                    }
                }

                // The transfer is cancelled in both modes, so the firmware dialog takes over
                // sending the file.
                e.Cancel = true;

                dlgSimple simpleDelegate = delegate
                {
                    // The connection is closed before the dialog opens, and its settings are saved
                    // into a memory stream that the dialog receives.
                    _exFTPConnection.Close();
                    MemoryStream ms = new MemoryStream();
                    _exFTPConnection.Save(ms);

                    if (_isDeviceUsed)
                    {
                        // In device mode the dialog also gets the ADDP service and the device ID.
                        // Otherwise it gets only the file path and the saved settings.
                        FirmwareUpload.CreateDialog(_addpService, _deviceID, e.LocalPath, ms);
                    }
                    else
                    {
                        FirmwareUpload.CreateDialog(e.LocalPath, ms);
                    }
                };

                // Since this requires blocking dialog, invoke it
                this.BeginInvoke(simpleDelegate);
            }
        }
        #endregion events from FTP client

        #region events from form GUI
        private void _cbShowAdvancedSettings_CheckedChanged(object sender, System.EventArgs e)
        {
            GUI_EnableConnectionSettings();
        }

        private void _cbShowCommandView_CheckedChanged(object sender, System.EventArgs e)
        {
            GUI_EnableLogView();
        }

        private void _cbShowLogView_CheckedChanged(object sender, System.EventArgs e)
        {
            GUI_EnableLogView();
        }
        #endregion events from form GUI

        #region events from base class
        private void FTPClient_FormClosing( object sender, FormClosingEventArgs e )
        {
            // Settings are saved before the connection is closed, while the protocol and local
            // folder still hold their session values.
            SaveUserSettings();

            if (_exFTPConnection.IsConnected)
            {
                _exFTPConnection.Close();
            }
        }

        private void FTPClient_FormClosed( object sender, FormClosedEventArgs e )
        {
            // This notifies the shell that the child form has closed, once it is fully closed.
            _shellService.OnChildFormClosed(this);
        }
        #endregion events from base class

        private void UpdateConnectionSecuritySettings()
        {
            // Case by case: unchecked with a secure protocol falls back to plain FTP; checked
            // picks the default secure protocol; unchecked with plain FTP keeps the protocol.
            bool useSecureConnection = _cbSecureConnection.Checked;
            bool isSecureProtocol =  FTPCommon.IsSecureProtocol(_exFTPConnection.Protocol);
            if (!useSecureConnection && isSecureProtocol)
            {
                // Set default value for unsecure connection
                _exFTPConnection.Protocol = FileTransferProtocol.FTP;
            }
            else if (useSecureConnection)
            {
                // In device mode the device's runtime type is passed so the default secure
                // protocol can depend on the kind of device. Otherwise null is passed.
                Type deviceType = (_isDeviceUsed && _device != null) ? _device.GetType() : null;
                _exFTPConnection.Protocol = GlobalSettings.FTP_GetDefaultSecureProtocol(deviceType);
            }

            bool validate = _cbValidateServerCert.Checked;
            bool is_none_secure_validation = (_exFTPConnection.ServerValidation == SecureFTPServerValidationType.None);
            // Validation is set to the default only if it is currently None, so a chosen
            // validation type survives repeated calls. Unchecking validation, or using a
            // non-secure connection, resets it to None.
            if (useSecureConnection)
            {
                if (validate && is_none_secure_validation)
                {
                    _exFTPConnection.ServerValidation = GlobalSettings.FTP_GetDefaultSecureServerValidation();
                }
                else if (!validate)
                {
                    if (!is_none_secure_validation)
                    {
                        _exFTPConnection.ServerValidation = SecureFTPServerValidationType.None;
                    }
                }
            }
            else if (_exFTPConnection.ServerValidation != SecureFTPServerValidationType.None)
            {
                _exFTPConnection.ServerValidation = SecureFTPServerValidationType.None;
            }
        }

        private void _cbSecureConnection_Click(object sender, EventArgs e)
        {
            // The connection is updated first, so that GUI_EnableConnectionSettings enables the
            // validate box from the new state.
            UpdateConnectionSecuritySettings();
            GUI_EnableConnectionSettings();

            // Turning the secure connection off also clears certificate validation, whose box has
            // just been disabled.
            if (!_cbSecureConnection.Checked && _cbValidateServerCert.Checked)
            {
                _cbValidateServerCert.Checked = false;
            }
        }

        private void _cbValidateServerCert_Click(object sender, EventArgs e)
        {
            // The validate box only changes the connection's server validation. The protocol is
            // re-derived from the unchanged secure box.
            UpdateConnectionSecuritySettings();
            GUI_EnableConnectionSettings();
        }
    }
}
