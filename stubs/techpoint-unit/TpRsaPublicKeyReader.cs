// Lab stand-in for a TechPoint unit: reads the program's PEM public key (no
// ImportSubjectPublicKeyInfo in .NET Framework 4.8 / Mono).
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BelsaNex.Stubs.TechPointUnit
{
    /// <summary>
    /// Turns the PEM that TpEncryptionUtil.RSAExportPublicKeyToPEM writes, DER
    /// SEQUENCE { SEQUENCE { OID rsaEncryption, NULL }, BIT STRING { SEQUENCE { INTEGER modulus,
    /// INTEGER exponent } } }, into RSAParameters.
    /// </summary>
    public static class TpRsaPublicKeyReader
    {
        private const byte TAG_INTEGER = 0x02;
        private const byte TAG_BIT_STRING = 0x03;
        private const byte TAG_NULL = 0x05;
        private const byte TAG_OID = 0x06;
        private const byte TAG_SEQUENCE = 0x30;

        private static readonly byte[] RSA_ENCRYPTION_OID = { 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x01, 0x01, 0x01 };

        public static RSAParameters FromPem(string pem)
        {
            if (string.IsNullOrEmpty(pem))
                throw new FormatException("Public key is empty");

            var base64 = new StringBuilder();
            foreach (string line in pem.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!line.StartsWith("-----"))
                    base64.Append(line.Trim());
            }
            return FromDer(Convert.FromBase64String(base64.ToString()));
        }

        public static RSAParameters FromDer(byte[] der)
        {
            int pos = 0;
            int end = Enter(der, ref pos, TAG_SEQUENCE, der.Length);

            // SubjectPublicKeyInfo: the algorithm, then the key as a BIT STRING.
            int algEnd = Enter(der, ref pos, TAG_SEQUENCE, end);
            int oidEnd = Enter(der, ref pos, TAG_OID, algEnd);
            if (!der.Skip(pos).Take(oidEnd - pos).SequenceEqual(RSA_ENCRYPTION_OID))
                throw new FormatException("Public key is not an RSA key");
            pos = oidEnd;
            if (pos < algEnd)
                Enter(der, ref pos, TAG_NULL, algEnd);

            pos = algEnd;
            end = Enter(der, ref pos, TAG_BIT_STRING, end);
            if (pos >= end || der[pos] != 0)
                throw new FormatException("Public key BIT STRING has unused bits");
            pos++;
            end = Enter(der, ref pos, TAG_SEQUENCE, end);

            var parameters = new RSAParameters();
            parameters.Modulus = ReadUnsignedInteger(der, ref pos, end);
            parameters.Exponent = ReadUnsignedInteger(der, ref pos, end);
            return parameters;
        }

        #region DER reading
        /// <summary>
        /// Checks the tag at pos, reads the length, leaves pos at the contents and returns where
        /// they end.
        /// </summary>
        private static int Enter(byte[] der, ref int pos, byte tag, int limit)
        {
            if (pos + 2 > limit || der[pos] != tag)
                throw new FormatException(string.Format("DER: expected tag 0x{0:X2} at {1}", tag, pos));
            pos++;

            int length = der[pos++];
            if ((length & 0x80) != 0)
            {
                int count = length & 0x7f;
                if (count == 0 || count > 3 || pos + count > limit)
                    throw new FormatException("DER: bad length at " + pos);
                length = 0;
                for (int i = 0; i < count; i++)
                    length = (length << 8) | der[pos++];
            }

            if (pos + length > limit)
                throw new FormatException("DER: contents run past their container at " + pos);
            return pos + length;
        }

        /// <summary>
        /// Reads an INTEGER as the big-endian bytes RSAParameters wants, without sign zeros.
        /// </summary>
        private static byte[] ReadUnsignedInteger(byte[] der, ref int pos, int limit)
        {
            int end = Enter(der, ref pos, TAG_INTEGER, limit);
            while (pos < end - 1 && der[pos] == 0)
                pos++;
            byte[] value = new byte[end - pos];
            Buffer.BlockCopy(der, pos, value, 0, value.Length);
            pos = end;
            return value;
        }
        #endregion DER reading
    }
}
