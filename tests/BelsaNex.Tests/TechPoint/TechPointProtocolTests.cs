/*
 * Exercises the TechPoint packet layer and message classes directly, with no network. Packets are
 * built by TpPacket.Serialize with a null second argument. They are then checked through
 * Deserialize, buffer extraction and header parsing: plaintext must be refused where encryption is
 * required, only whole packets may leave a byte stream, corrupted content must fail the CRC, and
 * bad declared sizes must be rejected. The message tests serialize each message class to bytes and
 * read it back through TpMsg.Deserialize. The last test shows that Deserialize takes the message
 * type from the first byte.
 */
using System;
using System.Linq;
using System.Text;
using BelsaNex.TechPoint;
using MitaRel.Common.Helpers;
using Xunit;

namespace BelsaNex.Tests.TechPoint
{
    /// <summary>
    /// The packet framing and message serialization both ends of the TechPoint protocol use.
    /// </summary>
    public class TechPointProtocolTests
    {
        /// <summary>
        /// Only used as the decryptor argument in the encryption-required test.
        /// </summary>
        static readonly TpAesEncryption_CBC Aes = new TpAesEncryption_CBC("00112233445566778899AABBCCDDEEFF00112233445566778899AABBCCDDEEFF");

        static byte[] Content = Encoding.UTF8.GetBytes("<Reply id=\"1\" />");

        [Fact]
        public void PlainPacketIsRefusedWhereEncryptionIsRequired()
        {
            // With no encryptor the packet is plain; the true flag passed to Deserialize below
            // then demands encryption, which this packet lacks.
            byte[] plain = TpPacket.Serialize(() => Content, null);

            Assert.Throws<TaPacketSerializationException>(() => TpPacket.Deserialize(plain, Aes, true));
        }

        [Fact]
        public void BufferYieldsWholePacketsOnly()
        {
            byte[] first = TpPacket.Serialize(() => Content, null);
            byte[] second = TpPacket.Serialize(() => Encoding.UTF8.GetBytes("second"), null);

            // All but the last byte of a packet: the extractor returns null and leaves the buffer
            // at its old length, since no packet is complete.
            byte[] buffer = first.Take(first.Length - 1).ToArray();
            Assert.Null(TpPacket.TransmissionControl_ExtractIntegratedDataFromBuffer(ref buffer));
            Assert.Equal(first.Length - 1, buffer.Length);

            // One whole packet followed by three bytes of the next one. The extractor returns
            // exactly the first packet and leaves the three bytes in buffer, which is why buffer
            // is passed by ref.
            buffer = TsByteHelpers.ByteArrays_Add(first, second.Take(3).ToArray());
            Assert.Equal(first, TpPacket.TransmissionControl_ExtractIntegratedDataFromBuffer(ref buffer));
            Assert.Equal(second.Take(3), buffer);
        }

        [Fact]
        public void CorruptedContentFailsTheCrc()
        {
            byte[] packet = TpPacket.Serialize(() => Content, null);
            // Flips the lowest bit of the first content byte, just past the header, so the header
            // stays readable and only the CRC check can fail.
            packet[TpPacket.HEADER_SIZE] ^= 0x01;

            var ex = Assert.Throws<TaPacketSerializationException>(() => new TaPacket_DeserializerHeaderInfo(packet));
            Assert.Equal("CRC mismatch", ex.Message);
        }

        [Theory]
        [InlineData(0x80000000u)]
        public void OversizedAndWrappedSizesAreRefused(uint declaredSize)
        {
            // Thirteen bytes in all. Bytes 3 to 6 are then overwritten with the declared size in
            // BitConverter's byte order. 0x80000000 is 2147483648, far more than the packet holds,
            // and it would be negative if read as a signed int.
            byte[] packet = new byte[] { (byte)'_', 0, 0, 0, 0, 0, 0, 1, 2, 3, 4, 5, 6 };
            BitConverter.GetBytes(declaredSize).CopyTo(packet, 3);

            var ex = Assert.Throws<TaPacketSerializationException>(() => new TaPacket_DeserializerHeaderInfo(packet));
            // The error must name the declared size in decimal, e.g. 2147483648 for the one row.
            Assert.Contains(declaredSize.ToString(), ex.Message);
        }

