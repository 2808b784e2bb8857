/*
 * Wraps a SegmentVersion node. Its Numbers attribute lists the segment versions it covers,
 * separated by colons, and its children are the HbciSyntaxElement definitions for those versions.
 */
using System.Collections.Generic;
using System.Linq;

namespace Mibelix.Banco.Hbci.Xml
{
    public class SegmentVersion : XElementEx
    {
        private const char VERSION_DELIMITER = ':';

        public SegmentVersion()
            : base("SegmentVersion")
        {
        }

        internal string Numbers
        {
            get
            {
                return GetAttribute("Numbers");
            }
            set
            {
                SetAttribute("Numbers", value);
            }
        }

        /// <summary>
        /// Appends without duplicates: Numbers "3" plus AddVersion(4) gives "3:4", and a second
        /// AddVersion(3) leaves it unchanged. With no attribute yet, Numbers is set to the single
        /// number.
        /// </summary>
        public void AddVersion(int version)
        {
            if (Numbers != null)
            {
                if (!SupportsVersion(version))
                    Numbers = Numbers + ":" + version.ToString();
            }
            else
                Numbers = version.ToString();
        }

        public bool SupportsVersion(int version)
        {
            var numbers = Numbers;
            if (numbers != null)
            {
                // Matches by exact string, so version 1 does not match "10" and version 3 does not
                // match "03".
                var versions = numbers.Split(VERSION_DELIMITER);
                return versions.Contains(version.ToString());
            }
            return false;
        }

        public IEnumerable<HbciSyntaxElement> HbciSyntaxElements
        {
            get
            {
                return Elements<HbciSyntaxElement>();
            }
        }

        public string Hash
        {
            get
            {
                string result = "";
                foreach (HbciSyntaxElement e in HbciSyntaxElements)
                {
                    result += e.Hash;
                    foreach (HbciSyntaxSubElement se in e.HbciSyntaxSubElements)
                        result += se.Hash;
                }
                return "";
            }
        }
    }
}
