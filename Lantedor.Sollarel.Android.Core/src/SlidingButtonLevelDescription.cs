/*
 * Holds one <level> element of the level-description XML; the unit attribute is validated and
 * resolved to a string resource id while it is deserialized.
 */
using System.Xml.Serialization;
using System.Reflection;
using System.Linq;
using Lantedor.Sollarel.Android.Core;

namespace Lantedor.Sollarel.Android.Core
{
	[XmlRoot("level")]
	public class SlidingButtonLevelDescription
	{
		private string m_serializedDisplayUnitRessource = string.Empty;

		[XmlAttribute("actualvalue")]
		public int ActualValue { get; set; }

		[XmlIgnore]
		public int DisplayUnitStringRessourceId { get; private set; }

		[XmlAttribute("displayvalue")]
		public int DisplayValue { get; set; }

		[XmlAttribute("displayunitofmeasure")]
		public string SerializedDisplayUnitRessource
		{
			get { return m_serializedDisplayUnitRessource; }
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					throw new System.Exception("Element displayunitofmeasure is not a valid string resource identifier");
				}

				// The greedy pattern strips everything through the last "string" and any following
				// non-word characters, e.g. "@string/unit_x" splits into "" and "unit_x"; text
				// without "string" is used whole.
				string targetField = System.Text.RegularExpressions.Regex.Split(value, ".*string\\W*").Where(s => !string.IsNullOrEmpty(s)).FirstOrDefault();
				if (targetField == null)
				{
					throw new System.Exception("Element displayunitofmeasure is not a valid string resource identifier");
				}

				// Case-sensitive lookup among public static fields of Resource.String; a miss
				// throws during deserialization.
				FieldInfo idField = typeof(Resource.String).GetFields(BindingFlags.Static |
				                                                         BindingFlags.Public)
				                                              .Where(f => f.Name.Equals(targetField, System.StringComparison.InvariantCulture))
				                                              .FirstOrDefault();
				if (idField == null)
				{
					throw new System.Exception("Element displayunitofmeasure is not a valid string resource identifier");
				}

				// The raw text is stored only after the id resolves.
				DisplayUnitStringRessourceId = (int)idField.GetValue(null);
				m_serializedDisplayUnitRessource = value;
			}
		}
	}
}
