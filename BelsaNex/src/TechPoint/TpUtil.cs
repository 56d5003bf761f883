using System.Net;
using System.Net.Sockets;

namespace BelsaNex.TechPoint
{
    public static class TpUtil
    {
        /// <summary>
        /// Sends the bytes to every host of the local network (255.255.255.255) on the given
        /// port.
        /// </summary>
        public static void UdpSendBroadcast(int port, byte[] bytes)
        {
            using (UdpClient udpClient = new UdpClient())
            {
                udpClient.EnableBroadcast = true;
                udpClient.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Broadcast, port));
            }
        }
    }
}
