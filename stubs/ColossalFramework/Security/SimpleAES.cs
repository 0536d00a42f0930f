// Stand-in for the framework's string encryption: AES (CBC, random IV kept in front of the text), Base64 text out.
using System;
using System.Security.Cryptography;
using System.Text;

namespace ColossalFramework.Security
{
	public class SimpleAES
	{
		private static readonly byte[] sSalt = Encoding.UTF8.GetBytes("ColossalFramework.Security.SimpleAES");

		private readonly byte[] m_key;

		// The key comes from a fixed pass phrase: it keeps saved secrets out of plain sight, not from this program.
		public SimpleAES()
		{
			m_key = Rfc2898DeriveBytes.Pbkdf2("settings-obfuscation", sSalt, 10000, HashAlgorithmName.SHA256, 32);
		}

		public string Encrypt(string text)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = m_key;
				aes.GenerateIV();
				byte[] plain = Encoding.UTF8.GetBytes(text);
				byte[] cipher = aes.EncryptCbc(plain, aes.IV);
				byte[] result = new byte[aes.IV.Length + cipher.Length];
				Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
				Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
				return Convert.ToBase64String(result);
			}
		}

		// Null when the text is not something Encrypt made.
		public string Decrypt(string text)
		{
			try
			{
				byte[] data = Convert.FromBase64String(text);
				using (Aes aes = Aes.Create())
				{
					aes.Key = m_key;
					int ivLength = aes.BlockSize / 8;
					if (data.Length <= ivLength)
					{
						return null;
					}
					byte[] iv = new byte[ivLength];
					Buffer.BlockCopy(data, 0, iv, 0, ivLength);
					byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(data, ivLength, data.Length - ivLength), iv);
					return Encoding.UTF8.GetString(plain);
				}
			}
			catch (FormatException)
			{
				return null;
			}
			catch (CryptographicException)
			{
				return null;
			}
		}
	}
}
