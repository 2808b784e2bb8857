using System;


namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Formatangaben (HBCI - PS Kap. 3.2.2)
    /// </summary>
    public enum Format
    {
        /// <summary>
        /// Basic character / SWIFT-X-set character
        /// </summary>
        Alphanumeric,

        /// <summary>
        /// Byte sequence (binary)
        /// </summary>
        ByteVector,

        /// <summary>
        /// Country code
        /// </summary>
        CountryCode,

        /// <summary>
        /// ISO 4217 alpha
        /// </summary>
        CurrencyCode,

        /// <summary>
        /// Currency field
        /// </summary>
        Currency,

        /// <summary>
        /// Date not including time
        /// </summary>
        Date,

        /// <summary>
        /// DEG, DTAText and GDG have no description here. Like every member, their values are
        /// implicit, so inserting a format above any of them renumbers it.
        /// </summary>
        DEG,
        
        /// <summary>
        /// Digit type central favorit, (SWIFT-N, without comma)
        /// </summary>
        Digits,

        /// <summary>
        /// Numbering runs from Alphanumeric at 0, which is also the default value of an unset
        /// Format. A Format field that is never assigned therefore reads as Alphanumeric, not as
        /// Unknown.
        /// </summary>
        DTAText,

        /// <summary>
        /// Float (dot for decimal mark)
        /// </summary>
        Float,

        /// <summary>
        /// Placing a new format after Unknown keeps the existing values stable. Inserting it
        /// between members shifts every later member by one.
        /// </summary>
        GDG,
        /// <summary>
        /// Hexadecimal character string
        /// </summary>
        HexString,

        /// <summary>
        /// Identification
        /// </summary>
        ID,

        /// <summary>
        /// SWIFT-Y-set character
        /// </summary>
        Numeric,

        /// <summary>
        /// Reference to an object
        /// </summary>
        Object,

        /// <summary>
        /// Unescaped text
        /// </summary>
        RawText,

        /// <summary>
        /// Textual information in HBCI syntax
        /// </summary>
        Text,

        /// <summary>
        /// Time
        /// </summary>
        Time,

        /// <summary>
        /// Unicode character string
        /// </summary>
        Unicode,

        /// <summary>
        /// Value in declaration language
        /// not allowed anywhere in spec
        /// </summary>
        Value,

        /// <summary>
        /// Date including time. DTAUS has its own structure.
        /// </summary>
        VirtualDate,

        /// <summary>
        /// Yes/No Flag
        /// </summary>
        YesNo,

        /// <summary>
        /// Not parsed by HBCI Parser.
        /// Must be handled in HBCI decoder.
        /// </summary>
        Unknown
    }

}
