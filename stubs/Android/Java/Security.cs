// Stand-in for java.security / java.security.cert / java.security.spec / java.math.BigInteger / java.util.Date /
// javax.security.auth.x500 (Mono.Android bindings) and the "AndroidKeyStore" provider. Keys are real
// System.Security.Cryptography keys; AndroidKeyStore entries are kept process-wide in the app's data folder
// (<data>/AndroidKeyStore/), RSA pairs as PKCS#12 (key + self-signed certificate), secret keys as raw bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Android.Runtime;

namespace Java.Security
{
	public interface IKey : IJavaObject
	{
		string Algorithm { get; }
	}

	public interface IPrivateKey : IKey { }
	public interface IPublicKey : IKey { }

	public class GeneralSecurityException : Java.Lang.Exception
	{
		public GeneralSecurityException() { }
		public GeneralSecurityException(string message) : base(message) { }
		public GeneralSecurityException(string message, System.Exception cause) : base(message, cause) { }
	}

	public class KeyStoreException : GeneralSecurityException
	{
		public KeyStoreException(string message) : base(message) { }
	}

	public class NoSuchAlgorithmException : GeneralSecurityException
	{
		public NoSuchAlgorithmException(string message) : base(message) { }
	}

	public class InvalidKeyException : GeneralSecurityException
	{
		public InvalidKeyException(string message) : base(message) { }
	}

	public class InvalidAlgorithmParameterException : GeneralSecurityException
	{
		public InvalidAlgorithmParameterException(string message) : base(message) { }
	}

	/// <summary>An RSA key (public or private half) over System.Security.Cryptography.RSA.</summary>
	internal sealed class RsaKey : Java.Lang.Object, IPrivateKey, IPublicKey
	{
		public RsaKey(RSA rsa, bool isPrivate) { Rsa = rsa; IsPrivate = isPrivate; }
		public RSA Rsa { get; }
		public bool IsPrivate { get; }
		public string Algorithm => "RSA";
	}

	public sealed class KeyPair : Java.Lang.Object
	{
		public KeyPair(IPublicKey publicKey, IPrivateKey privateKey) { Public = publicKey; Private = privateKey; }
		public IPublicKey Public { get; }
		public IPrivateKey Private { get; }
	}

	public class KeyPairGenerator : Java.Lang.Object
	{
		readonly string m_algorithm;
		readonly string m_provider;
		Spec.IAlgorithmParameterSpec m_spec;

		KeyPairGenerator(string algorithm, string provider) { m_algorithm = algorithm; m_provider = provider; }

		public static KeyPairGenerator GetInstance(string algorithm) => GetInstance(algorithm, null);

		public static KeyPairGenerator GetInstance(string algorithm, string provider)
		{
			if (!string.Equals(algorithm, "RSA", StringComparison.OrdinalIgnoreCase))
				throw new NoSuchAlgorithmException(algorithm + " KeyPairGenerator not available");
			if (provider != null && provider != KeyStore.AndroidKeyStoreType)
				throw new NoSuchAlgorithmException("no such provider: " + provider);
			return new KeyPairGenerator(algorithm, provider);
		}

		public void Initialize(Spec.IAlgorithmParameterSpec spec) { m_spec = spec; }

		public KeyPair GenerateKeyPair()
		{
			var spec = m_spec as Android.Security.KeyPairGeneratorSpec;
			var rsa = RSA.Create(spec?.KeySize ?? 2048);
			if (m_provider == KeyStore.AndroidKeyStoreType)
			{
				if (spec == null || string.IsNullOrEmpty(spec.Alias))
					throw new Java.Lang.IllegalStateException("KeyPairGenerator not initialized with an alias");
				var request = new CertificateRequest(spec.Subject?.Name ?? "CN=" + spec.Alias, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				var serial = (spec.SerialNumber ?? Math.BigInteger.ValueOf(1)).ToByteArray();
				using (var cert = request.Create(request.SubjectName, X509SignatureGenerator.CreateForRSA(rsa, RSASignaturePadding.Pkcs1),
					spec.StartDate?.ToDateTimeOffset() ?? DateTimeOffset.Now, spec.EndDate?.ToDateTimeOffset() ?? DateTimeOffset.Now.AddYears(1), serial))
				using (var withKey = cert.CopyWithPrivateKey(rsa))
				{
					KeyStore.StoreEntry(spec.Alias, withKey.Export(X509ContentType.Pkcs12), ".p12");
				}
			}
			return new KeyPair(new RsaKey(rsa, false), new RsaKey(rsa, true));
		}
	}

	public class KeyStore : Java.Lang.Object
	{
		internal const string AndroidKeyStoreType = "AndroidKeyStore";
		static readonly object s_lock = new object();
		bool m_loaded;

		KeyStore() { }

		public interface ILoadStoreParameter { }

		/// <summary>The platform's default key store type (an empty store here; the CAs are the machine's).</summary>
		public static string DefaultType => "BKS";

		public static KeyStore GetInstance(string type)
		{
			if (type != AndroidKeyStoreType && type != DefaultType)
				throw new KeyStoreException(type + " not found");
			return new KeyStore();
		}

		public void Load(ILoadStoreParameter param) { m_loaded = true; }

		static string Folder => DataFolder.Sub(AndroidKeyStoreType);

		static string PathOf(string alias, string extension) => Path.Combine(Folder, Uri.EscapeDataString(alias) + extension);

