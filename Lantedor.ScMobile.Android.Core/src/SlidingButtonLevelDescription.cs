/*
 * Describes the discrete levels of a sliding control as XML-serializable records. An asset holds a
 * levels root with level elements; each record carries the value to report, the number to display
 * and a unit naming an Android string resource. The provider opens and deserializes that asset
 * only on the first read of LevelDescriptions, and the resulting sequence is reused afterwards.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Android.Content.Res;
using Lantedor.Mobile.Core.Data;

namespace Lantedor.ScMobile.Android.Core
{
    [XmlRoot(ElementName = "level")]
    public class SlidingButtonLevelDescription
    {
        [XmlAttribute(AttributeName = "actualvalue")]
        public int ActualValue { get; set; }

        /// <summary>
        /// Not read from XML; it is filled only as a side effect of the setter of
        /// SerializedDisplayUnitRessource, so it stays 0 when that attribute is absent.
        /// </summary>
        [XmlIgnore]
        public int DisplayUnitStringRessourceId { get; private set; }

        [XmlAttribute(AttributeName = "displayvalue")]
        public int DisplayValue { get; set; }

        [XmlAttribute(AttributeName = "displayunitofmeasure")]
        public string SerializedDisplayUnitRessource
        {
            get { return m_serializedDisplayUnitRessource; }
            set
            {
                // Empty or null input is rejected here, so the deserialization of the whole level
                // list fails rather than producing a level without a unit.
                if (String.IsNullOrEmpty(value))
                {
                    throw new Exception("Element displayunitofmeasure is not a valid string resource identifier");
                }

                // Everything up to and including the word string and any following non-word
                // characters is split off; for an input such as @string/UnitLabel the pieces are
                // an empty string and UnitLabel, and the first non-empty piece becomes the field
                // name.
                var targetField = Regex.Split(value, ".*string\\W*").Where(s => !string.IsNullOrEmpty(s)).FirstOrDefault();
                if (targetField == null)
                {
                    throw new Exception("Element displayunitofmeasure is not a valid string resource identifier");
                }
                
                // The name is matched case-sensitively against the public static fields of the
                // generated Resource.String class, whose values are the resource ids.
                var fieldInfo = typeof(Resource.String).GetFields(BindingFlags.Static | BindingFlags.Public)
                    .Where(f => f.Name.Equals(targetField, StringComparison.InvariantCulture)).FirstOrDefault();
                if (fieldInfo == null)
                {
                    throw new Exception("Element displayunitofmeasure is not a valid string resource identifier");
                }

                // The id is stored before the raw text, and both assignments follow all checks, so
                // a rejected value changes neither.
                DisplayUnitStringRessourceId = (int)fieldInfo.GetValue(null);
                this.m_serializedDisplayUnitRessource = value;
            }
        }

        private string m_serializedDisplayUnitRessource = string.Empty;
    }

    [XmlRoot(ElementName = "levels")]
    public class SlidingButtonLevelDescriptionList
    {
        [XmlElement(ElementName = "level")]
        public SlidingButtonLevelDescription[] Levels { get; set; }
    }

    /// <summary>
    ///   Sliding button level descriptions provider. Initialized with the XML name of the asset to find and instanciate the whole
    /// class. The level description lazy assignment does the actual population of the list description as soon as the first variable
    /// access occurs.  
    /// </summary>
    public class SlidingButtonLevelDescriptionsProvider
    {
        private readonly Lazy<System.Collections.Generic.IEnumerable<SlidingButtonLevelDescription>> m_lazyListDescription;

        public System.Collections.Generic.IEnumerable<SlidingButtonLevelDescription> LevelDescriptions
        {
            get { return m_lazyListDescription.Value; }
        }

        public SlidingButtonLevelDescriptionsProvider(AssetManager assetManager, string assetFileName)
        {
            // With the default Lazy mode the loader runs at most once; if it throws, the same
            // exception is rethrown on every later access.
            m_lazyListDescription = new Lazy<System.Collections.Generic.IEnumerable<SlidingButtonLevelDescription>>(
                () => { return LoadDescriptionsFromAsset(assetManager, assetFileName); });
        }

        private System.Collections.Generic.IEnumerable<SlidingButtonLevelDescription> LoadDescriptionsFromAsset(AssetManager assetManager, string assetFileName)
        {
            using (var reader = new System.IO.StreamReader(assetManager.Open(assetFileName)))
            {
                // The whole asset is read into a string and parsed as a levels root; the Levels
                // array is returned in document order, which is the order of the levels.
                var slidingButtonDescriptionXml = SerializationHelper.ParseXml<SlidingButtonLevelDescriptionList>(reader.ReadToEnd());
                return slidingButtonDescriptionXml.Levels;
            }
        }
    }
}
