// Stand-in for EnterpriseDT.Net.Ftp.SecureFTPServerValidationType (edtFTPnet/PRO), written from BelsaNex's callers.

namespace EnterpriseDT.Net.Ftp
{
    /// <summary> How a secure connection checks the server it reaches. </summary>
    public enum SecureFTPServerValidationType
    {
        /// <summary> Any server certificate (FTPS) or host key (SFTP) is accepted. </summary>
        None,

        /// <summary>
        /// FTPS: the certificate chain must be trusted by the system and the certificate must name
        /// <see cref="SecureFTPConnection.ServerCommonName"/> (or the server address when that is empty).
        /// SFTP: the host key must be listed for that name in ~/.ssh/known_hosts.
        /// </summary>
        Automatic,
    }
}
