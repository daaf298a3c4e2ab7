/*
 * Encrypts and decrypts byte arrays and strings with AES, using one key and IV derived once in the
 * constructor from fixed text. Byte methods pass data straight through a shared stream helper,
 * while string methods add UTF-8 and Base64 conversion so EncryptString output feeds
 * DecryptString. The encryptor and decryptor are created once, reused on every call and released
 * by Dispose.
 */
using Lantedor.Mobile.Core.Security;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Lantedor.Mobile.Core.Android.Security
{
	/// <summary>
	/// Android implementation of the AES encryption interface.
	/// </summary>
	public sealed class AndroidAesProvider : IAesProvider, IDisposable
	{
		private ICryptoTransform m_aesDecryptor;

		private ICryptoTransform m_aesEncryptor;

		public bool Disposed
		{
			get;
			private set;
		}

		public AndroidAesProvider()
		{
			byte[] salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");
			var rfc = new Rfc2898DeriveBytes("PASSWORD_PLACEHOLDER", salt, 2);
			// Key and IV come from consecutive output of the same derivation: the first 32 bytes
			// become a 256-bit key and the next 16 bytes the IV, so swapping these GetBytes calls
			// would change both.
			var aesManager = new AesManaged { Key = rfc.GetBytes(32), IV = rfc.GetBytes(16) };

			m_aesDecryptor = aesManager.CreateDecryptor();
			m_aesEncryptor = aesManager.CreateEncryptor();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool isDisposing)
		{
			if (!Disposed)
			{
				// The transforms are managed objects, so they are released only on an explicit
				// Dispose and not from the finalizer.
				if (isDisposing)
				{
					if (m_aesEncryptor != null)
					{
						m_aesEncryptor.Dispose();
						m_aesEncryptor = null;
					}

					if (m_aesDecryptor != null)
					{
						m_aesDecryptor.Dispose();
						m_aesDecryptor = null;
					}
				}

				Disposed = true;
			}
		}

		~AndroidAesProvider()
		{
			Dispose(false);
		}

		/// <inheritdoc />
		public byte[] DecryptBytes(byte[] dataToDecrypt)
		{
			if (dataToDecrypt == null) { throw new ArgumentNullException("dataToDecrypt"); }

			return PerformCryptography(m_aesDecryptor, dataToDecrypt);
		}

		/// <inheritdoc />
		public byte[] EncryptBytes(byte[] dataToEncrypt)
		{
			if (dataToEncrypt == null) { throw new ArgumentNullException("dataToEncrypt"); }

			return PerformCryptography(m_aesEncryptor, dataToEncrypt);
		}

		/// <inheritdoc />
		public string DecryptString(string dataToDecrypt)
		{
			if (dataToDecrypt == null) { throw new ArgumentNullException("dataToDecrypt"); }

			// Null was rejected above, so only the empty string reaches here; it maps to empty
			// without touching the cipher, matching EncryptString.
			if (string.IsNullOrEmpty(dataToDecrypt))
			{
				return string.Empty;
			}
			else
			{
				// Reverses EncryptString: Base64 text becomes cipher bytes, which are decrypted as
				// they are read and then decoded as UTF-8.
				using (var memoryStream = new MemoryStream(Convert.FromBase64String(dataToDecrypt)))
				using (var cryptoStream = new CryptoStream(memoryStream, m_aesDecryptor, CryptoStreamMode.Read))
				using (var streamReader = new StreamReader(cryptoStream, Encoding.UTF8))
				{
					return streamReader.ReadToEnd();
				}
			}
		}

		/// <inheritdoc />
		public string EncryptString(string dataToEncrypt)
		{
			if (dataToEncrypt == null) { throw new ArgumentNullException("dataToEncrypt"); }

			if (string.IsNullOrEmpty(dataToEncrypt))
			{
				return string.Empty;
			}
			else
			{
				var memoryStream = new MemoryStream();
				using (var cryptoStream = new CryptoStream(memoryStream, m_aesEncryptor, CryptoStreamMode.Write))
				{
					byte[] dataBytes = Encoding.UTF8.GetBytes(dataToEncrypt);
					cryptoStream.Write(dataBytes, 0, dataBytes.Length);
					// FlushFinalBlock writes the padded last block; without it ToArray would miss
					// the tail of the ciphertext.
					cryptoStream.FlushFinalBlock();

					return Convert.ToBase64String(memoryStream.ToArray());
				}
			}
		}

		/// <summary>
		/// Writes the whole input through the given transform into memory; with the default PKCS7
		/// padding, encrypting 5 bytes yields one 16-byte block.
		/// </summary>
		private static byte[] PerformCryptography(ICryptoTransform cryptoTransform, byte[] data)
		{
			using (var memoryStream = new MemoryStream())
			using (var cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write))
			{
				cryptoStream.Write(data, 0, data.Length);
				cryptoStream.FlushFinalBlock();

				return memoryStream.ToArray();
			}
		}
	}
}
