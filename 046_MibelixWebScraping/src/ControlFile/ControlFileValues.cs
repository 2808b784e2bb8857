/*
 * Enumerations read from control file XML, which map lowercase text to values through their
 * XmlEnum names.
 */
using System.Xml.Serialization;

namespace Mibelix.WebScraping.ControlFile
{
    public enum ResultDataType
    {
        [XmlEnum(Name = "empty")]
        Empty,

        [XmlEnum(Name = "sales")]
        Sales,

        [XmlEnum(Name = "balance")]
        Balance,

        [XmlEnum(Name = "pendingsales")]
        PendingSales
    }

    public enum ActionType
    {
        [XmlEnum(Name = "empty")]
        Empty,

        [XmlEnum(Name = "input")]
        Input,

        /// <summary>
        /// The explicit numbers leave 2 and 9 unused. Click is 3, Data through NextPage follow as 4
        /// to 8, and DownloadUrl is 10.
        /// </summary>
        [XmlEnum(Name = "click")]
        Click = 3,

        [XmlEnum(Name = "data")]
        Data,

        [XmlEnum(Name = "download")]
        Download,

        [XmlEnum(Name = "scrypt")]
        Scrypt,

        [XmlEnum(Name = "link")]
        Link,

        [XmlEnum(Name = "nextpage")]
        NextPage,

        [XmlEnum(Name = "downloadurl")]
        DownloadUrl = 10
    }
}
