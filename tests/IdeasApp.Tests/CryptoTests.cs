/*
 * Checks that a value sealed by Crypto.EncryptAes opens again with Crypto.DecryptAes, and also
 * with plain .NET AES-CBC using a zero IV and a 32-byte key from PBKDF2-SHA1 over 1000 iterations,
 * so the app's format is pinned to those settings.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using IdeasApp;
using Xunit;

public class CryptoTests
{
    const string Key = "ENCRYPTION_KEY_PLACEHOLDER";

    [Fact]
    public void LoginValueDecryptsWithTheAppAndWithStandardAes()
    {
        byte[] salt = Crypto.CreateSalt(8);
        byte[] sealedValue = Crypto.EncryptAes("ana+secreta", Key, salt);

        Assert.Equal(8, salt.Length);
        Assert.Equal("ana+secreta", Crypto.DecryptAes(sealedValue, Key, salt));

        using var aes = Aes.Create();
        aes.Key = Rfc2898DeriveBytes.Pbkdf2(Key, salt, 1000, HashAlgorithmName.SHA1, 32);
        byte[] plain = aes.DecryptCbc(sealedValue, new byte[16], PaddingMode.PKCS7);
        Assert.Equal("ana+secreta", Encoding.UTF8.GetString(plain));

        // With the wrong key, unpadding either fails with CryptographicException or yields other
        // bytes; the test passes in both cases as long as the text differs.
        string wrong;
        try { wrong = Crypto.DecryptAes(sealedValue, "otra clave", salt); }
        catch (CryptographicException) { wrong = null; }
        Assert.NotEqual("ana+secreta", wrong);
    }
}
