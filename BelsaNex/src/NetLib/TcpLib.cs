/*
 * Talks to a node over TCP in a request-reply pattern. Connect opens the client and its stream.
 * SendCommand writes one ASCII command and does one blocking read into a shared buffer.
 * GetResponse decodes what that read stored. The buffer and the received count are the only link
 * between SendCommand and GetResponse.
 */
using System;
using System.Net.Sockets;
using System.Text;


namespace NetLib
{
    public class TcpLib : NetLib
    {
        #region Events...
        public event BelsaNex.dlgMessage OnError;
        public event BelsaNex.dlgMessage OnWarning;
        public event BelsaNex.dlgMessage OnInfo;

        /// <summary>
        /// Each Fire method prefixes the text with its severity and "[TcpLib]" and passes this
        /// object as sender. With no subscriber it does nothing.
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
        /// Connect must be called before SendCommand or Close, since both use client.
        /// </summary>
        TcpClient client;
        NetworkStream stream;
        /// <summary>
        /// A single Read fills at most these 1024 bytes. Any longer reply is cut off here, and its
        /// remaining bytes stay in the stream for the next SendCommand's read.
        /// </summary>
        byte[] buffer = new byte[1024];
        int received = 0;
        string ipAddress;
        int port;

        public TcpLib(string ipAddress, int port) {
            this.ipAddress = ipAddress;
            this.port = port;
        }
        #region INetworking interface implementaion...
        public override void Connect() {
            try {
                client = new TcpClient(ipAddress, port);
                client.ReceiveTimeout = RECEIVE_TIME_OUT;
                // Only SocketException is wrapped here. The wrapper keeps only the method name and
                // the original message text.
                stream = client.GetStream();
            }
            catch (SocketException e) {
                throw new Exception("<TcpLib.Connect> " + e.Message);
            }
        }
        public override void Close() {
            try {
                client.Close();
            }
            catch (SocketException e) {
                throw new Exception("<TcpLib.Close> " + e.Message);
            }
        }
        /// <summary>
        /// Sends the command as ASCII text and reads the reply back, which GetResponse returns.
        /// </summary>
        public override void SendCommand(string command) {
            try {
                byte[] bytes = Encoding.ASCII.GetBytes(command);
                stream.Write(bytes, 0, bytes.Length);
                // Read returns as soon as any data arrives, not when the whole reply has come. If
                // the receive timeout passes first, the exception is wrapped below and received
                // keeps the previous reply's length.
                received = stream.Read(buffer, 0, buffer.Length);
            }
            catch (Exception e) {
                throw new Exception("<TcpLib.SendCommand> " + e.Message);
            }
        }
        public override string GetResponse() {
            return Encoding.ASCII.GetString(buffer, 0, received);
        }
        #endregion
    }
}
