/*
 * Contract for turning a byte array into encrypted or decrypted bytes, returned through out
 * parameters.
 */
using System.Security.Cryptography ;

namespace MitaRel.Common.Helpers.Encryption
{
    public interface        ITsEncryptionService
    {
        void                Encrypt                 (byte[] bytes, out byte[] encryptedBytes) ;
        void                Decrypt                 (byte[] bytes, out byte[] decryptedBytes) ;

    }
}
