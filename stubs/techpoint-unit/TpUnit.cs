// Lab stand-in for a TechPoint unit: the UDP side that answers the BelsaNex program.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using BelsaNex.TechPoint;
using MitaRel.Common.Helpers;

namespace BelsaNex.Stubs.TechPointUnit
{
    /// <summary>
    /// Plays one TechPoint unit. A plain InitialBroadcast gets a plain InitialBroadcastResponse
    /// carrying a fresh AES key for that client (clients are told apart by address); the
    /// client's encrypted Restart (a SimpleMessage) and ChangeIpConfig then get
    /// an encrypted TpMsgReply to their MessageID. After an accepted Restart the unit answers
    /// nothing for the configured silence. Everything else is logged and ignored.
    /// </summary>
    public class TpUnit : IDisposable
    {
        private const int POLL_MICROSECONDS = 250 * 1000;

        private readonly TpUnitSettings _settings;
        private readonly UdpClient _listener;
        private readonly UdpClient _sender;
        private readonly Dictionary<IPAddress, TpAesEncryption_CBC> _clientKeys = new Dictionary<IPAddress, TpAesEncryption_CBC>();
        private DateTime? _silentUntilUtc;
        private volatile bool _stop;

        #region Construction
        public TpUnit(TpUnitSettings settings)
        {
            _settings = settings;

            // Mono sets SO_REUSEADDR on every socket; without it a second unit in the same
            // namespace fails to start instead of answering every broadcast twice.
            _listener = new UdpClient(AddressFamily.InterNetwork);
            _listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
            _listener.EnableBroadcast = true;
            _listener.Client.Bind(new IPEndPoint(IPAddress.Any, settings.Port));

            // Replies leave from their own socket bound to the unit's address, so their source
            // is that address even where the host has several.
            _sender = new UdpClient(new IPEndPoint(TpUnitSettings.ParseIPv4(settings.Address), 0));
        }

        public void Dispose()
        {
            _listener.Close();
            _sender.Close();
        }
        #endregion Construction

        #region Receive loop
        /// <summary>
        /// Serves datagrams until Stop is called.
        /// </summary>
        public void Run()
        {
            Program.Log("{0} ({1}, {2} {3}) listening on UDP {4}", _settings.Name, _settings.Product,
                _settings.Vendor, _settings.Version, _settings.Port);
            Program.Log("Reports {0}", DescribeIPv4());

            while (!_stop)
            {
                bool readable = _listener.Client.Poll(POLL_MICROSECONDS, SelectMode.SelectRead);
                CheckSilenceEnded();
                if (!readable)
                    continue;

                IPEndPoint remote = null;
                byte[] datagram;
                try
                {
                    datagram = _listener.Receive(ref remote);
                }
                catch (SocketException ex)
                {
                    Program.Log("Receive failed: {0}", ex.Message);
                    continue;
                }
                OnDatagram(datagram, remote);
            }
        }

        public void Stop()
        {
            _stop = true;
        }

        private void OnDatagram(byte[] datagram, IPEndPoint remote)
        {
            if (_silentUntilUtc != null)
            {
                Program.Log("{0}: ignored, restarting", remote.Address);
                return;
            }

            try
            {
                if (TaPacket_DeserializerHeaderInfo.IsPacketEncrypted(datagram))
                    OnEncryptedPacket(datagram, remote);
                else
                    OnPlainPacket(datagram, remote);
            }
            catch (Exception ex)
            {
                Program.Log("{0}: packet ignored ({1} bytes): {2}", remote.Address, datagram.Length, DescribeException(ex));
            }
        }

        private void CheckSilenceEnded()
        {
            if (_silentUntilUtc != null && DateTime.UtcNow >= _silentUntilUtc.Value)
            {
                _silentUntilUtc = null;
                Program.Log("Restart done, answering again");
            }
        }
        #endregion Receive loop

        #region Messages
        /// <summary>
        /// Answers an InitialBroadcast: a new AES key, RSA-OAEP encrypted with the client's public
        /// key, replaces any key that client had.
        /// </summary>
        private void OnPlainPacket(byte[] datagram, IPEndPoint remote)
        {
            TpMsg msg = TpMsg.Deserialize(TpPacket.Deserialize(datagram, null, false));
            var broadcast = msg as TpMsg_InitialBroadcast;
            if (broadcast == null)
            {
                Program.Log("{0}: plain {1} ignored", remote.Address, msg.GetType().Name);
                return;
            }

            byte[] aesKey;
            using (Aes aes = Aes.Create())
            {
                aes.KeySize = 256;
                aes.GenerateKey();
                aesKey = aes.Key;
            }

            string encryptedKey;
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.PersistKeyInCsp = false;
                rsa.ImportParameters(TpRsaPublicKeyReader.FromPem(broadcast.PublicKey));
                encryptedKey = Convert.ToBase64String(rsa.Encrypt(aesKey, true));
            }

            var response = new TpMsg_InitialBroadcastResponse
            {
                EncryptionKey = encryptedKey,
                Name = _settings.Name,
                Product = _settings.Product,
                Vendor = _settings.Vendor,
                Version = _settings.Version,
                IPv4 = new IPV4
                {
                    Address = _settings.Address,
                    Netmask = _settings.Netmask,
                    Gateway = _settings.Gateway,
                    Mac = _settings.Mac,
                    IsDhcp = _settings.IsDhcp
                }
            };
            Send(TpPacket.Serialize(response.Serialize_Bytes, null), remote);
            _clientKeys[remote.Address] = new TpAesEncryption_CBC(TsByteHelpers.ByteArrayToHexString(aesKey));
            Program.Log("{0}: InitialBroadcast -> InitialBroadcastResponse, new key", remote.Address);
        }

