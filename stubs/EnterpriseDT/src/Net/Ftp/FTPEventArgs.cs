// Stand-in for the event arguments and handler delegates of EnterpriseDT.Net.Ftp (edtFTPnet/PRO),
// written from BelsaNex's callers.
using System;

namespace EnterpriseDT.Net.Ftp
{
    public delegate void FTPConnectionEventHandler(object sender, FTPConnectionEventArgs e);
    public delegate void FTPErrorEventHandler(object sender, FTPErrorEventArgs e);
    public delegate void FTPLogInEventHandler(object sender, FTPLogInEventArgs e);
    public delegate void FTPFileTransferEventHandler(object sender, FTPFileTransferEventArgs e);

    /// <summary> Raised when a connection has been opened or closed. </summary>
    public class FTPConnectionEventArgs : EventArgs
    {
        public FTPConnectionEventArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }

        /// <summary> Whether the connection is open after the change. </summary>
        public bool IsConnected { get; private set; }
    }

    /// <summary> Raised when an operation of the connection failed. </summary>
    public class FTPErrorEventArgs : EventArgs
    {
        public FTPErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        /// <summary> What went wrong. </summary>
        public Exception Exception { get; private set; }
    }

    /// <summary> Raised after the server accepted or refused the login. </summary>
    public class FTPLogInEventArgs : EventArgs
    {
        public FTPLogInEventArgs(bool hasLoggedIn)
        {
            HasLoggedIn = hasLoggedIn;
        }

        /// <summary> True when the server accepted the user name and password. </summary>
        public bool HasLoggedIn { get; private set; }
    }

    /// <summary> Raised before a file is transferred; setting <see cref="Cancel"/> skips that file. </summary>
    public class FTPFileTransferEventArgs : EventArgs
    {
        public FTPFileTransferEventArgs(string localPath, string remoteDirectory, string remoteFile)
        {
            LocalPath = localPath;
            RemoteDirectory = remoteDirectory;
            RemoteFile = remoteFile;
        }

        /// <summary> Set to true to stop this transfer before it starts. </summary>
        public bool Cancel { get; set; }

        /// <summary> Full path of the local file. </summary>
        public string LocalPath { get; private set; }

        /// <summary> Name of the local file, without its folder. </summary>
        public string LocalFile
        {
            get { return System.IO.Path.GetFileName(LocalPath); }
        }

        /// <summary> The server's folder, as the server names it (its PWD reply, or the SFTP path). </summary>
        public string RemoteDirectory { get; private set; }

        /// <summary> Name of the file on the server, relative to <see cref="RemoteDirectory"/>. </summary>
        public string RemoteFile { get; private set; }
    }
}
