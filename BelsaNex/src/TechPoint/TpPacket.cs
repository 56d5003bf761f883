using System;
using MitaRel.Common.Helpers;
using MitaRel.Common.Helpers.Encryption;

namespace BelsaNex.TechPoint
{
    /// <summary>
    /// Frames a message for the wire: a 7-byte header ('*' encrypted or '_' plain, CRC16 of the
    /// content at bytes 1-2, UInt32 content size at bytes 3-6, both little-endian) and then the
    /// content, encrypted when an encryption service is given.
    /// </summary>
    public static class TpPacket
    {
        public const int HEADER_SIZE = 7;

        public static byte[] Serialize(Func<byte[]> getBytes, ITsEncryptionService encryption)
        {
            byte[] content = getBytes();
            if (encryption != null)
            {
                encryption.Encrypt(content, out content);
            }

            byte[] packet = new byte[HEADER_SIZE + content.Length];
            packet[0] = (byte)(encryption != null ? '*' : '_');
            Buffer.BlockCopy(BitConverter.GetBytes(CalcCRC(content, 0, content.Length)), 0, packet, 1, 2);
            Buffer.BlockCopy(BitConverter.GetBytes((UInt32)content.Length), 0, packet, 3, 4);
            Buffer.BlockCopy(content, 0, packet, HEADER_SIZE, content.Length);
            return packet;
        }

        /// <summary>
        /// Checks the header and returns the message bytes, decrypted when the packet is
        /// encrypted.
        /// </summary>
        public static byte[] Deserialize(byte[] packet, ITsEncryptionService encryption, bool mustBeEncrypted)
        {
            var header = new TaPacket_DeserializerHeaderInfo(packet);
            if (!header.IsPacketComplete)
                throw new TaPacketSerializationException("Packet is incomplete");
            if (mustBeEncrypted && !header.IsEncrypted)
                throw new TaPacketSerializationException("Packet is not encrypted");

            byte[] content = TsByteHelpers.Bytes_Copy(packet, HEADER_SIZE, header.ContentDeclaredSize);
            if (header.IsEncrypted)
            {
                if (encryption == null)
                    throw new TaPacketSerializationException("Packet is encrypted but no key is known");
                encryption.Decrypt(content, out content);
            }
            return content;
        }

        /// <summary>
        /// Returns the first whole packet of the buffer and removes it from there, or null while
        /// the buffer holds only part of a packet.
        /// </summary>
        public static byte[] TransmissionControl_ExtractIntegratedDataFromBuffer(ref byte[] buffer)
        {
            var header = new TaPacket_DeserializerHeaderInfo(buffer);
            if (!header.IsPacketComplete)
                return null;

            byte[] packet = TsByteHelpers.Bytes_Copy(buffer, 0, header.PacketSize);
            buffer = TsByteHelpers.Bytes_Remove(buffer, 0, header.PacketSize);
            return packet;
        }

        /// <summary>
        /// CRC-16/CCITT-FALSE (polynomial 0x1021, initial value 0xFFFF) of count bytes from
        /// offset.
        /// </summary>
        public static UInt16 CalcCRC(byte[] data, int offset, int count)
        {
            UInt16 crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= (UInt16)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (UInt16)((crc << 1) ^ 0x1021) : (UInt16)(crc << 1);
                }
            }
            return crc;
        }
    }
}
