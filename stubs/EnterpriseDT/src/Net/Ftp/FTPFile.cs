// Stand-in for the file entries and sync rules of EnterpriseDT.Net.Ftp (edtFTPnet/PRO), written from
// BelsaNex's callers.
using System;
using System.IO;

namespace EnterpriseDT.Net.Ftp
{
    /// <summary> Decides whether a file or folder takes part in a folder transfer. </summary>
    public delegate bool FTPFileFilter(FTPFile file);

    /// <summary> A file or folder, on the server or on the local disk. </summary>
    public class FTPFile
    {
        internal FTPFile(string name, bool isDirectory, long size, DateTime lastModified)
        {
            Name = name;
            IsDirectory = isDirectory;
            Size = size;
            LastModified = lastModified;
        }

        internal static FTPFile FromLocal(FileSystemInfo info)
        {
            FileInfo file = info as FileInfo;
            return new FTPFile(info.Name, file == null, (file != null) ? file.Length : 0, info.LastWriteTime);
        }

        public string Name { get; private set; }
        public bool IsDirectory { get; private set; }

        /// <summary> Size in bytes (0 for folders). </summary>
        public long Size { get; private set; }

        /// <summary> Last change, or DateTime.MinValue when the server did not tell. </summary>
        public DateTime LastModified { get; private set; }
    }

    /// <summary> Rules applied when whole folders are transferred. </summary>
    public class FTPSyncRules
    {
        /// <summary> When set, only the files and folders it returns true for are transferred. </summary>
        public FTPFileFilter FilterCallback { get; set; }

        internal bool Includes(FTPFile file)
        {
            return (FilterCallback == null) || FilterCallback(file);
        }
    }
}
