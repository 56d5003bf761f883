/*
 * Abstract base for node network clients, combining INetworking and INetCommander: subclasses
 * supply the error, warning and info reporting hooks and the connect, close, send-command and
 * read-response members.
 */
using System.Net.Sockets;
using BelsaNex.Services;

namespace NetLib
{
    public abstract class NetLib : INetworking, INetCommander
    {
        /// <summary>
        /// How long SendCommand waits for the node's reply, in milliseconds.
        /// </summary>
        protected const int RECEIVE_TIME_OUT = 5000;

        public abstract void FireError(string error);
        public abstract void FireWarning(string warning);
        public abstract void FireInfo(string info);
        public abstract void Connect();
        public abstract void Close();
        public abstract void SendCommand(string command);
        public abstract string GetResponse();
    }
}
