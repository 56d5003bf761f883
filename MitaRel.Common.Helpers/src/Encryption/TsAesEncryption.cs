/*
 * Wraps an Aes instance built from a hex-encoded key and uses it to encrypt or decrypt whole byte
 * arrays in one call. The constructor turns the hex string into key bytes with
 * TsByteHelpers.HexStringToByteArray and hands them to the derived class's CreateCryptoProvider,
 * which chooses the Aes object and its settings. Encrypt and Decrypt both go through
 * CryptoTransform, which creates a fresh encryptor or decryptor from the shared provider on each
 * call and writes the input through a CryptoStream into memory. A failure at any step is rethrown
 * with a short message and the original as its inner exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;


namespace MitaRel.Common.Helpers.Encryption
{
    public abstract class TsAesEncryption : ITsEncryptionService
    {
        /// <summary>
        /// Set once in the constructor and shared by every Encrypt and Decrypt call.
        /// </summary>
        private Aes _cryptoProvider;

        /// <summary>
        /// Called from the base constructor, so an override runs before any derived constructor
        /// body and can rely only on the key bytes passed in.
        /// </summary>
        protected abstract Aes CreateCryptoProvider(byte[] key);

        public TsAesEncryption(string keyAsHexString)
        {
            try
            {
                _cryptoProvider = CreateCryptoProvider(keyAsHexString);
            }
            catch (Exception exc)
            {
                throw new Exception("Error while initializing encryption", exc);
            }
        }

        private Aes CreateCryptoProvider(string keyAsHexString)
        {
            return CreateCryptoProvider(TsByteHelpers.HexStringToByteArray(keyAsHexString));
        }

        /// <summary>
        /// Provides access to the internal instance of the crypto provider.
        /// Enables the client to change other settings NOT included in our encryption class.
        /// </summary>
        public Aes CryptoProvider
        {
            get { return _cryptoProvider; }
        }

        public virtual void Encrypt(byte[] bytes, out byte[] encryptedBytes)
        {
            try
            {
                CryptoTransform(true, bytes, out encryptedBytes);
            }
            catch (Exception exc)
            {
                throw new Exception("Error while encypting", exc);
            }
        }

        public virtual void Decrypt(byte[] bytes, out byte[] decryptedBytes)
        {
            try
            {
                CryptoTransform(false, bytes, out decryptedBytes);
            }
            catch (Exception exc)
            {
                throw new Exception("Error while decrypting", exc);
            }
        }

        /// <summary>
        /// Because a new transform is created per call, the provider's current Key, IV, mode and
        /// padding are read each time, so changes made through CryptoProvider apply to the next
        /// Encrypt or Decrypt.
        /// </summary>
        private void CryptoTransform(bool encrypt, byte[] inBytes, out byte[] outBytes)
        {
            using (ICryptoTransform cryptoTransform = encrypt
                ? CryptoProvider.CreateEncryptor()
                : CryptoProvider.CreateDecryptor())
            {
                CryptoTransform(cryptoTransform, inBytes, out outBytes);
            }
        }

        private void CryptoTransform(ICryptoTransform cryptoTransform, byte[] inBytes, out byte[] outBytes)
        {
            using (var ms = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(ms, cryptoTransform, System.Security.Cryptography.CryptoStreamMode.Write))
                {
                    using (var writer = new BinaryWriter(cryptoStream))
                    {
                        writer.Write(inBytes);
                    }
                }
                // Read only after the writer and CryptoStream are disposed, since disposing the
                // CryptoStream writes the final padded block into ms; ToArray still works even
                // though that disposal has closed ms.
                outBytes = ms.ToArray();
            }
        }



    }
}
