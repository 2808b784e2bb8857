/*
 * Gives typed access to the HbciSyntaxElement and HbciSyntaxSubElement XML nodes, each describing
 * one data element of a segment syntax. The name, number, format, count and length limits and
 * delimiter are each stored as an XML attribute. Sub-elements carry the same attributes and are
 * found as direct children of their element.
 */
using System.Collections.Generic;

namespace Mibelix.Banco.Hbci.Xml
{
    public class HbciSyntaxElement : XElementEx
    {
        /// <summary>
        /// Lets HbciSyntaxSubElement reuse all the attribute properties under its own tag name.
        /// </summary>
        internal HbciSyntaxElement(string tagName)
            : base(tagName)
        {
        }

        public HbciSyntaxElement()
            : base("HbciSyntaxElement")
        {
        }

        /// <summary>
        /// Returns only direct children that Factory created as HbciSyntaxSubElement.
        /// </summary>
        public IEnumerable<HbciSyntaxSubElement> HbciSyntaxSubElements
        {
            get
            {
                return Elements<HbciSyntaxSubElement>();
            }
        }

        /// <summary>
        /// Property ElementName
        /// </summary>
        public string ElementName
        {
            get
            {
                // Null when the Name attribute is absent. GVSyntax.GetHbciSyntaxElement compares
                // this value with an Elements enum name.
                return GetAttribute("Name");
            }
            set
            {
                SetAttribute("Name", value);
            }
        }


        /// <summary>
        /// Property ElementNumber
        /// </summary>
        public int ElementNumber
        {
            get
            {
                // This and the other int properties read 0 when the attribute is absent, and throw
                // from Int32.Parse on non-numeric text.
                return GetAttributeInt("Number");
            }
            set
            {
                SetAttribute("Number", value);
            }
        }


        /// <summary>
        /// Property Format
        /// </summary>
        public Format Format
        {
            get
            {
                // A missing or unknown Format gives -1 cast to Format.
                return GetAttributeEnum<Format>("Format");
            }
            set
            {
                SetAttribute("Format", value.ToString());
            }
        }

        /// <summary>
        /// Property MinCount
        /// </summary>
        public int MinCount
        {
            get
            {
                return GetAttributeInt("MinCount");
            }
            set
            {
                SetAttribute("MinCount", value);
            }
        }

        /// <summary>
        /// Property MaxCount
        /// </summary>
        public int MaxCount
        {
            get
            {
                return GetAttributeInt("MaxCount");
            }
            set
            {
                SetAttribute("MaxCount", value);
            }
        }

        /// <summary>
        /// Property MinLength
        /// </summary>
        public int MinLength
        {
            get
            {
                return GetAttributeInt("MinLength");
            }
            set
            {
                SetAttribute("MinLength", value);
            }
        }

        /// <summary>
        /// Property MaxLength
        /// </summary>
        public int MaxLength
        {
            get
            {
                return GetAttributeInt("MaxLength");
            }
            set
            {
                SetAttribute("MaxLength", value);
            }
        }

        /// <summary>
        /// Property Delimiter
        /// </summary>
        public string Delimiter
        {
            get
            {
                return GetAttribute("Delimiter");
            }
            set
            {
                SetAttribute("Delimiter", value);
            }
        }

        public string Hash
        {
            get
            {
                string result = "";
                result += ElementName;
                result += ElementNumber.ToString();
                result += Format.ToString();
                result += MinCount.ToString();
                result += MaxCount.ToString();
                result += MinLength.ToString();
                result += MaxLength.ToString();
                result += Delimiter;
                return "";
            }
        }
    }
    /// <summary>
    /// Has the same attributes under its own tag. Because it derives from HbciSyntaxElement,
    /// type-filtered lookups for HbciSyntaxElement also match sub-elements that are direct
    /// children.
    /// </summary>
    public class HbciSyntaxSubElement : HbciSyntaxElement
    {
        public HbciSyntaxSubElement() : base("HbciSyntaxSubElement")
        {

        }
            
    }
}
