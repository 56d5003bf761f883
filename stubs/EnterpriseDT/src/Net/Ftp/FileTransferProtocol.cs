// Stand-in for EnterpriseDT.Net.Ftp.FileTransferProtocol (edtFTPnet/PRO), written from BelsaNex's callers.

namespace EnterpriseDT.Net.Ftp
{
    /// <summary> The protocol a <see cref="SecureFTPConnection"/> speaks. </summary>
    public enum FileTransferProtocol
    {
        /// <summary> Plain FTP (port 21). </summary>
        FTP,
        /// <summary> FTP that switches to TLS with AUTH TLS after connecting (port 21). </summary>
        FTPSExplicit,
        /// <summary> FTP inside TLS from the first byte (port 990). </summary>
        FTPSImplicit,
        /// <summary> SSH file transfer protocol (port 22). </summary>
        SFTP,
    }
}
