/*
 * Models the root element of a control file for XmlSerializer: version attributes, a start delay,
 * and lists of routes, pages and mappings.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Mibelix.WebScraping.ControlFile
{
    /// <summary>
    /// mibelix webscraping control file model
    /// </summary>
    [XmlRoot(ElementName = "alfwebscraping", Namespace = "")]
    public class ControlFile
    {
        [XmlAttribute("version")]
        public string Version { get; set; } = "1";

        [XmlAttribute("mindllversion")]
        public string MinDllVersion { get; set; } = "";

        /// <summary>
        /// With DefaultValue(0) the serializer leaves the attribute out when the delay is 0.
        /// </summary>
        [XmlAttribute("delay")]
        [DefaultValue(0)]
        public int Delay { get; set; } = 0; // Verzögerung vor der Verarbeitung im Millisekunden

        /// <summary>
        /// These lists stay null unless the XML contains the matching element.
        /// </summary>
        [XmlArray("routes")]
        [XmlArrayItem("route")]
        public List<ControlRoute> Routes { get; set; }

        [XmlArray("pages")]
        [XmlArrayItem("page")]
        public List<ControlPage> Pages { get; set; }

        [XmlArray("mappings")]
        [XmlArrayItem("mapping")]
        public List<ControlMapping> Mappings { get; set; }

        public string GetLogVersion()
        {
            string msg = $"Version: {Version}";
            // MinDllVersion is appended only when it is not empty, for example "Version: 1" or
            // "Version: 2, MinDllVersion: 3.0".
            if (MinDllVersion != "")
            {
                msg += $", MinDllVersion: {MinDllVersion}";
            }
            return msg;
        }
    }
}
