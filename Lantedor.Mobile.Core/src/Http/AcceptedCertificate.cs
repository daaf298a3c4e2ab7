using System.Runtime.Serialization;

namespace Lantedor.Mobile.Core.Http
{
	[DataContract]
	public class AcceptedCertificate
	{
		/// <summary>
		/// nameof ties the serialized key to the property name, so renaming the property changes
		/// the key that stored data is read under.
		/// </summary>
		[DataMember(Name = nameof(AcceptedType))]
		public AcceptedType AcceptedType { get; set; }

		[DataMember(Name = nameof(Thumbprint))]
		public byte[] Thumbprint { get; set; }
	}
}
