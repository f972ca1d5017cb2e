/*
 * Provides SHA-256 hashing plus a hybrid RSA-OAEP and AES scheme over Base64 strings. AesEncrypt
 * encrypts UTF-8 text with a 16-byte AES key, wraps that key with RsaEncrypt under an SPKI public
 * key, and joins the two parts with a separator from ResourceStrings. AesDecrypt and
 * UnwrapSessionKey split on the same separator and unwrap the key with RsaDecrypt under a PKCS#8
 * private key. The string form of RsaDecrypt returns the plaintext bytes as Base64, which is why
 * its callers decode the result again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

internal sealed class CryptoHelper
{
    public static byte[] ComputeSha256(string text)
    {
        return ComputeSha256(Encoding.UTF8.GetBytes(text));
    }

    public static byte[] ComputeSha256(byte[] data)
    {
        return SHA256.HashData(data);
    }

    public static string RsaEncrypt(string publicKey, string text)
    {
        return RsaEncrypt(publicKey, Encoding.UTF8.GetBytes(text));
    }

    public static string RsaEncrypt(string publicKey, byte[] data)
    {
        using (RSA rsa = RSA.Create())
        {
            rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
            // OAEP with SHA-256 limits one call's input to the key size in bytes minus 66, for
            // example 256 − 64 − 2 = 190 bytes for a 2048-bit key, so the 16-byte AES key fits.
            return Convert.ToBase64String(rsa.Encrypt(data, RSAEncryptionPadding.OaepSHA256));
        }
    }

    public static string RsaDecrypt(string encrypted, string privateKey)
    {
        // Returns Base64 of the decrypted bytes rather than text, so a key wrapped by AesEncrypt
        // comes back as Base64 of its 16 raw bytes.
        return Convert.ToBase64String(RsaDecrypt(Convert.FromBase64String(encrypted), privateKey));
    }

    public static byte[] RsaDecrypt(byte[] encrypted, string privateKey)
    {
        using (RSA rsa = RSA.Create())
        {
            rsa.ImportPkcs8PrivateKey(Convert.FromBase64String(privateKey), out _);
            return rsa.Decrypt(encrypted, RSAEncryptionPadding.OaepSHA256);
        }
    }

    public static string AesEncrypt(string plainText, string publicKey, string secret)
    {
        // The secret is hashed and the first 16 of the 32 digest bytes become the key, giving
        // AES-128; the same secret always yields the same key.
        return AesEncrypt(plainText, publicKey, ComputeSha256(secret).Take(16).ToArray());
    }

    public static string AesEncrypt(string plainText, string publicKey, byte[] key)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = key;
            // The IV is taken from the same 16 bytes, so AesDecrypt needs only the unwrapped key
            // to rebuild both.
            aes.IV = key;
            ICryptoTransform encryptor = aes.CreateEncryptor();
            byte[] cipher;
            using (MemoryStream output = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(output, encryptor, CryptoStreamMode.Write))
                {
                    byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                    cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                }
                // Disposing the CryptoStream before ToArray flushes the final padded block
                // (Aes.Create defaults to CBC with PKCS7), so the ciphertext is complete.
                cipher = output.ToArray();
            }
            return RsaEncrypt(publicKey, aes.Key) + ResourceStrings.GetString(-489467817) + Convert.ToBase64String(cipher);
        }
    }

    public static byte[] UnwrapSessionKey(string payload, string privateKey)
    {
        // Only the first part is used; the key bytes are returned raw after decoding Base64 twice.
        string wrappedKey = payload.Split(ResourceStrings.GetString(-489467817), StringSplitOptions.None).ToList()[0];
        return Convert.FromBase64String(RsaDecrypt(wrappedKey, privateKey));
    }

    public static string AesDecrypt(string payload, string privateKey)
    {
        try
        {
            List<string> parts = payload.Split(ResourceStrings.GetString(-489467817), StringSplitOptions.None).ToList();
            // parts[1] must exist; without a separator in the payload, the index throws and the
            // method returns null.
            byte[] key = Convert.FromBase64String(RsaDecrypt(parts[0], privateKey));
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = key;
                ICryptoTransform decryptor = aes.CreateDecryptor();
                using (MemoryStream input = new MemoryStream(Convert.FromBase64String(parts[1])))
                using (CryptoStream cryptoStream = new CryptoStream(input, decryptor, CryptoStreamMode.Read))
                using (StreamReader reader = new StreamReader(cryptoStream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
        catch (Exception)
        {
            // Any failure, such as bad Base64, a wrong private key, a missing separator or bad
            // padding, yields null rather than an exception.
            return null;
        }
    }
}
