/*
 * Encrypts and decrypts UTF-8 text with AES in CBC mode with PKCS7 padding, using a key that
 * NetFxCrypto.DeriveBytes builds from a password and a salt. Each call re-derives a 32-byte key
 * with 1000 iterations, so decryption needs the same password and salt that encryption used.
 */
using PCLCrypto;
using System.Text;

namespace IdeasApp
{
    public class Crypto
    {
        public static byte[] CreateSalt(int lengthInBytes)
        {
            return WinRTCrypto.CryptographicBuffer.GenerateRandom(lengthInBytes);
        }

        /// <summary>
        /// The default 32 bytes gives a 256-bit AES key; the same password, salt, length and
        /// iteration count give the same bytes.
        /// </summary>
        public static byte[] CreateDerivedKey(string password, byte[] salt, int keyLengthInBytes = 32, int iterations = 1000)
        {
            return NetFxCrypto.DeriveBytes.GetBytes(password, salt, iterations, keyLengthInBytes);
        }

        public static byte[] EncryptAes(string data, string password, byte[] salt)
        {
            byte[] bKey = CreateDerivedKey(password, salt);
            var key = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7).CreateSymmetricKey(bKey);
            return WinRTCrypto.CryptographicEngine.Encrypt(key, Encoding.UTF8.GetBytes(data));
        }

        /// <summary>
        /// A password or salt other than the one given to EncryptAes does not recover the original
        /// text.
        /// </summary>
        public static string DecryptAes(byte[] data, string password, byte[] salt)
        {
            byte[] bKey = CreateDerivedKey(password, salt);
            var key = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7).CreateSymmetricKey(bKey);
            byte[] value = WinRTCrypto.CryptographicEngine.Decrypt(key, data);
            return Encoding.UTF8.GetString(value, 0, value.Length);
        }
    }
}
