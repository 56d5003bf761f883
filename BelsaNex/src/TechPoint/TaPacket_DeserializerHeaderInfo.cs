using System;
using System.Linq;

namespace BelsaNex.TechPoint
{
    /// <summary>
    /// The TechPoint TCP packet has a 7 byte header which cannot be
    /// changed; our parser needs to have knowledge of this two figure
    /// out how many bytes a packet is.
    /// 
    /// </summary>
    public class TaPacket_DeserializerHeaderInfo
    {
        /// <summary>
        /// Indicates that an entire packet is avaialbe
        /// </summary>
        public bool IsPacketComplete { get; private set; }
        /// <summary>
        /// True when the first byte is '*'; '_' marks a plain packet.
        /// </summary>
        public bool IsEncrypted { get; private set; }
        /// <summary>
        /// This number is derived from the header.  The total
        /// packet size is this number plus a constant 7 bytes
        /// </summary>
        public Int32 ContentDeclaredSize { get; private set; }
        /// <summary>
        /// The total wire size is the 7-byte header plus the content. For example, a declared size
        /// of 100 gives a 107-byte packet.
        /// </summary>
        public Int32 PacketSize { get { return (TpPacket.HEADER_SIZE + ContentDeclaredSize); } }

        /// <summary>
        /// Peeks into data to see if the packet is encrpyted
        /// </summary>
        static public bool IsPacketEncrypted(Byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            // This check looks only at the marker byte and does not validate the rest of the
            // header.
            return (data[0] == (Byte) '*');
        }


        /// <summary>
        /// Parses the TP packet header to determine total packet size
        /// </summary>
        /// <param name="data"></param>
        public TaPacket_DeserializerHeaderInfo(Byte[] data)
        {
            // All fields are reset first, so an early return for a short buffer reports an
            // incomplete, unencrypted packet with size 0.
            this.IsPacketComplete = false;
            this.ContentDeclaredSize = 0;
            this.IsEncrypted = false;

            //Less than 7 bytes won't have a good header
            if (data == null || data.Length < TpPacket.HEADER_SIZE)
            {
                return;
            }


            //Check for valid headers
            if (data[0] != '*' && data[0] != '_')
            {
                // Any first byte other than the two known markers means the stream is misaligned
                // or corrupt, so parsing stops here.
                throw new TaPacketSerializationException(String.Format("Unrecognized packet header ({0})",
                    data[0]));
            }

            this.IsEncrypted = (data[0] == '*');
            
            //Get the packet declared size
            this.ContentDeclaredSize = (Int32)BitConverter.ToUInt32(data, 3);

            // The cap is 32 MiB (33554432 bytes). It is checked on the unsigned value, so a size of
            // 2^31 or more, which wraps negative as Int32, is refused too.
            if ((UInt32)this.ContentDeclaredSize > 33554432)
            {
                throw new TaPacketSerializationException(
                        String.Format("Content declared size {0} exceeds supported maximum of {1}",
                            (UInt32)this.ContentDeclaredSize, 33554432));
            }


            //Check to see if we have received a complete packet.
            //THIS IS VERY IMPORTANT; if we don't have a complete
            //packet then more needs to be collected...
            this.IsPacketComplete = data.Length >= (TpPacket.HEADER_SIZE + this.ContentDeclaredSize);

            if (this.IsPacketComplete == false)
            {
                //Not much to do here but to return
                return;
            }

            //At this point we have the entire msg
            //so its safe to calc the CRC and compare.
            UInt16 msgCrc = BitConverter.ToUInt16(data, 1);
            // The CRC covers only the content after the 7-byte header, never the header itself.
            UInt16 calcCrc = TpPacket.CalcCRC(data, TpPacket.HEADER_SIZE, this.ContentDeclaredSize);

            if (msgCrc != calcCrc)
            {
                throw new TaPacketSerializationException(
                        String.Format("CRC mismatch"));
            }
        }
    }
}
