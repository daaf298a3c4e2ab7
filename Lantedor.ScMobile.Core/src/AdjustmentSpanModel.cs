/*
 * Mapped counterpart of AdjustmentSpan that holds the UTC dates as DateTime directly; local start
 * and end are computed on each read, e.g. 12:00 UTC with an offset of 90 gives 13:30.
 */
using System;

namespace Lantedor.ScMobile.Core {

    public class AdjustmentSpanModel {
        public DateTime LocalEndDate {
            get {
                return UtcEndDate.AddMinutes(UtcOffsetMinutes);
            }
        }

        public DateTime LocalStartDate {
            get {
                return UtcStartDate.AddMinutes(UtcOffsetMinutes);
            }
        }

        public string TimezoneAbbreviation { get; set; }

        public DateTime UtcEndDate { get; set; }

        public int UtcOffsetMinutes { get; set; }

        public DateTime UtcStartDate { get; set; }
    }
}
