/*
 * Maps HBCI/FinTS segment identifiers to German plain-text names through one static lookup table,
 * so logs and order lists can show a readable name in place of the raw identifier.
 */
using System.Collections.Generic;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Klartexte der Segmente (Geschäftsvorfälle) für Protokoll und Auftragslisten.
    /// </summary>
    public static class HbciSegmente
    {
        /// <summary>
        /// Keys are only the customer-side HK identifiers, matched case-sensitively, so "hksal" or
        /// a bank's HI/DK identifier is not found and falls through to the raw identifier. The
        /// collection initializer adds each pair with Add, so entering a key twice would make the
        /// static initialization throw and break every later call into this class.
        /// </summary>
        private static readonly Dictionary<string, string> Texte = new Dictionary<string, string>()
        {
            { "HKIDN", "Dialog-Initialisierung" }, { "HKVVB", "Verarbeitungsvorbereitung" }, { "HKEND", "Dialog-Ende" },
            { "HKSYN", "Synchronisierung" }, { "HKISA", "Bankschlüssel anfordern" }, { "HKSAK", "Schlüssel senden" },
            { "HKSSP", "Schlüssel sperren" }, { "HKPAE", "PIN-Änderung" }, { "HKPRO", "Statusprotokoll abrufen" },
            { "HKTAN", "TAN-Verfahren" }, { "HKTAB", "TAN-Medien abrufen" }, { "HKTSY", "TAN-Generator synchronisieren" },
            { "HKSPA", "SEPA-Kontoverbindungen abrufen" }, { "HKSAL", "Saldenabfrage" }, { "HKKAZ", "Umsatzabfrage" },
            { "HKCAZ", "Umsatzabfrage (camt)" }, { "HKKAU", "Kontoauszüge abrufen" }, { "HKEKA", "Kontoauszug abrufen" },
            { "HKEKP", "Kontoauszug (PDF) abrufen" }, { "HKQTG", "Empfangsquittung" }, { "HKKIF", "Kontoinformationen" },
            { "HKCCS", "SEPA-Überweisung" }, { "HKCSE", "Terminierte SEPA-Überweisung" }, { "HKCCM", "SEPA-Sammelüberweisung" },
            { "HKCUM", "SEPA-Umbuchung" }, { "HKIPZ", "SEPA-Echtzeitüberweisung" }, { "HKIPM", "SEPA-Echtzeit-Sammelüberweisung" },
            { "HKIPS", "Status Echtzeitüberweisung" }, { "HKCDE", "SEPA-Dauerauftrag einrichten" }, { "HKCDN", "SEPA-Dauerauftrag ändern" },
            { "HKCDL", "SEPA-Dauerauftrag löschen" }, { "HKCDB", "SEPA-Daueraufträge abrufen" }, { "HKCSB", "Terminierte SEPA-Überweisungen abrufen" },
            { "HKCSL", "Terminierte SEPA-Überweisung löschen" }, { "HKCSA", "Terminierte SEPA-Überweisung ändern" },
            { "HKDSE", "SEPA-Lastschrift" }, { "HKDME", "SEPA-Sammellastschrift" }, { "HKBSE", "SEPA-Firmenlastschrift" },
            { "HKBME", "SEPA-Firmensammellastschrift" }, { "HKDSC", "SEPA-Lastschrift (COR1)" }, { "HKDMC", "SEPA-Sammellastschrift (COR1)" },
            { "HKDBS", "Bestand terminierter SEPA-Lastschriften" }, { "HKDSB", "Bestand rückgabefähiger Lastschriften" },
            { "HKDSW", "Lastschrift-Widerspruch" }, { "HKDDE", "SEPA-Dauerlastschrift einrichten" }, { "HKDDB", "SEPA-Dauerlastschriften abrufen" },
            { "HKDDL", "SEPA-Dauerlastschrift löschen" }, { "HKDDN", "SEPA-Dauerlastschrift ändern" }, { "HKAUB", "Auslandsüberweisung" },
            { "HKWPD", "Depotaufstellung" }, { "HKWPO", "Wertpapierorder" }, { "HKWOA", "Orderbuch abrufen" }, { "HKWSD", "Wertpapierstammdaten" },
            { "HKKKU", "Kreditkartenumsätze" }, { "HKKKS", "Kreditkartensaldo" }, { "HKKDM", "Kundenmeldung senden" },
            { "HKPPD", "Prepaid-Karte aufladen" }, { "HKBAZ", "Bausparkonto-Umsätze" }, { "HKUMB", "Umbuchung" },
            { "HKVPP", "Namensabgleich (VOP)" }, { "HKVPA", "Namensabgleich bestätigen" }, { "HKVOO", "Namensabgleich" },
        };

        /// <summary>
        /// Klartext zur Kennung; unbekannte Kennungen kommen unverändert zurück.
        /// </summary>
        public static string GetSegmentText(string kennung)
        {
            string text;
            // The null check must come first because Dictionary.TryGetValue throws
            // ArgumentNullException for a null key. With a known key, for example "HKSAL", the
            // lookup succeeds and "Saldenabfrage" is returned.
            if (kennung != null && Texte.TryGetValue(kennung, out text))
                return text;
            // Fallback for identifiers not in the table: "HIRMG" comes back as "HIRMG". A null
            // identifier becomes "", so callers always get a non-null string they can concatenate
            // into log lines without checking.
            return kennung ?? "";
        }
    }
}
