/*
 * Encrypts and decrypts strings with an RSA key pair kept in the Android keystore under one fixed
 * alias. GenerateKeyPair creates that pair and returns its public key, and LoadPublicKey and
 * LoadPrivateKey fetch the keys later, each making at most two lookup attempts. EncryptString puts
 * the text's character count in front of it, encrypts the UTF-16 bytes and returns Base64.
 * DecryptString reverses this and uses the count to cut the result back to the original text. Keys
 * must be generated before they can be loaded, and the two string methods need the two halves of
 * the same pair.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Android.Content;
using Android.OS;
using Android.Security;
using Android.Util;
using Javax.Crypto;
using Javax.Security.Auth.X500;
using Java.Math;
using Java.Security;
using Java.Security.Spec;
using Android.Runtime;

namespace Lantedor.Mobile.Core.Android.Security
{
	public static class KeyStore
	{
		const string KEYSTORE_PROVIDER_ANDROID_KEYSTORE = "AndroidKeyStore";
		const string ALIAS = "Lantedor.Mobile.Core.Android.Security.KeyStoreProviderEncryptionProvider";
		const string TYPE_RSA = "RSA";
		const string CIPHER_ALGORITHM = "RSA/ECB/PKCS1Padding";

		/// <summary>
		/// Reads the decrypted bytes one at a time into outStream, decodes them as UTF-16 and
		/// matches the digits and comma that EncryptString put in front. GetBuffer can return
		/// unused zero bytes after the data, so the count does the trimming: "3,abc" followed by
		/// zeros yields "abc". If the pattern does not match or the number does not parse, an empty
		/// string is returned.
		/// </summary>
		public static string DecryptString(IPrivateKey privateKey, string cipherText)
		{
			using (Cipher cipher = Cipher.GetInstance(CIPHER_ALGORITHM))
			{
				cipher.Init(CipherMode.DecryptMode, privateKey);

				using (MemoryStream cipherInputStream = new MemoryStream(Convert.FromBase64String(cipherText)))
				{
					using (MemoryStream outStream = new MemoryStream())
					{
						try
						{
							using (CipherInputStream cinput = new CipherInputStream(cipherInputStream, cipher))
							{
								try
								{
									int read;

									do
									{
										read = cinput.Read();

										if (read >= 0)
										{
											outStream.WriteByte((byte)read);
										}
									}
									while (read >= 0);

									byte[] buffer = outStream.GetBuffer();

									Match m = Regex.Match(Encoding.Unicode.GetString(buffer), @"(\d+),(.*)", RegexOptions.Singleline);

									if (m.Success)
									{
										int length = 0;

										if (Int32.TryParse(m.Groups[1].Value, out length))
										{
											return m.Groups[2].Value.Substring(0, length);
										}
									}

									return String.Empty;
								}
								finally
								{
									cinput.Close();
								}
							}
						}
						finally
						{
							outStream.Close();
							cipherInputStream.Close();
						}
					}
				}
			}
		}

		public static string EncryptString(IPublicKey publicKey, string plainText)
		{
			using (Cipher cipher = Cipher.GetInstance(CIPHER_ALGORITHM))
			{
				cipher.Init(CipherMode.EncryptMode, publicKey);

				using (MemoryStream outStream = new MemoryStream())
				{
					try
					{
						using (CipherOutputStream cipherOutputStream = new CipherOutputStream(outStream, cipher))
						{
							// The count before the comma lets DecryptString drop anything after
							// the text; for "abc" the encoded string is "3,abc".
							var bytes = Encoding.Unicode.GetBytes(string.Format("{0},{1}", plainText.Length, plainText));

							cipherOutputStream.Write(bytes);
							cipherOutputStream.Flush();
							// Closing the cipher stream finishes the cipher, so its final block
							// reaches outStream before ToArray reads it.
							cipherOutputStream.Close();

							outStream.Flush();

							// ToArray returns only the written bytes, not the unused end of the
							// internal array.
							return Convert.ToBase64String(outStream.ToArray());
						}
					}
					finally
					{
						outStream.Close();
					}
				}
			}
		}

		public static IPublicKey GenerateKeyPair(Context ctx)
		{
			using (KeyPairGeneratorSpec.Builder builder = new KeyPairGeneratorSpec.Builder(ctx))
			{
				var now = DateTime.Now;

				var expire = now.AddYears(50);

				builder
					.SetAlias(ALIAS)
					.SetSubject(new X500Principal(string.Format("CN={0}", ALIAS)))
					.SetSerialNumber(BigInteger.ValueOf(1337L))
					.SetStartDate(new Java.Util.Date(now.Year - 1900, now.Month - 1, now.Day))
					.SetEndDate(new Java.Util.Date(expire.Year - 1900, expire.Month - 1, expire.Day));

				using (KeyPairGeneratorSpec spec = builder.Build())
				{
					using (KeyPairGenerator generatorWithParameterSpec =
						KeyPairGenerator.GetInstance(TYPE_RSA, KEYSTORE_PROVIDER_ANDROID_KEYSTORE))
					{
						generatorWithParameterSpec.Initialize(spec);
						// The pair is stored in the Android keystore under ALIAS. Only the public
						// half is returned, and the private key is reached later through
						// LoadPrivateKey.
						var keypair = generatorWithParameterSpec.GenerateKeyPair();

						return keypair.Public;
					}
				}
			}
		}

		/// <summary>
		/// Loads once the private key and retrty in case the keystore contained an invalid key
		/// Need a retry in case the stored public keystore is invalid
		/// </summary>
		public static IPrivateKey LoadPrivateKey()
		{
			return ExecuteWithRetry<IPrivateKey>(InternalLoadPrivateKey);
		}

		/// <summary>
		/// Load once the public key and retry in case the keystore contained an invalid key
		/// </summary>
		public static IPublicKey LoadPublicKey()
		{
			return ExecuteWithRetry<IPublicKey>(InternalLoadPublicKey);
		}

		/// <summary>
		/// Calls func at most twice. A first GeneralSecurityException is swallowed and the call is
		/// repeated, and a second one is rethrown. Other exception types pass through at once.
		/// </summary>
		private static T ExecuteWithRetry<T>(Func<T> func)
		{
			int attempt = 1;

			while (true)
			{
				try
				{
					return func();
				}
				catch (GeneralSecurityException)
				{
					if (attempt >= 2)
					{
						throw;
					}

					attempt++;
				}
			}
		}

		private static IPrivateKey InternalLoadPrivateKey()
		{
			Java.Security.KeyStore keystore = Java.Security.KeyStore.GetInstance(KEYSTORE_PROVIDER_ANDROID_KEYSTORE);
			keystore.Load(null);

			var key = keystore.GetKey(ALIAS, null);

			// GetKey gives null when no entry exists under ALIAS, and the caller then gets null.
			if (key == null)
			{
				return null;
			}

			return key.JavaCast<IPrivateKey>();
		}

		private static IPublicKey InternalLoadPublicKey()
		{
			Java.Security.KeyStore keystore = Java.Security.KeyStore.GetInstance(KEYSTORE_PROVIDER_ANDROID_KEYSTORE);

			keystore.Load(null);

			// Every exception from GetKey is caught here, so a retry by ExecuteWithRetry can only
			// follow failures in GetInstance, Load or GetCertificate.
			try
			{
				// This line will crash if the certificate can't be loaded
				// It needs a try catch to delete the entry on invalid certificate
				var key = keystore.GetKey(ALIAS, null);

				if (key == null)
				{
					return null;
				}
			}
			catch
			{
				// Cleanup the invalid certificate
				try
				{
					// The unreadable entry is removed, and a failing delete is ignored. Either way
					// the caller gets null, the same as when no key exists.
					keystore.DeleteEntry(ALIAS);
				}
				catch {}

				return null;
			}

			// The public key is taken from the certificate stored with the entry, because GetKey
			// returns the private key.
			return keystore.GetCertificate(ALIAS).PublicKey;
		}
	}
}
