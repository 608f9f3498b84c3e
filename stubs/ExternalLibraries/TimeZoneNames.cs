// Stand-in for the TimeZoneNames library, written from the program's callers: only the
// standard-time abbreviation of a zone, worked out with the NodaTime time zone database.
using System;
using System.Linq;
using NodaTime;
using NodaTime.TimeZones;

namespace TimeZoneNames
{
    /// <summary>
    /// Abbreviations of a time zone.
    /// </summary>
    public class TimeZoneValues
    {
        /// <summary>
        /// Abbreviation in standard (non-daylight) time, such as "EST".
        /// </summary>
        public string Standard { get; set; }
    }

    public static class TZNames
    {
        /// <summary>
        /// Returns the abbreviations of the zone named by a Windows id or standard name (such as
        /// "Eastern Standard Time") or an IANA id (such as "America/New_York"), or null when the
        /// zone is unknown. The language is accepted for the callers but not used: the
        /// abbreviations come from the time zone database, which has them in one form only.
        /// </summary>
        public static TimeZoneValues GetAbbreviationsForTimeZone(string timeZoneId, string language)
        {
            if (string.IsNullOrEmpty(timeZoneId))
            {
                return null;
            }

            DateTimeZone zone = FindZone(timeZoneId);
            if (zone == null)
            {
                // A standard name that is not an id (such as "Coordinated Universal Time", the
                // standard name of the Windows zone "UTC") is looked up among the system zones.
                string systemId = TimeZoneInfo.GetSystemTimeZones()
                    .Where(x => x.StandardName == timeZoneId)
                    .Select(x => x.Id)
                    .FirstOrDefault();
                zone = systemId == null ? null : FindZone(systemId);
            }
            if (zone == null)
            {
                return null;
            }

            // The earliest standard-time interval within a year either side of now. Zones without
            // daylight saving have a single interval that covers now.
            Instant now = SystemClock.Instance.GetCurrentInstant();
            ZoneInterval standard = zone.GetZoneIntervals(now - Duration.FromDays(366), now + Duration.FromDays(366))
                .FirstOrDefault(x => x.Savings == Offset.Zero);
            return standard == null ? null : new TimeZoneValues { Standard = standard.Name };
        }

        /// <summary>
        /// Zone of a Windows id (mapped to its IANA zone) or of an IANA id; null when unknown.
        /// </summary>
        private static DateTimeZone FindZone(string id)
        {
            string ianaId;
            if (!TzdbDateTimeZoneSource.Default.WindowsMapping.PrimaryMapping.TryGetValue(id, out ianaId))
            {
                ianaId = id;
            }
            return DateTimeZoneProviders.Tzdb.GetZoneOrNull(ianaId);
        }
    }
}
