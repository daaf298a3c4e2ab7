using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core.Common
{
	[DataContract]
	public class AcceptedCertificates
	{
		/// <summary>
		/// Used for storing in the object inside the persistent store.
		/// </summary>
		public const string StoreKey = @"AcceptedCertificates";

		/// <summary>
		/// Keys are always lower-cased hostnames; every method lower-cases with the invariant
		/// culture before lookup, so differently cased hostnames share one list.
		/// </summary>
		[DataMember]
		public Dictionary<string, List<AcceptedCertificate>> AcceptedCertificateCollections { get; set; }

		public AcceptedCertificates()
		{
			AcceptedCertificateCollections = new Dictionary<string, List<AcceptedCertificate>>();
		}

		/// <summary>
		/// All operation related to this collection may throw exception. Be sure to catch them.
		/// </summary>
		/// <param name="hostname">The hostname/sub-domain for which the certificate is accepted.</param>
		/// <param name="certificate">The certificate being accepted. Note that the certificate object must have a valid thumbprint.</param>
		/// <exception cref="ArgumentNullException">if certificate is null.</exception>
		/// <exception cref="ArgumentException">if hostname is empty or certificate has null thumbprint.</exception>
		public void AddUpdateAcceptedCertificate(string hostname, AcceptedCertificate certificate)
		{
			// Validation runs before anything is touched, so a rejected call leaves the collection
			// unchanged.
			if (string.IsNullOrEmpty(hostname))
				throw new ArgumentException(@"hostname cannot be empty", nameof(hostname));
			if (certificate == null)
				throw new ArgumentNullException(nameof(certificate));
			if (certificate.Thumbprint == null)
				throw new ArgumentException(@"thumbprint of certificate cannot be empty", nameof(certificate));

			List<AcceptedCertificate> accepted;
			var hostKey = hostname.ToLowerInvariant();
			// A new host gets a copy of the certificate, while an existing host stores the
			// caller's object itself, so later changes by the caller show up in that list.
			if (AcceptedCertificateCollections.TryGetValue(hostKey, out accepted) == false)
			{
				accepted = new List<AcceptedCertificate>();
				var cert = new AcceptedCertificate
				{
					AcceptedType = certificate.AcceptedType, // Avoid manipulation of object in list
					Thumbprint = certificate.Thumbprint
				};
				accepted.Add(cert);
			}
			else
			{
				// Entries match by thumbprint bytes, not by reference. Re-accepting a thumbprint
				// replaces the old entry, so its AcceptedType can change (for example from Once to
				// a permanent type) without a duplicate.
				var item = accepted.FirstOrDefault(c => c.Thumbprint.SequenceEqual(certificate.Thumbprint));
				if (item != null && item.Thumbprint != null)
					accepted.Remove(item);
				accepted.Add(certificate);
			}

			// Writes the list back under the lower-cased key; for an existing host this is the
			// same list object.
			AcceptedCertificateCollections[hostKey] = accepted;
		}

		/// <summary>
		/// Retrieves all the server certificates that are accepted for the specified hostname.
		/// </summary>
		/// <param name="hostname">The hostname/sub-domain for which the certificate is accepted.</param>
		/// <returns>Returns a list containing accepted certificates. May return an empty list if there is no list for specified hostname.</returns>
		/// <exception cref="ArgumentException">if hostname is empty.</exception>
		public List<AcceptedCertificate> GetAcceptedCertificates(string hostname)
		{
			if (string.IsNullOrEmpty(hostname))
				throw new ArgumentException(@"hostname cannot be empty", nameof(hostname));

			List<AcceptedCertificate> accepted;
			// An unknown host yields a fresh empty list that is not stored, so adding to it has no
			// effect on the collection. A known host returns the stored list itself.
			return !AcceptedCertificateCollections.TryGetValue(hostname.ToLowerInvariant(), out accepted)
					? new List<AcceptedCertificate>()
					: accepted;
		}

		/// <summary>
		/// Determines if a certificate is in the persistent store collection.
		/// </summary>
		/// <param name="hostname">The hostname/sub-domain for which the certificate is accepted.</param>
		/// <param name="certificate">The certificate being looked up. It must have a thumbprint.</param>
		/// <returns>The boolean value that signifies if the certificate is in persistent store collection.</returns>
		/// <exception cref="ArgumentNullException">if certificate is null.</exception>
		/// <exception cref="ArgumentException">if hostname is empty or certificate has null thumbprint.</exception>
		public bool IsInPersistentStore(string hostname, AcceptedCertificate certificate)
		{
			if (string.IsNullOrEmpty(hostname))
				throw new ArgumentException(@"hostname cannot be empty", nameof(hostname));
			if (certificate == null)
				throw new ArgumentNullException(nameof(certificate));
			if (certificate.Thumbprint == null)
				throw new ArgumentException(@"thumbprint of certificate cannot be empty", nameof(certificate));

			// Any failure during lookup, such as a stored entry with a null thumbprint, is
			// reported as not accepted rather than thrown.
			try
			{
				List<AcceptedCertificate> accepted;
				return AcceptedCertificateCollections.TryGetValue(hostname.ToLowerInvariant(), out accepted)
					&& accepted.Any(c => c.Thumbprint.SequenceEqual(certificate.Thumbprint) && c.AcceptedType == certificate.AcceptedType);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Removes all accepted certificates from the list.
		/// </summary>
		/// <param name="hostname">The hostname for which all the certificates have to be removed.</param>
		/// <exception cref="ArgumentException">if hostname is empty.</exception>
		public void RemoveAllCertificates(string hostname)
		{
			if (string.IsNullOrEmpty(hostname))
				throw new ArgumentException(@"hostname cannot be empty", nameof(hostname));

			// Removing a host that is not present is not an error.
			AcceptedCertificateCollections.Remove(hostname.ToLowerInvariant());
		}

		/// <summary>
		/// Removes all accepted certificates from the list that were accepted with AcceptedType.Once.
		/// </summary>
		public void RemoveAllOnceCertificates()
		{
			// Changes are gathered here and applied after the loop, because assigning to the
			// dictionary while enumerating it would throw.
			var store = new Dictionary<string, List<AcceptedCertificate>>();
			foreach (var item in AcceptedCertificateCollections)
			{
				var key = item.Key;
				var value = item.Value;
				// The Once entries are copied with ToList first so that removing them from the
				// list does not disturb this query.
				var once = value.Where(c => c.AcceptedType == AcceptedType.Once).ToList();
				foreach (var onceCertificate in once)
					value.Remove(onceCertificate);
				// A host whose list becomes empty keeps its key with an empty list; it is not
				// removed.
				if (once.Count > 0)
					store[key] = value;
			}

			if (store.Count > 0)
			{
				foreach (var item in store)
					AcceptedCertificateCollections[item.Key] = item.Value;
			}
		}
	}
}
