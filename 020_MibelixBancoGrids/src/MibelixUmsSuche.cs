using System;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Suchkriterien des Umsatzfilters (frmUmsFilter, Vorlagen über Global.SucheFromDaten).
    /// </summary>
    public class MibelixUmsSuche
    {
        #region Zeitraum
        /// <summary>0 = Bereich der Auswahl, 3 = eigener Zeitraum Von/Bis.</summary>
        public int optBereich { get; set; }
        public string Bereich { get; set; } = "";
        public int BereichNummer { get; set; }
        public MibelixBereich BereichControl { get; set; }
        public DateTime Von { get; set; } = DateTime.Now;
        public DateTime Bis { get; set; } = DateTime.Now;
        /// <summary>Bis wird beim Laden der Vorlage durch das heutige Datum ersetzt.</summary>
        public bool Heute { get; set; }
        #endregion

        #region Text
        public string Text { get; set; } = "";
        public string Text2 { get; set; } = "";
        /// <summary>Verknüpfung von Text und Text2.</summary>
        public int optText { get; set; }
        /// <summary>In welchen Feldern gesucht wird.</summary>
        public int Felder { get; set; }
        #endregion

        #region Konto, Kategorie, Betrag
        public int Konto { get; set; }
        public int KontoGruppe { get; set; }
        public bool Gruppe { get; set; }
        public int Kategorie { get; set; }
        public bool UnterKats { get; set; }
        public string Markierung { get; set; } = "";
        /// <summary>Art des Betragsvergleichs mit Betrag1/Betrag2 (0 = keiner).</summary>
        public int Betrag { get; set; }
        public double Betrag1 { get; set; }
        public double Betrag2 { get; set; }
        public int Steuer { get; set; }
        public int Flag { get; set; }
        #endregion

        #region Schalter
        public bool NurUngelesen { get; set; }
        public bool NurDatei { get; set; }
        public bool NurLastschrift { get; set; }
        public bool NurNotAuswertung { get; set; }
        public int Vorlage { get; set; }
        /// <summary>
        /// Gesetzt von IsNurZeitraum: außer Zeitraum (und Konto) ist kein Kriterium gesetzt, die
        /// Umsätze werden dann für den neuen Zeitraum aus der Datenbank geladen statt gefiltert.
        /// </summary>
        public bool NurZeitraum { get; set; }
        #endregion

        /// <summary>
        /// Prüft, ob die Suche nur aus einem Zeitraum besteht, und setzt NurZeitraum.
        /// </summary>
        public bool IsNurZeitraum()
        {
            NurZeitraum = string.IsNullOrEmpty(Text) && string.IsNullOrEmpty(Text2)
                          && Kategorie == 0 && Betrag == 0 && Steuer == 0 && Flag == 0
                          && !(Gruppe && KontoGruppe > 0)
                          && !NurUngelesen && !NurDatei && !NurLastschrift && !NurNotAuswertung;
            return NurZeitraum;
        }
    }
}