        [Fact]
        public void EveryMessageClassRoundTripsThroughDeserialize()
        {
            var restart = new TpMsg_SimpleMessage(TpMsg_SimpleMessageEnum.Restart, "now") { Password = "secret" };
            var reply = new TpMsgReply(restart, TaLanlatoMsgReplyStatusCodes.Error, "Wrong password") { MacAddress = "00:40:9D:77:00:02" };
            var broadcast = new TpMsg_InitialBroadcast("-----BEGIN PUBLIC KEY-----");
            var response = new TpMsg_InitialBroadcastResponse
            {
                EncryptionKey = "a2V5", Product = "TechPoint 300", Vendor = "MitaRel", Version = "3.2.1", Name = "TP-Lab-1",
                IPv4 = new IPV4 { Address = "10.77.0.2", Netmask = "255.255.255.0", Gateway = "10.77.0.254", Mac = "00:40:9D:77:00:02", IsDhcp = true },
            };
            var change = new TpMsg_ChangeIpConfig { MAC = "00:40:9D:77:00:02", Password = "secret", IPv4 = new IPV4 { Address = "10.77.0.9" } };

            // Each message goes out through Serialize_Bytes and back through TpMsg.Deserialize;
            // the cast checks that the same class came back, and the asserts check that every
            // field set above survived.
            var restartBack = (TpMsg_SimpleMessage)TpMsg.Deserialize(restart.Serialize_Bytes());
            Assert.Equal(restart.MessageID, restartBack.MessageID);
            Assert.Equal(TpMsg_SimpleMessageEnum.Restart, restartBack.Message);
            Assert.Equal("now", restartBack.Value);
            Assert.Equal("secret", restartBack.Password);

            var replyBack = (TpMsgReply)TpMsg.Deserialize(reply.Serialize_Bytes());
            // A reply carries the ID of the message it answers but gets a MessageID of its own.
            Assert.Equal(restart.MessageID, replyBack.ReplyToMessageID);
            Assert.NotEqual(restart.MessageID, replyBack.MessageID);
            Assert.Equal(TaLanlatoMsgReplyStatusCodes.Error, replyBack.Reply);
            Assert.Equal("Wrong password", replyBack.Details);
            Assert.Equal("00:40:9D:77:00:02", replyBack.MacAddress);

            Assert.Equal("-----BEGIN PUBLIC KEY-----", ((TpMsg_InitialBroadcast)TpMsg.Deserialize(broadcast.Serialize_Bytes())).PublicKey);

            var responseBack = (TpMsg_InitialBroadcastResponse)TpMsg.Deserialize(response.Serialize_Bytes());
            Assert.Equal(new[] { "a2V5", "TechPoint 300", "MitaRel", "3.2.1", "TP-Lab-1" },
                new[] { responseBack.EncryptionKey, responseBack.Product, responseBack.Vendor, responseBack.Version, responseBack.Name });
            // Object arrays let the bool IsDhcp be compared alongside the string fields in one
            // assert.
            Assert.Equal(new object[] { "10.77.0.2", "255.255.255.0", "10.77.0.254", "00:40:9D:77:00:02", true },
                new object[] { responseBack.IPv4.Address, responseBack.IPv4.Netmask, responseBack.IPv4.Gateway, responseBack.IPv4.Mac, responseBack.IPv4.IsDhcp });

            var changeBack = (TpMsg_ChangeIpConfig)TpMsg.Deserialize(change.Serialize_Bytes());
            Assert.Equal("00:40:9D:77:00:02", changeBack.MAC);
            Assert.Equal("secret", changeBack.Password);
            Assert.Equal("10.77.0.9", changeBack.IPv4.Address);
        }

        [Theory]
        [InlineData((TpMsgTypeEnum)0x42)]
        public void UnknownMessageTypeIsRefused(TpMsgTypeEnum type)
        {
            // A default message serializes validly, so overwriting only its first byte with the
            // row's type value leaves the type as the sole thing Deserialize can refuse.
            byte[] bytes = new TpMsg_SimpleMessage().Serialize_Bytes();
            bytes[0] = (byte)type;

            Assert.Throws<TaPacketSerializationException>(() => TpMsg.Deserialize(bytes));
        }
    }
}
