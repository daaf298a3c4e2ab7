using System;
using System.Runtime.Serialization;

namespace Lantedor.Mobile.Core.Tracking
{
	/// <summary>
	/// Base POCO to carry crash data.
	/// </summary>
	[DataContract]
	public class CrashData
	{
		/// <summary>
		/// Holds crash details.
		/// </summary>
		[DataMember(Name = nameof(CrashDetails))]
		public string CrashDetails{ get; set; }
		/// <summary>
		/// Holds the time at which crash occured.
		/// </summary>
		[DataMember(Name = nameof(UtcCrashTime))]
		public DateTime UtcCrashTime{ get; set; }
	}
}
