/*
 * Parses a dotted version into three integers and orders versions part by part, numerically rather
 * than as text.
 */
using System;

namespace RenroLor.Models.Velrora
{
    public class VersionBreakdown : IEquatable<VersionBreakdown>, IComparable<VersionBreakdown>
    {
        /// <summary>
        /// Creates a version breakdown from a string
        /// </summary>
        public static VersionBreakdown GetVersion(string versionString) {
            String[] versionParts = versionString.Split('.');
            return new VersionBreakdown(int.Parse(versionParts[0]), int.Parse(versionParts[1]), int.Parse(versionParts[2]));
        }

        private int majorVersion;
        private int minorVersion;
        private int subVersion;

        public VersionBreakdown(int majorVersion, int minorVersion, int subVersion)
        {
            this.majorVersion = majorVersion;
            this.minorVersion = minorVersion;
            this.subVersion = subVersion;
        }

        public int CompareTo(VersionBreakdown other)
        {
            // Compares major, then minor, then sub. For example, 1.9.0 against 1.10.0 returns -1
            // because 9 is less than 10, whereas a string comparison would put 1.9 after.
            if (majorVersion > other.majorVersion)
                return 1;
            if (majorVersion < other.majorVersion)
                return -1;

            if (minorVersion > other.minorVersion)
                return 1;
            if (minorVersion < other.minorVersion)
                return -1;

            if (subVersion > other.subVersion)
                return 1;
            if (subVersion < other.subVersion)
                return -1;

            return 0;
        }

        public bool Equals(VersionBreakdown other)
        {
            return majorVersion == other.majorVersion && minorVersion == other.minorVersion && subVersion == other.subVersion;
        }

        public override string ToString()
        {
            return majorVersion + "." + minorVersion + "." + subVersion;
        }
    }
}
