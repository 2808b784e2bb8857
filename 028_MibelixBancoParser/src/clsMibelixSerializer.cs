/*
 * Enums naming the XML format, the XML layout version, and whether a list holds credit transfers
 * or direct debits, each with alias members.
 */
namespace Mibelix.Banco.Parser {
    /// <summary>
    /// An alias shares its value with another member, so no switch or comparison can tell the two
    /// apart, and Enum.ToString on that value may return either name.
    /// </summary>
    public enum mibelixXMLFormat : int {
        standard = 0,
        container = 1,
        EpcIso = 2,
        /// <summary>Andere Schreibweise von standard.</summary>
        format_SEPA = standard,
    }
    public enum mibelixXMLVersion : int {
        anlage_3_2_3 = 3,
        anlage_3_2_4 = 4,
        anlage_3_2_5 = 5,
        anlage_3_2_6 = 6,
        anlage_3_2_7 = 7,
        anlage_3_2_8 = 8,
        anlage_3_2_9 = 9,
        /// <summary>
        /// The values keep counting up by one, while the names jump from 3_3_1 to 3_3_7.
        /// </summary>
        anlage_3_3_0 = 10,
        anlage_3_3_1 = 11,
        anlage_3_3_7 = 12,
        /// <summary>pain.001.001.09 / pain.008.001.08: andere Schreibweise von anlage_3_3_7.</summary>
        sepaXML09 = anlage_3_3_7,
    }
    public enum mibelixGutLastKennung : int {
        mibelixParserGutschrift = 0,
        mibelixParserLastschrift = 1,
        /// <summary>Andere Schreibweisen der beiden Listen (Überweisungen, auch terminierte, und Lastschriften).</summary>
        kennung_Gut = mibelixParserGutschrift,
        kennung_Last = mibelixParserLastschrift,
        Terminiert = mibelixParserGutschrift,
        Lastschrift = mibelixParserLastschrift,
    }
}
