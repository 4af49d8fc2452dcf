/*
 * Holds a session split's start and end times, kept in memory as universal time and written to XML
 * as local-time "yyyy-MM-dd HH:mm" attributes.
 */
using EVDELIX.Common;
using System;
using System.Xml.Serialization;

namespace EVDELIX.Indicator.MarketProfilePlus.Classes
{
	[XmlType("CustomSessionSplit")]
	public class CustomSessionSplit : BasicObjectBase
	{
		public CustomSessionSplit() { }

		public CustomSessionSplit(DateTime start, DateTime end) { Start = start; End = end; }

		[XmlIgnore]
		public DateTime Start { get; set; }
		[XmlAttribute("Start")]
		public string StartXml
		{
			// Seconds are dropped, so an XML round trip truncates Start to the minute; an
			// Unspecified Kind is treated as universal time by ToLocalTime.
			get => Start.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
			set
			{
				// Text not in the exact format leaves Start unchanged; matching text is read as
				// local time and stored as UTC.
				if (DateTime.TryParseExact(value, "yyyy-MM-dd HH:mm", null, System.Globalization.DateTimeStyles.AssumeLocal | System.Globalization.DateTimeStyles.AdjustToUniversal, out var result))
					Start = result;
			}
		}

		[XmlIgnore]
		public DateTime End { get; set; }
		[XmlAttribute("End")]
		public string EndXml
		{
			get => End.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
			set
			{
				// Same parsing rule as StartXml; failed parses keep the previous End.
				if (DateTime.TryParseExact(value, "yyyy-MM-dd HH:mm", null, System.Globalization.DateTimeStyles.AssumeLocal | System.Globalization.DateTimeStyles.AdjustToUniversal, out var result))
					End = result;
			}
		}
	}
}
