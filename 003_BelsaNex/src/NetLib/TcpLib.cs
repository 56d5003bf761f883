using System;
using System.Net.Sockets;


namespace NetLib
{
    /// <summary>
    /// TCP transport for node commands; it overrides the same connect, close, send and receive
    /// members as the other NetLib transports.
    /// </summary>
    public class TcpLib : NetLib
    {
        #region Events...
        public event BelsaNex.dlgMessage OnError;
        public event BelsaNex.dlgMessage OnWarning;
        public event BelsaNex.dlgMessage OnInfo;

        /// <summary>
        /// Each message is prefixed with its level and "[TcpLib]" so a shared handler can tell the
        /// source; nothing is raised when no handler is attached.
        /// </summary>
        public override void FireError(string message) {
            if (OnError != null)
                OnError("ERROR: [TcpLib]->" + message, this);
        }
        public override void FireWarning(string message) {
            if (OnWarning != null)
                OnWarning("WARNING: [TcpLib]->" + message, this);
        }
        public override void FireInfo(string message) {
            if (OnInfo != null)
                OnInfo("INFO: [TcpLib]->" + message, this);
        }
        #endregion
        #region Properties...
        #endregion
        /// <summary>
        /// Every member below throws, so constructing this class already fails.
        /// </summary>
        public TcpLib(string ipAddress, int port) {
            throw new Exception("Method not implemented.");
        }
        #region INetworking interface implementaion...
        public override void Connect() {
            throw new Exception("Method not implemented.");
        }
        public override void Close() {
            throw new Exception("Method not implemented.");
        }
        public override void SendCommand(string command) {
            throw new Exception("Method not implemented.");
        }
        public override string GetResponse() {
            throw new Exception("Method not implemented.");
        }
        #endregion
    }
}
