// Stand-in for android.security.KeyPairGeneratorSpec (Mono.Android binding): the parameters of an RSA key pair
// generated into the AndroidKeyStore (see Java/Security.cs).
using System;
using Android.Content;
using Java.Security.Spec;

namespace Android.Security
{
	public sealed class KeyPairGeneratorSpec : Java.Lang.Object, IAlgorithmParameterSpec
	{
		KeyPairGeneratorSpec() { }

		public string Alias { get; private set; }
		public Javax.Security.Auth.X500.X500Principal Subject { get; private set; }
		public Java.Math.BigInteger SerialNumber { get; private set; }
		public Java.Util.Date StartDate { get; private set; }
		public Java.Util.Date EndDate { get; private set; }
		public int KeySize => 2048;

		public sealed class Builder : Java.Lang.Object
		{
			readonly KeyPairGeneratorSpec m_spec = new KeyPairGeneratorSpec();

			public Builder(Context context)
			{
				if (context == null)
					throw new Java.Lang.IllegalArgumentException("context == null");
			}

			public Builder SetAlias(string alias) { m_spec.Alias = alias; return this; }
			public Builder SetSubject(Javax.Security.Auth.X500.X500Principal subject) { m_spec.Subject = subject; return this; }
			public Builder SetSerialNumber(Java.Math.BigInteger serialNumber) { m_spec.SerialNumber = serialNumber; return this; }
			public Builder SetStartDate(Java.Util.Date startDate) { m_spec.StartDate = startDate; return this; }
			public Builder SetEndDate(Java.Util.Date endDate) { m_spec.EndDate = endDate; return this; }

			public KeyPairGeneratorSpec Build()
			{
				// Unlike Android, an empty alias or an end date before the start date is accepted
				// here.
				if (m_spec.Alias == null || m_spec.Subject == null || m_spec.SerialNumber == null || m_spec.StartDate == null || m_spec.EndDate == null)
					throw new Java.Lang.IllegalArgumentException("alias, subject, serial number, start and end dates are required");
				return m_spec;
			}
		}
	}
}
