/*
 * Finds devices on the local network by UDP broadcast and keeps them in a shared list.
 * SearchDevices clears the list and both filters and records the host's own addresses. It then
 * makes a new 2048-bit RSA key pair and calls Listen with a callback that broadcasts the public
 * key once the socket is bound. Listen reads datagrams until its deadline, drops packets from the
 * host's addresses and any whose SHA-1 hash was already seen, makes one device per new sender
 * address and hands each packet to that device. RsaDecrypt uses the private key kept from the last
 * search, and every member that touches shared state locks _devices.
 */
using Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BelsaNex.TechPoint;
using BelsaNex.ViewModels;
using System.Diagnostics;
using System.Security.Cryptography;
using MitaRel.Common.Helpers;

namespace BelsaNex.Services
{
    public class TechPointDeviceService : TechDeviceService, ITechPointDeviceService, ITechDeviceService
    {
        /// <summary>
        /// Used both as the local port bound in Listen and as the destination port of Broadcast, so
        /// replies and broadcasts share one port.
        /// </summary>
        public const int BROADCAST_PORT = 7020;
        public static readonly TimeSpan MAX_TIME_TO_WAIT_FOR_RESPONSE = TimeSpan.FromSeconds(6.0);

        /// <summary>
        /// CSP blob of the private key from the latest SearchDevices, base64-encoded; it is null
        /// until a search has run.
        /// </summary>
        string _rsaPrivateKeyBase64;

        List<TechPointDevice> _devices = new List<TechPointDevice>();
        /// <summary>
        /// Base64 SHA-1 hashes of every packet sent or received in the current search, so repeated
        /// or echoed datagrams are handled only once.
        /// </summary>
        List<string> _filteredPacketHashes = new List<string>();
        public List<IPAddress> _filteredIPs = new List<IPAddress>();
        
        bool _isListening;

        public TechPointDeviceService(IUnityContainer container)
            : base(container)
        {
        }

        public override TechDevice GetDeviceAt(int index)
        {
            lock (_devices)
            {
                // An index past the end gives null instead of throwing.
                if (index < _devices.Count)
                    return _devices[index];
            }

            return null;
        }

        public override TechDevice GetDeviceById(string id)
        {
            lock (_devices)
            {
                // SingleOrDefault throws if two devices share an ID, so IDs must be unique in the
                // list.
                return _devices.SingleOrDefault(a => a.ID == id);
            }
        }

        public override int SearchDevices()
        {
            // The lock is held for the whole search, so other threads calling GetDeviceAt or
            // GetDeviceById wait up to MAX_TIME_TO_WAIT_FOR_RESPONSE.
            lock (_devices)
            {
                try
                {
                    _devices.Clear();

                    _filteredPacketHashes.Clear();
                    _filteredIPs.Clear();

                    // The host's own addresses go into the filter so that its broadcast, if
                    // received back, is not taken for a device.
                    IPAddress [] myIp = Dns.GetHostAddresses(Dns.GetHostName());
                    foreach (IPAddress address in myIp)
                    {
                        _filteredIPs.Add(address);
                    }

                    string rsaPublicKeyPEMBase64 = null;
                    using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
                    {
                        try
                        {
                            rsaPublicKeyPEMBase64 = TpEncryptionUtil.RSAExportPublicKeyToPEM(rsa);

                            // The private half is kept for RsaDecrypt and replaced on each search,
                            // so replies encrypted with an older public key can no longer be
                            // decrypted.
                            _rsaPrivateKeyBase64 = Convert.ToBase64String(rsa.ExportCspBlob(true));
                        }
                        finally
                        {
                            // Keeps the generated key from being stored in the key container when
                            // the provider is disposed.
                            rsa.PersistKeyInCsp = false;
                        }
                    }

                    // The lock is reentrant, so Listen and the Broadcast call in this callback can
                    // take it again on the same thread.
                    if(!Listen(MAX_TIME_TO_WAIT_FOR_RESPONSE, null, () => 
                    {
                        TpMsg_InitialBroadcast broadcast = new TpMsg_InitialBroadcast 
                        {
                             PublicKey = rsaPublicKeyPEMBase64,
                        };
                        
                        FireEvent(EventSeverityLevel.Info, "Sending UDP broadcast");
                        byte [] bytes = TpPacket.Serialize(broadcast.Serialize_Bytes, null);
                        Broadcast(bytes);
                    }))
                    {
                        throw new Exception("Could not start UDP server - already listening?");
                    }

                    // A sender that never sent a whole broadcast response (whose MAC gives the ID) is no unit.
                    _devices.RemoveAll(a => a.ID == null);
                    FireEvent(EventSeverityLevel.Info, string.Format("Found {0} TechPoint(s)", _devices.Count));
                }
                catch (Exception ex)
                {
                    FireEvent(EventSeverityLevel.Error, "Failed to initiate UDP listening:" + ex.ToString());
                }
            }

            // After a failure this is whatever the list held when the exception was thrown.
            return _devices.Count;
        }

        public void Broadcast(byte [] bytes)
        {
            lock (_devices)
            {
                // Recording the hash of the outgoing packet makes Listen skip it if the broadcast
                // loops back.
                string hash = ComputeHash(bytes);
                if(!_filteredPacketHashes.Contains(hash))
                {
                    _filteredPacketHashes.Add(hash);
                }

               TpUtil.UdpSendBroadcast(BROADCAST_PORT, bytes);
            }
        }

