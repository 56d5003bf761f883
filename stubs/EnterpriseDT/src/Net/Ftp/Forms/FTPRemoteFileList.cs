// Stand-in for EnterpriseDT.Net.Ftp.Forms.FTPRemoteFileList (edtFTPnet/PRO), written from BelsaNex's
// callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace EnterpriseDT.Net.Ftp.Forms
{
    /// <summary>
    /// The server's current folder while the connection is open (empty otherwise); opening a
    /// folder changes the server's folder, and rename, delete and new folder run on the server in
    /// the background.
    /// </summary>
    public class FTPRemoteFileList : FTPFileList
    {
        public FTPRemoteFileList()
            : base("Remote Directory:")
        {
            MenuItemUpload.Index = -1;
        }

        /// <summary>
        /// The server folder shown (null when not connected). Setting it changes the server's
        /// folder, or the folder entered on the next connect; null leaves it as it is.
        /// </summary>
        [Browsable(false)]
        public string CurrentDirectory
        {
            get { return CurrentPath; }
            set
            {
                if ((value != null) && (Connection != null))
                {
                    Connection.ServerDirectory = value;
                    RefreshList();
                }
            }
        }

        #region FTPFileList

        protected override string CurrentPath
        {
            get { return IsAvailable ? Connection.ServerDirectory : null; }
        }

        /// <summary> None: folder changes come from this list's jobs and connects, which refresh it. </summary>
        protected override string FolderPropertyName
        {
            get { return null; }
        }

        protected override bool HasParent
        {
            get { return CurrentPath != "/"; }
        }

        protected override bool IsAvailable
        {
            get { return (Connection != null) && Connection.IsConnected; }
        }

        protected override IEnumerable<FTPFile> ReadEntries()
        {
            return Connection.GetFileInfos();
        }

        protected override void OpenFolder(string folder)
        {
            RunOperation("Open folder", () => Connection.ChangeWorkingDirectory(folder));
        }

        protected override void RenameEntry(string from, string to)
        {
            Connection.RenameFile(from, to);
        }

        protected override void DeleteEntry(FTPFile entry)
        {
            if (!entry.IsDirectory)
            {
                Connection.DeleteFile(entry.Name);
                return;
            }
            InRemoteFolder(Connection, entry.Name, () =>
            {
                foreach (FTPFile child in Connection.GetFileInfos().ToList())
                {
                    DeleteEntry(child);
                }
            });
            Connection.DeleteDirectory(entry.Name);
        }

        protected override void CreateEntryFolder(string name)
        {
            Connection.CreateDirectory(name);
        }

        /// <summary> Runs on the server in the background; failures reach the log and the Error event. </summary>
        protected override void RunOperation(string title, Action operation)
        {
            Connection.RunInBackground(operation, null);
        }

        #endregion
    }
}
