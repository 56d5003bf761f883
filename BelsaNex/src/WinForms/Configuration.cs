/*
 * A window that finds network devices through two injected search services, lists them, shows the
 * selected device's details and starts actions on it. A search menu item calls OnSearchClick,
 * which stores the chosen device families, resets the controls and lets SearchDevices fill the
 * list from each service in turn. Selecting the first row raises SelectedIndexChanged, which reads
 * the device from the row's Tag, fills the text boxes, sets _currentDevice and enables the action
 * buttons. Every action handler works on _currentDevice, and the reboot and IP-change dialogs
 * repeat the last search when they return Yes. A pair of radio buttons swaps the device list for
 * an embedded browser whose security bar follows the scheme of each navigated URL. The list or
 * browser choice is saved in user settings on closing and restored in the constructor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BelsaNex.Services;
using BelsaNex.ViewModels;
using Unity;
using BelsaNex.WinForms.Dialogs;
using BelsaNex.Properties;

namespace BelsaNex.WinForms
{
    /// <summary>
    /// Provides a main user interface for the EvroLor tool.  
    /// </summary>
    public class Configuration : Form, IEventSource
    {
        #region Private members
        
        /// <summary>
        /// Owns the tooltip and the search context menu, which were created with it, and releases
        /// them in Dispose.
        /// </summary>
        private IContainer components;
        private Panel panelManage;
        private Button btnStartSearch;
        private Panel panelListView;
        private Panel panelLeft;
        private Panel panelDeviceInfo;
        private TextBox tbDeviceAdvisory;
        private TextBox tbDeviceName;
        private TextBox tbDeviceDHCPMode;
        private TextBox tbDeviceDNSAddress;
        private TextBox tbDeviceSubnetMask;
        private TextBox tbDeviceIPAddress;
        private TextBox tbDeviceGatewayAddress;
        private TextBox tbDeviceVendorID;
        private TextBox tbDeviceMACAddress;
        private TextBox tbDeviceVersion;
        private Label label23;
        private Label label1;
        private Label label9;
        private Label label15;
        private Label label5;
        private Label label17;
        private Label label3;
        private Label label7;
        private Label label11;
        private Label label20;
        private Label label19;
        private Label labelSubnetMask;
        private Panel panel2;
        private Button btnWebConfig;
        private ListView listViewDevices;
        private Panel panelStatus;
        private Label labelDeviceCount;
        private PictureBox pictureBox1;
        private WebBrowser webBrowser;
        private ToolTip toolTip1;
        private Button btnChangeIp;
        private Button btnRebootDevice;
        private Label label2;
        private Label labelStatus;
        private Button btnFTP;
        private Button btnFirmware;
        private Button btnTelnet;
        private Button _btnSetPassword;
        private Panel panelMainContent;
        private RadioButton btnRadioShowBrowser;
        private RadioButton btnRadioShowDeviceList;
        private Panel panelBrowser;
        private Panel panelBrowserBar;
        private Label _lblConnectionSecurityStatus;
        private TextBox tbDeviceWebProtocol;
        private Panel panelDeviceList;
        /// <summary>
        /// The device behind the selected list row. It is null when nothing is selected or after
        /// ResetControls, and each action handler returns early in that case.
        /// </summary>
        private TechDevice _currentDevice;
        private ContextMenuStrip _contextMenuSearchOptions;
        private ToolStripMenuItem _menuItemSearchAll;
        private ToolStripMenuItem _menuItemSearchTechNodes;
        private ToolStripMenuItem _menuItemSearchTechPoints;

        // services that are injected using ctor
        private IAddpService _addpService;
        /// <summary>
        /// Used both to search for TechPoint devices and as the service stored in those rows' tags.
        /// </summary>
        private ITechPointDeviceService _techPointService;
        private IShellService _shellService;
        /// <summary>
        /// Read only in the constructor, to resolve the event monitor.
        /// </summary>
        private IUnityContainer _container;

        /// <summary>
        /// The device families chosen in the last search. The parameterless OnSearchClick reuses
        /// them.
        /// </summary>
        private bool _lastSearchTechNodes = true;
        private bool _lastSearchTechPoints = true;

        #endregion

        #region Ctor & destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Configuration"/> class.
        /// </summary>
        /// <param name="container">The unity container.</param>
        /// <param name="shellService">The shell service.</param>
        /// <param name="addpService">The ADDP service.</param>
        /// <param name="techPointService">The TechPoint service.</param>
        public Configuration(IUnityContainer container, IShellService shellService, IAddpService addpService, ITechPointDeviceService techPointService)
        {
            // Must be stored before the Resolve call below, which reads it.
            _container = container;

            // The form registers itself with the event monitor before its controls are built.
            // OnEvent has a default handler, so it is never null when raised.
            var monitor = _container.Resolve<IEventMonitorService>();
            monitor.RegisterEventSource(this);

            // The services are stored before InitializeComponent, and no handler can run before it
            // returns.
            _addpService = addpService;
            _shellService = shellService;
            _techPointService = techPointService;

            // Must run before LoadUserSettings and the Navigated subscription, because both use
            // controls that are created here.
            InitializeComponent();
            // Setting the list radio to false raises CheckedChanged, which hides the list panel
            // and shows the browser panel, so the saved view takes effect at once.
            LoadUserSettings();

            // Attached after InitializeComponent because webBrowser only exists from then on. The
            // call that follows hides the bar until something is navigated.
            this.webBrowser.Navigated += new WebBrowserNavigatedEventHandler(webBrowser_Navigated);
            this.UpdateSecureConnectionStatus();
        }
        #endregion

        #region Form events

        /// <summary>
        /// Disposes the components container, which holds the tooltip and the context menu. The
        /// base call disposes the child controls through the control tree.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Designer

        /// <summary>
        /// Builds the layout: a left panel with the search bar and the device details, and a right
        /// panel with a status strip above a content panel in which the list and browser panels are
        /// both docked to fill. Layout is suspended during setup, every action button starts
        /// disabled, and the event handlers are attached here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.panelManage = new Panel();
            this.panelListView = new Panel();
            this.panelMainContent = new Panel();
            this.panelDeviceList = new Panel();
            this.listViewDevices = new ListView();
            this.panelBrowser = new Panel();
            this.panelBrowserBar = new Panel();
            this._lblConnectionSecurityStatus = new Label();
            this.webBrowser = new WebBrowser();
            this.panelStatus = new Panel();
            this.btnRadioShowBrowser = new RadioButton();
            this.btnRadioShowDeviceList = new RadioButton();
            this.labelDeviceCount = new Label();
            this.panelLeft = new Panel();
            this.panelDeviceInfo = new Panel();
            this.btnTelnet = new Button();
            this._btnSetPassword = new Button();
            this.btnFirmware = new Button();
            this.btnFTP = new Button();
            this.pictureBox1 = new PictureBox();
            this.btnChangeIp = new Button();
            this.btnRebootDevice = new Button();
            this.btnWebConfig = new Button();
            this.tbDeviceAdvisory = new TextBox();
            this.tbDeviceName = new TextBox();
            this.tbDeviceDHCPMode = new TextBox();
            this.tbDeviceDNSAddress = new TextBox();
            this.tbDeviceSubnetMask = new TextBox();
            this.tbDeviceIPAddress = new TextBox();
            this.tbDeviceGatewayAddress = new TextBox();
            this.tbDeviceVendorID = new TextBox();
            this.tbDeviceMACAddress = new TextBox();
            this.tbDeviceWebProtocol = new TextBox();
            this.tbDeviceVersion = new TextBox();
            this.label23 = new Label();
            this.label1 = new Label();
            this.label9 = new Label();
            this.label15 = new Label();
            this.label5 = new Label();
            this.label17 = new Label();
            this.label3 = new Label();
            this.label7 = new Label();
            this.label11 = new Label();
            this.label20 = new Label();
            this.label19 = new Label();
            this.labelSubnetMask = new Label();
            this.panel2 = new Panel();
            this.label2 = new Label();
            this.labelStatus = new Label();
            this.btnStartSearch = new Button();
            this.toolTip1 = new ToolTip(this.components);
            this._contextMenuSearchOptions = new ContextMenuStrip(this.components);
            this._menuItemSearchAll = new ToolStripMenuItem();
            this._menuItemSearchTechNodes = new ToolStripMenuItem();
            this._menuItemSearchTechPoints = new ToolStripMenuItem();
            this.panelManage.SuspendLayout();
            this.panelListView.SuspendLayout();
            this.panelMainContent.SuspendLayout();
            this.panelDeviceList.SuspendLayout();
            this.panelBrowser.SuspendLayout();
            this.panelBrowserBar.SuspendLayout();
            this.panelStatus.SuspendLayout();
            this.panelLeft.SuspendLayout();
            this.panelDeviceInfo.SuspendLayout();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.panel2.SuspendLayout();
            this._contextMenuSearchOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelManage
            // 
            this.panelManage.BorderStyle = BorderStyle.FixedSingle;
            this.panelManage.Controls.Add(this.panelListView);
            this.panelManage.Controls.Add(this.panelLeft);
            this.panelManage.Dock = DockStyle.Fill;
            this.panelManage.Location = new Point(0, 0);
            this.panelManage.Name = "panelManage";
            this.panelManage.Size = new Size(1214, 706);
            this.panelManage.TabIndex = 5;
            // 
            // panelListView
            // 
            this.panelListView.BackColor = SystemColors.Control;
            this.panelListView.BorderStyle = BorderStyle.FixedSingle;
            this.panelListView.Controls.Add(this.panelMainContent);
            this.panelListView.Controls.Add(this.panelStatus);
            this.panelListView.Dock = DockStyle.Fill;
            this.panelListView.Location = new Point(287, 0);
            this.panelListView.Name = "panelListView";
            this.panelListView.Padding = new Padding(10);
            this.panelListView.Size = new Size(925, 704);
            this.panelListView.TabIndex = 10;
            // 
            // panelMainContent
            // 
            this.panelMainContent.Controls.Add(this.panelDeviceList);
            this.panelMainContent.Controls.Add(this.panelBrowser);
            this.panelMainContent.Dock = DockStyle.Fill;
            this.panelMainContent.Location = new Point(10, 39);
            this.panelMainContent.Name = "panelMainContent";
            this.panelMainContent.Size = new Size(903, 653);
            this.panelMainContent.TabIndex = 15;
            // 
            // panelDeviceList
            // 
            this.panelDeviceList.Controls.Add(this.listViewDevices);
            this.panelDeviceList.Dock = DockStyle.Fill;
            this.panelDeviceList.Location = new Point(0, 0);
            this.panelDeviceList.Name = "panelDeviceList";
            this.panelDeviceList.Size = new Size(903, 653);
            this.panelDeviceList.TabIndex = 16;
            // 
            // listViewDevices
            // 
            this.listViewDevices.BackColor = Color.WhiteSmoke;
            this.listViewDevices.BorderStyle = BorderStyle.FixedSingle;
            this.listViewDevices.Dock = DockStyle.Fill;
            this.listViewDevices.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.listViewDevices.ForeColor = Color.DarkRed;
            this.listViewDevices.FullRowSelect = true;
            this.listViewDevices.Location = new Point(0, 0);
            this.listViewDevices.MultiSelect = false;
            this.listViewDevices.Name = "listViewDevices";
            this.listViewDevices.Size = new Size(903, 653);
            this.listViewDevices.TabIndex = 12;
            this.listViewDevices.UseCompatibleStateImageBehavior = false;
            this.listViewDevices.View = View.Details;
            this.listViewDevices.SelectedIndexChanged += new EventHandler(this.listViewDevices_SelectedIndexChanged);
            this.listViewDevices.SizeChanged += new EventHandler(this.listViewDevices_SizeChanged);
            // 
            // panelBrowser
            // 
            this.panelBrowser.Controls.Add(this.panelBrowserBar);
            this.panelBrowser.Controls.Add(this.webBrowser);
            this.panelBrowser.Dock = DockStyle.Fill;
            this.panelBrowser.Location = new Point(0, 0);
            this.panelBrowser.Name = "panelBrowser";
            this.panelBrowser.Size = new Size(903, 653);
            this.panelBrowser.TabIndex = 14;
            // 
            // panelBrowserBar
            // 
            this.panelBrowserBar.Controls.Add(this._lblConnectionSecurityStatus);
            this.panelBrowserBar.Dock = DockStyle.Bottom;
            this.panelBrowserBar.Location = new Point(0, 623);
            this.panelBrowserBar.Name = "panelBrowserBar";
            this.panelBrowserBar.Size = new Size(903, 30);
            this.panelBrowserBar.TabIndex = 15;
            // 
            // _lblConnectionSecurityStatus
            // 
            this._lblConnectionSecurityStatus.AutoSize = true;
            this._lblConnectionSecurityStatus.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this._lblConnectionSecurityStatus.Location = new Point(3, 9);
            this._lblConnectionSecurityStatus.Name = "_lblConnectionSecurityStatus";
            this._lblConnectionSecurityStatus.Size = new Size(156, 13);
            this._lblConnectionSecurityStatus.TabIndex = 0;
            this._lblConnectionSecurityStatus.Text = "connection security status";
            // 
            // webBrowser
            // 
            this.webBrowser.Dock = DockStyle.Fill;
            this.webBrowser.Location = new Point(0, 0);
            this.webBrowser.MinimumSize = new Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new Size(903, 653);
            this.webBrowser.TabIndex = 14;
            this.toolTip1.SetToolTip(this.webBrowser, "List of devices found on the network");
            // 
            // panelStatus
            // 
            this.panelStatus.Controls.Add(this.btnRadioShowBrowser);
            this.panelStatus.Controls.Add(this.btnRadioShowDeviceList);
            this.panelStatus.Controls.Add(this.labelDeviceCount);
            this.panelStatus.Dock = DockStyle.Top;
            this.panelStatus.Location = new Point(10, 10);
            this.panelStatus.Name = "panelStatus";
            this.panelStatus.Padding = new Padding(5);
            this.panelStatus.Size = new Size(903, 29);
            this.panelStatus.TabIndex = 11;
            // 
            // btnRadioShowBrowser
            // 
            this.btnRadioShowBrowser.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnRadioShowBrowser.AutoSize = true;
            this.btnRadioShowBrowser.Location = new Point(832, 3);
            this.btnRadioShowBrowser.Name = "btnRadioShowBrowser";
            this.btnRadioShowBrowser.Size = new Size(63, 17);
            this.btnRadioShowBrowser.TabIndex = 13;
            this.btnRadioShowBrowser.Text = "Browser";
            this.btnRadioShowBrowser.UseVisualStyleBackColor = true;
            // 
            // btnRadioShowDeviceList
            // 
            this.btnRadioShowDeviceList.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnRadioShowDeviceList.AutoSize = true;
            this.btnRadioShowDeviceList.Checked = true;
            this.btnRadioShowDeviceList.Location = new Point(737, 3);
            this.btnRadioShowDeviceList.Name = "btnRadioShowDeviceList";
            this.btnRadioShowDeviceList.Size = new Size(74, 17);
            this.btnRadioShowDeviceList.TabIndex = 12;
            this.btnRadioShowDeviceList.TabStop = true;
            this.btnRadioShowDeviceList.Text = "Device list";
            this.btnRadioShowDeviceList.UseVisualStyleBackColor = true;
            this.btnRadioShowDeviceList.CheckedChanged += new EventHandler(this.btnRadioShowDeviceList_CheckedChanged);
            // 
            // labelDeviceCount
            // 
            this.labelDeviceCount.AutoSize = true;
            this.labelDeviceCount.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelDeviceCount.Location = new Point(8, 7);
            this.labelDeviceCount.Name = "labelDeviceCount";
            this.labelDeviceCount.Size = new Size(113, 15);
            this.labelDeviceCount.TabIndex = 4;
            this.labelDeviceCount.Text = "Devices found: 0";
            // 
            // panelLeft
            // 
            this.panelLeft.BackColor = SystemColors.Control;
            this.panelLeft.Controls.Add(this.panelDeviceInfo);
            this.panelLeft.Controls.Add(this.panel2);
            this.panelLeft.Dock = DockStyle.Left;
            this.panelLeft.Location = new Point(0, 0);
            this.panelLeft.Name = "panelLeft";
            this.panelLeft.Padding = new Padding(10);
            this.panelLeft.Size = new Size(287, 704);
            this.panelLeft.TabIndex = 9;
            // 
            // panelDeviceInfo
            // 
            this.panelDeviceInfo.BorderStyle = BorderStyle.Fixed3D;
            this.panelDeviceInfo.Controls.Add(this._btnSetPassword);
            this.panelDeviceInfo.Controls.Add(this.btnTelnet);
            this.panelDeviceInfo.Controls.Add(this.btnFirmware);
            this.panelDeviceInfo.Controls.Add(this.btnFTP);
            this.panelDeviceInfo.Controls.Add(this.pictureBox1);
            this.panelDeviceInfo.Controls.Add(this.btnChangeIp);
            this.panelDeviceInfo.Controls.Add(this.btnRebootDevice);
            this.panelDeviceInfo.Controls.Add(this.btnWebConfig);
            this.panelDeviceInfo.Controls.Add(this.tbDeviceAdvisory);
            this.panelDeviceInfo.Controls.Add(this.tbDeviceName);
            this.panelDeviceInfo.Controls.Add(this.tbDeviceDHCPMode);
            this.panelDeviceInfo.Controls.Add(this.tbDeviceDNSAddress);
            this.panelDeviceInfo.Controls.Add(this.tbDeviceSubnetMask);
            this.panelDeviceInfo.Controls.Add(this.tbDeviceIPAddress);
            this.panelDeviceInfo.Controls.Add(this.tbDeviceGatewayAddress);
            this.panelDeviceInfo.Controls.Add(this.tbDeviceVendorID);
            this.panelDeviceInfo.Controls.Add(this.tbDeviceMACAddress);
            this.panelDeviceInfo.Controls.Add(this.tbDeviceWebProtocol);
            this.panelDeviceInfo.Controls.Add(this.tbDeviceVersion);
            this.panelDeviceInfo.Controls.Add(this.label23);
            this.panelDeviceInfo.Controls.Add(this.label1);
            this.panelDeviceInfo.Controls.Add(this.label9);
            this.panelDeviceInfo.Controls.Add(this.label15);
            this.panelDeviceInfo.Controls.Add(this.label5);
            this.panelDeviceInfo.Controls.Add(this.label17);
            this.panelDeviceInfo.Controls.Add(this.label3);
            this.panelDeviceInfo.Controls.Add(this.label7);
            this.panelDeviceInfo.Controls.Add(this.label11);
            this.panelDeviceInfo.Controls.Add(this.label20);
            this.panelDeviceInfo.Controls.Add(this.label19);
            this.panelDeviceInfo.Controls.Add(this.labelSubnetMask);
            this.panelDeviceInfo.Dock = DockStyle.Left;
            this.panelDeviceInfo.Location = new Point(10, 56);
            this.panelDeviceInfo.Name = "panelDeviceInfo";
            this.panelDeviceInfo.Padding = new Padding(5);
            this.panelDeviceInfo.Size = new Size(265, 638);
            this.panelDeviceInfo.TabIndex = 10;
            // 
            // btnTelnet
            // 
            this.btnTelnet.BackColor = SystemColors.HighlightText;
            this.btnTelnet.Enabled = false;
            this.btnTelnet.FlatStyle = FlatStyle.Flat;
            this.btnTelnet.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btnTelnet.ForeColor = Color.DarkRed;
            this.btnTelnet.Location = new Point(118, 355);
            this.btnTelnet.Name = "btnTelnet";
            this.btnTelnet.Size = new Size(102, 29);
            this.btnTelnet.TabIndex = 11;
            this.btnTelnet.Text = "Telnet";
            this.btnTelnet.UseVisualStyleBackColor = false;
            this.btnTelnet.Click += new EventHandler(this.btnTelnet_Click);
            // 
            // _btnSetPassword
            // 
            this._btnSetPassword.BackColor = SystemColors.HighlightText;
            this._btnSetPassword.Enabled = false;
            this._btnSetPassword.FlatStyle = FlatStyle.Flat;
            this._btnSetPassword.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this._btnSetPassword.ForeColor = Color.DarkRed;
            this._btnSetPassword.Location = new Point(8, 425);
            this._btnSetPassword.Name = "_btnSetPassword";
            this._btnSetPassword.Size = new Size(212, 29);
            this._btnSetPassword.TabIndex = 12;
            this._btnSetPassword.Text = "Set password";
            this._btnSetPassword.UseVisualStyleBackColor = false;
            this._btnSetPassword.Click += new EventHandler(this._btnSetPassword_Click);
            // 
            // btnFirmware
            // 
            this.btnFirmware.BackColor = SystemColors.HighlightText;
            this.btnFirmware.Enabled = false;
            this.btnFirmware.FlatStyle = FlatStyle.Flat;
            this.btnFirmware.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btnFirmware.ForeColor = Color.DarkRed;
            this.btnFirmware.Location = new Point(118, 390);
            this.btnFirmware.Name = "btnFirmware";
            this.btnFirmware.Size = new Size(102, 29);
            this.btnFirmware.TabIndex = 10;
            this.btnFirmware.Text = "Firmware";
            this.btnFirmware.UseVisualStyleBackColor = false;
            this.btnFirmware.Click += new EventHandler(this.btnFirmware_Click);
            // 
            // btnFTP
            // 
            this.btnFTP.BackColor = SystemColors.HighlightText;
            this.btnFTP.Enabled = false;
            this.btnFTP.FlatStyle = FlatStyle.Flat;
            this.btnFTP.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btnFTP.ForeColor = Color.DarkRed;
            this.btnFTP.Location = new Point(118, 320);
            this.btnFTP.Name = "btnFTP";
            this.btnFTP.Size = new Size(102, 29);
            this.btnFTP.TabIndex = 10;
            this.btnFTP.Text = "FTP";
            this.btnFTP.UseVisualStyleBackColor = false;
            this.btnFTP.Click += new EventHandler(this.btnFTP_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = DockStyle.Bottom;
            this.pictureBox1.Image = Resources.TechNode;
            this.pictureBox1.Location = new Point(5, 592);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(251, 37);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 9;
            this.pictureBox1.TabStop = false;
            // 
            // btnChangeIp
            // 
            this.btnChangeIp.BackColor = SystemColors.HighlightText;
            this.btnChangeIp.Enabled = false;
            this.btnChangeIp.FlatStyle = FlatStyle.Flat;
            this.btnChangeIp.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btnChangeIp.ForeColor = Color.DarkRed;
            this.btnChangeIp.Location = new Point(8, 320);
            this.btnChangeIp.Name = "btnChangeIp";
            this.btnChangeIp.Size = new Size(102, 29);
            this.btnChangeIp.TabIndex = 3;
            this.btnChangeIp.Text = "Change IP";
            this.btnChangeIp.UseVisualStyleBackColor = false;
            this.btnChangeIp.Click += new EventHandler(this.btnChangeIp_Click);
            // 
            // btnRebootDevice
            // 
            this.btnRebootDevice.BackColor = SystemColors.HighlightText;
            this.btnRebootDevice.Enabled = false;
            this.btnRebootDevice.FlatStyle = FlatStyle.Flat;
            this.btnRebootDevice.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btnRebootDevice.ForeColor = Color.DarkRed;
            this.btnRebootDevice.Location = new Point(8, 355);
            this.btnRebootDevice.Name = "btnRebootDevice";
            this.btnRebootDevice.Size = new Size(102, 29);
            this.btnRebootDevice.TabIndex = 3;
            this.btnRebootDevice.Text = "Reboot";
            this.btnRebootDevice.UseVisualStyleBackColor = false;
            this.btnRebootDevice.Click += new EventHandler(this.btnRebootDevice_Click);
            // 
            // btnWebConfig
            // 
            this.btnWebConfig.BackColor = SystemColors.HighlightText;
            this.btnWebConfig.Enabled = false;
            this.btnWebConfig.FlatStyle = FlatStyle.Flat;
            this.btnWebConfig.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btnWebConfig.ForeColor = Color.DarkRed;
            this.btnWebConfig.Location = new Point(8, 390);
            this.btnWebConfig.Name = "btnWebConfig";
            this.btnWebConfig.Size = new Size(102, 29);
            this.btnWebConfig.TabIndex = 3;
            this.btnWebConfig.Text = "Web Config";
            this.btnWebConfig.UseVisualStyleBackColor = false;
            this.btnWebConfig.Click += new EventHandler(this.btnWebConfig_Click);
            // 
            // tbDeviceAdvisory
            // 
            this.tbDeviceAdvisory.Enabled = false;
            this.tbDeviceAdvisory.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.tbDeviceAdvisory.ForeColor = SystemColors.Highlight;
            this.tbDeviceAdvisory.Location = new Point(109, 280);
            this.tbDeviceAdvisory.Name = "tbDeviceAdvisory";
            this.tbDeviceAdvisory.Size = new Size(147, 21);
            this.tbDeviceAdvisory.TabIndex = 8;
            // 
            // tbDeviceName
            // 
            this.tbDeviceName.Enabled = false;
            this.tbDeviceName.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.tbDeviceName.ForeColor = SystemColors.Highlight;
            this.tbDeviceName.Location = new Point(109, 255);
            this.tbDeviceName.Name = "tbDeviceName";
            this.tbDeviceName.Size = new Size(147, 21);
            this.tbDeviceName.TabIndex = 8;
            // 
            // tbDeviceDHCPMode
            // 
            this.tbDeviceDHCPMode.Enabled = false;
            this.tbDeviceDHCPMode.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.tbDeviceDHCPMode.ForeColor = SystemColors.Highlight;
            this.tbDeviceDHCPMode.Location = new Point(109, 230);
            this.tbDeviceDHCPMode.Name = "tbDeviceDHCPMode";
            this.tbDeviceDHCPMode.Size = new Size(147, 21);
            this.tbDeviceDHCPMode.TabIndex = 8;
            // 
            // tbDeviceDNSAddress
            // 
            this.tbDeviceDNSAddress.Enabled = false;
            this.tbDeviceDNSAddress.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.tbDeviceDNSAddress.ForeColor = SystemColors.Highlight;
            this.tbDeviceDNSAddress.Location = new Point(109, 205);
            this.tbDeviceDNSAddress.Name = "tbDeviceDNSAddress";
            this.tbDeviceDNSAddress.Size = new Size(147, 21);
            this.tbDeviceDNSAddress.TabIndex = 8;
            // 
            // tbDeviceSubnetMask
            // 
            this.tbDeviceSubnetMask.Enabled = false;
            this.tbDeviceSubnetMask.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.tbDeviceSubnetMask.ForeColor = SystemColors.Highlight;
            this.tbDeviceSubnetMask.Location = new Point(109, 156);
            this.tbDeviceSubnetMask.Name = "tbDeviceSubnetMask";
            this.tbDeviceSubnetMask.Size = new Size(147, 21);
            this.tbDeviceSubnetMask.TabIndex = 8;
            // 
            // tbDeviceIPAddress
            // 
            this.tbDeviceIPAddress.Enabled = false;
            this.tbDeviceIPAddress.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.tbDeviceIPAddress.ForeColor = SystemColors.Highlight;
            this.tbDeviceIPAddress.Location = new Point(109, 131);
            this.tbDeviceIPAddress.Name = "tbDeviceIPAddress";
            this.tbDeviceIPAddress.Size = new Size(147, 21);
            this.tbDeviceIPAddress.TabIndex = 8;
            // 
            // tbDeviceGatewayAddress
            // 
            this.tbDeviceGatewayAddress.Enabled = false;
            this.tbDeviceGatewayAddress.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.tbDeviceGatewayAddress.ForeColor = SystemColors.Highlight;
            this.tbDeviceGatewayAddress.Location = new Point(109, 180);
            this.tbDeviceGatewayAddress.Name = "tbDeviceGatewayAddress";
            this.tbDeviceGatewayAddress.Size = new Size(147, 21);
            this.tbDeviceGatewayAddress.TabIndex = 8;
            // 
            // tbDeviceVendorID
            // 
            this.tbDeviceVendorID.Enabled = false;
            this.tbDeviceVendorID.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.tbDeviceVendorID.ForeColor = SystemColors.Highlight;
            this.tbDeviceVendorID.Location = new Point(109, 81);
            this.tbDeviceVendorID.Name = "tbDeviceVendorID";
            this.tbDeviceVendorID.Size = new Size(147, 21);
            this.tbDeviceVendorID.TabIndex = 8;
            // 
            // tbDeviceMACAddress
            // 
            this.tbDeviceMACAddress.Enabled = false;
            this.tbDeviceMACAddress.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.tbDeviceMACAddress.ForeColor = SystemColors.Highlight;
            this.tbDeviceMACAddress.Location = new Point(109, 106);
            this.tbDeviceMACAddress.Name = "tbDeviceMACAddress";
            this.tbDeviceMACAddress.Size = new Size(147, 21);
            this.tbDeviceMACAddress.TabIndex = 8;
            // 
            // tbDeviceWebProtocol
            // 
            this.tbDeviceWebProtocol.Enabled = false;
            this.tbDeviceWebProtocol.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.tbDeviceWebProtocol.ForeColor = SystemColors.Highlight;
            this.tbDeviceWebProtocol.Location = new Point(109, 56);
            this.tbDeviceWebProtocol.Name = "tbDeviceWebProtocol";
            this.tbDeviceWebProtocol.Size = new Size(147, 21);
            this.tbDeviceWebProtocol.TabIndex = 8;
            // 
            // tbDeviceVersion
            // 
            this.tbDeviceVersion.Enabled = false;
            this.tbDeviceVersion.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.tbDeviceVersion.ForeColor = SystemColors.Highlight;
            this.tbDeviceVersion.Location = new Point(109, 31);
            this.tbDeviceVersion.Name = "tbDeviceVersion";
            this.tbDeviceVersion.Size = new Size(147, 21);
            this.tbDeviceVersion.TabIndex = 8;
            // 
            // label23
            // 
            this.label23.BackColor = Color.DarkRed;
            this.label23.BorderStyle = BorderStyle.Fixed3D;
            this.label23.Dock = DockStyle.Top;
            this.label23.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label23.ForeColor = SystemColors.ActiveCaptionText;
            this.label23.Location = new Point(5, 5);
            this.label23.Name = "label23";
            this.label23.Size = new Size(251, 20);
            this.label23.TabIndex = 7;
            this.label23.Text = "Device info:";
            this.label23.TextAlign = ContentAlignment.TopCenter;
            // 
            // label1
            // 
            this.label1.BackColor = SystemColors.Info;
            this.label1.BorderStyle = BorderStyle.Fixed3D;
            this.label1.ForeColor = SystemColors.ControlText;
            this.label1.Location = new Point(6, 30);
            this.label1.Name = "label1";
            this.label1.Size = new Size(100, 20);
            this.label1.TabIndex = 7;
            this.label1.Text = "Version";
            this.label1.TextAlign = ContentAlignment.MiddleRight;
            // 
            // label9
            // 
            this.label9.BackColor = SystemColors.Info;
            this.label9.BorderStyle = BorderStyle.Fixed3D;
            this.label9.ForeColor = SystemColors.ControlText;
            this.label9.Location = new Point(6, 130);
            this.label9.Name = "label9";
            this.label9.Size = new Size(100, 20);
            this.label9.TabIndex = 7;
            this.label9.Text = "IP Address";
            this.label9.TextAlign = ContentAlignment.MiddleRight;
            // 
            // label15
            // 
            this.label15.BackColor = SystemColors.Info;
            this.label15.BorderStyle = BorderStyle.Fixed3D;
            this.label15.ForeColor = SystemColors.ControlText;
            this.label15.Location = new Point(6, 205);
            this.label15.Name = "label15";
            this.label15.Size = new Size(100, 20);
            this.label15.TabIndex = 7;
            this.label15.Text = "DNS Address";
            this.label15.TextAlign = ContentAlignment.MiddleRight;
            // 
            // label5
            // 
            this.label5.BackColor = SystemColors.Info;
            this.label5.BorderStyle = BorderStyle.Fixed3D;
            this.label5.ForeColor = SystemColors.ControlText;
            this.label5.Location = new Point(6, 80);
            this.label5.Name = "label5";
            this.label5.Size = new Size(100, 20);
            this.label5.TabIndex = 7;
            this.label5.Text = "Vendor ID";
            this.label5.TextAlign = ContentAlignment.MiddleRight;
            // 
            // label17
            // 
            this.label17.BackColor = SystemColors.Info;
            this.label17.BorderStyle = BorderStyle.Fixed3D;
            this.label17.ForeColor = SystemColors.ControlText;
            this.label17.Location = new Point(6, 230);
            this.label17.Name = "label17";
            this.label17.Size = new Size(100, 20);
            this.label17.TabIndex = 7;
            this.label17.Text = "DHCP Mode";
            this.label17.TextAlign = ContentAlignment.MiddleRight;
            // 
            // label3
            // 
            this.label3.BackColor = SystemColors.Info;
            this.label3.BorderStyle = BorderStyle.Fixed3D;
            this.label3.ForeColor = SystemColors.ControlText;
            this.label3.Location = new Point(6, 55);
            this.label3.Name = "label3";
            this.label3.Size = new Size(100, 20);
            this.label3.TabIndex = 7;
            this.label3.Text = "Web Protocol";
            this.label3.TextAlign = ContentAlignment.MiddleRight;
            // 
            // label7
            // 
            this.label7.BackColor = SystemColors.Info;
            this.label7.BorderStyle = BorderStyle.Fixed3D;
            this.label7.ForeColor = SystemColors.ControlText;
            this.label7.Location = new Point(6, 105);
            this.label7.Name = "label7";
            this.label7.Size = new Size(100, 20);
            this.label7.TabIndex = 7;
            this.label7.Text = "MAC Address";
            this.label7.TextAlign = ContentAlignment.MiddleRight;
            // 
            // label11
            // 
            this.label11.BackColor = SystemColors.Info;
            this.label11.BorderStyle = BorderStyle.Fixed3D;
            this.label11.ForeColor = SystemColors.ControlText;
            this.label11.Location = new Point(6, 180);
            this.label11.Name = "label11";
            this.label11.Size = new Size(100, 20);
            this.label11.TabIndex = 7;
            this.label11.Text = "Gateway Address";
            this.label11.TextAlign = ContentAlignment.MiddleRight;
            // 
            // label20
            // 
            this.label20.BackColor = SystemColors.Info;
            this.label20.BorderStyle = BorderStyle.Fixed3D;
            this.label20.ForeColor = SystemColors.ControlText;
            this.label20.Location = new Point(6, 255);
            this.label20.Name = "label20";
            this.label20.Size = new Size(100, 20);
            this.label20.TabIndex = 7;
            this.label20.Text = "Device Name";
            this.label20.TextAlign = ContentAlignment.MiddleRight;
            // 
            // label19
            // 
            this.label19.BackColor = SystemColors.Info;
            this.label19.BorderStyle = BorderStyle.Fixed3D;
            this.label19.ForeColor = SystemColors.ControlText;
            this.label19.Location = new Point(6, 280);
            this.label19.Name = "label19";
            this.label19.Size = new Size(100, 20);
            this.label19.TabIndex = 7;
            this.label19.Text = "Advisory";
            this.label19.TextAlign = ContentAlignment.MiddleRight;
            // 
            // labelSubnetMask
            // 
            this.labelSubnetMask.BackColor = SystemColors.Info;
            this.labelSubnetMask.BorderStyle = BorderStyle.Fixed3D;
            this.labelSubnetMask.ForeColor = SystemColors.ControlText;
            this.labelSubnetMask.Location = new Point(6, 155);
            this.labelSubnetMask.Name = "labelSubnetMask";
            this.labelSubnetMask.Size = new Size(100, 20);
            this.labelSubnetMask.TabIndex = 7;
            this.labelSubnetMask.Text = "Subnet Mask";
            this.labelSubnetMask.TextAlign = ContentAlignment.MiddleRight;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.labelStatus);
            this.panel2.Controls.Add(this.btnStartSearch);
            this.panel2.Dock = DockStyle.Top;
            this.panel2.Location = new Point(10, 10);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(267, 46);
            this.panel2.TabIndex = 9;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new Point(126, 15);
            this.label2.Name = "label2";
            this.label2.Size = new Size(51, 15);
            this.label2.TabIndex = 3;
            this.label2.Text = "Status:";
            // 
            // labelStatus
            // 
            this.labelStatus.AutoSize = true;
            this.labelStatus.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelStatus.ForeColor = Color.DarkRed;
            this.labelStatus.Location = new Point(175, 15);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new Size(47, 15);
            this.labelStatus.TabIndex = 3;
            this.labelStatus.Text = "Ready";
            // 
            // btnStartSearch
            // 
            this.btnStartSearch.BackColor = SystemColors.Menu;
            this.btnStartSearch.ContextMenuStrip = this._contextMenuSearchOptions;
            this.btnStartSearch.FlatStyle = FlatStyle.Flat;
            this.btnStartSearch.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btnStartSearch.ForeColor = SystemColors.ControlText;
            this.btnStartSearch.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnStartSearch.Location = new Point(8, 8);
            this.btnStartSearch.Name = "btnStartSearch";
            this.btnStartSearch.Size = new Size(103, 29);
            this.btnStartSearch.TabIndex = 2;
            this.btnStartSearch.Text = "Search";
            this.btnStartSearch.UseVisualStyleBackColor = false;
            this.btnStartSearch.Click += new EventHandler(this.btnStartSearch_Click);
            // 
            // _contextMenuSearchOptions
            // 
            this._contextMenuSearchOptions.Items.AddRange(new ToolStripItem[] {
                this._menuItemSearchAll,
                this._menuItemSearchTechNodes,
                this._menuItemSearchTechPoints});
            this._contextMenuSearchOptions.Name = "_contextMenuSearchOptions";
            this._contextMenuSearchOptions.Size = new Size(153, 92);
            // 
            // _menuItemSearchAll
            // 
            this._menuItemSearchAll.Name = "_menuItemSearchAll";
            this._menuItemSearchAll.Size = new Size(152, 22);
            this._menuItemSearchAll.Text = "All";
            this._menuItemSearchAll.Click += new EventHandler(this._menuItemSearchAll_Click);
            // 
            // _menuItemSearchTechNodes
            // 
            this._menuItemSearchTechNodes.Name = "_menuItemSearchTechNodes";
            this._menuItemSearchTechNodes.Size = new Size(152, 22);
            this._menuItemSearchTechNodes.Text = "TechNodes";
            this._menuItemSearchTechNodes.Click += new EventHandler(this._menuItemSearchTechNodes_Click);
            // 
            // _menuItemSearchTechPoints
            // 
            this._menuItemSearchTechPoints.Name = "_menuItemSearchTechPoints";
            this._menuItemSearchTechPoints.Size = new Size(152, 22);
            this._menuItemSearchTechPoints.Text = "TechPoints";
            this._menuItemSearchTechPoints.Click += new EventHandler(this._menuItemSearchTechPoints_Click);
            // 
            // Configuration
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1214, 706);
            this.Controls.Add(this.panelManage);
            this.Name = "Configuration";
            this.Text = "Configuration";
            this.FormClosing += new FormClosingEventHandler(this.Configuration_FormClosing);
            this.FormClosed += new FormClosedEventHandler(this.Configuration_FormClosed);
            this.Load += new EventHandler(this.Manage_Load);
            this.panelManage.ResumeLayout(false);
            this.panelListView.ResumeLayout(false);
            this.panelMainContent.ResumeLayout(false);
            this.panelDeviceList.ResumeLayout(false);
            this.panelBrowser.ResumeLayout(false);
            this.panelBrowserBar.ResumeLayout(false);
            this.panelBrowserBar.PerformLayout();
            this.panelStatus.ResumeLayout(false);
            this.panelStatus.PerformLayout();
            this.panelLeft.ResumeLayout(false);
            this.panelDeviceInfo.ResumeLayout(false);
            this.panelDeviceInfo.PerformLayout();
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this._contextMenuSearchOptions.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
                     
        #region Events

        /// <summary>
        /// Also raised for the about:blank page that ResetControls loads, so the bar is hidden
        /// again after each reset.
        /// </summary>
        private void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            this.UpdateSecureConnectionStatus();
        }

        /// <summary>
        /// Updates the secure connection status.
        /// </summary>
        private void UpdateSecureConnectionStatus()
        {
            // Stays false only when the browser holds a real URL whose scheme can be read.
            bool hideStatus = false;

            // ResetControls navigates to about:blank, so this check hides the security bar after
            // every reset and at start-up.
            if (this.webBrowser.Url == null ||
                this.webBrowser.Url.Scheme == null ||
                this.webBrowser.Url.OriginalString == "about:blank")
                hideStatus = true;

            // An early return keeps the label from being formatted with a null Url.
            if (hideStatus)
            {
                this.panelBrowserBar.Visible = false;
                return;
            }

            this.panelBrowserBar.Visible = true;

            // Uri.Scheme comes back in lower case, so an exact comparison with "https" is enough.
            // Any other scheme, including plain http, is reported as insecure.
            bool secured = (this.webBrowser.Url.Scheme == "https");

            this._lblConnectionSecurityStatus.Text = string.Format("{0}. {1}",
                secured ? "Secure (HTTPS) connection" : "Insecure connection",
                this.webBrowser.Url);

            this._lblConnectionSecurityStatus.ForeColor = (secured ? System.Drawing.Color.Green : System.Drawing.Color.Red);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Loads the user settings.
        /// </summary>
        void LoadUserSettings()
        {
            // show device list or web browser
            this.btnRadioShowDeviceList.Checked = Settings.Default.Configuration_ShowDeviceList;
        }

        /// <summary>
        /// Saves the user settings.
        /// </summary>
        void SaveUserSettings()
        {
            // show device list or web browser
            Settings.Default.Configuration_ShowDeviceList = this.btnRadioShowDeviceList.Checked;
            // Without Save, the assignment above would last only for this session.
            Settings.Default.Save();
        }

        /// <summary>
        /// Resets the controls.
        /// </summary>
        void ResetControls()
        {
            // Cleared first, so an action clicked during the reset finds no device and does
            // nothing.
            _currentDevice = null;
            this.ClearDeviceInfo();

            // The navigation raises Navigated, and UpdateSecureConnectionStatus then hides the
            // security bar.
            this.webBrowser.Navigate("about:blank");
            // All seven action buttons go back to the disabled state they have in the designer.
            // SelectedIndexChanged enables them again.
            this.btnWebConfig.Enabled = false;
            this.btnRebootDevice.Enabled = false;
            this.btnChangeIp.Enabled = false;
            this.btnFTP.Enabled = false;
            this.btnFirmware.Enabled = false;
            this.btnTelnet.Enabled = false;
            this._btnSetPassword.Enabled = false;
        }

        /// <summary>
        /// Searches the devices.
        /// </summary>
        private void SearchDevices(bool techNodes, bool techPoints)
        {
            // With neither family requested, the list and the count label stay as they were.
            if (!techNodes && !techPoints)
                return;

            // The count is shown as zero while the search runs and is replaced with the total once
            // both searches return.
            this.labelDeviceCount.Text = "Devices found: 0";
            // Switches back to the list view so the new results are visible even if the browser
            // was showing.
            this.btnRadioShowDeviceList.Checked = true;

            // Cleared before the searches, so only devices from this run are listed.
            this.listViewDevices.Items.Clear();

            // The TechPoint search runs before the TechNode search. The two counts are summed only
            // for the label; each pass below reads from its own service.
            int techPointCount = techPoints ? _techPointService.SearchDevices() : 0;
            // With 3 TechPoints and 2 TechNodes found, the label reads "Devices found: 5".
            int techNodeCount = techNodes ? _addpService.SearchDevices() : 0;

            this.labelDeviceCount.Text = "Devices found: " + (techNodeCount + techPointCount);

            // iterate devices

            for (int x = 0; x < 2; x++)
            {
                // Stays null for a family that was not requested, so that pass adds nothing.
                ITechDeviceService service = null;
                int deviceCount = 0;

                // 0: first pass techpoint, 1: second pass technode
                if (x == 0)
                {
                    if (techPoints)
                        service = _techPointService;

                    // This count is 0 when TechPoints were not requested, so the inner loop would
                    // not run even with a service.
                    deviceCount = techPointCount;
                }
                else
                {
                    if (techNodes)
                        service = _addpService;

                    deviceCount = techNodeCount;
                }

                // Skips a pass whose family was not requested.
                if (service != null)
                {
                    for (int c = 0; c < deviceCount; c++)
                    {
                        // Indexes run from 0 to the count returned by that service's
                        // SearchDevices, minus one.
                        TechDevice device = service.GetDeviceAt(c);

                        // A null device ends only the current pass. The reported count may be
                        // higher than the number of devices the service returns, and the other
                        // service's pass still runs.
                        if (device == null)
                            break;

                        ListViewItem item = new ListViewItem();
                        // The Tag keeps the device together with the service that found it.
                        // listViewDevices_SelectedIndexChanged reads the device back from here, so
                        // every item must carry a ListViewItemInfo.
                        item.Tag = new ListViewItemInfo(service, device);
                        // The row's text and sub-items follow the column order set in Manage_Load:
                        // product name, IP address, MAC address, name.
                        item.Text = device.ProductName;

                        item.SubItems.Add(device.IpAddress);
                        item.SubItems.Add(device.MacAddress);
                        item.SubItems.Add(device.NodeName);

                        // Rows are added TechPoints first, then TechNodes, in the order each
                        // service returns them.
                        listViewDevices.Items.Add(item);
                    }
                }
            }

            // select first device
            if (listViewDevices.Items.Count > 0)
                listViewDevices.Items[0].Selected = true;
        }

        /// <summary>
        /// Starts the search.
        /// </summary>
        void OnSearchClick(bool techNodes, bool techPoints)
        {
            // Kept so that Refresh after a reboot or IP change repeats the same kind of search.
            // Both values start true, so the first refresh with no earlier choice searches
            // everything.
            _lastSearchTechNodes = techNodes;
            // Both flags are stored even when both are false. SearchDevices then returns early and
            // leaves the list as it was.
            _lastSearchTechPoints = techPoints;

            // close context menu
            this._contextMenuSearchOptions.Hide();

            // Update forces the status label to repaint now, because the search below runs on the
            // UI thread and no paint messages are handled until it returns.
            this.labelStatus.Text = "Busy...";
            // The label change is forced to paint before the controls are reset.
            this.labelStatus.Update();

            // Clears the details and the current device, disables the buttons and blanks the
            // browser before the list is rebuilt.
            this.ResetControls();
            // Lets the cleared text boxes, the blank page and the "Busy..." label paint before
            // SearchDevices blocks the UI thread for the whole search.
            System.Windows.Forms.Application.DoEvents();
            this.SearchDevices(techNodes, techPoints);

            // After the first search the button caption changes to "Refresh". Clicking it still
            // opens the same options menu.
            this.btnStartSearch.Text = "Refresh";

            // set status
            this.labelStatus.Text = "Ready";
            // Update paints "Ready" straight away, in the same way as "Busy..." above.
            this.labelStatus.Update();
        }

        /// <summary>
        /// Starts the search.
        /// </summary>
        private void OnSearchClick()
        {
            // Used after a reboot or IP change, so the list is refreshed with the families the
            // user last picked.
            this.OnSearchClick(_lastSearchTechNodes, _lastSearchTechPoints);
        }

        /// <summary>
        /// Handles the Load event of the Manage control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Manage_Load(object sender, EventArgs e)
        {
            // Setup ListView
            listViewDevices.Columns.Add("Product name");
            // The column order must match the sub-items added in SearchDevices.
            listViewDevices.Columns.Add("IP Address");
            listViewDevices.Columns.Add("MAC Address");
            listViewDevices.Columns.Add("Name");
            // Each of the four columns gets a quarter of the width. A width of 903 gives 225 per
            // column, leaving 3 pixels of the remainder unused.
            int itemWidth = listViewDevices.Width / 4;
            listViewDevices.Columns[0].Width = itemWidth;
            listViewDevices.Columns[1].Width = itemWidth;
            listViewDevices.Columns[2].Width = itemWidth;
            listViewDevices.Columns[3].Width = itemWidth;
        }

        /// <summary>
        /// Clears the device info.
        /// </summary>
        private void ClearDeviceInfo()
        {
            // Walks only the direct children of the panel. Each device text box is one of them.
            foreach (Control c in panelDeviceInfo.Controls)
            {
                // Only text boxes are cleared; the labels keep their captions.
                if (c is TextBox)
                    ((TextBox)c).Text = "";
            }
        }
        #endregion

        #region Form events

        /// <summary>
        /// Handles the SelectedIndexChanged event of the listViewDevices control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void listViewDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Cleared first, so the device is unset if this method returns early.
            _currentDevice = null;

            // Deselecting fires this event too. With no selection the buttons are disabled and the
            // browser goes back to about:blank.
            if (listViewDevices.SelectedItems.Count <= 0)
            {
                this.ResetControls();
                return;
            }

            // unpack listview item that we stored in its .Tag property
            ListViewItemInfo info = listViewDevices.SelectedItems[0].Tag as ListViewItemInfo;

            // SearchDevices gives every row a ListViewItemInfo, so the cast result is not null for
            // rows added there.
            _currentDevice = info.Device;

            // assign info to text boxes
            tbDeviceIPAddress.Text = _currentDevice.IpAddress;
            tbDeviceMACAddress.Text = _currentDevice.MacAddress;
            tbDeviceName.Text = _currentDevice.NodeName;
            tbDeviceDNSAddress.Text = _currentDevice.DnsAddress;
            tbDeviceGatewayAddress.Text = _currentDevice.GatewayAddress;
            tbDeviceSubnetMask.Text = _currentDevice.SubnetMask;
            tbDeviceAdvisory.Text = _currentDevice.Advisory;

            // Shown from the flag that WebNavigate also uses to pick the URL scheme.
            tbDeviceWebProtocol.Text = _currentDevice.IsRunningHttps ? "HTTPS (secure)" : "HTTP";
            tbDeviceVendorID.Text = _currentDevice.VendorId;
            // The mode value is shown through its ToString text.
            tbDeviceDHCPMode.Text = _currentDevice.DhcpMode.ToString();
            tbDeviceVersion.Text = _currentDevice.NodeVersion;

            // Firmware and Telnet are enabled only for TechNodeDevice instances, because both
            // dialogs are driven by the ADDP service using the device ID.
            bool canConfigure = _currentDevice is TechNodeDevice;

            // enable buttons
            btnWebConfig.Enabled = true;
            btnRebootDevice.Enabled = true;
            btnChangeIp.Enabled = true;
            btnFTP.Enabled = true;
            _btnSetPassword.Enabled = true;
            // For a device that is not a TechNodeDevice, these two stay disabled while the other
            // five are enabled.
            btnFirmware.Enabled = canConfigure;
            btnTelnet.Enabled = canConfigure;
        }

        /// <summary>
        /// Handles the SizeChanged event of the listViewDevices control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void listViewDevices_SizeChanged(object sender, EventArgs e)
        {
            // Resizing keeps the columns at a quarter of the width each. For example, 800 pixels
            // gives 200 per column.
            try
            {
                // SizeChanged can fire during layout before Manage_Load adds the columns.
                // Columns[0] then throws, and the empty catch swallows that so layout can go on.
                listViewDevices.Columns[0].Width = listViewDevices.Width / 4;
                listViewDevices.Columns[1].Width = listViewDevices.Width / 4;
                listViewDevices.Columns[2].Width = listViewDevices.Width / 4;
                listViewDevices.Columns[3].Width = listViewDevices.Width / 4;
            }
            catch
            {
            }
        }
        #endregion

        #region Buttons

        /// <summary>
        /// Handles the web config button
        /// </summary>
        private void WebNavigate()
        {
            // An empty IP address would build a URL with no host, so it is treated the same as no
            // selection.
            if (_currentDevice == null || string.IsNullOrEmpty(_currentDevice.IpAddress))
            {
                // Returns without navigating or switching to the browser view.
                MessageBox.Show("Select a device to run the web configuration for.", "TechNode interface", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // navigate
            webBrowser.Navigate(string.Format("http{0}://{1}/", _currentDevice.IsRunningHttps ? "s" : "", _currentDevice.IpAddress));
            // Unchecking the list radio fires CheckedChanged, which hides the list and shows the
            // browser panel with the page that was just requested.
            this.btnRadioShowDeviceList.Checked = false;
        }

        #endregion

        /// <summary>
        /// Delegates to WebNavigate, which does its own check that a device is selected.
        /// </summary>
        private void btnWebConfig_Click(object sender, EventArgs e)
        {
            this.WebNavigate();
        }

        /// <summary>
        /// The Search button does not search itself. It opens the options menu, and the menu items
        /// start the search.
        /// </summary>
        private void btnStartSearch_Click(object sender, EventArgs e)
        {
            // The cast relies on this handler being attached only to buttons.
            Button button = (Button)sender;

            // display context menu

            System.Drawing.Point locationOnForm = new System.Drawing.Point(0, button.Height);
            // Converts the button's bottom-left corner to screen coordinates so the search menu
            // opens just below the button.
            locationOnForm = button.PointToScreen(locationOnForm);

            // Shown at the converted screen point, so the menu opens below the button.
            _contextMenuSearchOptions.Show(locationOnForm);
        }

        /// <summary>
        /// The dialog is disposed by the using block after it closes. A Yes result repeats the last
        /// search so the list shows the device's state after the reboot.
        /// </summary>
        private void btnRebootDevice_Click(object sender, EventArgs e)
        {
            if (_currentDevice == null)
                return;

            // instantiate dialog
            using (RebootDevice dialog = new RebootDevice(_currentDevice))
            {
                // show dialog
                if (dialog.ShowDialog() == DialogResult.Yes)
                    this.OnSearchClick();
            }
        }

        /// <summary>
        /// The device's address can change here, so a Yes result repeats the last search to refresh
        /// the list and the details.
        /// </summary>
        private void btnChangeIp_Click(object sender, EventArgs e)
        {
            if (_currentDevice == null)
                return;

            // instantiate dialog
            using (ConfigIP dialog = new ConfigIP(_currentDevice))
            {
                // show dialog
                if (dialog.ShowDialog() == DialogResult.Yes)
                    this.OnSearchClick();
            }
        }

        /// <summary>
        /// No search follows this dialog, whatever it returns.
        /// </summary>
        private void _btnSetPassword_Click(object sender, EventArgs e)
        {
            if (_currentDevice == null)
                return;

            using (SetPassword dialog = new SetPassword(_currentDevice))
                dialog.ShowDialog();
        }

        /// <summary>
        /// Opening the FTP client is handed to the shell service together with the selected device.
        /// </summary>
        private void btnFTP_Click(object sender, EventArgs e)
        {
            if (_currentDevice == null)
                return;

            _shellService.OpenFTPClient(_currentDevice);
        }

        private void Configuration_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Tells the shell service that this child form has closed.
            _shellService.OnChildFormClosed(this);
        }

        /// <summary>
        /// The dialog is built from the ADDP service and the device ID, not the device object.
        /// </summary>
        private void btnFirmware_Click(object sender, EventArgs e)
        {
            if (_currentDevice == null) return;

            using (FirmwareUpload firmwareUpload = new FirmwareUpload(_addpService, _currentDevice.ID))
            {
                // The dialog closes itself when the device is not found.
                if (!firmwareUpload.IsDisposed)
                    firmwareUpload.ShowDialog();
            }
        }

        /// <summary>
        /// Shown modeless and left out of a using block, so the window stays open after this
        /// handler returns.
        /// </summary>
        private void btnTelnet_Click(object sender, EventArgs e)
        {
            if (_currentDevice == null) return;

            TelnetLaunch terminalMessage = new TelnetLaunch(_addpService, _currentDevice.ID);
            if (!terminalMessage.IsDisposed)
                terminalMessage.Show();
        }

        /// <summary>
        /// Also raised when WebNavigate, SearchDevices or LoadUserSettings set the list radio in
        /// code, so each of them also switches the visible panel.
        /// </summary>
        private void btnRadioShowDeviceList_CheckedChanged(object sender, EventArgs e)
        {
            bool isDeviceList = btnRadioShowDeviceList.Checked;

            this.panelDeviceList.Visible = isDeviceList;
            this.panelBrowser.Visible = !isDeviceList;

            // Only the device-list radio has a handler, so the browser radio is set from here to
            // keep the two in step.
            this.btnRadioShowBrowser.Checked = !isDeviceList;
        }

        /// <summary>
        /// FormClosing runs before FormClosed, so the setting is saved before the shell service is
        /// told that the form has closed.
        /// </summary>
        private void Configuration_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The list or browser choice is saved while the form is closing, before its controls
            // are disposed. LoadUserSettings restores it from the constructor.
            this.SaveUserSettings();
        }

        /// <summary>
        /// Searches both device families.
        /// </summary>
        private void _menuItemSearchAll_Click(object sender, EventArgs e)
        {
            this.OnSearchClick(true, true);
        }

        /// <summary>
        /// Searches TechNodes only, through the ADDP service.
        /// </summary>
        private void _menuItemSearchTechNodes_Click(object sender, EventArgs e)
        {
            this.OnSearchClick(true, false);
        }

        /// <summary>
        /// Searches TechPoints only, through the TechPoint service.
        /// </summary>
        private void _menuItemSearchTechPoints_Click(object sender, EventArgs e)
        {
            this.OnSearchClick(false, true);
        }

        /// <summary>
        /// Holds a device together with the service that found it, and is stored in each list row's
        /// Tag. Within this class only Device is read back.
        /// </summary>
        public class ListViewItemInfo
        {
            public ITechDeviceService Service { get; set; }
            public TechDevice Device { get; set; }

            public ListViewItemInfo(ITechDeviceService service, TechDevice device)
            {
                this.Service = service;
                this.Device = device;
            }
        }

        #region IEventSource Members

        /// <summary>
        /// The empty default handler means OnEvent can be raised without a null check even when
        /// nobody is subscribed.
        /// </summary>
        public event dlgEventMessage OnEvent = (EventSeverityLevel level, string message, object data) => { return; };

        #endregion
    }
}
