/*
 * Hosts the application's main window as an MDI container and serves it to other code as
 * IShellService. Child forms are parented and shown through OpenForm, and log lines from any
 * thread are appended to a bottom text panel. Six File menu items are exposed by site through
 * GetUICommand so other code can hook into them. One FTP client form is shared across
 * OpenFTPClient calls until it closes, and the log panel's visibility is kept in the user
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Unity;
using BelsaNex.Properties;
using BelsaNex.Services;
using BelsaNex.Util;
using BelsaNex.ViewModels;
using BelsaNex.WinForms.Dialogs;

namespace BelsaNex.WinForms
{
    /// <summary>
    /// The shell: an MDI parent with the File, View, Tools and Help menus and the log panel.
    /// Views and documents open as its children.
    /// </summary>
    public class FormMain : Form, IShellService
    {
        #region Private members

        private System.ComponentModel.IContainer components = null;
        private MenuStrip _menuStrip;
        private ToolStripMenuItem _menuItemFile;
        private ToolStripMenuItem _menuItemNew;
        private ToolStripMenuItem _menuItemOpen;
        private ToolStripMenuItem _menuItemSave;
        private ToolStripMenuItem _menuItemSaveAs;
        private ToolStripMenuItem _menuItemClose;
        private ToolStripSeparator _menuItemSeparator;
        private ToolStripMenuItem _menuItemExit;
        private ToolStripMenuItem _menuItemView;
        private ToolStripMenuItem _menuItemViewLog;
        private ToolStripMenuItem _menuItemTools;
        private ToolStripMenuItem _menuItemToolsFtpClient;
        private ToolStripMenuItem _menuItemToolsFirmwareUpload;
        private ToolStripMenuItem _menuItemToolsTelnet;
        private ToolStripMenuItem _menuItemHelp;
        private ToolStripMenuItem _menuItemAbout;
        private Splitter _splitterLog;
        private Panel _panelLog;
        private TextBox _tbLog;

        private IUnityContainer _container;
        /// <summary>
        /// Maps a menu site to its menu item; it is filled once in the constructor, so only the six
        /// File sites have entries.
        /// </summary>
        private Dictionary<ShellMenuExtentionSites, UICommand<ToolStripMenuItem>> _uiCommands;
        /// <summary>
        /// The shared client used by OpenFTPClient; null until first use, and null again after
        /// OnChildFormClosed reports that it closed.
        /// </summary>
        private FTPClient _ftpClient;

        #endregion

        #region Ctor & destructor

        public FormMain(IUnityContainer container)
        {
            _container = container;

            InitializeComponent();

            _uiCommands = new Dictionary<ShellMenuExtentionSites, UICommand<ToolStripMenuItem>>();
            AddUICommand(ShellMenuExtentionSites.File, ShellCommandNames.File, _menuItemFile);
            AddUICommand(ShellMenuExtentionSites.New, ShellCommandNames.New, _menuItemNew);
            AddUICommand(ShellMenuExtentionSites.Open, ShellCommandNames.Open, _menuItemOpen);
            AddUICommand(ShellMenuExtentionSites.Save, ShellCommandNames.Save, _menuItemSave);
            AddUICommand(ShellMenuExtentionSites.SaveAs, ShellCommandNames.SaveAs, _menuItemSaveAs);
            AddUICommand(ShellMenuExtentionSites.Close, ShellCommandNames.Close, _menuItemClose);

            this.Icon = Resources.TechNodeIcon;
            this.Text = Application.ProductName;
            // Setting Checked raises CheckedChanged only when the value changes, so
            // UpdateLogVisibility is also called directly to cover a stored false, where the panel
            // would otherwise stay visible.
            _menuItemViewLog.Checked = Settings.Default.FormMain_ShowLog;
            UpdateLogVisibility();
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

        #region Designer

        private void InitializeComponent()
        {
            this._menuStrip = new MenuStrip();
            this._menuItemFile = new ToolStripMenuItem();
            this._menuItemNew = new ToolStripMenuItem();
            this._menuItemOpen = new ToolStripMenuItem();
            this._menuItemSave = new ToolStripMenuItem();
            this._menuItemSaveAs = new ToolStripMenuItem();
            this._menuItemClose = new ToolStripMenuItem();
            this._menuItemSeparator = new ToolStripSeparator();
            this._menuItemExit = new ToolStripMenuItem();
            this._menuItemView = new ToolStripMenuItem();
            this._menuItemViewLog = new ToolStripMenuItem();
            this._menuItemTools = new ToolStripMenuItem();
            this._menuItemToolsFtpClient = new ToolStripMenuItem();
            this._menuItemToolsFirmwareUpload = new ToolStripMenuItem();
            this._menuItemToolsTelnet = new ToolStripMenuItem();
            this._menuItemHelp = new ToolStripMenuItem();
            this._menuItemAbout = new ToolStripMenuItem();
            this._splitterLog = new Splitter();
            this._panelLog = new Panel();
            this._tbLog = new TextBox();
            this._menuStrip.SuspendLayout();
            this._panelLog.SuspendLayout();
            this.SuspendLayout();
            // 
            // _menuStrip
            // 
            this._menuStrip.Items.AddRange(new ToolStripItem[] {
                this._menuItemFile,
                this._menuItemView,
                this._menuItemTools,
                this._menuItemHelp});
            this._menuStrip.Location = new Point(0, 0);
            this._menuStrip.Name = "_menuStrip";
            this._menuStrip.Size = new Size(1224, 24);
            this._menuStrip.TabIndex = 0;
            // 
            // _menuItemFile
            // 
            this._menuItemFile.DropDownItems.AddRange(new ToolStripItem[] {
                this._menuItemNew,
                this._menuItemOpen,
                this._menuItemSave,
                this._menuItemSaveAs,
                this._menuItemClose,
                this._menuItemSeparator,
                this._menuItemExit});
            this._menuItemFile.Name = "_menuItemFile";
            this._menuItemFile.Text = "&File";
            // 
            // _menuItemNew
            // 
            this._menuItemNew.Name = "_menuItemNew";
            this._menuItemNew.Text = "&New";
            // 
            // _menuItemOpen
            // 
            this._menuItemOpen.Name = "_menuItemOpen";
            this._menuItemOpen.ShortcutKeys = Keys.Control | Keys.O;
            this._menuItemOpen.Text = "&Open...";
            // 
            // _menuItemSave
            // 
            this._menuItemSave.Name = "_menuItemSave";
            this._menuItemSave.ShortcutKeys = Keys.Control | Keys.S;
            this._menuItemSave.Text = "&Save";
            // 
            // _menuItemSaveAs
            // 
            this._menuItemSaveAs.Name = "_menuItemSaveAs";
            this._menuItemSaveAs.Text = "Save &As...";
            // 
            // _menuItemClose
            // 
            this._menuItemClose.Name = "_menuItemClose";
            this._menuItemClose.Text = "&Close";
            // 
            // _menuItemExit
            // 
            this._menuItemExit.Name = "_menuItemExit";
            this._menuItemExit.Text = "E&xit";
            this._menuItemExit.Click += new EventHandler(this._menuItemExit_Click);
            // 
            // _menuItemView
            // 
            this._menuItemView.DropDownItems.AddRange(new ToolStripItem[] {
                this._menuItemViewLog});
            this._menuItemView.Name = "_menuItemView";
            this._menuItemView.Text = "&View";
            // 
            // _menuItemViewLog
            // 
            this._menuItemViewLog.CheckOnClick = true;
            this._menuItemViewLog.Name = "_menuItemViewLog";
            this._menuItemViewLog.Text = "&Log";
            this._menuItemViewLog.CheckedChanged += new EventHandler(this._menuItemViewLog_CheckedChanged);
            // 
            // _menuItemTools
            // 
            this._menuItemTools.DropDownItems.AddRange(new ToolStripItem[] {
                this._menuItemToolsFtpClient,
                this._menuItemToolsFirmwareUpload,
                this._menuItemToolsTelnet});
            this._menuItemTools.Name = "_menuItemTools";
            this._menuItemTools.Text = "&Tools";
            // 
            // _menuItemToolsFtpClient
            // 
            this._menuItemToolsFtpClient.Name = "_menuItemToolsFtpClient";
            this._menuItemToolsFtpClient.Text = "&FTP client";
            this._menuItemToolsFtpClient.Click += new EventHandler(this._menuItemToolsFtpClient_Click);
            // 
            // _menuItemToolsFirmwareUpload
            // 
            this._menuItemToolsFirmwareUpload.Name = "_menuItemToolsFirmwareUpload";
            this._menuItemToolsFirmwareUpload.Text = "Firmware &upload";
            this._menuItemToolsFirmwareUpload.Click += new EventHandler(this._menuItemToolsFirmwareUpload_Click);
            // 
            // _menuItemToolsTelnet
            // 
            this._menuItemToolsTelnet.Name = "_menuItemToolsTelnet";
            this._menuItemToolsTelnet.Text = "&Telnet";
            this._menuItemToolsTelnet.Click += new EventHandler(this._menuItemToolsTelnet_Click);
            // 
            // _menuItemHelp
            // 
            this._menuItemHelp.DropDownItems.AddRange(new ToolStripItem[] {
                this._menuItemAbout});
            this._menuItemHelp.Name = "_menuItemHelp";
            this._menuItemHelp.Text = "&Help";
            // 
            // _menuItemAbout
            // 
            this._menuItemAbout.Name = "_menuItemAbout";
            this._menuItemAbout.Text = "&About...";
            this._menuItemAbout.Click += new EventHandler(this._menuItemAbout_Click);
            // 
            // _splitterLog
            // 
            this._splitterLog.Dock = DockStyle.Bottom;
            this._splitterLog.Name = "_splitterLog";
            this._splitterLog.Size = new Size(1224, 3);
            this._splitterLog.TabIndex = 2;
            this._splitterLog.TabStop = false;
            // 
            // _panelLog
            // 
            this._panelLog.Controls.Add(this._tbLog);
            this._panelLog.Dock = DockStyle.Bottom;
            this._panelLog.Name = "_panelLog";
            this._panelLog.Size = new Size(1224, 140);
            this._panelLog.TabIndex = 3;
            // 
            // _tbLog
            // 
            this._tbLog.Dock = DockStyle.Fill;
            this._tbLog.Multiline = true;
            this._tbLog.Name = "_tbLog";
            this._tbLog.ReadOnly = true;
            this._tbLog.ScrollBars = ScrollBars.Both;
            this._tbLog.WordWrap = false;
            this._tbLog.TabIndex = 0;
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1000, 720);
            this.Controls.Add(this._splitterLog);
            this.Controls.Add(this._panelLog);
            this.Controls.Add(this._menuStrip);
            this.IsMdiContainer = true;
            this.MainMenuStrip = this._menuStrip;
            this.Name = "FormMain";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.WindowState = FormWindowState.Maximized;
            this._menuStrip.ResumeLayout(false);
            this._menuStrip.PerformLayout();
            this._panelLog.ResumeLayout(false);
            this._panelLog.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Private methods

        private void AddUICommand(ShellMenuExtentionSites site, string name, ToolStripMenuItem menuItem)
        {
            // Dictionary.Add throws ArgumentException if a site is registered twice.
            _uiCommands.Add(site, new UICommand<ToolStripMenuItem>(name, menuItem));
        }

        private void UpdateLogVisibility()
        {
            // The splitter follows the panel, so no empty resize bar is left when the log is
            // hidden.
            _panelLog.Visible = _splitterLog.Visible = _menuItemViewLog.Checked;
        }

        private void AppendLogLine(string line)
        {
            _tbLog.AppendText(line + Environment.NewLine);
        }

        #endregion

        #region IShellService Members

        /// <summary>
        /// The shell's FormClosing, so a subscriber can cancel the closing of the shell.
        /// </summary>
        public event FormClosingEventHandler EventShellClosing
        {
            add { this.FormClosing += value; }
            remove { this.FormClosing -= value; }
        }

        public void OnChildFormClosed(Form f)
        {
            // Only the shared client is forgotten, so the next OpenFTPClient builds a new one
            // instead of reusing a closed form.
            if (f == _ftpClient)
                _ftpClient = null;
        }

        /// <summary>
        /// One FTP client serves the devices: it is opened on first use and then pointed at the
        /// device asked for.
        /// </summary>
        public void OpenFTPClient(TechDevice device)
        {
            if (_ftpClient == null)
            {
                _ftpClient = new FTPClient(this, _container.Resolve<IAddpService>());
            }
            _ftpClient.InitFormForDevice(device);
            OpenForm(_ftpClient);
        }

        public void OpenForm(Form form)
        {
            // Calling this again on a child that is already open just brings it to the front
            // through Activate.
            form.MdiParent = this;
            form.Show();
            form.Activate();
        }

        /// <summary>
        /// Appends "time level: message" to the log panel, on the UI thread.
        /// </summary>
        public void ShowLogMessage(EventSeverityLevel level, string msg)
        {
            // HH is the 24-hour clock, so a message at 2:05:09 pm starts with "14:05:09 " followed
            // by the level's name.
            string line = string.Format("{0:HH:mm:ss} {1}: {2}", DateTime.Now, level, msg);
            // BeginInvoke queues the append on the UI thread and returns without waiting, so
            // background callers never block on the form.
            if (_tbLog.InvokeRequired)
                _tbLog.BeginInvoke(new Action<string>(AppendLogLine), line);
            else
                AppendLogLine(line);
        }

        public UICommand<ToolStripMenuItem> GetUICommand(ShellMenuExtentionSites site)
        {
            UICommand<ToolStripMenuItem> command;
            // A site without an entry leaves command null, and null is returned.
            _uiCommands.TryGetValue(site, out command);
            return command;
        }

        #endregion

        #region Menu events

        private void _menuItemExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void _menuItemViewLog_CheckedChanged(object sender, EventArgs e)
        {
            UpdateLogVisibility();
            // Saved on every toggle, so the choice carries over to the next start.
            Settings.Default.FormMain_ShowLog = _menuItemViewLog.Checked;
            Settings.Default.Save();
        }

        private void _menuItemToolsFtpClient_Click(object sender, EventArgs e)
        {
            // Each click opens a new, separate client that is not stored in _ftpClient.
            OpenForm(new FTPClient(this, _container.Resolve<IAddpService>()));
        }

        private void _menuItemToolsFirmwareUpload_Click(object sender, EventArgs e)
        {
            FirmwareUpload.CreateDialog();
        }

        private void _menuItemToolsTelnet_Click(object sender, EventArgs e)
        {
            // Shown without MdiParent, so the telnet launcher is not a child window of the shell.
            new TelnetLaunch().Show();
        }

        private void _menuItemAbout_Click(object sender, EventArgs e)
        {
            // A form shown with ShowDialog is not disposed when it closes, so the using block
            // releases it.
            using (About about = new About())
            {
                about.ShowDialog(this);
            }
        }

        #endregion
    }
}
