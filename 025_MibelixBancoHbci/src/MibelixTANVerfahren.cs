using System.Collections.Generic;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Ein Zwei-Schritt-TAN-Verfahren aus den BPD (HITANS, "Verfahrensparameter Zwei-Schritt-Verfahren"):
    /// Sicherheitsfunktion (9xx), Name, technische Kennung, ZKA-Verfahren, Länge und Text der TAN,
    /// TAN-Medium-Angaben und die Segmentversion, aus der das Verfahren stammt (= HKTAN-Version).
    /// </summary>
    public class MibelixTANVerfahren
    {
        #region Enums
        /// <summary>
        /// Art der TAN-Eingabe, abgeleitet aus technischer Kennung, ZKA-Verfahren und Name.
        /// </summary>
        public enum eModus
        {
            Normal,
            Optisch,
            USB,
            Photo,
            QRCode,
            Decoupled
        }
        #endregion

        #region Konstanten
        /// <summary>
        /// Lage der Werte im Verfahrensparameter je HITANS-Version: Länge, Index "Bezeichnung des
        /// TAN-Mediums erforderlich", Index "Anzahl unterstützter aktiver TAN-Medien", und ob
        /// ZKA-Verfahren/-Version (Index 3 und 4) enthalten sind (ab Version 4). Ohne ZKA-Angaben
        /// rücken Name, Länge und Text um zwei Stellen vor.
        /// </summary>
        private static readonly Dictionary<int, int[]> mLayout = new Dictionary<int, int[]>()
        {
            { 1, new int[] { 11, -1, -1, 0 } },
            { 2, new int[] { 15, -1, -1, 0 } },
            { 3, new int[] { 18, 16, 17, 0 } },
            { 4, new int[] { 21, 19, 20, 1 } },
            { 5, new int[] { 23, 20, 22, 1 } },
            { 6, new int[] { 21, 18, 20, 1 } },
            { 7, new int[] { 26, 18, 20, 1 } }
        };
        #endregion

        #region Eigenschaften
        /// <summary>Sicherheitsfunktion, kodiert (z.B. "912"; "999" = Ein-Schritt)</summary>
        public string Verfahren { get; set; } = "";
        /// <summary>Name des Zwei-Schritt-Verfahrens</summary>
        public string Name { get; set; } = "";
        /// <summary>Technische Identifikation des TAN-Verfahrens (z.B. "HHD1.4OPT", "smsTAN")</summary>
        public string TechID { get; set; } = "";
        /// <summary>ZKA-TAN-Verfahren (z.B. "HHDOPT1", "mobileTAN", "Decoupled")</summary>
        public string ZKAVerfahren { get; set; } = "";
        /// <summary>Version des ZKA-TAN-Verfahrens</summary>
        public string ZKAVersion { get; set; } = "";
        /// <summary>Text zur Belegung des Rückgabewertes (Beschriftung der TAN-Eingabe)</summary>
        public string Text { get; set; } = "";
        /// <summary>Maximale Länge des Rückgabewertes (TAN)</summary>
        public int TANMaxLen { get; set; }
        /// <summary>TAN-Prozess (1 oder 2)</summary>
        public int Prozess { get; set; }
        /// <summary>Bezeichnung des TAN-Mediums erforderlich (Code 2)</summary>
        public bool BezTANMediumErf { get; set; }
        /// <summary>Anzahl unterstützter aktiver TAN-Medien</summary>
        public int AnzAktTANMedien { get; set; }
        /// <summary>Version des HITANS-Segments, aus dem das Verfahren stammt</summary>
        public int SegmentVersion { get; set; }
        /// <summary>Art der TAN-Eingabe</summary>
        public eModus Modus { get; set; } = eModus.Normal;
        #endregion

        #region Functions
        /// <summary>
        /// Liest ein Verfahren aus den Werten des Parameterelements ab dem Index start.
        /// </summary>
        /// <param name="werte">alle Gruppendatenelemente des Parameters Zwei-Schritt-TAN-Einreichung</param>
        /// <param name="start">Index der Sicherheitsfunktion</param>
        /// <param name="version">HITANS-Segmentversion</param>
        /// <returns>Das Verfahren, null wenn keine Sicherheitsfunktion an der Stelle steht</returns>
        internal static MibelixTANVerfahren AusParameter(List<string> werte, int start, int version)
        {
            int[] layout = GetLayout(version);
            string sf = Wert(werte, start);
            if (sf.Length != 3)
                return null;
            MibelixTANVerfahren v = new MibelixTANVerfahren();
            v.Verfahren = sf;
            v.Prozess = Zahl(Wert(werte, start + 1));
            v.TechID = Wert(werte, start + 2);
            int zka = 0;
            if (layout[3] == 1)
            {
                v.ZKAVerfahren = Wert(werte, start + 3);
                v.ZKAVersion = Wert(werte, start + 4);
                zka = 2;
            }
            v.Name = Wert(werte, start + 3 + zka);
            v.TANMaxLen = Zahl(Wert(werte, start + 4 + zka));
            v.Text = Wert(werte, start + 6 + zka);
            if (layout[1] >= 0)
                v.BezTANMediumErf = Wert(werte, start + layout[1]) == "2";
            if (layout[2] >= 0)
                v.AnzAktTANMedien = Zahl(Wert(werte, start + layout[2]));
            v.SegmentVersion = version;
            // ab Version 7: Parameter für Statusabfragen nur bei Decoupled-Verfahren belegt
            bool statusAbfragen = version >= 7 && Wert(werte, start + 21) != "";
            v.Modus = BestimmeModus(v, statusAbfragen);
            return v;
        }

        /// <summary>
        /// Anzahl der Werte je Verfahren in der HITANS-Version
        /// </summary>
        internal static int Laenge(int version)
        {
            return GetLayout(version)[0];
        }

        private static int[] GetLayout(int version)
        {
            if (mLayout.ContainsKey(version))
                return mLayout[version];
            // neuere Versionen: wie die höchste bekannte
            return version > 7 ? mLayout[7] : mLayout[1];
        }

        private static eModus BestimmeModus(MibelixTANVerfahren v, bool statusAbfragen)
        {
            string tech = v.TechID.ToUpper();
            string zka = v.ZKAVerfahren.ToUpper();
            string name = v.Name.ToUpper();
            if (zka.StartsWith("DECOUPLED") || tech.Contains("DECOUPLED") || statusAbfragen)
                return eModus.Decoupled;
            if (zka == "HHDUSB1" || tech.Contains("USB"))
                return eModus.USB;
            if (tech.Contains("QR") || name.Contains("QR"))
                return eModus.QRCode;
            if (tech.Contains("PHOTO") || name.Contains("PHOTO"))
                return eModus.Photo;
            if (zka == "HHDOPT1" || tech.Contains("OPT"))
                return eModus.Optisch;
            return eModus.Normal;
        }

        private static string Wert(List<string> werte, int index)
        {
            if (index < 0 || index >= werte.Count || werte[index] == null)
                return "";
            return werte[index];
        }

        private static int Zahl(string wert)
        {
            int i;
            int.TryParse(wert, out i);
            return i;
        }
        #endregion
    }
}
