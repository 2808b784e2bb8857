using System;

namespace Mibelix.Banco.Parser
    {
    /// <summary>
    /// Überweisungsträger
    /// Alles Zeitvorwärts Daten
    /// </summary>
    public class MibelixDTAZVDaten
        {
        /// <summary>
        /// Überweisungsbetrag
        /// </summary>
        public MibelixSaldo Betrag { get; set; }

        /// <summary>
        /// Kontodaten des Auftraggebers 
        /// </summary>
        public MibelixKonto Konto { get; set; }

        /// <summary>
        /// Kontodaten des Empfängers
        /// </summary>
        public MibelixKonto GegenKonto { get; set; }

        /// <summary>
        /// Daten des Auftraggebers
        /// </summary>
        public MibelixAnschrift Auftraggeber { get; set; }

        /// <summary>
        /// Verwendungszweck
        /// </summary>
        public MibelixHbciText VWZ { get; set; }

        /// <summary>
        /// Daten des Empfängers
        /// </summary>
        public MibelixAnschrift Empfaenger { get; set; }

        /// <summary>
        /// Daten der Gegenbank
        /// </summary>
        public MibelixAnschrift GegenBank { get; set; }

        /// <summary>
        /// Überweisung oder Lastschrift
        /// </summary>
        public string Zahlungsart { get; set; }

        /// <summary>
        /// Zusatzdaten zur Zahlung
        /// </summary>
        public MibelixZahlungsart ZahlungsartCls { get; set; }

        /// <summary>
        /// N=>Nicht übernehmen Zahler entgeld
        /// J=Überneme Zahler entgeld
        /// </summary>
        public string Entgelt { get; set; }

        /// <summary>
        /// EndToEndID
        /// </summary>
        public string EndToEndID { get; set; }

        /// <summary>
        /// Auftragsdatum
        /// </summary>
        public DateTime AusfDatum { get; set; }

        /// <summary>
        /// Kompletter DTAZV
        /// </summary>
        public string DTAZVString { get; set; }

        /// <summary>
        /// DTAZV-Constructor
        /// </summary>
        public MibelixDTAZVDaten()
            {
            // Every part is created up front so the builder can read nested members such as
            // Konto.Nummer without null checks.
            Betrag = new MibelixSaldo();
            Konto = new MibelixKonto();
            GegenKonto = new MibelixKonto();
            Auftraggeber = new MibelixAnschrift();
            VWZ = new MibelixHbciText();
            Empfaenger = new MibelixAnschrift();
            GegenBank = new MibelixAnschrift();
            // Text fields such as Entgelt, Zahlungsart and EndToEndID stay null here; the builder
            // pads Entgelt and Zahlungsart, so callers must set them before building.
            ZahlungsartCls = new MibelixZahlungsart();
            }
        }
    }
