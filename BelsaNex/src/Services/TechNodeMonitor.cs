/*
 * Wraps a TCP or UDP connection to a node behind the command interface. The constructor picks the
 * transport and connects it, and then SendCommand and GetResponse pass straight through to it. A
 * reply can therefore be read only after its command has been sent. The class also exposes the
 * node's command texts and its own severity-prefixed message events.
 */
using BelsaNex;
using NetLib;

namespace BelsaNex.Services
{
    public class TechNodeMonitor : INetCommander, IMonitoring
    {
        #region Enums...
        public enum enNetInterface
        {
            TCP,
            UDP
        }
        public enum enCommands
        {
            START_TEST,
            END_TEST,
            HOLD_MODE,
            RESET_SOFTWARE,
            SERIAL_THRESTATED,
            SERIAL_LOW,
            SERIAL_HIGH
        }
        #endregion

        NetLib.NetLib netLib;
        #region Events...
        public event dlgMessage OnError;
        public event dlgMessage OnWarning;
        public event dlgMessage OnInfo;

        private void FireError(string message) {
            if (OnError != null)
                OnError("ERROR: [Monitoring]->" + message, this);
        }
        private void FireWarning(string message) {
            if (OnWarning != null)
                OnWarning("WARNING: [Monitoring]->" + message, this);
        }
        private void FireInfo(string message) {
            if (OnInfo != null)
                OnInfo("INFO: [Monitoring]->" + message, this);
        }
        #endregion
        #region Properties and field...
        /// <summary>
        /// Seven command texts in the same order as the seven enCommands members. For example,
        /// HOLD_MODE at index 2 lines up with "HOLD SOFTWARE".
        /// </summary>
        string[] commands = { "START TEST", "END TEST", "HOLD SOFTWARE", "RESET SOFTWARE", "SERIAL THRESTATED", "SERIAL LOW", "SERIAL HIGH" };
        public string[] Commands
        {
            get { return commands; }
        }
        #endregion
        /// <summary>
        /// Builds the NetLib for the interface type (TcpLib or UdpLib) and connects it, so
        /// commands can be sent at once.
        /// </summary>
        public TechNodeMonitor(enNetInterface interfaceType, string ipAddres, int port) {
            // Any value other than TCP selects UdpLib. An exception from Connect leaves the
            // constructor, so no monitor is returned.
            if (interfaceType == enNetInterface.TCP)
                netLib = new TcpLib(ipAddres, port);
            else
                netLib = new UdpLib(ipAddres, port);
            netLib.Connect();
        }
        #region INetCommander interface implementation...
        public void SendCommand(string command) {
            netLib.SendCommand(command);
        }
        /// <summary>
        /// The node's reply to the last command sent.
        /// </summary>
        public string GetResponse() {
            return netLib.GetResponse();
        }
        #endregion
    }
}
