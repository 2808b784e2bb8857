using System;
using System.Collections.Generic;

namespace Mibelix.Banco.Serialize
{
    #region AllUsers

    /// <summary>
    /// Einstellungen für alle Benutzer dieses Rechners (AllUsers.au10). Wird vom MibelixSerializer
    /// als XML gelesen und geschrieben; fehlende Elemente behalten die Vorgabewerte.
    /// </summary>
    public class AllUsers
    {
        public Settings Setting = new Settings();
        public Flags Flag = new Flags();
        public MibelixReaders Readers = new MibelixReaders();
        public MibelixUmKurse UmrechnungKurse = new MibelixUmKurse();

        public AllUsers()
        {
        }

        /// <summary>
        /// Rechnerweite Einstellungen (TAN-Grafik, Update, Pfad der Benutzerdaten, ...).
        /// </summary>
        public class Settings
        {
            public string DefaultBLZ { get; set; }
            public string OptTANSize { get; set; }
            public string OptTANType { get; set; }
            public string OptTANSpeed { get; set; }
            public string PathUserData { get; set; }
            public bool ChipcardLog { get; set; }
            public string MwSt { get; set; }
            public string UpdateLastCheck { get; set; }
            public string UpdateInterval { get; set; }
            public string UpgradeLastShow { get; set; }
            /// <summary>
            /// Wochen bis zur nächsten Upgrade-Anzeige, 0 = nie.
            /// </summary>
            public int ShowUpgrade { get; set; }
        }

        /// <summary>
        /// Rechnerweite Schalter.
        /// </summary>
        public class Flags
        {
            public bool AutoLogin { get; set; }
            public bool UpdateBeimBeenden { get; set; }
        }
    }

    #endregion

    #region Kartenleser

    /// <summary>
    /// Die eingerichteten Kartenleser; der erste ist der Standardleser, der auch in BanCoAll.ini
    /// gespiegelt wird.
    /// </summary>
    public class MibelixReaders
    {
        public List<MibelixStandardReader> Reader = new List<MibelixStandardReader>();
    }

    public class MibelixStandardReader
    {
        public string Reader { get; set; }
        public string Driver { get; set; }
        public string Manufacturer { get; set; }
        public int Port { get; set; }
        public bool SPE { get; set; }
        public bool PCSCSPE { get; set; }
        public bool UseSPE { get; set; }
        public bool UsePCSC { get; set; }
        public int Timeout1 { get; set; }
        public int Timeout2 { get; set; }
        public bool IsSecoder { get; set; }
        public bool IsHBCI { get; set; }
        public bool IschipTAN { get; set; }
    }

    #endregion
}