        private void OnEncryptedPacket(byte[] datagram, IPEndPoint remote)
        {
            TpAesEncryption_CBC key;
            if (!_clientKeys.TryGetValue(remote.Address, out key))
            {
                Program.Log("{0}: encrypted packet ignored, no key for this client (no InitialBroadcast yet)", remote.Address);
                return;
            }

            TpMsg msg = TpMsg.Deserialize(TpPacket.Deserialize(datagram, key, true));
            bool restart = false;
            TpMsgReply reply;
            string request;
            if (msg is TpMsg_SimpleMessage)
            {
                var simple = (TpMsg_SimpleMessage)msg;
                request = simple.Message.ToString();
                reply = OnSimpleMessage(simple, remote, out restart);
            }
            else if (msg is TpMsg_ChangeIpConfig)
            {
                request = "ChangeIpConfig";
                reply = OnChangeIpConfig((TpMsg_ChangeIpConfig)msg);
            }
            else
            {
                Program.Log("{0}: encrypted {1} ignored", remote.Address, msg.GetType().Name);
                return;
            }

            if (reply == null)
                return;
            reply.MacAddress = _settings.Mac;
            Send(TpPacket.Serialize(reply.Serialize_Bytes, key), remote);
            Program.Log("{0}: {1} -> {2}{3}", remote.Address, request, reply.Reply,
                string.IsNullOrEmpty(reply.Details) ? "" : " (" + reply.Details + ")");

            if (restart)
            {
                _silentUntilUtc = DateTime.UtcNow.AddSeconds(_settings.RestartSilenceSeconds);
                Program.Log("Restarting: silent for {0} s", _settings.RestartSilenceSeconds);
            }
        }

        private TpMsgReply OnSimpleMessage(TpMsg_SimpleMessage msg, IPEndPoint remote, out bool restart)
        {
            restart = false;
            switch (msg.Message)
            {
                case TpMsg_SimpleMessageEnum.Restart:
                    if (msg.Password != _settings.Password)
                        return new TpMsgReply(msg, TaLanlatoMsgReplyStatusCodes.Error, "Wrong password, restart refused");
                    restart = true;
                    return new TpMsgReply(msg, TaLanlatoMsgReplyStatusCodes.OK, "Restarting");

                default:
                    Program.Log("{0}: peer reports {1}: {2}", remote.Address, msg.Message, msg.Value);
                    return null;
            }
        }

        /// <summary>
        /// Takes the new IPv4 settings after checking password and MAC (case-insensitive); with
        /// DHCP on, the unit keeps reporting its current address, mask and gateway.
        /// </summary>
        private TpMsgReply OnChangeIpConfig(TpMsg_ChangeIpConfig msg)
        {
            if (msg.Password != _settings.Password)
                return new TpMsgReply(msg, TaLanlatoMsgReplyStatusCodes.Error, "Wrong password, IP configuration not changed");

            string mac = (msg.MAC ?? "").Trim();
            if (!string.Equals(mac, _settings.Mac, StringComparison.OrdinalIgnoreCase))
                return new TpMsgReply(msg, TaLanlatoMsgReplyStatusCodes.Error,
                    string.Format("Wrong MAC address '{0}', this unit is {1}; IP configuration not changed", mac, _settings.Mac));

            IPV4 ip = msg.IPv4;
            if (!ip.IsDhcp)
            {
                try
                {
                    TpUnitSettings.ParseIPv4(ip.Address);
                    TpUnitSettings.ParseIPv4(ip.Netmask);
                    if (!string.IsNullOrEmpty(ip.Gateway))
                        TpUnitSettings.ParseIPv4(ip.Gateway);
                }
                catch (FormatException ex)
                {
                    return new TpMsgReply(msg, TaLanlatoMsgReplyStatusCodes.Error, "Invalid IPv4 settings: " + ex.Message);
                }
                _settings.Address = ip.Address;
                _settings.Netmask = ip.Netmask;
                _settings.Gateway = ip.Gateway ?? "";
            }
            _settings.IsDhcp = ip.IsDhcp;

            Program.Log("Now reports {0}", DescribeIPv4());
            return new TpMsgReply(msg, TaLanlatoMsgReplyStatusCodes.OK, "IP configuration changed");
        }
        #endregion Messages

        #region Helpers
        /// <summary>
        /// Replies go to the sender's address on the unit's port (the program listens there,
        /// not on the port it sent from).
        /// </summary>
        private void Send(byte[] packet, IPEndPoint remote)
        {
            _sender.Send(packet, packet.Length, new IPEndPoint(remote.Address, _settings.Port));
        }

        private string DescribeIPv4()
        {
            return string.Format("{0} mask {1} gateway {2} MAC {3} DHCP {4}", _settings.Address, _settings.Netmask,
                _settings.Gateway.Length == 0 ? "-" : _settings.Gateway, _settings.Mac, _settings.IsDhcp ? "on" : "off");
        }

        private static string DescribeException(Exception ex)
        {
            string text = ex.Message;
            for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                text += ": " + inner.Message;
            return text;
        }
        #endregion Helpers
    }
}
