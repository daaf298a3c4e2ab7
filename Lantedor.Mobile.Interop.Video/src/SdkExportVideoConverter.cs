/*
 * Maps SDK export ASF profiles to the mobile message AsfProfile type, copying Description, Name
 * and Profile into a new object for each entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Interop.Export;
using Lantedor.Mobile.Interop.Interfaces;
using Lantedor.Net.Streaming;
using Lantedor.Sdk;
using Lantedor.Sdk.Media;
using Lantedor.Sdk.Media.Export;
using Lantedor.Sdk.Media.Mobile;

namespace Lantedor.Mobile.Interop.Video
{
	public class SdkExportVideoConverter
	{
		public static IList<Lantedor.Mobile.Common.Messages.AsfProfile> ConvertFrom(List<Lantedor.Sdk.Media.Export.AsfProfile> asfprofiles)
		{
			// Builds a new list in input order; an empty input gives an empty list, and a null
			// input makes the LINQ query throw ArgumentNullException.
			return (
				from profile in asfprofiles
				select new Lantedor.Mobile.Common.Messages.AsfProfile
				{
					Description = profile.Description,
					Name = profile.Name,
					Profile = profile.Profile
				}).ToList<Lantedor.Mobile.Common.Messages.AsfProfile>();
		}
	}
}
