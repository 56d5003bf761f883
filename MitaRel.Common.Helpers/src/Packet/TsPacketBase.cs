/*
 * Base for binary packets: subclasses override SerializeInternal and DeSerializeInternal and build
 * or read their fields with the protected Write and Read helpers. Serialize and DeSerialize create
 * the shared _stream for the length of one call and clear it afterwards, so those helpers work
 * only inside the overrides; both keep the last raw bytes in StreamBytes. Numbers go through
 * BitConverter, so their byte order is the machine's. After each field, zero padding is written,
 * or skipped on reading, to bring that field's size up to a multiple of the alignment, which is 1
 * by default and then adds nothing. Static helpers measure, extract and write zero-terminated or
 * repeated bytes outside a packet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace MitaRel.Common.Helpers.Packet
{
    public abstract class TsPacketBase
    {
        public const uint DEFAULT_BYTE_ALIGNEMENT = 1; //Align bytes to a byte

        /// <summary>
        /// Non-null only while Serialize or DeSerialize is running.
        /// </summary>
        protected MemoryStream _stream;
        /// <summary>
        /// Holds the output of the last Serialize, or the very array passed to the last
        /// DeSerialize, which is stored by reference.
        /// </summary>
        protected byte[] _streamBytes;

        public TsPacketBase() : this(DEFAULT_BYTE_ALIGNEMENT)
        { 
        }

        /// <summary>
        /// WriteAlign and ReadAlign return early for 0 or 1, so GetAllignement, which divides by
        /// this value, is reached only when it is 2 or more.
        /// </summary>
        uint _byteAlignement = DEFAULT_BYTE_ALIGNEMENT;
        public TsPacketBase(uint byteAlignement)
        {
           _byteAlignement = byteAlignement;
        }

        public byte[] StreamBytes
        {
            get { return _streamBytes; }
        }
 



        public virtual byte[] Serialize()
        {
            try
            {
                // A new stream on each call keeps repeated Serialize calls from piling up bytes.
                _stream = new MemoryStream();

                SerializeInternal();

                // _streamBytes and the returned array are two separate copies of the same bytes.
                _streamBytes = _stream.ToArray();

                return _stream.ToArray();
            }
            finally
            {
                _stream = null;
            }
        }

        public virtual void DeSerialize(byte[] bytes)
        {
            try
            {
                _streamBytes = bytes;

                // Wraps the caller's array without copying and is read-only; a null array throws
                // at bytes.Length before any reading starts.
                _stream = new MemoryStream(bytes, 0, bytes.Length, false, true);

                using (_stream)
                {
                    DeSerializeInternal();
                }
            }
            finally
            {
                _stream = null;
            }
        }

        public virtual string GetDisplayString()
        {
            return string.Empty;
        }

        protected virtual void SerializeInternal()
        {
        }

        protected virtual void DeSerializeInternal()
        {
        }

        protected uint GetAllignement(uint size)
        {
            // Returns the padding still needed after a field of this size; with alignment 4, a
            // 3-byte field gives 1, a 1-byte field gives 3 and a 4-byte field gives 0.
            return (_byteAlignement - size % _byteAlignement) % _byteAlignement;
        }

        /// <summary>
        /// The target is always targetSizeToAllocate long, with the value copied to the front and
        /// the rest left zero; a 3-byte value with size 8 gives those 3 bytes followed by 5 zeros.
        /// A value longer than the target but within valueMaxSize makes BlockCopy throw.
        /// </summary>
        public static void SetByteField(string fieldName, out byte[] target, int targetSizeToAllocate, byte[] value, int valueMaxSize)
        {
            if (value == null)
                throw new Exception(string.Format("{0} can't be null", fieldName));
            else if (value.Length > valueMaxSize)
                throw new Exception(
                    string.Format("{0} is too big. Length is {1} but must not be bigger than {2}",
                                  fieldName, value.Length, valueMaxSize));

            //Allocate tagetSizeTo Allocate since we expect the target to be of size targetSizeToAllocate. 
            target = new byte[targetSizeToAllocate];
            System.Buffer.BlockCopy(value, 0, target, 0, value.Length);
        }

        public static int GetNullTerminatedStringLength(
            byte[] bytes,
            int? maxLength)
        {
            return GetNullTerminatedStringLength(bytes, 0, maxLength);
        }

        public static int GetNullTerminatedStringLength(
            byte[] bytes,
            int startOffSet,
            int? maxLength)
        {
            // A null or empty array gives 0 before startOffSet is looked at.
            if (bytes == null || bytes.Length == 0)
                return 0;

            // When no zero byte is found, the result is the length after startOffSet capped by
            // maxLength; a zero beyond maxLength is not looked for.
            int terminationLen = maxLength.HasValue 
                                    ? Math.Min(maxLength.Value, bytes.Length - startOffSet) 
                                    :  bytes.Length - startOffSet;

            // For {65,66,0,67} from offset 0 the loop stops at index 2 and returns 2; from offset
            // 3 no zero is found and the result is 1.
            for (int i = startOffSet; i < startOffSet + terminationLen; i++)
            {
                var b = bytes[i];
                if (b == 0)
                {
                    // The length counts from startOffSet, not from the start of the array.
                    terminationLen = i - startOffSet;
                    break;
                }
            }

            return terminationLen;
        }

        /// <summary>
        /// Unlike GetNullTerminatedStringLength, a missing zero is an error here. For {65,0,66}
        /// from offset 0 the result is {65}, or {65,0} with includeZeroInResult.
        /// </summary>
        public static byte[] ExtractNullTerminatedArray(
            byte[] bytes, 
            int startOffSet, 
            bool includeZeroInResult)
        {
            try
            {
                var list = new List<byte>();

                bool zeroFound = false;

                for (int i = startOffSet; !zeroFound && i < bytes.Length; i++)
                {
                    byte b = bytes[i];

                    // Check for termination (zero as the last byte)
                    zeroFound = (b == 0);

                    if ((!zeroFound) || (zeroFound && includeZeroInResult == true))
                    {
                        list.Add(b);
                    }

                    if (zeroFound)
                        break;
                }

                if (!zeroFound)
                {
                    throw new Exception("End reached and zero byte not found");
                }



                return list.ToArray();
            }
            catch (Exception exc)
            {
                throw new Exception("While trying to read zero terminated byte array", exc);
            }
        }

        public static int GetNullTerminatedStringLength(byte[] bytes)
        {
            return GetNullTerminatedStringLength(
                bytes,
                (int?)null);
        }





        /// <summary>
        /// Padding follows the size of the field just written, not the stream position; because
        /// every field is padded to a whole multiple, the position stays aligned as long as all
        /// writes go through these helpers.
        /// </summary>
        protected void WriteAlign(uint size)
        {
            if (_byteAlignement <= 1)
                return;

            uint nullsToSerialize = GetAllignement(size);
            for (int i = 0; i < nullsToSerialize; i++)
            {
                // Padding is always written, so ReadAlign finds it after the field.
                _stream.WriteByte(0);
            }
        }

        /// <summary>
        /// An array is padded by its own length: with alignment 4, a 5-byte array is followed by 3
        /// zeros.
        /// </summary>
        protected void Write(byte[] value)
        {

            _stream.Write(value, 0, value.Length);
            WriteAlign((uint)value.Length);
        }

        /// <summary>
        /// With alignment 4, a single byte takes up 4 bytes in the stream.
        /// </summary>
        protected void Write(byte value)
        {
            _stream.WriteByte(value);
            WriteAlign(sizeof(byte));
        }

        protected void Write(UInt16 value)
        {
            var bytes = BitConverter.GetBytes(value);
            _stream.Write(bytes, 0, bytes.Length);
            WriteAlign((uint)bytes.Length);
        }

        protected void Write(Int16 value)
        {
            var bytes = BitConverter.GetBytes(value);
            _stream.Write(bytes, 0, bytes.Length);
            WriteAlign((uint)bytes.Length);
        }

        protected void Write(UInt32 value)
        {
            var bytes = BitConverter.GetBytes(value);

            _stream.Write(bytes, 0, bytes.Length);
            WriteAlign((uint)sizeof(UInt32));
        }

        protected void Write(Int32 value)
        {
            var bytes = BitConverter.GetBytes(value);
            _stream.Write(bytes, 0, bytes.Length);
            WriteAlign((uint)bytes.Length);
        }

        protected void Write(Int64 value)
        {
            var bytes = BitConverter.GetBytes(value);
            _stream.Write(bytes, 0, bytes.Length);
            WriteAlign((uint)bytes.Length);
        }

        protected void Write(UInt64 value)
        {
            var bytes = BitConverter.GetBytes(value);
            _stream.Write(bytes, 0, bytes.Length);
            WriteAlign((uint)bytes.Length);
        }


        protected bool CanRead()
        {
            // Only valid during DeSerialize: afterwards _stream is null and this throws
            // NullReferenceException.
            return _stream.CanRead && (_stream.Position < _stream.Length);
        }

        /// <summary>
        /// Skips as many bytes as WriteAlign would have written, but stops quietly at the end of
        /// the stream, so a packet whose final padding is cut off still reads.
        /// </summary>
        protected void ReadAlign(uint size)
        {
            if (_byteAlignement <= 1)
                return;

            uint nullsToSerialize = GetAllignement(size);
            for (uint i = 0; i < nullsToSerialize; i++)
            {
                if (_stream.Position >= _stream.Length)
                    return;


                _stream.ReadByte();
            }
        }

        /// <summary>
        /// Fills bytes from the stream; a packet that ends before the field does is refused
        /// rather than read as zeros.
        /// </summary>
        void ReadFully(byte[] bytes)
        {
            if (_stream.Read(bytes, 0, bytes.Length) < bytes.Length)
                throw new EndOfStreamException();
        }

        /// <summary>
        /// A count of 0 returns an empty array and consumes no bytes.
        /// </summary>
        protected byte[] Read(uint count)
        {
            var bytes = new byte[count];
            ReadFully(bytes);
            ReadAlign((uint)bytes.Length);
            return bytes;
        }


        protected byte ReadByte()
        {
            // At the end of the stream ReadByte returns -1: the packet is too short.
            int value = _stream.ReadByte();
            if (value < 0)
                throw new EndOfStreamException();
            ReadAlign(sizeof(byte));
            return (byte)value;
        }

        protected UInt16 ReadUInt16()
        {
            var bytes = new byte[sizeof(UInt16)];
            ReadFully(bytes);
            ReadAlign((uint)bytes.Length);
            return BitConverter.ToUInt16(bytes, 0);
        }

        protected Int16 ReadInt16()
        {
            var bytes = new byte[sizeof(Int16)];
            ReadFully(bytes);
            ReadAlign((uint)bytes.Length);
            return BitConverter.ToInt16(bytes, 0);
        }

        protected UInt32 ReadUInt32()
        {
            var bytes = new byte[sizeof(UInt32)];
            ReadFully(bytes);
            ReadAlign((uint)bytes.Length);
            return BitConverter.ToUInt32(bytes, 0);
        }

        protected Int32 ReadInt32()
        {
            var bytes = new byte[sizeof(Int32)];
            ReadFully(bytes);
            ReadAlign((uint)bytes.Length);
            return BitConverter.ToInt32(bytes, 0);
        }

        protected Int64 ReadInt64()
        {
            var bytes = new byte[sizeof(Int64)];
            ReadFully(bytes);
            ReadAlign((uint)bytes.Length);
            return BitConverter.ToInt64(bytes, 0);
        }
        protected UInt64 ReadUInt64()
        {
            byte[] bytes = new byte[sizeof(UInt64)];
            ReadFully(bytes);
            ReadAlign((uint)bytes.Length);
            return BitConverter.ToUInt64(bytes, 0);
        }

        /// <summary>
        /// Takes everything after the current position with no alignment handling and returns an
        /// empty array at the end of the stream.
        /// </summary>
        protected byte[] ReadAllRemaining()
        {
            var count = (int)(_stream.Length - _stream.Position);
            var bytes = new byte[count];

            _stream.Read(bytes, 0, count);

            return bytes;
        }

        /// <summary>
        /// The terminator is dropped from the result. Each byte goes through ReadByte, so with
        /// alignment 4 every character is read as one byte plus 3 padding bytes, which matches a
        /// string written one byte at a time with Write(byte).
        /// </summary>
        protected byte[] ReadNullTerminatedBytes()
        {
            try
            {
                var list = new List<byte>();

                while (true)
                {
                    // Checking before each byte means a missing terminator gives this message
                    // rather than an EndOfStreamException from ReadByte.
                    if (!CanRead())
                    {
                        throw new Exception("End reached and zero byte not found");
                    }

                    byte b = ReadByte();

                    // Check for termination (zero as the last byte)
                    if (b == 0)
                    {
                        break;
                    }

                    list.Add(b);
                }

                return list.ToArray();
            }
            catch (Exception exc)
            {
                throw new Exception("While trying to read zero terminated byte array", exc);
            }
        }
        /// <summary>
        /// Writes raw zeros to any stream with no alignment, unlike the instance overload below.
        /// </summary>
        public static void WriteZeroes(MemoryStream stream, int count)
        {
            for (int i = 0; i < count; i++)
            {
                stream.WriteByte(0);
            }
        }

        /// <summary>
        /// Each zero goes through Write(byte), so with alignment 4 a count of 2 puts 8 bytes in the
        /// stream; it can only be called while Serialize is running.
        /// </summary>
        public void WriteZeroes(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Write((byte)0);
            }
        }

        /// <summary>
        /// Like WriteZeroes, this pads each byte and needs the stream that exists only during
        /// Serialize.
        /// </summary>
        public void WriteByteManyTimes(byte byteToWrite, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Write(byteToWrite);
            }
        }

        public static void WriteByteManyTimes(MemoryStream stream, byte byteToWrite, int count)
        {
            for (int i = 0; i < count; i++)
            {
                stream.WriteByte(byteToWrite);
            }
        }

    }
}
