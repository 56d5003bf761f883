// Stand-in for EnterpriseDT.Net.Ftp.Forms.FTPCommandView (edtFTPnet/PRO), written from BelsaNex's
// callers.

namespace EnterpriseDT.Net.Ftp.Forms
{
    /// <summary> The commands the connection sends ("> ...") and the replies it receives ("&lt; ..."). </summary>
    public class FTPCommandView : FTPMessageView
    {
        protected override void Subscribe(SecureFTPConnection connection)
        {
            connection.CommandLogged += AddLine;
        }

        protected override void Unsubscribe(SecureFTPConnection connection)
        {
            connection.CommandLogged -= AddLine;
        }
    }
}
