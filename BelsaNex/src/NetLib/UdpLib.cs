/*
 * Sends an ASCII command as a single UDP datagram to the host and port given to the constructor,
 * then waits for one reply datagram and keeps it in a shared buffer. Callers must call Connect
 * before SendCommand, and SendCommand before GetResponse. The Fire methods pass tagged messages to
 * whatever handlers are attached. The test method runs its own separate round trip on a local
 * client.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Net;


namespace NetLib
{
	public class UdpLib : NetLib
	{
		public event BelsaNex.dlgMessage OnError;
		public event BelsaNex.dlgMessage OnWarning;
		public event BelsaNex.dlgMessage OnInfo;

		/// <summary>
		/// Each Fire method raises its event only when a handler is attached, adding a level prefix
		/// and class tag and passing this instance as sender.
		/// </summary>
		public override void FireError(string message)
		{
			if (OnError != null)
			{
				OnError("ERROR: [UdpLib]->" + message, this);
			}
		}
		public override void FireWarning(string message)
		{
			if (OnWarning != null)
			{
				OnWarning("WARNING: [UdpLib]->" + message, this);
			}
		}
		public override void FireInfo(string message)
		{
			if (OnInfo != null)
			{
				OnInfo("INFO: [UdpLib]->" + message, this);
			}
		}

		UdpClient server;
		IPEndPoint sender;

		/// <summary>
		/// Shared between the two calls: SendCommand leaves the reply here and GetResponse decodes
		/// it. Before any send it holds 1024 zero bytes.
		/// </summary>
		byte[] buffer = new byte[1024];
		string ipAddress = "192.168.220.3";
		int port = 7029;

		public UdpLib(string ipAddress, int port)
		{
			this.port = port;
			this.ipAddress = ipAddress;
		}

		public override void Connect()
		{
			// A UdpClient built with a host and port is connected to that remote endpoint, so Send
			// needs no address.
			server = new UdpClient(ipAddress, port);
			server.Client.ReceiveTimeout = RECEIVE_TIME_OUT;
			sender = new IPEndPoint(IPAddress.Any, 0);
		}

		public override void Close()
		{
			try
			{
				server.Close();
			}
			catch (SocketException e)
			{
				throw new Exception("<UdpLib.Close> " + e.Message);
			}
		}

		public override void SendCommand(string command)
		{
			try
			{
				buffer = Encoding.ASCII.GetBytes(command);
				server.Send(buffer, buffer.Length);
				buffer = new byte[1024];
				// Receive waits up to RECEIVE_TIME_OUT for a datagram and replaces buffer with its
				// exact bytes, which GetResponse then reads; no reply fails the send.
				buffer = server.Receive(ref sender);
			}
			catch (Exception e)
			{
				// Every failure, including a receive timeout, arrives as a plain Exception
				// carrying only the tagged message text.
				throw new Exception("<UdpLib.SendCommand> " + e.Message);
			}
		}

		public override string GetResponse()
		{
			// After a reply, the buffer length equals the datagram length, so no padding is
			// decoded.
			return Encoding.ASCII.GetString(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Uses only local variables and ignores Connect and the fields. It prints the reply's
		/// sender and text, then closes its client.
		/// </summary>
		public void test()
		{
			byte[] buffer = new byte[1024];
			string welcome;
			UdpClient server = new UdpClient("192.168.220.3", 7029);
			server.Client.ReceiveTimeout = RECEIVE_TIME_OUT;
			IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);

			string sendString = "END TEST";
			buffer = Encoding.ASCII.GetBytes(sendString);
			server.Send(buffer, buffer.Length);
			buffer = new byte[1024];
			buffer = server.Receive(ref sender);
			Console.WriteLine("Message received from {0}:", sender.ToString());
			welcome = Encoding.ASCII.GetString(buffer, 0, buffer.Length);
			Console.WriteLine(welcome);
			server.Close();
		}
	}
}
