/*
 * Checks TechNodeMonitor against responders on loopback with no lab hardware. Each test binds a
 * UDP client or TCP listener to port 0, answers on a background task, and gives the chosen port to
 * the monitor. The two success tests assert that the node got the exact command text and that
 * GetResponse returns the node's reply. The failure test covers a closed UDP port, a refused TCP
 * connection and a UDP node that never replies. Each failure is expected as a plain Exception
 * whose message starts with the library's tag.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BelsaNex.Services;
using Xunit;

namespace BelsaNex.Tests.TechNode
{
    /// <summary>
    /// TechNodeMonitor's test commands to a responder on loopback, over UDP and TCP.
    /// </summary>
    public class TechNodeMonitorTests
    {
        /// <summary>
        /// Appends a suffix so a test can tell the reply from the command it sent, e.g. "START
        /// TEST" becomes "START TEST OK".
        /// </summary>
        static string Reply(string command)
        {
            return command + " OK";
        }

        [Fact]
        public void UdpCommandReachesTheNodeAndItsReplyComesBack()
        {
            // Port 0 lets the OS choose a free loopback port, which the test reads back from
            // LocalEndPoint for the monitor.
            using (var node = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                Task<string> received = Task.Run(() =>
                {
                    IPEndPoint from = null;
                    // Receive blocks until one datagram arrives and fills from with the sender's
                    // endpoint, so the reply goes back to the monitor's own socket.
                    string command = Encoding.ASCII.GetString(node.Receive(ref from));
                    byte[] reply = Encoding.ASCII.GetBytes(Reply(command));
                    node.Send(reply, reply.Length, from);
                    return command;
                });
                var monitor = new TechNodeMonitor(TechNodeMonitor.enNetInterface.UDP, "127.0.0.1", ((IPEndPoint)node.Client.LocalEndPoint).Port);

                // Commands is indexed by the enum's integer value; the assert below pins
                // START_TEST to the text "START TEST".
                monitor.SendCommand(monitor.Commands[(int)TechNodeMonitor.enCommands.START_TEST]);

                // Result blocks until the node task has received and replied, so a hang on the
                // node side shows up here.
                Assert.Equal("START TEST", received.Result);
                Assert.Equal("START TEST OK", monitor.GetResponse());
            }
        }

        [Fact]
        public void TcpCommandReachesTheNodeAndItsReplyComesBack()
        {
            var node = new TcpListener(IPAddress.Loopback, 0);
            // The listener must be started before the monitor is built, because the TCP monitor
            // connects in its constructor, as the refused-connection case below shows.
            node.Start();
            try
            {
                Task<string> received = Task.Run(() =>
                {
                    using (TcpClient client = node.AcceptTcpClient())
                    {
                        byte[] buffer = new byte[1024];
                        NetworkStream stream = client.GetStream();
                        // One Read takes whatever bytes have arrived, so this relies on the short
                        // command arriving in one segment; Read's return value bounds the decoded
                        // text.
                        string command = Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                        byte[] reply = Encoding.ASCII.GetBytes(Reply(command));
                        stream.Write(reply, 0, reply.Length);
                        return command;
                    }
                });
                var monitor = new TechNodeMonitor(TechNodeMonitor.enNetInterface.TCP, "127.0.0.1", ((IPEndPoint)node.LocalEndpoint).Port);

                monitor.SendCommand(monitor.Commands[(int)TechNodeMonitor.enCommands.HOLD_MODE]);

                Assert.Equal("HOLD SOFTWARE", received.Result);
                Assert.Equal("HOLD SOFTWARE OK", monitor.GetResponse());
            }
            finally
            {
                // Stopping in finally frees the port even when an assert fails.
                node.Stop();
            }
        }

        /// <summary>
        /// Returns a loopback port that had a listener a moment ago and now has none, so sends and
        /// connects to it get no answer.
        /// </summary>
        static int ClosedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void NodeThatDoesNotAnswerFailsTheSend()
        {
            // Building the UDP monitor succeeds even for a closed port; the failure only appears
            // on SendCommand.
            var udp = new TechNodeMonitor(TechNodeMonitor.enNetInterface.UDP, "127.0.0.1", ClosedPort());
            var udpError = Assert.Throws<Exception>(() => udp.SendCommand("END TEST"));
            Assert.StartsWith("<UdpLib.SendCommand>", udpError.Message);

            // For TCP the failure comes from the constructor itself, tagged with its Connect step.
            var tcpError = Assert.Throws<Exception>(() => new TechNodeMonitor(TechNodeMonitor.enNetInterface.TCP, "127.0.0.1", ClosedPort()));
            Assert.StartsWith("<TcpLib.Connect>", tcpError.Message);

            // A node that takes the command and never replies.
            using (var node = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var silent = new TechNodeMonitor(TechNodeMonitor.enNetInterface.UDP, "127.0.0.1", ((IPEndPoint)node.Client.LocalEndPoint).Port);
                Task send = Task.Run(() => silent.SendCommand("END TEST"));
                // The send runs on a task with a 20-second limit: it must finish first by failing
                // on its own, and InnerException unwraps the AggregateException the faulted task
                // holds.
                Assert.Same(send, Task.WhenAny(send, Task.Delay(20000)).Result);
                Assert.StartsWith("<UdpLib.SendCommand>", send.Exception.InnerException.Message);
            }
        }
    }
}
