/*
 * Static helpers that check, slice, join and convert byte arrays, including hex text and ASCII
 * number text. The helpers that produce arrays always allocate a new one rather than change their
 * input. The parsing and hex conversions wrap any failure in an exception with a short message and
 * keep the original as the inner exception.
 */
using System;
using System.Globalization;
using System.Text;

namespace MitaRel.Common.Helpers
{
    public static class TsByteHelpers
    {
        /// <summary>
        /// Null and wrong length are both refused; the message names the source, the expected
        /// length and the received length.
        /// </summary>
        public static void AssertByteArrayValid(string sourceDisplayName, byte[] value, int expectedLength)
        {
            //If null allowed, disable that check
            if (value == null)
                throw new Exception(string.Format("[{0}] does not accept null values", sourceDisplayName));

            if (value.Length != expectedLength)
                throw new Exception(string.Format(
                    "[{0}] expected array lenght of [{1}] but received lenght was [{2}] ", sourceDisplayName, expectedLength, value.Length));
        }

        public static byte[] Bytes_Copy(byte[] src, int srcOffset, int count)
        {
            var dst = new byte[count];
            System.Buffer.BlockCopy(src, srcOffset, dst, 0, count);

            return dst;
        }

        /// <summary>
        /// Drops count bytes starting at srcOffset: {1,2,3,4,5} with offset 1 and count 2 gives
        /// {1,4,5}.
        /// </summary>
        public static byte[] Bytes_Remove(byte[] src, int srcOffset, int count)
        {
            var dst = new byte[src.Length - count];

            //Copy src until srcOffset
            int i = 0;
            for (; i < srcOffset; i++)
            {
                dst[i] = src[i];
            }

            //skip srcOffset and skip count
            for (int z = srcOffset + count; z < src.Length; z++)
            {
                dst[i] = src[z];
                i++;
            }

            return dst;
        }

        /// <summary>
        /// Reads count bytes as a little-endian number whatever the machine's byte order:
        /// {0x34,0x12} gives 0x1234, which is 4660. With count 4, a last byte of 0x80 or more
        /// produces a negative result in the default unchecked context.
        /// </summary>
        public static Int32 Bytes_ExtractInteger(byte[] data, int srcOffset, Byte count)
        {
            Int32 Value = 0;

            for (int i = 0; i < count; i++)
                Value += data[srcOffset + i] * (Int32)Math.Pow(256, i);

            return Value;
        }

        /// <summary>
        /// A null array counts as empty, so two nulls give an empty array.
        /// </summary>
        public static byte[] ByteArrays_Add(byte[] array1, byte[] array2)
        {
            if (array1 == null)
                array1 = new byte[] { };

            if (array2 == null)
                array2 = new byte[] { };

            var newarr = new byte[array1.Length + array2.Length];

            array1.CopyTo(newarr, 0);
            array2.CopyTo(newarr, array1.Length);

            return newarr;
        }


        /// <summary>
        /// Uses Int32.Parse with the current culture, so ASCII "123" gives 123 and surrounding
        /// spaces are accepted.
        /// </summary>
        public static Int32 AsciiToInt(byte[] bytes)
        {
            try
            {
                string srt = ASCIIEncoding.ASCII.GetString(bytes);

                int data = Int32.Parse(srt);

                return data;
            }
            catch (Exception exc)
            {
                throw new Exception("While trying to convert ascii bytes to number", exc);
            }
        }

        /// <summary>
        /// HexNumber allows no sign and no 0x prefix: ASCII "1F" gives 31, and "FFFFFFFF" gives -1.
        /// </summary>
        public static Int32 AsciiHexBytesToInt(byte[] bytes)
        {
            try
            {
                string srt = ASCIIEncoding.ASCII.GetString(bytes);

                int data = Int32.Parse(srt, System.Globalization.NumberStyles.HexNumber);

                return data;
            }
            catch (Exception exc)
            {
                throw new Exception("While trying to convert ascii hex bytes to number", exc);
            }
        }

        public static int ByteArray_FindFirst(byte[] bytes, byte value)
        {
            if (bytes == null || bytes.Length == 0)
                return -1;

            for (int i = 0; i < bytes.Length; i++)
            {
                if (bytes[i] == value)
                    return i;
            }

            return -1;
        }

        public static string ByteArrayToHexString(byte[] bytes)
        {
            return ByteArrayToHexString(bytes, true);
        }

        /// <summary>
        /// Two digits per byte with no separators: {0x0A,0xFF} gives "0AFF", or "0aff" in lower
        /// case.
        /// </summary>
        public static string ByteArrayToHexString(byte[] bytes, bool capitalHexChars)
        {
            try
            {
                return string.Join(
                    string.Empty,
                    Array.ConvertAll(bytes, delegate(byte x) { return x.ToString(capitalHexChars ? "X2" : "x2"); }));
            }
            catch (Exception exc)
            {
                throw new Exception("Error while converting byte array to hex string", exc);
            }
        }
        /// <summary>
        /// Upper- and lower-case digits are both accepted, so "0aFF" gives {0x0A,0xFF}; an odd
        /// length is refused before any digit is read.
        /// </summary>
        public static byte[] HexStringToByteArray(string hex)
        {
            try
            {
                int length = hex.Length;
                if (length % 2 != 0)
                    throw new Exception(string.Format("Hex string does not have even number of hex characters. Hex string length is: [{0}].", length));

                byte[] bytes = new byte[length / 2];
                for (int i = 0; i < length; i += 2)
                {
                    bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
                }
                return bytes;
            }
            catch (Exception exc)
            {
                throw new Exception("Error while converting hex string to byte array", exc);
            }
        }
    } 
}
