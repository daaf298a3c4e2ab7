/*
 * Mapped counterpart of AdjustmentRule: a timezone id, a year and its span models, without XML
 * attributes.
 */
using AutoMapper;
using System.Collections.Generic;

namespace Lantedor.ScMobile.Core {
    public class AdjustmentRuleModel {
        public string TimezoneId { get; set; }

        public List<AdjustmentSpanModel> TimeZoneAdjustmentSpans { get; set; }

        public int Year { get; set; }
    }
}
