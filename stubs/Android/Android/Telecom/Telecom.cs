// Stand-in for android.telecom (Mono.Android binding): phone accounts registered with the telecom manager, looked
// up by handle.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.Telecom
{
	public sealed class PhoneAccountHandle : Java.Lang.Object, IParcelable
	{
		public PhoneAccountHandle(ComponentName componentName, string id)
		{
			ComponentName = componentName;
			Id = id;
		}

		public ComponentName ComponentName { get; }
		public string Id { get; }

		public override bool Equals(object obj) => obj is PhoneAccountHandle other && Equals(other.ComponentName, ComponentName) && other.Id == Id;
		public override int GetHashCode() => HashCode.Combine(ComponentName, Id);
	}

	public sealed class PhoneAccount : Java.Lang.Object, IParcelable
	{
		PhoneAccount(PhoneAccountHandle handle, string label, int capabilities)
		{
			AccountHandle = handle;
			Label = label;
			Capabilities = capabilities;
		}

		public PhoneAccountHandle AccountHandle { get; }
		public string Label { get; }
		public int Capabilities { get; }

		public sealed class Builder : Java.Lang.Object
		{
			readonly PhoneAccountHandle m_handle;
			readonly string m_label;
			int m_capabilities;

			public Builder(PhoneAccountHandle accountHandle, string label)
			{
				m_handle = accountHandle;
				m_label = label;
			}

			public Builder SetCapabilities(int value)
			{
				m_capabilities = value;
				return this;
			}

			public PhoneAccount Build() => new PhoneAccount(m_handle, m_label, m_capabilities);
		}
	}

	public class TelecomManager : Java.Lang.Object
	{
		public const string ExtraPhoneAccountHandle = "android.telecom.extra.PHONE_ACCOUNT_HANDLE";

		/// <summary>
		/// Accounts live only in this object; Android keeps registered accounts in the system.
		/// </summary>
		readonly Dictionary<PhoneAccountHandle, PhoneAccount> m_accounts = new Dictionary<PhoneAccountHandle, PhoneAccount>();

		public void RegisterPhoneAccount(PhoneAccount account)
		{
			if (account == null)
				throw new Java.Lang.IllegalArgumentException("account == null");
			lock (m_accounts)
				m_accounts[account.AccountHandle] = account;
		}

		public PhoneAccount GetPhoneAccount(PhoneAccountHandle account)
		{
			lock (m_accounts)
				return m_accounts.TryGetValue(account, out var found) ? found : null;
		}
	}
}
