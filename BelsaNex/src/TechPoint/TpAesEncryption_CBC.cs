using System;
using System.Security.Cryptography;
using MitaRel.Common.Helpers.Encryption;

namespace BelsaNex.TechPoint
{
    /// <summary>
    /// AES-CBC with PKCS7 padding, used by the program and the unit alike. IV rule: every
    /// Encrypt makes a fresh random 16-byte IV and puts it in front of the ciphertext; Decrypt
    /// takes the first 16 bytes as the IV.
    /// </summary>
    public class TpAesEncryption_CBC : TsAesEncryption
    {
        private const int IV_SIZE = 16;

        public TpAesEncryption_CBC(string keyAsHexString)
            : base(keyAsHexString)
        {
        }

        protected override Aes CreateCryptoProvider(byte[] key)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key;
            return aes;
        }

        public override void Encrypt(byte[] bytes, out byte[] encryptedBytes)
        {
            lock (CryptoProvider)
            {
                CryptoProvider.GenerateIV();
                byte[] iv = CryptoProvider.IV;
                byte[] cipher;
                base.Encrypt(bytes, out cipher);

                encryptedBytes = new byte[IV_SIZE + cipher.Length];
                Buffer.BlockCopy(iv, 0, encryptedBytes, 0, IV_SIZE);
                Buffer.BlockCopy(cipher, 0, encryptedBytes, IV_SIZE, cipher.Length);
            }
        }

        public override void Decrypt(byte[] bytes, out byte[] decryptedBytes)
        {
            if (bytes.Length < IV_SIZE)
                throw new Exception("Encrypted data is shorter than its IV");

            lock (CryptoProvider)
            {
                byte[] iv = new byte[IV_SIZE];
                Buffer.BlockCopy(bytes, 0, iv, 0, IV_SIZE);
                CryptoProvider.IV = iv;

                byte[] cipher = new byte[bytes.Length - IV_SIZE];
                Buffer.BlockCopy(bytes, IV_SIZE, cipher, 0, cipher.Length);
                base.Decrypt(cipher, out decryptedBytes);
            }
        }
    }
}
