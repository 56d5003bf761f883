/*
 * Signals TechPoint packet parsing failures, such as an unrecognized header byte, an oversized
 * declared length or a CRC mismatch.
 */
using System;

namespace BelsaNex.TechPoint
{
    public class TaPacketSerializationException : Exception
    {
        public TaPacketSerializationException(String msg)
            : base(msg)
        {
        }

        public TaPacketSerializationException(String msg, Exception inner)
            : base(msg, inner)
        {
        }
    }
}
