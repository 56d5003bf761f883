// Part of the stand-in for EnterpriseDT.Net.Ftp.SecureFTPConnection (edtFTPnet/PRO): the protocol
// layer the connection drives, one implementation per library (FluentFTP, SSH.NET).
using System;
using System.Collections.Generic;
using System.IO;

namespace EnterpriseDT.Net.Ftp
{
    /// <summary>
    /// One open session with a server. Names are relative to the working directory; the connection
    /// serialises every call.
    /// </summary>
    internal interface IFTPSession : IDisposable
    {
        bool IsConnected { get; }

        /// <summary> Opens the session and logs in; throws when either fails. </summary>
        void Connect();
        void Close();

        string GetWorkingDirectory();
        void ChangeDirectory(string path);
        List<FTPFile> List();

        Stream OpenWrite(string remoteFile);
        Stream OpenRead(string remoteFile, out long length);

        /// <summary> Called after the stream of a transfer is closed, completed or not. </summary>
        void EndTransfer(bool completed);

        void Rename(string from, string to);
        void DeleteFile(string name);
        void DeleteDirectory(string name);
        void CreateDirectory(string name);
    }
}
