/*
 * Provides SHA-256 hashing, RSA encryption with OAEP SHA-256 padding and base64-encoded keys, and
 * a hybrid scheme in which text is AES-encrypted and its key is RSA-encrypted. AesEncrypt outputs
 * three parts joined into one string: the RSA-wrapped key, a fixed separator literal, then the
 * base64 AES ciphertext. UnwrapAesKey and AesDecryptString split on that same separator, so both
 * sides must use it unchanged.
 */
using System.Security.Cryptography;
using System.Text;

sealed class CryptoHelper
{
	public static byte[] Sha256(string text)
	{
		return Sha256(Encoding.UTF8.GetBytes(text));
	}

	public static byte[] Sha256(byte[] data)
	{
		return SHA256.HashData(data);
	}

	public static string RsaEncryptString(string publicKey, string text)
	{
		return RsaEncrypt(publicKey, Encoding.UTF8.GetBytes(text));
	}

	public static string RsaEncrypt(string publicKey, byte[] data)
	{
		using RSA rSA = RSA.Create();
		// The public key must be base64 of a DER SubjectPublicKeyInfo; the count of bytes read is
		// discarded.
		rSA.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out int _);
		return Convert.ToBase64String(rSA.Encrypt(data, RSAEncryptionPadding.OaepSHA256));
	}

	public static string RsaDecryptString(string data, string privateKey)
	{
		// Returns the decrypted bytes re-encoded as base64, not as UTF-8 text; UnwrapAesKey and
		// AesDecryptString decode it back to raw key bytes.
		return Convert.ToBase64String(RsaDecrypt(Convert.FromBase64String(data), privateKey));
	}

	public static byte[] RsaDecrypt(byte[] data, string privateKey)
	{
		using RSA rSA = RSA.Create();
		rSA.ImportPkcs8PrivateKey(Convert.FromBase64String(privateKey), out int _);
		return rSA.Decrypt(data, RSAEncryptionPadding.OaepSHA256);
	}

	public static string AesEncryptString(string plainText, string publicKey, string password)
	{
		// The key is the first 16 bytes of the password's SHA-256 hash, giving a 128-bit AES key.
		return AesEncrypt(plainText, publicKey, Sha256(password).Take(16).ToArray());
	}

	public static string AesEncrypt(string plainText, string publicKey, byte[] key)
	{
		using MemoryStream memoryStream = new MemoryStream();
		using Aes aes = Aes.Create();
		aes.Key = key;
		// The key also serves as the IV, so it must be 16 bytes long (the AES block size), or this
		// assignment throws.
		aes.IV = key;
		// Disposing the CryptoStream flushes the final padded block into memoryStream before
		// ToArray reads it.
		using (CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
		{
			byte[] bytes = Encoding.UTF8.GetBytes(plainText);
			cryptoStream.Write(bytes, 0, bytes.Length);
		}
		byte[] inArray = memoryStream.ToArray();
		return RsaEncrypt(publicKey, aes.Key) + "Woshi94Hallo" + Convert.ToBase64String(inArray);
	}

	public static byte[] UnwrapAesKey(string data, string privateKey)
	{
		string base64Input = data.Split("Woshi94Hallo", StringSplitOptions.None).ToList()[0];
		return Convert.FromBase64String(RsaDecryptString(base64Input, privateKey));
	}

	public static string AesDecryptString(string data, string privateKey)
	{
		try
		{
			List<string> list = data.Split("Woshi94Hallo", StringSplitOptions.None).ToList();
			byte[] key = Convert.FromBase64String(RsaDecryptString(list[0], privateKey));
			using Aes aes = Aes.Create();
			aes.Key = key;
			aes.IV = key;
			ICryptoTransform transform = aes.CreateDecryptor();
			using MemoryStream stream = new MemoryStream(Convert.FromBase64String(list[1]));
			using CryptoStream stream2 = new CryptoStream(stream, transform, CryptoStreamMode.Read);
			using StreamReader streamReader = new StreamReader(stream2, Encoding.UTF8);
			return streamReader.ReadToEnd();
		}
		catch (Exception)
		{
			// Any failure, such as a missing second part after the split, a wrong private key or
			// bad padding, yields null instead of an exception.
			return null;
		}
	}
}
