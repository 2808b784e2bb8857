using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Zugangsdaten für einen HBCI/FinTS-Dialog: Institut (BLZ, Name, URL, Port, HBCI-Version),
    /// Benutzer (Benutzerkennung, Kunden-ID, Kundensystem-ID, PIN), Sicherheitsverfahren und
    /// -medium, TAN-Verfahren und die Versionen der BPD/UPD.
    /// </summary>
    public class MibelixZugang
    {
        #region Felder
        private string mKundenSystemID = "";
        private int mSignaturID = -1;
        #endregion

        #region Institut
        public string BLZ { get; set; } = "";
        public string BankName { get; set; } = "";
        /// <summary>Kommunikationsadresse (PIN/TAN: URL, sonst Host)</summary>
        public string URL { get; set; } = "";
        public int Port { get; set; }
        /// <summary>HBCI-Version (220, 300)</summary>
        public int HbciVersion { get; set; } = 300;
        /// <summary>Flags der Bank aus BankDaten</summary>
        public int Flags { get; set; }
        /// <summary>Konten des Zugangs für den Versand (Liste aus clsSend.ListeSendeKonten)</summary>
        public string Konten { get; set; } = "";
        #endregion

        #region Benutzer
        public string Benutzerkennung { get; set; } = "";
        public string KundenID { get; set; } = "";
        public string PIN { get; set; } = "";

        /// <summary>
        /// Kundensystem-ID; nicht gesetzt wird die gespeicherte ID des Benutzers gelesen
        /// (HbciConfigFile), ohne gespeicherte ID "0".
        /// </summary>
        public string KundenSystemID
        {
            get
            {
                if (string.IsNullOrEmpty(mKundenSystemID) && !string.IsNullOrEmpty(Benutzerkennung))
                    mKundenSystemID = HbciConfigFile.GetKundensystemID(BLZ, Benutzerkennung);
                return string.IsNullOrEmpty(mKundenSystemID) ? "0" : mKundenSystemID;
            }
            set { mKundenSystemID = value; }
        }

        /// <summary>
        /// Signatur-ID; nicht gesetzt wird die gespeicherte ID des Benutzers gelesen, sonst 0.
        /// </summary>
        public int SignaturID
        {
            get
            {
                if (mSignaturID < 0)
                {
                    int id = 0;
                    if (!string.IsNullOrEmpty(Benutzerkennung))
                        int.TryParse(HbciConfigFile.GetSignaturID(BLZ, Benutzerkennung), out id);
                    mSignaturID = id;
                }
                return mSignaturID;
            }
            set { mSignaturID = value; }
        }
        #endregion

        #region Sicherheit
        public HbSecModus Modus { get; set; } = HbSecModus.HBCI_PIN_TAN;
        public HbMedium Medium { get; set; }
        /// <summary>Pfad der Schlüsseldatei (Medium Datei)</summary>
        public string Sicherheitsdatei { get; set; } = "";
        /// <summary>Kartenleser des Chipkarten-Zugangs</summary>
        public string Kartenleser { get; set; } = "";
        /// <summary>Schlüssellänge der Bankschlüssel in Bit</summary>
        public int KeyLen { get; set; }

        public bool IsPinTan
        {
            get { return Modus == HbSecModus.HBCI_PIN_TAN; }
        }

        /// <summary>
        /// Sicherheitsprofil "Verfahren-Version" (z.B. "RDH-10", "DDV-1"; PIN/TAN "PIN-2",
        /// ohne Zwei-Schritt-Verfahren "PIN-1").
        /// </summary>
        public string Verfahren
        {
            get
            {
                if (IsPinTan)
                    return TANUse2Schritt ? "PIN-2" : "PIN-1";
                return MibelixSicherheitsverfahren.Profil(Modus);
            }
        }

        /// <summary>
        /// Bezeichnung des Mediums für die PIN-Abfrage.
        /// </summary>
        public string MediumName
        {
            get
            {
                string name;
                if (IsPinTan)
                    name = "PIN/TAN";
                else if (Medium == HbMedium.CHIP)
                    name = "Chipkarte" + (Kartenleser != "" ? " (" + Kartenleser + ")" : "");
                else if (Medium == HbMedium.DISK)
                    name = "Schlüsseldatei " + System.IO.Path.GetFileName(Sicherheitsdatei ?? "");
                else
                    name = Verfahren;
                return BankName == "" ? name : BankName + " - " + name;
            }
        }

        /// <summary>Produkt-Registrierungsnummer für HKVVB</summary>
        public string Produktkennung { get; set; } = "";
        #endregion

        #region TAN
        /// <summary>gewähltes TAN-Verfahren (Sicherheitsfunktion, "999" = Ein-Schritt)</summary>
        public string TANVerfahren { get; set; } = "";
        /// <summary>vom Institut erlaubte TAN-Verfahren (Parameter von Rückmeldung 3920)</summary>
        public string TanVerfErlaubt { get; set; } = "";
        public string TanMediumBezeichnung { get; set; } = "";
        /// <summary>Zwei-Schritt-TAN-Verfahren verwenden</summary>
        public bool TANUse2Schritt { get; set; } = true;
        #endregion

        #region Parameterdaten
        public int BPDVersion { get; set; }
        public int UPDVersion { get; set; }
        /// <summary>im Dialog neue UPD empfangen</summary>
        public bool UPDChanged { get; set; }
        #endregion
    }
}