		internal static void StoreEntry(string alias, byte[] data, string extension)
		{
			lock (s_lock)
			{
				DeleteFiles(alias);
				File.WriteAllBytes(PathOf(alias, extension), data);
			}
		}

		static void DeleteFiles(string alias)
		{
			File.Delete(PathOf(alias, ".p12"));
			File.Delete(PathOf(alias, ".key"));
		}

		void CheckLoaded()
		{
			if (!m_loaded)
				throw new KeyStoreException("Uninitialized keystore");
		}

		X509Certificate2 LoadPkcs12(string alias)
		{
			var path = PathOf(alias, ".p12");
			if (!File.Exists(path))
				return null;
			try
			{
				return X509CertificateLoader.LoadPkcs12(File.ReadAllBytes(path), null, X509KeyStorageFlags.Exportable);
			}
			catch (CryptographicException e)
			{
				throw new Java.Security.UnrecoverableKeyException("Failed to obtain information about key: " + e.Message);
			}
		}

		public IKey GetKey(string alias, char[] password)
		{
			CheckLoaded();
			lock (s_lock)
			{
				var secret = PathOf(alias, ".key");
				if (File.Exists(secret))
					return new Javax.Crypto.Spec.SecretKeySpec(File.ReadAllBytes(secret), "AES");
				using (var cert = LoadPkcs12(alias))
					return cert == null ? null : new RsaKey(cert.GetRSAPrivateKey(), true);
			}
		}

		public Cert.Certificate GetCertificate(string alias)
		{
			CheckLoaded();
			lock (s_lock)
			{
				using (var cert = LoadPkcs12(alias))
					return cert == null ? null : new Cert.X509Certificate(X509CertificateLoader.LoadCertificate(cert.RawData));
			}
		}

		public bool ContainsAlias(string alias)
		{
			CheckLoaded();
			return File.Exists(PathOf(alias, ".p12")) || File.Exists(PathOf(alias, ".key"));
		}

		public void DeleteEntry(string alias)
		{
			CheckLoaded();
			lock (s_lock)
				DeleteFiles(alias);
		}
	}

	public class UnrecoverableKeyException : GeneralSecurityException
	{
		public UnrecoverableKeyException(string message) : base(message) { }
	}
}

namespace Java.Security.Spec
{
	public interface IAlgorithmParameterSpec : Android.Runtime.IJavaObject { }

	public interface IKeySpec : Android.Runtime.IJavaObject { }
}

namespace Java.Security.Cert
{
	public abstract class Certificate : Java.Lang.Object
	{
		public abstract Java.Security.IPublicKey PublicKey { get; }
		public abstract byte[] GetEncoded();
	}

	public class X509Certificate : Certificate
	{
		internal X509Certificate(X509Certificate2 certificate) { Native = certificate; }

		internal X509Certificate2 Native { get; }

		public override Java.Security.IPublicKey PublicKey => new Java.Security.RsaKey(Native.GetRSAPublicKey(), false);

		public override byte[] GetEncoded() => Native.RawData;
	}

	public class CertificateException : Java.Security.GeneralSecurityException
	{
		public CertificateException() { }
		public CertificateException(string message) : base(message) { }
	}
}

namespace Java.Math
{
	public class BigInteger : Java.Lang.Object
	{
		readonly System.Numerics.BigInteger m_value;

		BigInteger(System.Numerics.BigInteger value) { m_value = value; }

		public static BigInteger ValueOf(long value) => new BigInteger(value);

		/// <summary>Big-endian two's complement, as Java's toByteArray().</summary>
		public byte[] ToByteArray() => m_value.ToByteArray(isUnsigned: false, isBigEndian: true);
	}
}

namespace Java.Util
{
	public class Date : Java.Lang.Object
	{
		readonly DateTimeOffset m_value;

		public Date() { m_value = DateTimeOffset.Now; }

		/// <summary>Deprecated Java constructor: year minus 1900, month from 0, local time.</summary>
		public Date(int year, int month, int date)
		{
			m_value = new DateTimeOffset(new DateTime(year + 1900, 1, 1).AddMonths(month).AddDays(date - 1));
		}

		/// <summary>Deprecated Java constructor with the time of day.</summary>
		public Date(int year, int month, int date, int hrs, int min, int sec)
		{
			m_value = new DateTimeOffset(new DateTime(year + 1900, 1, 1).AddMonths(month).AddDays(date - 1).Add(new TimeSpan(hrs, min, sec)));
		}

		public Date(long milliseconds) { m_value = DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).ToLocalTime(); }

		public long Time => m_value.ToUnixTimeMilliseconds();

		internal DateTimeOffset ToDateTimeOffset() => m_value;
	}

	public sealed class UUID : Java.Lang.Object
	{
		readonly Guid m_value;

		UUID(Guid value) { m_value = value; }

		public static UUID RandomUUID() => new UUID(Guid.NewGuid());

		public override string ToString() => m_value.ToString("D");
		public override bool Equals(object obj) => obj is UUID other && other.m_value == m_value;
		public override int GetHashCode() => m_value.GetHashCode();
	}
}

namespace Javax.Security.Auth.X500
{
	public sealed class X500Principal : Java.Lang.Object
	{
		public X500Principal(string name) { Name = name; }
		public string Name { get; }
	}
}
