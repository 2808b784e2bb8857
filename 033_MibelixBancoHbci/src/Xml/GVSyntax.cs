/*
 * Represents the root GV element of a segment syntax file. Each of its SegmentVersion children
 * lists the segment versions it covers and holds HbciSyntaxElement definitions.
 */
using System.Collections.Generic;
using System.Linq;

namespace Mibelix.Banco.Hbci.Xml
{
    public class GVSyntax : XElementEx
    {
        public GVSyntax()
            : base("GV")
        {
        }

        /// <summary>
        /// Read case-insensitively from the Code attribute; a missing or unknown value yields -1
        /// cast to GVCodes.
        /// </summary>
        public GVCodes Code
        {
            get
            {
                return GetAttributeEnum<GVCodes>("Code");
            }
            set
            {
                SetAttribute("Code", value.ToString());
            }
        }

        /// <summary>
        /// Takes the first SegmentVersion whose Numbers include the version (version 5 matches
        /// "4:5"), then the first element there whose Name equals the enum's name. Returns null if
        /// either lookup fails.
        /// </summary>
        public HbciSyntaxElement GetHbciSyntaxElement(int version, Elements element)
        {
            string elementName = element.ToString();
            var syntaxVersion = Elements<SegmentVersion>().FirstOrDefault(sv => sv.SupportsVersion(version));
            if(syntaxVersion != null)
                return syntaxVersion.Elements<HbciSyntaxElement>().FirstOrDefault( se => se.ElementName == elementName);
            return null;
        }

        public List<int> SegmentVersions
        {
            get
            {
                List<int> versionList = new List<int>();
                IEnumerable<SegmentVersion> enumerable = Elements<SegmentVersion>();
                foreach (SegmentVersion h in enumerable)
                {
                    // Duplicates are kept: Numbers "4:5" and "5" give 4, 5, 5. Every Numbers value
                    // must be present and hold only colon-separated integers.
                    h.Numbers.Split(':').ToList().ForEach(v => versionList.Add(int.Parse(v)));
                }
                var hljk = versionList;
                return hljk;
            }
        }

    }
    
}
