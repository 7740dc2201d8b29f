using System;

namespace Tordarix.BulkUSB
{
    /// <summary>
    /// Version of a module as major.minor.revision.build. A part the module does not report
    /// holds NOT_REPORTED.
    /// </summary>
    public class VersionInfo
    {
        public const uint NOT_REPORTED = 0xFFFFFFFE;

        public uint Major { get; private set; }
        public uint Minor { get; private set; }
        public uint Revision { get; private set; }
        public uint Build { get; private set; }

        public VersionInfo(uint major, uint minor, uint revision, uint build)
        {
            Major = major;
            Minor = minor;
            Revision = revision;
            Build = build;
        }

        public VersionInfo(uint major, uint minor)
            : this(major, minor, NOT_REPORTED, NOT_REPORTED)
        {
        }

        /// <summary>
        /// Parses dotted text such as "2.5" or "1.2.3.4"; missing parts are not reported.
        /// </summary>
        public VersionInfo(string version)
        {
            uint[] parts = { 0, 0, NOT_REPORTED, NOT_REPORTED };
            string[] text = version.Trim().Split('.');

            for (int i = 0; i < text.Length && i < parts.Length; i++)
            {
                parts[i] = uint.Parse(text[i]);
            }

            Major = parts[0];
            Minor = parts[1];
            Revision = parts[2];
            Build = parts[3];
        }

        /// <summary>
        /// "major.minor", followed by ".revision.build" when both are reported.
        /// </summary>
        public override string ToString()
        {
            if (Revision == NOT_REPORTED || Build == NOT_REPORTED)
                return String.Format("{0}.{1}", Major, Minor);

            return String.Format("{0}.{1}.{2}.{3}", Major, Minor, Revision, Build);
        }
    }
}
