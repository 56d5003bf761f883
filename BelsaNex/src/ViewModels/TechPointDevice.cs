using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using BelsaNex.Services;
using BelsaNex.ViewModels;
using BelsaNex.TechPoint;

using MitaRel.Common.Helpers;

namespace BelsaNex.ViewModels
{
	/// <summary>
	/// Represents one unit found by broadcast; nothing can be sent until its first reply has set up
	/// the network fields and the AES key.
	/// </summary>
	public class TechPointDevice : TechDevice
	{
		public static readonly TimeSpan MAX_TIME_TO_WAIT_FOR_RESPONSE = TechPointDeviceService.MAX_TIME_TO_WAIT_FOR_RESPONSE;

		TechPointDeviceService _service;
		List<TpMsg> _received = new List<TpMsg>();
		public IPAddress RemoteIp { get; private set; }
		bool _initialPacketReceived = false;
		byte[] _receivedBytes;

		TpAesEncryption_CBC _encryptionService;

		public TechPointDevice(TechPointDeviceService service, IPAddress remoteIp)
		{
			_service = service;
			RemoteIp = remoteIp;
		}

		public TpMsg Send(TpMsg msgToSend)
		{
			return Send(msgToSend, MAX_TIME_TO_WAIT_FOR_RESPONSE);
		}

		public TpMsg Send(TpMsg msgToSend, TimeSpan maxTimeToWaitForResponse)
		{
			// Send needs _encryptionService, which is set only after the initial broadcast
			// response has been handled in OnReceive.
			if (!_initialPacketReceived)
				throw new Exception("Can't send packet because initial response from TechPoint is not yet received");

			//listen for the given time for the response from the device
			if (!_service.Listen(maxTimeToWaitForResponse, this,
						() =>
						{
							//send when udp listen function starts

							_service.Broadcast(TpPacket.Serialize(msgToSend.Serialize_Bytes, _encryptionService));
						}))
				throw new Exception("Could not send, Udp server busy");	//time expired

			//wait for the response packet to a particular message
			lock (this)
				foreach (TpMsg response in _received)
					if (response.ReplyToMessageID != null && 
						msgToSend.MessageID == response.ReplyToMessageID.Value)
						return response;

			// Null means the wait ended with no received message whose ReplyToMessageID equals
			// msgToSend.MessageID.
			return null;
		}

		/// <summary>
		/// Fires for each datagram received, should append all received data to build a whole message, which is what we do here
		/// </summary>
		public void OnReceive(Byte[] bytes)
		{
			// Empty or null datagrams are dropped before taking the lock, so they never touch the
			// reassembly buffer.
			if (bytes == null || bytes.Length == 0)
				return;

			// Locked on this because Send scans _received under the same lock while datagrams
			// arrive.
			lock (this)
			{
				try
				{
					//bytes received could be a portion of what we are expecting, get more bytes from the device
					_receivedBytes = TsByteHelpers.ByteArrays_Add(_receivedBytes, bytes);

					//try to extract a whole packet
					var integratedData = TpPacket.TransmissionControl_ExtractIntegratedDataFromBuffer(ref _receivedBytes);
					// The extract call takes bytes out of _receivedBytes through ref; a partial
					// packet stays buffered for the next datagram.
					if (integratedData == null)
						return;	//not enough bytes were gotten, a whole packet is not yet received, wait for more data

					//build a whole message from the integrated data
					var msgBytes = TpPacket.Deserialize(
										integratedData,
										_initialPacketReceived ? _encryptionService : null,
										_initialPacketReceived
									);

					var msgReceived = TpMsg.Deserialize(msgBytes);
					_received.Add(msgReceived);

					// The first whole message is read without a decryption service; every later
					// one is decrypted with the key taken from it.
					if (!_initialPacketReceived)
					{
						//firts field of the packet is the broadcast response, initialize network settings of this device
						var broadcastResponse = msgReceived as TpMsg_InitialBroadcastResponse;
						if (broadcastResponse == null)
							throw new Exception("Received packet is not broadcast response as expected");

						_initialPacketReceived = true;

						productName = broadcastResponse.Product;

						ipAddress = broadcastResponse.IPv4.Address;

						gatewayAddress = broadcastResponse.IPv4.Gateway;

						macAddress = broadcastResponse.IPv4.Mac;

						subnetMask = broadcastResponse.IPv4.Netmask;


						// IsDhcp true maps to Enabled and false to Disabled.
						dhcpMode = broadcastResponse.IPv4.IsDhcp ? enDHCPMode.Enabled : enDHCPMode.Disabled;

						this.name = nodeName = broadcastResponse.Name;

						nodeVersion = version = broadcastResponse.Version;

						isRunningHttps = true;

						/*
						 * decrypt the base64 encoded key
						 */
						var decryptedKey = _service.RsaDecrypt(Convert.FromBase64String(broadcastResponse.EncryptionKey));

						//key in the form of ascii hex characters
						var hexfiedDecryptedKey = TsByteHelpers.ByteArrayToHexString(decryptedKey);
							
						//object for aes encryption
						_encryptionService = new TpAesEncryption_CBC(hexfiedDecryptedKey);
					}
				}
				catch (Exception e)
				{
					// Every failure, including a first message that is not a broadcast response,
					// reaches the caller wrapped in this exception. The bytes that could not be read
					// are dropped, so the next datagram starts a new packet.
					_receivedBytes = null;
					throw new Exception("While receiving TechPoint message", e);
				}
			}
		}
	}
}
