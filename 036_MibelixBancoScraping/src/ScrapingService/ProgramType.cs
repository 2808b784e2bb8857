using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Mibelix.Banco.Scraping.ScrapingService
{
    /// <summary>
    /// Programm, für das der Steuerdatei-Dienst (ScrapingControlFile) die Dateien liefert.
    /// </summary>
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace = "https://controlfile.example")]
    public enum ProgramType
    {
        /// <remarks/>
        eBanco,
    }
}
