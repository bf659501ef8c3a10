using System;
using System.Security.Cryptography;
using System.Text;

namespace TestOrdersAPIv1;

/// <summary>
/// AES-256 in CBC mode for the two secret lines of the settings file. The 32-character key is the
/// AES key and the password gives the IV (its MD5); text goes out as Base64.
/// </summary>
public class AES_Encryption
{
	private readonly byte[] _key;

	private readonly byte[] _iv;

	public AES_Encryption(string password, string key)
	{
		_key = Encoding.UTF8.GetBytes(key);
		using (MD5 md5 = MD5.Create())
		{
			_iv = md5.ComputeHash(Encoding.UTF8.GetBytes(password));
		}
	}

	public string Encrypt_CBC(string text)
	{
		using (Aes aes = Aes.Create())
		using (ICryptoTransform encryptor = aes.CreateEncryptor(_key, _iv))
		{
			byte[] plain = Encoding.UTF8.GetBytes(text);
			return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
		}
	}

	public string Decrypt_CBC(string text)
	{
		using (Aes aes = Aes.Create())
		using (ICryptoTransform decryptor = aes.CreateDecryptor(_key, _iv))
		{
			byte[] cipher = Convert.FromBase64String(text);
			return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
		}
	}
}
