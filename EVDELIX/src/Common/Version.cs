/*
 * Derives a build number from a time stamp read out of the assembly file, and exposes it with the
 * file and assembly version details as static properties.
 */
using System;

namespace EVDELIX.Common
{
    internal static class Version
    {
        static private long buildNumber;
        static public long BuildNumber {
            get {
                // Zero means the value is not yet computed, and the result is cached after the
                // first read. The format yields ten digits, two each for year, month, day, hour
                // and minute.
                if (buildNumber == 0) {
                    var linkerTimestamp = GetLinkerTimestamp();
                    buildNumber = long.Parse(linkerTimestamp.ToString("yyMMddHHmm"));
                }
                return buildNumber;
            }
        }

        static public string ProductVersion { get { return BuildNumber.ToString(); } }

        static public System.Reflection.Assembly Assembly { get { return System.Reflection.Assembly.GetAssembly(typeof(Version)); } }
        static public System.Diagnostics.FileVersionInfo FileVersion { get { return System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.Location); } }
        static public string AssemblyVersion { get { return string.Format("{0}.{1}", Assembly.GetName().Version.Major, Assembly.GetName().Version.Minor); } }

        static private DateTime GetLinkerTimestamp()
        {
            var fileLocation = System.Reflection.Assembly.GetCallingAssembly().Location;

            var buffer = new byte[2048];
            using (var stream = new System.IO.FileStream(fileLocation, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                stream.Read(buffer, 0, 2048);
            // Reads a 32-bit offset at byte 60, then a seconds-since-1970 count 8 bytes past that
            // offset.
            var offset = BitConverter.ToInt32(buffer, 60);

            var secondsSince1970 = BitConverter.ToInt32(buffer, offset + 8);
            var utcDateTime = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(secondsSince1970);
            // Only the whole-hour part of the UTC offset is added, so a +5:30 offset shifts the
            // time by 5 hours.
            var localDateTime = utcDateTime.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(utcDateTime).Hours);

            return localDateTime;
        }
    }
}
