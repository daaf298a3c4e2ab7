/*
 * Data-contract record pairing a certificate thumbprint's raw bytes with its AcceptedType value.
 */
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core.Common
{
	[DataContract]
	public class AcceptedCertificate
	{
		[DataMember(Name = nameof(AcceptedType))]
		public AcceptedType AcceptedType { get; set; }

		[DataMember(Name = nameof(Thumbprint))]
		public byte[] Thumbprint { get; set; }
	}
}