        /// <summary>
        /// Listens for UDP broadcasts
        /// </summary>
        /// <returns>False if already listening for UDP broadcasts</returns>
        public bool Listen(TimeSpan maxTimeToWait, TechPointDevice stopListeningWhenFirstResponseIsReceivedOnDev, Action execAfterStartListening)
        {
            lock(_devices)
            {
                // Other threads block on the lock, so this is true only when Listen is entered
                // again on the same thread during a run.
                if (_isListening)
                    return false;

                try
                {
                    _isListening = true;

                    using (UdpClient udpClient = new UdpClient(BROADCAST_PORT))
                    {
                        // A 5 MB buffer lets bursts of replies from many units queue while one
                        // packet is being handled.
                        udpClient.Client.ReceiveBufferSize = 5 * 1024 * 1024;
                        FireEvent(EventSeverityLevel.Info, "Started listening for TechPoint UDP broadcasts");

                        udpClient.EnableBroadcast = true;

                        Stopwatch sw = Stopwatch.StartNew();
                        bool execed = false;
                        // The remaining time is recomputed each pass. With maxTimeToWait at 6 s
                        // and 4.5 s elapsed, the next wait is 1.5 s, and the loop ends once 6 s
                        // have passed.
                        for (TimeSpan timeLeftToWait = maxTimeToWait; timeLeftToWait.TotalMilliseconds > 0; timeLeftToWait = maxTimeToWait - sw.Elapsed)
                        {
                            IAsyncResult asyncResponse = udpClient.BeginReceive(null, null);
                            // The callback runs only once, after the socket is bound and a receive
                            // is pending, so replies to its broadcast reach this socket.
                            if(!execed)
                            {
                                execAfterStartListening();
                                execed = true;
                            }

                            asyncResponse.AsyncWaitHandle.WaitOne(timeLeftToWait);
                            // On a timeout nothing is read and the loop condition decides whether
                            // to wait again.
                            if (asyncResponse.IsCompleted)
                            {
                                IPEndPoint remoteEndPoint = null;
                                byte[] bytes = udpClient.EndReceive(asyncResponse, ref remoteEndPoint);
                                if (bytes != null && bytes.Count() != 0 && !_filteredIPs.Contains(remoteEndPoint.Address))
                                {
                                    try
                                    {
                                        string hash = ComputeHash(bytes);
                                        if (_filteredPacketHashes.Contains(hash))
                                        {
                                            // A packet identical to one already seen is ignored,
                                            // even if it comes from a different address.
                                            continue;
                                        }
                                        else
                                        {
                                            _filteredPacketHashes.Add(hash);
                                        }

                                        // Devices are matched by sender address, so every later
                                        // packet from that address goes to the same object.
                                        TechPointDevice dev = _devices.SingleOrDefault(a => a.RemoteIp.Equals(remoteEndPoint.Address));
                                        if (dev == null)
                                        {
                                            // Only a plain packet may create a device, so an
                                            // encrypted packet from an unknown address is reported
                                            // and dropped.
                                            if (TaPacket_DeserializerHeaderInfo.IsPacketEncrypted(bytes))
                                            {
                                                FireEvent(EventSeverityLevel.Warning, "Received unexpected encrypted packet from " + remoteEndPoint.Address);
                                                continue;
                                            }
                                            else
                                            {
                                                _devices.Add(dev = new TechPointDevice(this, remoteEndPoint.Address));
                                            }
                                        }
                                        dev.OnReceive(bytes);

                                        // Lets a caller stop listening as soon as one chosen
                                        // device answers, instead of waiting out the full time.
                                        if (stopListeningWhenFirstResponseIsReceivedOnDev != null && dev == stopListeningWhenFirstResponseIsReceivedOnDev)
                                            break;
                                    }
                                    catch (Exception ex)
                                    {
                                        // A packet that can't be read is reported and skipped, so the units' replies are
                                        // still received.
                                        FireEvent(EventSeverityLevel.Warning, "Error from " + remoteEndPoint.Address + ": " +
                                            TsExceptionHelpers.GetExceptionMessages(ex));
                                    }
                                }
                            }
                        }   
                    }
                }
                catch (Exception ex)
                {
                    FireEvent(EventSeverityLevel.Error, "UDP server error:" + ex.ToString());
                }
                finally
                {
                    _isListening = false;

                    FireEvent(EventSeverityLevel.Info, "Stopped listening for TechPoint UDP broadcasts");
                }

                // True means the listen ran. Errors inside it are reported through FireEvent and
                // not returned.
                return true;
            }
        }

        private string ComputeHash(byte [] bytes)
        {
            // Duplicate detection needs only an exact byte match, and equal packets give equal
            // hashes.
            using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
            {
                return Convert.ToBase64String(sha1.ComputeHash(bytes));
            }
        }

        public byte [] RsaDecrypt(byte [] encrypted)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
            {
                // SearchDevices must have run first, because Convert.FromBase64String throws on
                // the null key.
                rsa.ImportCspBlob(Convert.FromBase64String(_rsaPrivateKeyBase64));

                try
                {
                    // Passing true selects OAEP padding, so the sender must encrypt with OAEP
                    // under the public key from the last broadcast.
                    return rsa.Decrypt(encrypted, true);
                }
                finally
                {
                    rsa.PersistKeyInCsp = false;
                }
            }
        }
    }
}
