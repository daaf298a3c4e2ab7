// Stand-in for javax.crypto (Mono.Android bindings): Cipher, KeyGenerator, SecretKeyFactory and the cipher streams, doing real
// crypto with System.Security.Cryptography. Like Java, a Cipher gathers input with Update and runs the whole operation at
// DoFinal; failures come out as the Java exception types.
using System;
using System.IO;
using System.Security.Cryptography;
using Java.Security;

namespace Javax.Crypto
{
	public enum CipherMode
	{
		EncryptMode = 1,
		DecryptMode = 2,
		WrapMode = 3,
		UnwrapMode = 4,
	}

	public interface ISecretKey : IKey { }

	public class BadPaddingException : GeneralSecurityException
	{
		public BadPaddingException(string message) : base(message) { }
	}

	public class IllegalBlockSizeException : GeneralSecurityException
	{
		public IllegalBlockSizeException(string message) : base(message) { }
	}

	public class NoSuchPaddingException : GeneralSecurityException
	{
		public NoSuchPaddingException(string message) : base(message) { }
	}

	public class AEADBadTagException : BadPaddingException
	{
		public AEADBadTagException(string message) : base(message) { }
	}

	/// <summary>Supported transformations: RSA/ECB/PKCS1Padding, AES/CBC/PKCS7Padding, AES/GCM/NoPadding, PBEWithMD5AndDES.</summary>
	public class Cipher : Java.Lang.Object
	{
		readonly string m_algorithm;
		readonly string m_mode;
		readonly string m_padding;
		readonly MemoryStream m_input = new MemoryStream();
		CipherMode m_opmode;
		IKey m_key;
		byte[] m_iv;

		Cipher(string algorithm, string mode, string padding)
		{
			m_algorithm = algorithm;
			m_mode = mode;
			m_padding = padding;
		}

		public static Cipher GetInstance(string transformation)
		{
			var parts = transformation.ToUpperInvariant().Split('/');
			var algorithm = parts[0];
			if (algorithm == PbeKey.Name && parts.Length == 1)
				return new Cipher(algorithm, "CBC", "PKCS5PADDING");
			// A bare "AES" means CBC with PKCS7 here; Java providers take ECB for it.
			var mode = parts.Length > 1 ? parts[1] : (algorithm == "RSA" ? "ECB" : "CBC");
			var padding = parts.Length > 2 ? parts[2] : (algorithm == "RSA" ? "PKCS1PADDING" : "PKCS7PADDING");
			var supported = (algorithm == "RSA" && mode == "ECB")
				|| (algorithm == "AES" && (mode == "CBC" || mode == "GCM"));
			if (!supported)
				throw new NoSuchAlgorithmException("Cannot find any provider supporting " + transformation);
			var paddingSupported = algorithm == "RSA" ? padding == "PKCS1PADDING"
				: mode == "CBC" ? (padding == "PKCS7PADDING" || padding == "PKCS5PADDING") : padding == "NOPADDING";
			if (!paddingSupported)
				throw new NoSuchPaddingException("Unsupported padding " + padding);
			return new Cipher(algorithm, mode, padding);
		}

		public void Init(CipherMode opmode, IKey key) => Init(opmode, key, null);

