using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    //
    // <?xml version="1.0" encoding="GB2312"?>
    // <rsp stat="ok">
    //     <timezoneinfo>
    //       <appliedTimeZoneString>(GMT+08:00)(2009-01-01 ~ 2015-12-31)北京标准时间中国全境；(2016-01-01 ~ 9999-12-31)北京标准时间中国全境，亚洲/台湾使用夏令时间«FAnother,America/Buenos_Aires使用夏令时间«B</appliedTimeZoneString>
    //       <rules>
    //         <rule idx="0">
    //           <datestart>2008-01-01T00:00:00</datestart>
    //           <dateend>2015-12-31T23:59:59</dateend>
    //           <datadisplayname>(GMT+08:00)(2016-01-01 ~ 9999-12-31)北京标准时间中国全境，亚洲/台湾使用夏令时间</datadisplayname>
    //           <daylight>false</daylight>
    //           <bias>-480</bias>
    //           <begindst>
    //             <rule>
    //               <timeofday>60</timeofday>
    //               <weekday>2</weekday>
    //               <day>0</day>
    //               <month>3</month>
    //             </rule>
    //             <rule>
    //               <timeofday>60</timeofday>
    //               <weekday>5</weekday>
    //               <day>0</day>
    //               <month>9</month>
    //             </rule>
    //           </begindst>
    //         </rule>
    //         <rule idx="1">
    //           <datestart>2016-01-01T00:00:00</datestart>
    //           <dateend>9999-12-31T23:59:59</dateend>
    //           <datadisplayname>(GMT+08:00)(2009-01-01 ~ 2015-12-31)北京标准时间中国全境；(2016-01-01 ~ 9999-12-31)北京标准时间中国全境，亚洲/台湾使用夏令时间，Another,Buenos Aires使用夏令时间</datadisplayname>
    //           <daylight>false</daylight>
    //           <bias>-480</bias>
    //           <begindst>
    //             <rule>
    //               <timeofday>60</timeofday>
    //               <weekday>2</weekday>
    //               <day>0</day>
    //               <month>3</month>
    //             </rule>
    //             <rule>
    //               <timeofday>120</timeofday>
    //               <weekday>5</weekday>
    //               <day>0</day>
    //               <month>9</month>
    //             </rule>
    //           </begindst>
    //           <enddst>
    //             <rule>
    //               <timeofday>120</timeofday>
    //               <weekday>6</weekday>
    //               <day>1</day>
    //               <month>4</month>
    //             </rule>
    //             <rule>
    //               <timeofday>120</timeofday>
    //               <weekday>6</weekday>
    //               <day>1</day>
    //               <month>10</month>
    //             </rule>
    //           </enddst>
    //         </rule>
    //       </rules>
    //    </timezoneinfo>
    // </rsp>
    //
    // Multiple rules returned for TimeZone:  Pacific Time (US & Canada)
    //
    //<?xml version="1.0" encoding="utf-8" standalone="yes" ?>
    //<rsp stat="ok">
    //    <timezoneinfo>
    //      <appliedTimeZoneString>(GMT-08:00)(1987-10-25 ~ 2006-03-31)Pacific Time (US & Canada)(2007-03-11 ~ )Pacific Time (US & Canada)</appliedTimeZoneString>
    //      <rules>
    //        <rule idx="0">
    //          <datestart>1987-10-25T00:00:00</datestart>
    //          <dateend>2006-03-31T23:59:59</dateend>
    //          <datadisplayname>(GMT-08:00)(2007-03-11 ~ )Pacific Time (US &amp; Canada)</datadisplayname>
    //          <daylight>false</daylight>
    //          <bias>480</bias>
    //          <begindst>
    //            <rule>
    //              <timeofday>120</timeofday>
    //              <weekday>0</weekday>
    //              <day>0</day>
    //              <month>4</month>
    //            </rule>
    //            <rule>
    //              <timeofday>120</timeofday>
    //              <weekday>0</weekday>
    //              <day>0</day>
    //              <month>10</month>
    //            </rule>
    //          </begindst>
    //        </rule>
    //        <rule idx="1">
    //          <datestart>2007-03-11T00:00:00</datestart>
    //          <dateend>9999-12-31T23:59:59</dateend>
    //          <datadisplayname>(GMT-08:00)(1987-10-25 ~ 2006-03-31)Pacific Time (US &amp; Canada)</datadisplayname>
    //          <daylight>false</daylight>
    //          <bias>480</bias>
    //          <begindst>
    //            <rule>
    //              <timeofday>120</timeofday>
    //              <weekday>0</weekday>
    //              <day>2</day>
    //              <month>3</month>
    //            </rule>
    //            <rule>
    //              <timeofday>120</timeofday>
    //              <weekday>0</weekday>
    //              <day>1</day>
    //              <month>11</month>
    //            </rule>
    //          </begindst>
    //          <enddst>
    //            <rule>
    //              <timeofday>120</timeofday>
    //              <weekday>0</weekday>
    //              <day>1</day>
    //              <month>4</month>
    //            </rule>
    //            <rule>
    //              <timeofday>120</timeofday>
    //              <weekday>0</weekday>
    //              <day>5</day>
    //              <month>10</month>
    //            </rule>
    //          </enddst>
    //        </rule>
    //      </rules>
    //    </timezoneinfo>
    //</rsp>
    //
    //
    [XmlRoot("rsp", IsNullable = false)]
    public class GetTimezoneInfoResult
    {
        #region Public Properties

        /// <summary>
        /// Maps the timezoneinfo element under the rsp root onto AdjustmentRuleRestResult.
        /// IsNullable = false means a null TimezoneInfo is omitted on write rather than sent as
        /// xsi:nil. The stat attribute has no member here and is skipped by default. If a reply
        /// lacks timezoneinfo, TimezoneInfo stays null, so it must be checked before its rules are
        /// read.
        /// </summary>
        [XmlElement("timezoneinfo", IsNullable = false)]
        public AdjustmentRuleRestResult TimezoneInfo { get; set; }

        #endregion
    }
}
