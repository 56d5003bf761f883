// Part of the stand-in for the EnterpriseDT.Net.Ftp.Forms controls (edtFTPnet/PRO): what the local
// and the remote file list share.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace EnterpriseDT.Net.Ftp.Forms
{
    /// <summary>
    /// A folder's files and folders with a directory panel and a context menu. Upload sends the
    /// selected names from the connection's LocalDirectory to the server's current folder, Download
    /// the other way (folders with their contents, filtered by DefaultSyncRules); transfers run in
    /// the background and both lists refresh when they end.
    /// </summary>
    public abstract class FTPFileList : UserControl
    {
        #region Fields

        private const string PARENT_FOLDER = "..";

        private readonly ListView _listView;
        private SecureFTPConnection _connection;

        #endregion

        #region Constructor

        protected FTPFileList(string directoryLabelText)
        {
            DirectoryLabel = new Label { Text = directoryLabelText, Dock = DockStyle.Left, Width = 90, TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true };
            DirectoryTextBox = new TextBox { Dock = DockStyle.Fill };
            DirectoryTextBox.KeyDown += DirectoryTextBox_KeyDown;
            DirectoryPanel = new Panel { Dock = DockStyle.Top, Height = 20 };
            DirectoryPanel.Controls.Add(DirectoryTextBox);
            DirectoryPanel.Controls.Add(DirectoryLabel);

            ColumnName = new ColumnHeader { Text = "Name", Width = 170 };
            ColumnSize = new ColumnHeader { Text = "Size", Width = 80, TextAlign = HorizontalAlignment.Right };
            ColumnDate = new ColumnHeader { Text = "Date", Width = 120 };
            _listView = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                HideSelection = false,
                MultiSelect = true,
            };
            _listView.Columns.AddRange(new[] { ColumnName, ColumnSize, ColumnDate });
            _listView.ItemActivate += (sender, e) => OpenSelectedFolder();
            _listView.KeyDown += ListView_KeyDown;

            MenuItemUpload = new FTPMenuItem("Upload", 0, (sender, e) => Transfer(true));
            MenuItemDownload = new FTPMenuItem("Download", 1, (sender, e) => Transfer(false));
            MenuItemRename = new FTPMenuItem("Rename", 2, (sender, e) => RenameSelected());
            MenuItemDelete = new FTPMenuItem("Delete", 3, (sender, e) => DeleteSelected());
            MenuItemCreateDirectory = new FTPMenuItem("New Folder", 4, (sender, e) => CreateFolder());
            _listView.ContextMenu = FTPMenuItem.CreateMenu(MenuItemUpload, MenuItemDownload, MenuItemRename, MenuItemDelete, MenuItemCreateDirectory);
            _listView.ContextMenu.Popup += (sender, e) => EnableMenuItems();

            PromptOnDelete = true;
            Controls.Add(_listView);
            Controls.Add(DirectoryPanel);
        }

        #endregion

        #region Properties

        /// <summary> The connection whose folders are shown and used for transfers. </summary>
        public SecureFTPConnection Connection
        {
            get { return _connection; }
            set
            {
                if (_connection != null)
                {
                    Unsubscribe(_connection);
                }
                _connection = value;
                if (_connection != null)
                {
                    _connection.PropertyChanged += Connection_PropertyChanged;
                    _connection.Connected += Connection_ConnectionChanged;
                    _connection.Closed += Connection_ConnectionChanged;
                    _connection.BackgroundJobCompleted += Connection_BackgroundJobCompleted;
                }
                RefreshList();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Panel DirectoryPanel { get; private set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Label DirectoryLabel { get; private set; }

        /// <summary> Shows the folder; typing a folder and pressing Enter opens it. </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TextBox DirectoryTextBox { get; private set; }

        public bool DirectoryPanelVisible
        {
            get { return DirectoryPanel.Visible; }
            set { DirectoryPanel.Visible = value; }
        }

        public Color ListBackColor
        {
            get { return _listView.BackColor; }
            set { _listView.BackColor = value; }
        }

        public ColumnHeader ColumnName { get; private set; }
        public ColumnHeader ColumnSize { get; private set; }
        public ColumnHeader ColumnDate { get; private set; }

        public FTPMenuItem MenuItemUpload { get; private set; }
        public FTPMenuItem MenuItemDownload { get; private set; }
        public FTPMenuItem MenuItemRename { get; private set; }
        public FTPMenuItem MenuItemDelete { get; private set; }
        public FTPMenuItem MenuItemCreateDirectory { get; private set; }

        /// <summary> Ask before deleting. </summary>
        [DefaultValue(true)]
        public bool PromptOnDelete { get; set; }

        #endregion

        #region What each list does its own way

        /// <summary> The folder shown, or null when there is none (e.g. not connected). </summary>
        protected abstract string CurrentPath { get; }

        /// <summary> The connection property naming the folder shown (its change relists), or null. </summary>
        protected abstract string FolderPropertyName { get; }

        /// <summary> Whether the shown folder has a parent to go up to. </summary>
        protected abstract bool HasParent { get; }

        /// <summary> Whether files can be listed and changed now. </summary>
        protected abstract bool IsAvailable { get; }

        protected abstract IEnumerable<FTPFile> ReadEntries();

        /// <summary> Opens a folder: a name in the shown folder, "..", or a full path. </summary>
        protected abstract void OpenFolder(string folder);

        /// <summary> Whether a folder typed into the box can be opened now. </summary>
        protected virtual bool CanOpenTypedFolder(string folder)
        {
            return IsAvailable;
        }

        protected abstract void RenameEntry(string from, string to);
        protected abstract void DeleteEntry(FTPFile entry);
        protected abstract void CreateEntryFolder(string name);

        /// <summary> Runs a change of the files, then shows the result. </summary>
        protected abstract void RunOperation(string title, Action operation);

        #endregion

        #region Listing

        /// <summary> Lists the folder again (deferred while a transfer runs: its end refreshes). </summary>
        protected void RefreshList()
        {
            if ((_connection != null) && _connection.IsTransferring)
            {
                return;
            }
            DirectoryTextBox.Text = CurrentPath ?? "";
            _listView.BeginUpdate();
            _listView.Items.Clear();
            try
            {
                if (IsAvailable)
                {
                    if (HasParent)
                    {
                        AddItem(new FTPFile(PARENT_FOLDER, true, 0, DateTime.MinValue));
                    }
                    foreach (FTPFile entry in ReadEntries().OrderBy(f => !f.IsDirectory).ThenBy(f => f.Name, StringComparer.OrdinalIgnoreCase))
                    {
                        AddItem(entry);
                    }
                }
            }
            catch (Exception ex)
            {
                _listView.Items.Add(new ListViewItem("(" + ex.Message + ")") { ForeColor = SystemColors.GrayText });
            }
            finally
            {
                _listView.EndUpdate();
            }
        }

        private void AddItem(FTPFile entry)
        {
            string size = entry.IsDirectory ? ((entry.Name == PARENT_FOLDER) ? "" : "<DIR>") : FormsHelper.FormatSize(entry.Size);
            string date = (entry.LastModified == DateTime.MinValue) ? "" : entry.LastModified.ToString("yyyy-MM-dd HH:mm");
            _listView.Items.Add(new ListViewItem(new[] { entry.Name, size, date }) { Tag = entry });
        }

        private List<FTPFile> SelectedEntries()
        {
            return _listView.SelectedItems.Cast<ListViewItem>()
                .Select(i => i.Tag as FTPFile)
                .Where(f => (f != null) && (f.Name != PARENT_FOLDER))
                .ToList();
        }

        #endregion

        #region Actions

        private bool CanTransfer
        {
            get { return (_connection != null) && _connection.IsConnected && !_connection.IsTransferring; }
        }

        private void EnableMenuItems()
        {
            int selected = SelectedEntries().Count;
            bool canChange = IsAvailable && ((_connection == null) || !_connection.IsTransferring);
            MenuItemUpload.Enabled = MenuItemDownload.Enabled = CanTransfer && (selected > 0);
            MenuItemRename.Enabled = canChange && (selected == 1);
            MenuItemDelete.Enabled = canChange && (selected > 0);
            MenuItemCreateDirectory.Enabled = canChange;
        }

        private void OpenSelectedFolder()
        {
            FTPFile entry = (_listView.SelectedItems.Count == 1) ? _listView.SelectedItems[0].Tag as FTPFile : null;
            if ((entry != null) && entry.IsDirectory && IsAvailable)
            {
                OpenFolder(entry.Name);
            }
        }

        /// <summary> Uploads or downloads the selected names, folders with their contents. </summary>
        private void Transfer(bool upload)
        {
            List<FTPFile> entries = SelectedEntries();
            if (!CanTransfer || (entries.Count == 0))
            {
                return;
            }
            SecureFTPConnection connection = _connection;
            string localFolder = connection.LocalDirectory;
            connection.RunInBackground(() =>
            {
                foreach (FTPFile entry in entries)
                {
                    if (upload)
                    {
                        UploadEntry(connection, localFolder, entry.Name);
                    }
                    else
                    {
                        DownloadEntry(connection, localFolder, entry);
                    }
                }
            }, null);
        }

        private static void UploadEntry(SecureFTPConnection connection, string localFolder, string name)
        {
            string path = Path.Combine(localFolder, name);
            if (!Directory.Exists(path))
            {
                connection.UploadFile(path, name);
                return;
            }
            if (!connection.GetFileInfos().Any(f => f.IsDirectory && (f.Name == name)))
            {
                connection.CreateDirectory(name);
            }
            InRemoteFolder(connection, name, () =>
            {
                foreach (FTPFile entry in new DirectoryInfo(path).GetFileSystemInfos().Select(FTPFile.FromLocal).Where(connection.DefaultSyncRules.Includes))
                {
                    UploadEntry(connection, path, entry.Name);
                }
            });
        }

        private static void DownloadEntry(SecureFTPConnection connection, string localFolder, FTPFile entry)
        {
            string path = Path.Combine(localFolder, entry.Name);
            if (!entry.IsDirectory)
            {
                connection.DownloadFile(path, entry.Name);
                return;
            }
            Directory.CreateDirectory(path);
            InRemoteFolder(connection, entry.Name, () =>
            {
                foreach (FTPFile child in connection.GetFileInfos().Where(connection.DefaultSyncRules.Includes))
                {
                    DownloadEntry(connection, path, child);
                }
            });
        }

        /// <summary> Runs the action inside a folder of the server's current folder, then comes back. </summary>
        internal static void InRemoteFolder(SecureFTPConnection connection, string name, Action action)
        {
            connection.ChangeWorkingDirectory(name);
            try
            {
                action();
            }
            finally
            {
                if (connection.IsConnected)
                {
                    connection.ChangeWorkingDirectory(PARENT_FOLDER);
                }
            }
        }

        private void RenameSelected()
        {
            List<FTPFile> entries = SelectedEntries();
            if (entries.Count != 1)
            {
                return;
            }
            string from = entries[0].Name;
            string to = FormsHelper.AskName(FindForm(), "Rename " + from, from);
            if ((to != null) && (to != from))
            {
                RunOperation("Rename", () => RenameEntry(from, to));
            }
        }

        private void DeleteSelected()
        {
            List<FTPFile> entries = SelectedEntries();
            if (entries.Count == 0)
            {
                return;
            }
            string what = (entries.Count == 1) ? entries[0].Name : entries.Count + " items";
            if (PromptOnDelete &&
                (MessageBox.Show(FindForm(), "Delete " + what + "?", "Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes))
            {
                return;
            }
            RunOperation("Delete", () => entries.ForEach(DeleteEntry));
        }

        private void CreateFolder()
        {
            string name = FormsHelper.AskName(FindForm(), "Create folder", "New Folder");
            if (name != null)
            {
                RunOperation("Create folder", () => CreateEntryFolder(name));
            }
        }

        #endregion

        #region Event handlers

        private void DirectoryTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.KeyCode == Keys.Enter) && (DirectoryTextBox.Text.Trim().Length > 0) && CanOpenTypedFolder(DirectoryTextBox.Text.Trim()))
            {
                e.SuppressKeyPress = true;
                OpenFolder(DirectoryTextBox.Text.Trim());
            }
        }

        private void ListView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F5)
            {
                RefreshList();
            }
            else if ((e.KeyCode == Keys.Delete) && MenuItemDelete.Index >= 0)
            {
                EnableMenuItems();
                if (MenuItemDelete.Enabled)
                {
                    DeleteSelected();
                }
            }
        }

        private void Connection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == FolderPropertyName)
            {
                FormsHelper.RunOnUI(this, RefreshList);
            }
        }

        private void Connection_ConnectionChanged(object sender, FTPConnectionEventArgs e)
        {
            FormsHelper.RunOnUI(this, RefreshList);
        }

        private void Connection_BackgroundJobCompleted(object sender, EventArgs e)
        {
            FormsHelper.RunOnUI(this, RefreshList);
        }

        private void Unsubscribe(SecureFTPConnection connection)
        {
            connection.PropertyChanged -= Connection_PropertyChanged;
            connection.Connected -= Connection_ConnectionChanged;
            connection.Closed -= Connection_ConnectionChanged;
            connection.BackgroundJobCompleted -= Connection_BackgroundJobCompleted;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (_connection != null))
            {
                Unsubscribe(_connection);
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
