// Stand-in for the PCLCrypto library (not served here): the members the app calls,
// doing the real work on System.Security.Cryptography.
using System;
using System.Security.Cryptography;

namespace PCLCrypto
{
    public enum SymmetricAlgorithm
    {
        AesCbcPkcs7,
    }

    public class CryptographicKey
    {
        internal CryptographicKey(byte[] keyMaterial)
        {
            KeyMaterial = keyMaterial;
        }

        internal byte[] KeyMaterial { get; }
    }

    public class SymmetricKeyAlgorithmProvider
    {
        public CryptographicKey CreateSymmetricKey(byte[] keyMaterial)
        {
            return new CryptographicKey(keyMaterial);
        }
    }

    public class SymmetricKeyAlgorithmProviderFactory
    {
        /// <summary>
        /// The algorithm argument is ignored here, unlike PCLCrypto, which opens the provider for
        /// the algorithm asked; every key this stub makes is used as AES-CBC with PKCS7 padding.
        /// </summary>
        public SymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm)
        {
            return new SymmetricKeyAlgorithmProvider();
        }
    }

    public class CryptographicBuffer
    {
        public byte[] GenerateRandom(int length)
        {
            return RandomNumberGenerator.GetBytes(length);
        }
    }

    public class CryptographicEngine
    {
        // No IV is given, so the IV is all zeros, as for a key without one.
        static Aes CreateAes(CryptographicKey key)
        {
            var aes = Aes.Create();
            aes.Key = key.KeyMaterial;
            return aes;
        }

        public byte[] Encrypt(CryptographicKey key, byte[] data)
        {
            using (var aes = CreateAes(key))
                return aes.EncryptCbc(data, new byte[16], PaddingMode.PKCS7);
        }

        public byte[] Decrypt(CryptographicKey key, byte[] data)
        {
            using (var aes = CreateAes(key))
                return aes.DecryptCbc(data, new byte[16], PaddingMode.PKCS7);
        }
    }

    public static class WinRTCrypto
    {
        public static CryptographicBuffer CryptographicBuffer { get; } = new CryptographicBuffer();
        public static SymmetricKeyAlgorithmProviderFactory SymmetricKeyAlgorithmProvider { get; } = new SymmetricKeyAlgorithmProviderFactory();
        public static CryptographicEngine CryptographicEngine { get; } = new CryptographicEngine();
    }

    public class DeriveBytes
    {
        // PBKDF2 with HMAC-SHA1.
        public byte[] GetBytes(string password, byte[] salt, int iterations, int countBytes)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, HashAlgorithmName.SHA1, countBytes);
        }
    }

    public static class NetFxCrypto
    {
        public static DeriveBytes DeriveBytes { get; } = new DeriveBytes();
    }
}
