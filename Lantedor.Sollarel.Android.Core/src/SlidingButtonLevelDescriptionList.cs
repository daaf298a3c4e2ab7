/*
 * Root <levels> element; each <level> child becomes one Levels entry, in document order.
 */
using System.Xml.Serialization;

namespace Lantedor.Sollarel.Android.Core
{
	[XmlRoot("levels")]
	public class SlidingButtonLevelDescriptionList
	{
		[XmlElement("level")]
		public SlidingButtonLevelDescription[] Levels { get; set; }
	}
}
