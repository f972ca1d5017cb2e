using System;
using System.Security.Cryptography;
using Xunit;

public class CryptoHelperTests
{
    private static (string publicKey, string privateKey) NewKeyPair()
    {
        using RSA rsa = RSA.Create(2048);
        return (Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo()), Convert.ToBase64String(rsa.ExportPkcs8PrivateKey()));
    }

    [Fact]
    public void AesRequestRoundTripsWithThePairedKey()
    {
        var (publicKey, privateKey) = NewKeyPair();
        string payload = CryptoHelper.AesEncrypt("order=42", publicKey, "session-secret");
        Assert.Equal("order=42", CryptoHelper.AesDecrypt(payload, privateKey));
    }

    [Fact]
    public void AesRequestFailsWithAnotherPrivateKey()
    {
        var (publicKey, _) = NewKeyPair();
        var (_, otherPrivateKey) = NewKeyPair();
        string payload = CryptoHelper.AesEncrypt("order=42", publicKey, "session-secret");
        Assert.Null(CryptoHelper.AesDecrypt(payload, otherPrivateKey));
    }
}
