using Mibelix.Banco.Misc;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Ein HBCI-Benutzer auf einem Sicherheitsmedium (Chipkarte oder Schlüsseldatei): die
    /// Bankdaten des Eintrags (BLZ, Name, Adresse), Benutzerkennung und Kunden-ID, dazu was der
    /// Zugriff auf das Medium braucht (Medium, PIN, Datei, Kartenleser, Version).
    /// </summary>
    public class MibelixUser
    {
        #region Bankdaten des Eintrags
        public string BLZ { get; set; } = "";
        public string BankName { get; set; } = "";
        /// <summary>Kommunikationsadresse des Instituts aus dem Eintrag</summary>
        public string IPAdresse { get; set; } = "";
        public int HbciVersion { get; set; } = 300;
        #endregion

        #region Benutzer
        public string Benutzerkennung { get; set; } = "";
        public string KundenId { get; set; } = "";
        #endregion

        #region Medium
        public eMedium Medium { get; set; } = eMedium.MChipcard;
        /// <summary>Version des Sicherheitsverfahrens bzw. der Schlüsseldatei</summary>
        public eVersion SecVersion { get; set; }
        /// <summary>Sicherheitsmodus des Zugangs; bestimmt das Format einer neuen Schlüsseldatei</summary>
        public Mibelix.Banco.Procs.HbSecModus Modus { get; set; } = Mibelix.Banco.Procs.HbSecModus.Undefined;
        /// <summary>Kartentyp der Chipkarte</summary>
        public int CardType { get; set; }
        /// <summary>Kartennummer der Chipkarte</summary>
        public string CardNr { get; set; } = "";
        public string CardNrAsString
        {
            get { return CardNr ?? ""; }
        }
        /// <summary>PIN bzw. Passwort des Mediums</summary>
        public string MediumPIN { get; set; } = "";
        /// <summary>Pfad der Schlüsseldatei</summary>
        public string DiskFileName { get; set; } = "";
        public string Kartenleser { get; set; } = "";
        /// <summary>Schlüssellänge in Bit</summary>
        public int KeyLen { get; set; }
        #endregion
    }
}

namespace Mibelix.Banco.Misc
{
    /// <summary>
    /// Art des Sicherheitsmediums eines Benutzers.
    /// </summary>
    public enum eMedium
    {
        MChipcard,
        MDiskette
    }

    /// <summary>
    /// Version des Sicherheitsverfahrens bzw. Formats des Mediums.
    /// </summary>
    public enum eVersion
    {
        None,
        HBCI_2,
        HBCI_2_2,
        HBCI_3,
        HBCI_3_2,
        v3,
        v6,
        v13,
        v32
    }
}
