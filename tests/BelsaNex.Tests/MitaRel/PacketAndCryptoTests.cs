/*
 * Round-trips data through the AES wrapper and a packet subclass. It also checks the static byte
 * and null-terminated-array helpers against fixed inputs and hand-worked outputs.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using MitaRel.Common.Helpers;
using MitaRel.Common.Helpers.Encryption;
using MitaRel.Common.Helpers.Packet;
using Xunit;

namespace BelsaNex.Tests.MitaRel
{
    public class PacketAndCryptoTests
    {
        class TestAes : TsAesEncryption
        {
            public TestAes(string key) : base(key) { }

            /// <summary>
            /// Supplies the Aes instance the base class uses, set to the given key and a fixed IV.
            /// </summary>
            protected override Aes CreateCryptoProvider(byte[] key)
            {
                Aes aes = Aes.Create();
                aes.Key = key;
                aes.IV = new byte[16];
                return aes;
            }
        }

        class TestPacket : TsPacketBase
        {
            public byte Kind;
            public UInt32 Number;
            public byte[] Name;
            public Int16 Short;

            public TestPacket(uint alignment) : base(alignment) { }

            protected override void SerializeInternal()
            {
                // DeSerializeInternal must read the fields in exactly this order, because the
                // bytes carry no field names.
                Write(Kind);
                Write(Number);
                Write(Name);
                Write(Short);
            }

            protected override void DeSerializeInternal()
            {
                Kind = ReadByte();
                Number = ReadUInt32();
                // The byte array is written with no length in front, as the size of 1 + 4 + 3 + 2
                // = 10 shows, so the reader must know it is 3 bytes long.
                Name = Read(3);
                Short = ReadInt16();
            }
        }

        [Fact]
        public void AesRoundTrip()
        {
            var aes = new TestAes("000102030405060708090A0B0C0D0E0F");
            byte[] plain = Encoding.UTF8.GetBytes("TechNode firmware settings");

            byte[] encrypted, decrypted;
            aes.Encrypt(plain, out encrypted);
            aes.Decrypt(encrypted, out decrypted);

            Assert.NotEqual(plain, encrypted);
            Assert.Equal(plain, decrypted);
        }

        [Theory]
        [InlineData("0A1")]
        public void BadHexKeyIsRefused(string key)
        {
            // An odd number of hex digits cannot form whole bytes, and the constructor reports
            // this under a general message.
            var ex = Assert.Throws<Exception>(() => new TestAes(key));
            Assert.Equal("Error while initializing encryption", ex.Message);
        }

        [Theory]
        [InlineData(1u, 1 + 4 + 3 + 2)]
        [InlineData(4u, 4 + 4 + 4 + 4)]
        public void PacketRoundTripsWithAlignment(uint alignment, int expectedSize)
        {
            var packet = new TestPacket(alignment) { Kind = 7, Number = 0xA1B2C3D4, Name = new byte[] { 65, 66, 67 }, Short = -2 };

            byte[] bytes = packet.Serialize();
            var read = new TestPacket(alignment);
            read.DeSerialize(bytes);

            Assert.Equal(expectedSize, bytes.Length);
            Assert.Equal(7, read.Kind);
            Assert.Equal(0xA1B2C3D4, read.Number);
            Assert.Equal(new byte[] { 65, 66, 67 }, read.Name);
            Assert.Equal(-2, read.Short);
        }

        [Fact]
        public void NullTerminatedHelpers()
        {
            // Counting starts at the given offset, so from index 2 only 43 and 44 come before the
            // zero. With no zero at all, the whole length, 3, is returned.
            Assert.Equal(2, TsPacketBase.GetNullTerminatedStringLength(new byte[] { 41, 42, 43, 44, 0 }, 2));
            Assert.Equal(2, TsPacketBase.GetNullTerminatedStringLength(new byte[] { 0, 41, 42, 0 }, 1, null));
            Assert.Equal(3, TsPacketBase.GetNullTerminatedStringLength(new byte[] { 41, 42, 43 }));
            // From index 1 the copy runs up to and including the first zero, which leaves the
            // trailing 43 out.
            Assert.Equal(new byte[] { 41, 42, 0 }, TsPacketBase.ExtractNullTerminatedArray(new byte[] { 9, 41, 42, 0, 43 }, 1, true));
            Assert.Throws<Exception>(() => TsPacketBase.ExtractNullTerminatedArray(new byte[] { 41, 42 }, 0, false));
        }

        [Fact]
        public void ByteAndHexHelpers()
        {
            Assert.Equal("0A1BFF", TsByteHelpers.ByteArrayToHexString(new byte[] { 0x0A, 0x1B, 0xFF }));
            Assert.Equal(new byte[] { 0x0A, 0x1B }, TsByteHelpers.HexStringToByteArray("0a1B"));
            // Removes 2 bytes starting at index 1, which drops 2 and 3.
            Assert.Equal(new byte[] { 1, 4, 5 }, TsByteHelpers.Bytes_Remove(new byte[] { 1, 2, 3, 4, 5 }, 1, 2));
            // The two bytes read little-endian give 0x1234, which is 4660. Eight F digits fill all
            // 32 bits and read as -1.
            Assert.Equal(4660, TsByteHelpers.Bytes_ExtractInteger(new byte[] { 0x34, 0x12 }, 0, 2));
            Assert.Equal(new byte[] { 1, 2 }, TsByteHelpers.ByteArrays_Add(new byte[] { 1 }, new byte[] { 2 }));
            Assert.Equal(-1, TsByteHelpers.AsciiHexBytesToInt(Encoding.ASCII.GetBytes("FFFFFFFF")));
            Assert.Equal(2, TsByteHelpers.ByteArray_FindFirst(new byte[] { 5, 6, 7 }, 7));
            Assert.Throws<Exception>(() => TsByteHelpers.AssertByteArrayValid("field", new byte[2], 3));
        }
    }
}