		public void Init(CipherMode opmode, IKey key, Java.Security.Spec.IAlgorithmParameterSpec spec)
		{
			var decrypting = opmode == CipherMode.DecryptMode || opmode == CipherMode.UnwrapMode;
			if (m_algorithm == PbeKey.Name)
			{
				if (!(key is PbeKey pbe) || !(spec is Spec.PBEParameterSpec parameters))
					throw new InvalidKeyException("PBE key and parameters required for " + m_algorithm);
				// PKCS #5 v1.5 key derivation with MD5: DES key and IV from the iterated digest of password and salt.
				var digest = MD5.HashData(Combine(pbe.Password, parameters.Salt));
				for (int i = 1; i < parameters.IterationCount; i++)
					digest = MD5.HashData(digest);
				m_pbeKey = digest[..8];
				m_iv = digest[8..16];
				m_opmode = opmode;
				m_key = key;
				m_input.SetLength(0);
				return;
			}
			if (m_algorithm == "RSA")
			{
				if (!(key is RsaKey rsa) || rsa.IsPrivate != decrypting)
					throw new InvalidKeyException("Unsupported key for " + m_algorithm);
			}
			else if (!(key is Spec.SecretKeySpec secret) || !string.Equals(secret.Algorithm, "AES", StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidKeyException("Unsupported key for " + m_algorithm);
			}
			m_iv = null;
			if (m_algorithm == "AES")
			{
				m_iv = (spec as Spec.IvParameterSpec)?.GetIV() ?? (spec as Spec.GCMParameterSpec)?.GetIV();
				if (m_iv == null && decrypting)
					throw new InvalidKeyException("IV required when decrypting");
				m_iv ??= RandomNumberGenerator.GetBytes(m_mode == "GCM" ? 12 : 16);
			}
			m_opmode = opmode;
			m_key = key;
			m_input.SetLength(0);
		}

		public byte[] GetIV() => m_iv == null ? null : (byte[])m_iv.Clone();

		public byte[] Update(byte[] input)
		{
			CheckInitialized();
			m_input.Write(input, 0, input.Length);
			// Output always waits for DoFinal here; Java's update returns the blocks completed so
			// far, or null when there are none.
			return Array.Empty<byte>();
		}

		public byte[] DoFinal(byte[] input)
		{
			Update(input);
			return DoFinal();
		}

		public byte[] DoFinal()
		{
			CheckInitialized();
			var data = m_input.ToArray();
			m_input.SetLength(0);
			var encrypting = m_opmode == CipherMode.EncryptMode || m_opmode == CipherMode.WrapMode;
			try
			{
				if (m_algorithm == "RSA")
				{
					var rsa = ((RsaKey)m_key).Rsa;
					var max = rsa.KeySize / 8 - 11;
					if (encrypting && data.Length > max)
						throw new IllegalBlockSizeException("input must be under " + (max + 1) + " bytes");
					return encrypting ? rsa.Encrypt(data, RSAEncryptionPadding.Pkcs1) : rsa.Decrypt(data, RSAEncryptionPadding.Pkcs1);
				}
				if (m_algorithm == PbeKey.Name)
				{
#pragma warning disable SYSLIB0021
					using (var des = DES.Create())
#pragma warning restore SYSLIB0021
					{
						des.Key = m_pbeKey;
						return encrypting ? des.EncryptCbc(data, m_iv, PaddingMode.PKCS7) : des.DecryptCbc(data, m_iv, PaddingMode.PKCS7);
					}
				}
				var key = ((Spec.SecretKeySpec)m_key).Key;
				if (m_mode == "CBC")
				{
					using (var aes = Aes.Create())
					{
						aes.Key = key;
						return encrypting ? aes.EncryptCbc(data, m_iv, PaddingMode.PKCS7) : aes.DecryptCbc(data, m_iv, PaddingMode.PKCS7);
					}
				}
				// The tag is always 16 bytes here; the TLen of a GCMParameterSpec is ignored,
				// while Java uses it.
				using (var gcm = new AesGcm(key, 16))
				{
					if (encrypting)
					{
						var output = new byte[data.Length + 16];
						gcm.Encrypt(m_iv, data, output.AsSpan(0, data.Length), output.AsSpan(data.Length));
						return output;
					}
					if (data.Length < 16)
						throw new AEADBadTagException("ciphertext shorter than the tag");
					var plain = new byte[data.Length - 16];
					gcm.Decrypt(m_iv, data.AsSpan(0, plain.Length), data.AsSpan(plain.Length), plain);
					return plain;
				}
			}
			catch (AuthenticationTagMismatchException e)
			{
				throw new AEADBadTagException(e.Message);
			}
			catch (CryptographicException e)
			{
				throw new BadPaddingException(e.Message);
			}
		}

		byte[] m_pbeKey;

		static byte[] Combine(byte[] a, byte[] b)
		{
			var all = new byte[a.Length + b.Length];
			a.CopyTo(all, 0);
			b.CopyTo(all, a.Length);
			return all;
		}

		void CheckInitialized()
		{
			if (m_key == null)
				throw new Java.Lang.IllegalStateException("Cipher not initialized");
		}
	}

	/// <summary>A password-based key: the password's characters as bytes (low 8 bits, as PKCS #5 v1.5 takes them).</summary>
	internal sealed class PbeKey : Java.Lang.Object, ISecretKey
	{
		public const string Name = "PBEWITHMD5ANDDES";
		public PbeKey(char[] password) { Password = Array.ConvertAll(password, c => (byte)c); }
		public string Algorithm => "PBEWithMD5AndDES";
		public byte[] Password { get; }
	}

	public class SecretKeyFactory : Java.Lang.Object
	{
		SecretKeyFactory() { }

		public static SecretKeyFactory GetInstance(string algorithm)
		{
			if (!string.Equals(algorithm, PbeKey.Name, StringComparison.OrdinalIgnoreCase))
				throw new NoSuchAlgorithmException(algorithm + " SecretKeyFactory not available");
			return new SecretKeyFactory();
		}

		public ISecretKey GenerateSecret(Java.Security.Spec.IKeySpec keySpec) => new PbeKey(((Spec.PBEKeySpec)keySpec).GetPassword());
	}

	public class KeyGenerator : Java.Lang.Object
	{
		readonly string m_provider;
		Android.Security.Keystore.KeyGenParameterSpec m_spec;

		KeyGenerator(string provider) { m_provider = provider; }

