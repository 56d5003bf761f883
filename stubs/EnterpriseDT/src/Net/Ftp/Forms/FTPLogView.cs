// Stand-in for EnterpriseDT.Net.Ftp.Forms.FTPLogView (edtFTPnet/PRO), written from BelsaNex's callers.
using System;
using EnterpriseDT.Util.Debug;

namespace EnterpriseDT.Net.Ftp.Forms
{
    /// <summary> The connection's log lines of <see cref="LogLevel"/> and more severe ones. </summary>
    public class FTPLogView : FTPMessageView
    {
        public FTPLogView()
        {
            LogLevel = LogLevel.Info;
        }

        /// <summary> Least severe level shown; Off shows nothing. </summary>
        public LogLevel LogLevel { get; set; }

        protected override void Subscribe(SecureFTPConnection connection)
        {
            connection.LogWritten += Connection_LogWritten;
        }

        protected override void Unsubscribe(SecureFTPConnection connection)
        {
            connection.LogWritten -= Connection_LogWritten;
        }

        private void Connection_LogWritten(LogLevel level, string message)
        {
            if ((LogLevel != LogLevel.Off) && (level != LogLevel.Off) && (level <= LogLevel))
            {
                AddLine(string.Format("{0:HH:mm:ss} {1,-7} {2}", DateTime.Now, level, message.Replace('\n', ' ').Replace("\r", "")));
            }
        }
    }
}
