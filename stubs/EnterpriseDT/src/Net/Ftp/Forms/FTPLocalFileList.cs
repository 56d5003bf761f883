// Stand-in for EnterpriseDT.Net.Ftp.Forms.FTPLocalFileList (edtFTPnet/PRO), written from BelsaNex's
// callers.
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
    /// The files and folders of the connection's LocalDirectory; Browse (or typing a folder) changes
    /// it, and rename, delete and new folder work on the local disk.
    /// </summary>
    public class FTPLocalFileList : FTPFileList
    {
        public FTPLocalFileList()
            : base("Local Directory:")
        {
            // A smaller font keeps the caption visible in the designer's 20 pixel high button.
            DirectoryButton = new Button { Text = "Browse", Dock = DockStyle.Right, Width = 56, Font = new Font(Font.FontFamily, 7f) };
            DirectoryButton.Click += DirectoryButton_Click;
            DirectoryPanel.Controls.Add(DirectoryButton);
            MenuItemDownload.Index = -1;
        }

        /// <summary> Opens a folder chooser for the local folder. </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Button DirectoryButton { get; private set; }

        #region FTPFileList

        protected override string CurrentPath
        {
            get { return (Connection != null) ? Connection.LocalDirectory : null; }
        }

        protected override string FolderPropertyName
        {
            get { return "LocalDirectory"; }
        }

        protected override bool HasParent
        {
            get { return Directory.GetParent(CurrentPath) != null; }
        }

        protected override bool IsAvailable
        {
            get { return (CurrentPath != null) && Directory.Exists(CurrentPath); }
        }

        protected override IEnumerable<FTPFile> ReadEntries()
        {
            return new DirectoryInfo(CurrentPath).GetFileSystemInfos().Select(FTPFile.FromLocal);
        }

        /// <summary> An existing folder can be typed whether or not the shown one exists. </summary>
        protected override bool CanOpenTypedFolder(string folder)
        {
            return (Connection != null) && (IsAvailable || Directory.Exists(folder));
        }

        protected override void OpenFolder(string folder)
        {
            string path = (folder == "..") ? Directory.GetParent(CurrentPath).FullName : Path.GetFullPath(Path.Combine(CurrentPath, folder));
            if (Directory.Exists(path))
            {
                Connection.LocalDirectory = path;
            }
        }

        protected override void RenameEntry(string from, string to)
        {
            string source = Path.Combine(CurrentPath, from);
            string target = Path.Combine(CurrentPath, to);
            if (Directory.Exists(source))
            {
                Directory.Move(source, target);
            }
            else
            {
                File.Move(source, target);
            }
        }

        protected override void DeleteEntry(FTPFile entry)
        {
            string path = Path.Combine(CurrentPath, entry.Name);
            if (entry.IsDirectory)
            {
                Directory.Delete(path, true);
            }
            else
            {
                File.Delete(path);
            }
        }

        protected override void CreateEntryFolder(string name)
        {
            Directory.CreateDirectory(Path.Combine(CurrentPath, name));
        }

        protected override void RunOperation(string title, Action operation)
        {
            try
            {
                operation();
            }
            catch (Exception ex)
            {
                MessageBox.Show(FindForm(), ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            RefreshList();
        }

        #endregion

        private void DirectoryButton_Click(object sender, EventArgs e)
        {
            if (Connection == null)
            {
                return;
            }
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = IsAvailable ? CurrentPath : "";
                if (dialog.ShowDialog(FindForm()) == DialogResult.OK)
                {
                    Connection.LocalDirectory = dialog.SelectedPath;
                }
            }
        }
    }
}