		public static KeyGenerator GetInstance(string algorithm, string provider)
		{
			if (!string.Equals(algorithm, "AES", StringComparison.OrdinalIgnoreCase))
				throw new NoSuchAlgorithmException(algorithm + " KeyGenerator not available");
			if (provider != null && provider != Java.Security.KeyStore.AndroidKeyStoreType)
				throw new NoSuchAlgorithmException("no such provider: " + provider);
			return new KeyGenerator(provider);
		}

		public void Init(Java.Security.Spec.IAlgorithmParameterSpec spec)
		{
			m_spec = spec as Android.Security.Keystore.KeyGenParameterSpec
				?? throw new InvalidAlgorithmParameterException("Unsupported params: " + spec?.GetType().FullName);
		}

		/// <summary>A fresh AES key; with the AndroidKeyStore provider it is stored under the spec's alias.</summary>
		public ISecretKey GenerateKey()
		{
			var key = RandomNumberGenerator.GetBytes((m_spec?.KeySize ?? 256) / 8);
			if (m_provider == Java.Security.KeyStore.AndroidKeyStoreType)
			{
				if (m_spec == null)
					throw new Java.Lang.IllegalStateException("Not initialized");
				Java.Security.KeyStore.StoreEntry(m_spec.KeystoreAlias, key, ".key");
			}
			return new Spec.SecretKeySpec(key, "AES");
		}
	}

	/// <summary>Decrypts (or encrypts) what it reads from the underlying stream; the cipher runs once the stream
	/// ends. As in Java, a failing final step surfaces as an IOException.</summary>
	public class CipherInputStream : Java.Lang.Object
	{
		readonly Stream m_stream;
		readonly Cipher m_cipher;
		byte[] m_output;
		int m_position;

		public CipherInputStream(Stream stream, Cipher cipher)
		{
			m_stream = stream;
			m_cipher = cipher;
		}

		public int Read()
		{
			if (m_output == null)
			{
				var input = new MemoryStream();
				m_stream.CopyTo(input);
				try
				{
					m_output = m_cipher.DoFinal(input.ToArray());
				}
				catch (GeneralSecurityException e)
				{
					m_output = Array.Empty<byte>();
					throw new Java.IO.IOException("Error while finalizing cipher", e);
				}
			}
			return m_position < m_output.Length ? m_output[m_position++] : -1;
		}

		public void Close() => m_stream.Close();

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Close();
		}
	}

	/// <summary>Feeds what is written to the cipher; Close runs the final step, writes the result to the
	/// underlying stream and closes it. Like Java's, a failing final step is not reported: nothing is written.</summary>
	public class CipherOutputStream : Java.Lang.Object
	{
		readonly Stream m_stream;
		readonly Cipher m_cipher;
		bool m_closed;

		public CipherOutputStream(Stream stream, Cipher cipher)
		{
			m_stream = stream;
			m_cipher = cipher;
		}

		public void Write(byte[] buffer) => m_cipher.Update(buffer);

		public void Flush() => m_stream.Flush();

		public void Close()
		{
			if (m_closed)
				return;
			m_closed = true;
			try
			{
				var output = m_cipher.DoFinal();
				m_stream.Write(output, 0, output.Length);
			}
			catch (GeneralSecurityException)
			{
			}
			m_stream.Flush();
			m_stream.Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Close();
		}
	}
}

namespace Javax.Crypto.Spec
{
	public class IvParameterSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
	{
		readonly byte[] m_iv;
		public IvParameterSpec(byte[] iv) { m_iv = (byte[])iv.Clone(); }
		public byte[] GetIV() => (byte[])m_iv.Clone();
	}

	public class GCMParameterSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
	{
		readonly byte[] m_iv;
		public GCMParameterSpec(int tLen, byte[] src) { TLen = tLen; m_iv = (byte[])src.Clone(); }
		public int TLen { get; }
		public byte[] GetIV() => (byte[])m_iv.Clone();
	}

	public class PBEKeySpec : Java.Lang.Object, Java.Security.Spec.IKeySpec
	{
		readonly char[] m_password;
		public PBEKeySpec(char[] password) { m_password = (char[])password.Clone(); }
		public char[] GetPassword() => (char[])m_password.Clone();
	}

	public class PBEParameterSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
	{
		public PBEParameterSpec(byte[] salt, int iterationCount) { Salt = (byte[])salt.Clone(); IterationCount = iterationCount; }
		internal byte[] Salt { get; }
		public int IterationCount { get; }
	}

	public class SecretKeySpec : Java.Lang.Object, ISecretKey
	{
		public SecretKeySpec(byte[] key, string algorithm)
		{
			Key = (byte[])key.Clone();
			Algorithm = algorithm;
		}

		internal byte[] Key { get; }
		public string Algorithm { get; }
	}
}
