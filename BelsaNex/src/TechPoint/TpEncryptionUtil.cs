using System;
using System.IO;
using System.Security.Cryptography;

namespace BelsaNex.TechPoint
{
    /// <summary>
    /// Code based on:
    /// http://stackoverflow.com/questions/21488137/rsacryptoserviceprovider-to-pem-format
    /// </summary>
    public class TpEncryptionUtil
    {
        /// <summary>
        /// Builds DER SEQUENCE { SEQUENCE { OID, NULL }, BIT STRING { SEQUENCE { modulus, exponent
        /// } } } and wraps its Base64 in PEM header lines; only public parameters are exported.
        /// </summary>
        public static string RSAExportPublicKeyToPEM(RSACryptoServiceProvider csp)
        {
            // Get RSAParameters, including public key values
            RSAParameters rsaParameters = csp.ExportParameters(includePrivateParameters: false);

            // Encode RSA OID (http://oid-info.com/get/1.2.840.113549.1.1.1) as
            // SEQUENCE {
            //   OBJECT IDENTIFIER (rsaEncryption)
            //   NULL PARAMETERS
            // }
            // See http://tools.ietf.org/html/rfc3447 Appendix C for the definition of the
            // rsaEncryption OID.  X.509 SubjectPublicKeyInfo structure says AlgorithmId
            // parameters are ANY type, but PKCS#1 RSA encryption specification does not
            // say any parameter type is allowed, and says parameter is NULL, so the
            // X.509 parameter type of NULL is used.

            using (var stream = new MemoryStream())
            using (var stmw = new BinaryWriter(stream))
            {
                stmw.Write((byte)0x30); // SEQUENCE
                // Each nested part is written to its own stream first, because DER puts the length
                // before the contents and the length is known only afterwards.
                using (var innerStream = new MemoryStream())
                using (var innerWriter = new BinaryWriter(innerStream))
                {
                    innerWriter.Write((byte)0x30); // SEQUENCE
                    // 13 = OID tag and length (2) + 9 OID bytes + NULL tag and length (2).
                    RSAExportPublicKeyToPEM_EncodeLength(innerWriter, 13);
                    innerWriter.Write((byte)0x06); // OBJECT IDENTIFIER
                    var rsaEncryptionOid = new byte[] { 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x01, 0x01, 0x01 };
                    RSAExportPublicKeyToPEM_EncodeLength(innerWriter, rsaEncryptionOid.Length);
                    innerWriter.Write(rsaEncryptionOid);
                    innerWriter.Write((byte)0x05); // NULL
                    RSAExportPublicKeyToPEM_EncodeLength(innerWriter, 0);

                    innerWriter.Write((byte)0x03); // BIT STRING
                    // Encode BIT STRING contents (which are also encoded)
                    // SEQUENCE {
                    //   INTEGER     -- Modulus
                    //   INTEGER     -- Exponent
                    // }
                    using (var bitStringStream = new MemoryStream())
                    using (var bitStringStreamWriter = new BinaryWriter(bitStringStream))
                    {
                        // The key bytes are whole octets, so no bits of the last byte are unused.
                        bitStringStreamWriter.Write((byte)0x00); // # of unused bits
                        bitStringStreamWriter.Write((byte)0x30); // SEQUENCE
                        using (var paramsStream = new MemoryStream())
                        using (var paramsStreamWriter = new BinaryWriter(paramsStream))
                        {
                            RSAExportPublicKeyToPEM_EncodeIntegerBigEndian(paramsStreamWriter, rsaParameters.Modulus); // Modulus
                            RSAExportPublicKeyToPEM_EncodeIntegerBigEndian(paramsStreamWriter, rsaParameters.Exponent); // Exponent
                            var paramsLength = (int)paramsStream.Length;
                            RSAExportPublicKeyToPEM_EncodeLength(bitStringStreamWriter, paramsLength);
                            // GetBuffer returns the whole backing array, which can be longer than
                            // the data, so only Length bytes are copied.
                            bitStringStreamWriter.Write(paramsStream.GetBuffer(), 0, paramsLength);
                        }
                        int bitStringLength = (int)bitStringStream.Length;
                        RSAExportPublicKeyToPEM_EncodeLength(innerWriter, bitStringLength);
                        innerWriter.Write(bitStringStream.GetBuffer(), 0, bitStringLength);
                    }

                    var length = (int)innerStream.Length;
                    RSAExportPublicKeyToPEM_EncodeLength(stmw, length);
                    stmw.Write(innerStream.GetBuffer(), 0, length);
                }

                var base64 = Convert.ToBase64String(stream.GetBuffer(), 0, (int)stream.Length).ToCharArray();

                using (var stringWriter = new StringWriter())
                {
                    stringWriter.WriteLine("-----BEGIN PUBLIC KEY-----");
                    // PEM body lines hold 64 characters and the last takes the rest, e.g. 392
                    // characters give six full lines and one of 8.
                    for (var i = 0; i < base64.Length; i += 64)
                    {
                        stringWriter.WriteLine(base64, i, Math.Min(64, base64.Length - i));
                    }
                    stringWriter.WriteLine("-----END PUBLIC KEY-----");

                    return stringWriter.ToString();
                }
            }
        }

        //More about ASN.1 encoding:
        //http://txt2re.com/sslogs.php3?s=BER+ASN.1&20&-99&5&5
        private static void RSAExportPublicKeyToPEM_EncodeLength(BinaryWriter stream, int length)
        {
            if (length < 0) throw new ArgumentOutOfRangeException("length", "Length must be non-negative");
            // Short form: lengths 0 to 127 fit in one byte.
            if (length < 128)
            {
                stream.Write((byte)length);
            }
            else
            {
                // Length long form.  First nibble is number of length bytes to follow.
                int temp = length;
                // Long form: 270 (0x010E) needs two bytes and is written 0x82 0x01 0x0E, the first
                // byte being the byte count with the high bit set.
                int bytesRequired = 0;
                while (temp > 0)
                {
                    temp >>= 8;
                    bytesRequired++;
                }
                stream.Write((byte)(bytesRequired | 0x80));
                for (int i = bytesRequired - 1; i >= 0; i--)
                {
                    stream.Write((byte)(length >> (8 * i) & 0xff));
                }
            }
        }

        private static void RSAExportPublicKeyToPEM_EncodeIntegerBigEndian(BinaryWriter stream, byte[] value, bool forceUnsigned = true)
        {
            stream.Write((byte)0x02); // INTEGER
            // Leading zero bytes are skipped, since DER integers use the fewest bytes.
            int prefixZeros = 0;
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] != 0) break;
                prefixZeros++;
            }
            // An empty or all-zero value is encoded as the single byte 0.
            if (value.Length - prefixZeros == 0)
            {
                RSAExportPublicKeyToPEM_EncodeLength(stream, 1);
                stream.Write((byte)0);
            }
            else
            {
                // A first byte above 0x7F would read as negative, so a 0 byte is prepended; a
                // 256-byte modulus starting 0xC3 gets length 257.
                if (forceUnsigned && value[prefixZeros] > 0x7f)
                {
                    // Add a prefix zero to force unsigned if the MSB is 1
                    RSAExportPublicKeyToPEM_EncodeLength(stream, value.Length - prefixZeros + 1);
                    stream.Write((byte)0);
                }
                else
                {
                    RSAExportPublicKeyToPEM_EncodeLength(stream, value.Length - prefixZeros);
                }
                for (int i = prefixZeros; i < value.Length; i++)
                {
                    stream.Write(value[i]);
                }
            }
        }

    }
}
