using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    /// <summary>
    /// Holds the timestamp already parsed as a DateTime, while BookmarkXml keeps the wire string.
    /// </summary>
    public class Bookmark
    {
        public string Message { get; set; }

        public int OffsetInMinutes { get; set; }

        public DateTime TimestampUtc { get; set; }

        public string TimeZoneAbbreviation { get; set; }
    }

    public class GetBookmarksCommandResult
    {
        public List<Bookmark> Bookmarks { get; set; }
    }

//    
//    The server side expect a result that looks like this
//
//    Request:  /rest/command?slug=getbookmarks&start=2016-05-17T09:51:44Z&end=2017-06-17T11:16:39Z
//    
//    Response:
//    <?xml version="1.0" encoding="utf-8" standalone="yes" ?>
//    <rsp stat="ok">
//      <bookmarks>
//        <bookmark>
//          <abbreviation>UTC</abbreviation>
//          <message>Bookmark test 12</message>
//          <offsetInMinutes>0</offsetInMinutes>
//          <timestamp>2017-06-07T14:48:43</timestamp>
//        </bookmark>
//        <bookmark>
//          <abbreviation>UTC</abbreviation>
//          <message>Bookmark test 15</message>
//          <offsetInMinutes>0</offsetInMinutes>
//          <timestamp>2017-06-07T15:48:29</timestamp>
//        </bookmark>
//        <bookmark>
//          <abbreviation>UTC</abbreviation>
//          <message>Bookmark test 16</message>
//          <offsetInMinutes>0</offsetInMinutes>
//          <timestamp>2017-06-07T16:19:54</timestamp>
//        </bookmark>
//        <bookmark>
//          <abbreviation>UTC</abbreviation>
//          <message>Test bookmark - Beta patch</message>
//          <offsetInMinutes>0</offsetInMinutes>
//          <timestamp>2017-06-08T14:50:08</timestamp>
//        </bookmark>
//      </bookmarks>
//    </rsp>
//
    [XmlRoot("rsp", IsNullable = false)]
    public class GetBookmarksCommandResultXml
    {
        [XmlArray("bookmarks")]
        [XmlArrayItem("bookmark")]
        public List<BookmarkXml> Bookmarks { get; set; }
    }

    public class BookmarkXml
    {
        [XmlElement("message")]
        public string Message { get; set; }

        [XmlElement("offsetInMinutes")]
        public int OffsetInMinutes { get; set; }

        /// <summary>
        /// Not cached: each read reparses TimestampUtcAsString, and a null or badly formatted
        /// string throws here. XmlIgnore keeps it out of the XML.
        /// </summary>
        [XmlIgnore]
        public DateTime TimestampUtc
        {
            get
            {
                // The "s" string carries no zone. The kind is set to Utc from Ticks without
                // shifting, so "2017-06-07T14:48:43" stays 14:48:43 UTC.
                return new DateTime(DateTime.ParseExact(TimestampUtcAsString, "s", CultureInfo.InvariantCulture).Ticks, DateTimeKind.Utc);
            }
        }

        [XmlElement("timestamp")]
        public string TimestampUtcAsString { get; set; }

        [XmlElement("abbreviation")]
        public string TimeZoneAbbreviation { get; set; }
    }
}
