/*
 * Finds the embedded XML syntax description for an HBCI segment code, parses it into a GVSyntax
 * and caches it by code. LoadGV picks a resource folder from the code's length, two fixed lists
 * and its prefix. It then reads that manifest resource from the executing assembly and parses it
 * with XElementEx.LoadXml. The root comes back as GVSyntax because Factory maps the GV tag to that
 * type.
 */
using System;
using System.IO;
using System.Reflection;
using Mibelix.Banco.Hbci.Xml;
using System.Collections.Generic;
using System.Linq;

namespace Mibelix.Banco.Hbci.Resources
{
    public class Loader
    {
        private const string SYNTAX_LOCATION = "Mibelix.Banco.Hbci.Resources.Syntax.";
        private const string SYNTAX_LOCATION_ALLGEMEIN = "Mibelix.Banco.Hbci.Resources.Syntax.Allgemein.";
        private const string SYNTAX_LOCATION_BPD = "Mibelix.Banco.Hbci.Resources.Syntax.BPD.";
        private const string SYNTAX_LOCATION_GVEIN = "Mibelix.Banco.Hbci.Resources.Syntax.GVEin.";
        private const string SYNTAX_LOCATION_GVAUS = "Mibelix.Banco.Hbci.Resources.Syntax.GVAus.";
        private const string SYNTAX_LOCATION_ADMINEIN = "Mibelix.Banco.Hbci.Resources.Syntax.AdminEin.";
        private const string SYNTAX_LOCATION_ADMINAUS = "Mibelix.Banco.Hbci.Resources.Syntax.AdminAus.";

        /// <summary>
        /// Keyed by segment code. Only successful parses are stored, so a missing or non-GV
        /// resource is looked up and read again on every call.
        /// </summary>
        static readonly Dictionary<string, GVSyntax> XmlCache = new Dictionary<string, GVSyntax>();

        public static GVSyntax LoadGV(string kennung)
        {
            if (XmlCache.ContainsKey(kennung))
                return XmlCache[kennung];
            string xmlfilename = kennung + ".xml";
            string location = SYNTAX_LOCATION;
            string[] admnauskennungen = new string[] { "HKSAK", "HKISA", "HKPAE", "HKSPA", "HKPSP", "HKSYN", "HKTAB", 
                                                       "HKTAN", "HKTLA", "HKTLF", "HKTSY", "HKVOO", "HKVPA", "HKVPP"};
            string[] admneinkennungen = new string[] { "HISYN", "HIKIM", "HIVPP", "HIVOO" };
            // Order matters: length six and HIBPA win first, then the explicit lists (so HKTAN
            // goes to AdminAus, not GVAus), then the prefixes. A code that matches none stays in
            // the root Syntax folder. Example: HKSAL has five letters, is in neither list and
            // starts with HK, so the name becomes
            // Mibelix.Banco.Hbci.Resources.Syntax.GVAus.HKSAL.xml.
            if (kennung.Length == 6 || kennung == "HIBPA")
                location = SYNTAX_LOCATION_BPD;
            else if (admnauskennungen.Contains(kennung))
                location = SYNTAX_LOCATION_ADMINAUS;
            else if (admneinkennungen.Contains(kennung))
                location = SYNTAX_LOCATION_ADMINEIN;
            else if (kennung.StartsWith("HN") || 
                kennung == "HKEND" || kennung == "HKIDN" || kennung == "HKVVB" ||
                kennung.StartsWith("HIUP"))
                location = SYNTAX_LOCATION_ALLGEMEIN;
            else if (kennung.StartsWith("HI") || kennung.StartsWith("DI"))
                location = SYNTAX_LOCATION_GVEIN;
            else if (kennung.StartsWith("HK") || kennung.StartsWith("DK"))
                location = SYNTAX_LOCATION_GVAUS;

            Stream syntaxresource = Assembly.GetExecutingAssembly().GetManifestResourceStream(location + xmlfilename);
            // An absent resource yields null rather than an exception.
            if (syntaxresource == null)
                return null;
            string xmlstring;
            using (StreamReader streamReader = new StreamReader(syntaxresource))
            {
                xmlstring = streamReader.ReadToEnd();
            }
            // The as-cast gives null when the parsed root is not a GV element, and such a result
            // is not cached.
            GVSyntax hbciSyntax = XElementEx.LoadXml(xmlstring) as GVSyntax;
            if (hbciSyntax != null)
            {
                XmlCache.Add(kennung, hbciSyntax);
                return hbciSyntax;
            }
            return null;
        }    
    }
}
