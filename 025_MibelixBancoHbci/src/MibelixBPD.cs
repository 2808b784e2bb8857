using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Bankparameterdaten (BPD) eines Instituts: die Segmente, die die Bank im Dialog schickt
    /// (HIBPA, HIKOM, HISHV, HIPINS, HITANS und die Parametersegmente HIxxxS/DIxxxS), und was
    /// daraus gelesen wird (Bankname, URLs, Geschäftsvorfälle mit Versionen, TAN-Verfahren,
    /// SEPA-Formate, VOP). Gespeichert als Rohtext der Segmente in der Datei
    /// "BPD_&lt;BLZ&gt;_&lt;HBCI-Version&gt;.bpd" im angegebenen Ordner.
    /// </summary>
    public class MibelixBPD
    {
        #region Felder
        private const string DATEI_START = "BPD_";
        private const string DATEI_ENDE = ".bpd";
        private static readonly Encoding HbciEncoding = Encoding.GetEncoding("iso-8859-1");

        private List<MibelixSegment> mSegmente = new List<MibelixSegment>();
        private GVErlaubtListe mGVs = new GVErlaubtListe();
        private List<MibelixTANVerfahren> mTANVerfahren = new List<MibelixTANVerfahren>();
        private MibelixPainDescriptor mPain = new MibelixPainDescriptor();
        private MibelixSicherheitsverfahren mSicherheitsVerfahren = new MibelixSicherheitsverfahren();
        /// <summary>HIPINS: Segmentkennung -> TAN erforderlich (J/N)</summary>
        private Dictionary<string, bool> mTanPflicht = new Dictionary<string, bool>();
        #endregion

        #region Eigenschaften
        /// <summary>alle BPD-Segmente in der Reihenfolge der Bankantwort</summary>
        public List<MibelixSegment> Segmente { get { return mSegmente; } }
        /// <summary>BPD wurden im Dialog neu empfangen</summary>
        public bool Changed { get; set; }
        /// <summary>BPD sind vorhanden (geladen oder empfangen)</summary>
        public bool IsLoaded { get { return mSegmente.Count > 0; } }
        /// <summary>Bankleitzahl (aus HIBPA, sonst die beim Laden angegebene)</summary>
        public string BLZ { get; private set; } = "";
        /// <summary>HBCI-Version, unter der die BPD geladen/gespeichert wurden (z.B. "300")</summary>
        public string HbciVersion { get; private set; } = "";
        /// <summary>Pfad der zuletzt geladenen oder gespeicherten BPD-Datei</summary>
        public string BPDDatei { get; private set; } = "";
        public string BankName { get; private set; } = "";
        public int BPDVersion { get; private set; }
        /// <summary>vom Institut unterstützte HBCI-Versionen, z.B. "220, 300"</summary>
        public string HbciVersionen { get; private set; } = "";
        /// <summary>Kommunikationsadresse für PIN/TAN (HIKOM, Dienst 3 = HTTPS)</summary>
        public string UrlPinTan { get; private set; } = "";
        /// <summary>Kommunikationsadresse für HBCI (HIKOM, Dienst 2 = TCP/IP)</summary>
        public string UrlHbci { get; private set; } = "";
        /// <summary>HISPAS: nationale Kontoverbindung erlaubt ("J"/"N", "" ohne HISPAS)</summary>
        public string NationaleKontoVerbindungErlaubt { get; private set; } = "";
        public GVErlaubtListe GVs { get { return mGVs; } }
        public MibelixPainDescriptor PainDescriptor { get { return mPain; } }
        public MibelixSicherheitsverfahren SicherheitsVerfahren { get { return mSicherheitsVerfahren; } }
        public List<MibelixTANVerfahren> TANVerfahren { get { return mTANVerfahren; } }
        /// <summary>HITANS ab Version 6 vorhanden (starke Kundenauthentifizierung mit HKTAN 6+)</summary>
        public bool NeedSCAHKTAN6orHigher { get; private set; }
        /// <summary>höchste HITANS-Version</summary>
        public int MaxTANVersion { get; private set; }
        /// <summary>Namensabgleich (VOP) angeboten (HIVPPS vorhanden)</summary>
        public bool IsVopActive { get; private set; }
        /// <summary>VOP-pflichtige Aufträge aus HIVPPS, durch Komma getrennt</summary>
        public string VopAuftraege { get; private set; } = "";
        #endregion

        #region Laden/Speichern
        /// <summary>
        /// Lädt die gespeicherten BPD des Instituts.
        /// </summary>
        /// <param name="blz">Bankleitzahl</param>
        /// <param name="hbciVersion">HBCI-Version (Teil des Dateinamens)</param>
        /// <param name="path">Ordner der BPD-Dateien, leer = Einstellung PathAppData</param>
        /// <param name="andereVersion">ohne Datei zu dieser Version die BPD der höchsten anderen
        /// gespeicherten Version laden</param>
        /// <param name="ohneLog">nichts protokollieren</param>
        /// <returns>true, wenn BPD geladen wurden</returns>
        public bool Load(string blz, int hbciVersion, string path = "", bool andereVersion = false, bool ohneLog = false)
        {
            return Load(blz, hbciVersion.ToString(), path, andereVersion, ohneLog);
        }

        /// <summary>
        /// Lädt die gespeicherten BPD des Instituts; HBCI-Version als Text ohne Punkt (z.B. "300").
        /// </summary>
        public bool Load(string blz, string hbciVersion, string path = "", bool andereVersion = false, bool ohneLog = false)
        {
            BLZ = blz ?? "";
            HbciVersion = hbciVersion ?? "";
            Clear();
            Changed = false;
            try
            {
                if (string.IsNullOrEmpty(path))
                    path = StandardPfad();
                string datei = Dateiname(path, BLZ, HbciVersion);
                if (!File.Exists(datei) && andereVersion && Directory.Exists(path))
                {
                    int best = -1;
                    foreach (string f in Directory.GetFiles(path, DATEI_START + BLZ + "_*" + DATEI_ENDE))
                    {
                        string name = Path.GetFileNameWithoutExtension(f);
                        int v;
                        if (int.TryParse(name.Substring(name.LastIndexOf('_') + 1), out v) && v > best)
                        {
                            best = v;
                            datei = f;
                            HbciVersion = v.ToString();
                        }
                    }
                }
                BPDDatei = datei;
                if (!File.Exists(datei))
                {
                    if (!ohneLog) Log.Add("BPD nicht vorhanden: " + datei);
                    return false;
                }
                foreach (string raw in Zerlege(HbciEncoding.GetString(File.ReadAllBytes(datei))))
                    mSegmente.Add(new MibelixSegment(raw, true));
                Refresh(true, true);
                if (!ohneLog) Log.Add("BPD geladen: " + datei + " Version " + BPDVersion.ToString());
            }
            catch (Exception e)
            {
                if (!ohneLog) Log.Error("MibelixBPD.Load", e.Message);
                Clear();
            }
            return IsLoaded;
        }

        /// <summary>
        /// Speichert die BPD-Segmente als Rohtext.
        /// </summary>
        public bool Save(string blz, int hbciVersion, string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                    path = StandardPfad();
                BPDDatei = Dateiname(path, blz, hbciVersion.ToString());
                StringBuilder sb = new StringBuilder();
                foreach (MibelixSegment seg in mSegmente)
                    sb.Append(Text(seg));
                File.WriteAllBytes(BPDDatei, HbciEncoding.GetBytes(sb.ToString()));
                BLZ = blz;
                HbciVersion = hbciVersion.ToString();
                Log.Add("BPD gespeichert: " + BPDDatei);
                return true;
            }
            catch (Exception e)
            {
                Log.Error("MibelixBPD.Save", e.Message);
                return false;
            }
        }

        /// <summary>Ordner der BPD-Dateien, wenn keiner angegeben ist</summary>
        private static string StandardPfad()
        {
            return BralaLia.GetSetting(BralaLia.mibelixSettings.PathAppData);
        }

        private static string Dateiname(string path, string blz, string hbciVersion)
        {
            return Path.Combine(path ?? "", DATEI_START + blz + "_" + hbciVersion + DATEI_ENDE);
        }

        /// <summary>
        /// Rohtext eines Segments: Datenelemente '+', Gruppendatenelemente ':', Ende '\'',
        /// Trennzeichen im Wert mit '?' maskiert, binäre Werte als "@Länge@Daten".
        /// </summary>
        private static string Text(MibelixSegment seg)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < seg.Elemente.Count; i++)
            {
                if (i > 0) sb.Append(ElementBase.TRENNER_DE);
                List<MibelixSubElement> subs = seg.Elemente[i].SubElemente;
                for (int j = 0; j < subs.Count; j++)
                {
                    if (j > 0) sb.Append(ElementBase.TRENNER_GD);
                    if (subs[j].IsBinary)
                    {
                        sb.Append(ElementBase.BINAER).Append(subs[j].BinBytes.Length).Append(ElementBase.BINAER).Append(subs[j].Value);
                        continue;
                    }
                    foreach (char c in subs[j].Value)
                    {
                        if (c == ElementBase.TRENNER_GD || c == ElementBase.TRENNER_DE || c == ElementBase.TRENNER_SEGMENT
                            || c == ElementBase.FREIGABE || c == ElementBase.BINAER)
                            sb.Append(ElementBase.FREIGABE);
                        sb.Append(c);
                    }
                }
            }
            sb.Append(ElementBase.TRENNER_SEGMENT);
            return sb.ToString();
        }

        /// <summary>
        /// Zerlegt den Rohtext in Segmente (Ende an nicht maskiertem '\'' außerhalb binärer Daten).
        /// </summary>
        internal static List<string> Zerlege(string text)
        {
            List<string> liste = new List<string>();
            int start = 0;
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (c == ElementBase.FREIGABE)
                {
                    i += 2;
                    continue;
                }
                if (c == ElementBase.BINAER)
                {
                    int ende = text.IndexOf(ElementBase.BINAER, i + 1);
                    int laenge;
                    if (ende > i + 1 && int.TryParse(text.Substring(i + 1, ende - i - 1), out laenge))
                    {
                        i = ende + 1 + laenge;
                        continue;
                    }
                }
                if (c == ElementBase.TRENNER_SEGMENT)
                {
                    string seg = text.Substring(start, i - start + 1).Trim('\r', '\n');
                    if (seg.Length > 1) liste.Add(seg);
                    start = i + 1;
                }
                i++;
            }
            return liste;
        }
        #endregion

        #region Segmente
        /// <summary>
        /// Löscht alle Segmente und gelesenen Werte.
        /// </summary>
        public void Clear()
        {
            mSegmente.Clear();
            mGVs.Clear();
            mTANVerfahren.Clear();
            mPain.Clear();
            mSicherheitsVerfahren.Clear();
            mTanPflicht.Clear();
            BankName = "";
            BPDVersion = 0;
            HbciVersionen = "";
            UrlPinTan = "";
            UrlHbci = "";
            NationaleKontoVerbindungErlaubt = "";
            NeedSCAHKTAN6orHigher = false;
            MaxTANVersion = 0;
            IsVopActive = false;
            VopAuftraege = "";
        }

        /// <summary>
        /// Fügt ein Segment der Bankantwort hinzu (ausgewertet mit Refresh).
        /// </summary>
        public void AddSegment(MibelixSegment seg)
        {
            if (seg != null)
                mSegmente.Add(seg);
        }

        /// <summary>
        /// Liest die Werte neu aus den Segmenten.
        /// </summary>
        /// <param name="mitGVs">erlaubte Geschäftsvorfälle und SEPA-Formate neu aufbauen</param>
        /// <param name="mitTANVerfahren">TAN-Verfahren aus HITANS neu aufbauen</param>
        public void Refresh(bool mitGVs, bool mitTANVerfahren)
        {
            if (mitGVs)
            {
                mGVs.Clear();
                mPain.Clear();
            }
            if (mitTANVerfahren)
                mTANVerfahren.Clear();
            mSicherheitsVerfahren.Clear();
            mTanPflicht.Clear();
            UrlPinTan = "";
            UrlHbci = "";
            NeedSCAHKTAN6orHigher = false;
            MaxTANVersion = 0;
            IsVopActive = false;
            VopAuftraege = "";

            foreach (MibelixSegment seg in mSegmente)
            {
                string kennung = Kennung(seg);
                int version = Version(seg);
                switch (kennung)
                {
                    case "HIBPA":
                        BPDVersion = Zahl(Wert(seg, 1, 0));
                        if (Wert(seg, 2, 1) != "") BLZ = Wert(seg, 2, 1);
                        BankName = Wert(seg, 3, 0);
                        if (seg.Elemente.Count > 6)
                        {
                            List<string> vers = new List<string>();
                            foreach (MibelixSubElement sub in seg.Elemente[6].SubElemente)
                                if (sub.Value != "") vers.Add(sub.Value);
                            HbciVersionen = string.Join(", ", vers);
                        }
                        break;
                    case "HIKOM":
                        for (int i = 3; i < seg.Elemente.Count; i++)
                        {
                            string adresse = Wert(seg, i, 1);
                            if (Wert(seg, i, 0) == "3" && UrlPinTan == "") UrlPinTan = adresse;
                            else if (Wert(seg, i, 0) == "2" && UrlHbci == "") UrlHbci = adresse;
                        }
                        break;
                    case "HISHV":
                        mSicherheitsVerfahren.Lese(seg);
                        break;
                    case "HIPINS":
                        {
                            // Parameter: PIN-Längen, TAN-Länge, Texte, dann Paare Segmentkennung:J/N
                            List<string> werte = Parameter(seg);
                            for (int i = 5; i + 1 < werte.Count; i += 2)
                                if (werte[i] != "" && !mTanPflicht.ContainsKey(werte[i]))
                                    mTanPflicht.Add(werte[i], werte[i + 1] == "J");
                        }
                        break;
                    case "HITANS":
                        if (version >= 6) NeedSCAHKTAN6orHigher = true;
                        if (version > MaxTANVersion) MaxTANVersion = version;
                        if (mitTANVerfahren) LeseTANVerfahren(seg, version);
                        break;
                    case "HISPAS":
                        NationaleKontoVerbindungErlaubt = Wert(Parameter(seg), 1);
                        break;
                    case "HIVPPS":
                        {
                            IsVopActive = true;
                            List<string> auftraege = new List<string>();
                            foreach (string w in Parameter(seg))
                                if (w.Length == 5 && (w.StartsWith("HK") || w.StartsWith("DK")) && !auftraege.Contains(w))
                                    auftraege.Add(w);
                            VopAuftraege = string.Join(",", auftraege);
                        }
                        break;
                }
                // Parametersegment eines Geschäftsvorfalls: HIxxxS -> HKxxx, DIxxxS -> DKxxx
                if (mitGVs && kennung.Length == 6 && kennung.EndsWith("S") && kennung != "HIPINS")
                {
                    string gv = kennung.Substring(0, 1) + "K" + kennung.Substring(2, 3);
                    mGVs.Add(gv, version);
                    mPain.Lese(gv, seg);
                }
            }
        }

        /// <summary>
        /// TAN-Verfahren eines HITANS-Segments; ein Verfahren, das schon aus einer niedrigeren
        /// Version bekannt ist, wird durch die höhere ersetzt.
        /// </summary>
        private void LeseTANVerfahren(MibelixSegment seg, int version)
        {
            List<string> werte = Parameter(seg);
            // Einschritt erlaubt, mehrere Aufträge, Hashverfahren (Version 1 zusätzlich Profil)
            int i = version == 1 ? 4 : 3;
            int laenge = MibelixTANVerfahren.Laenge(version);
            for (; i < werte.Count; i += laenge)
            {
                MibelixTANVerfahren v = MibelixTANVerfahren.AusParameter(werte, i, version);
                if (v == null)
                    continue;
                MibelixTANVerfahren alt = TANVerfByNumber(v.Verfahren);
                if (alt == null)
                    mTANVerfahren.Add(v);
                else if (alt.SegmentVersion < version)
                    mTANVerfahren[mTANVerfahren.IndexOf(alt)] = v;
            }
        }
        #endregion

        #region Abfragen
        /// <summary>
        /// Wert eines Datenelements aus dem BPD-Segment (höchste Version); für eine Auftragskennung
        /// (HKxxx/DKxxx) aus dessen Parametersegment. "" wenn nicht vorhanden.
        /// </summary>
        public string GetValue(string kennung, Elements element)
        {
            MibelixSegment seg = FindeSegment(kennung);
            return seg == null ? "" : (seg.GetValue(element) ?? "");
        }

        /// <summary>
        /// Wert eines Gruppendatenelements aus dem BPD-Segment, "" wenn nicht vorhanden.
        /// </summary>
        public string GetValue(string kennung, Elements element, SubElements subElement)
        {
            MibelixSegment seg = FindeSegment(kennung);
            return seg == null ? "" : (seg.GetValue(element, subElement) ?? "");
        }

        /// <summary>
        /// Höchste Segmentversion, die das Institut für den Auftrag anbietet, 0 wenn keine.
        /// </summary>
        public int SegVersion(string kennung)
        {
            return mGVs.MaxVersion(kennung);
        }

        /// <summary>
        /// Höchste angebotene Segmentversion, die nicht über version liegt, 0 wenn keine.
        /// </summary>
        public int SegVersionFrom(string kennung, int version)
        {
            GVErlaubt gv = mGVs.Item(kennung);
            int ergebnis = 0;
            if (gv != null)
                foreach (int v in gv.Versionen)
                    if (v <= version && v > ergebnis) ergebnis = v;
            return ergebnis;
        }

        /// <summary>
        /// TAN-Verfahren zur Sicherheitsfunktion (z.B. "912"), null wenn unbekannt.
        /// </summary>
        public MibelixTANVerfahren TANVerfByNumber(string verfahren)
        {
            foreach (MibelixTANVerfahren v in mTANVerfahren)
                if (v.Verfahren == verfahren)
                    return v;
            return null;
        }

        /// <summary>
        /// Name des TAN-Verfahrens, "" wenn unbekannt.
        /// </summary>
        public string TANVerfName(string verfahren)
        {
            MibelixTANVerfahren v = TANVerfByNumber(verfahren);
            return v == null ? "" : v.Name;
        }

        /// <summary>
        /// Verlangt das Institut für den Auftrag eine TAN (HIPINS)?
        /// </summary>
        public bool TANIsNeeded(string kennung)
        {
            bool pflicht;
            return kennung != null && mTanPflicht.TryGetValue(kennung, out pflicht) && pflicht;
        }

        private MibelixSegment FindeSegment(string kennung)
        {
            if (string.IsNullOrEmpty(kennung))
                return null;
            if (kennung.Length == 5 && (kennung.StartsWith("HK") || kennung.StartsWith("DK")))
                kennung = kennung.Substring(0, 1) + "I" + kennung.Substring(2) + "S";
            MibelixSegment best = null;
            foreach (MibelixSegment seg in mSegmente)
                if (Kennung(seg) == kennung && (best == null || Version(seg) > Version(best)))
                    best = seg;
            return best;
        }
        #endregion

        #region Hilfsfunktionen
        private static string Kennung(MibelixSegment seg)
        {
            return Wert(seg, 0, 0);
        }

        private static int Version(MibelixSegment seg)
        {
            return Zahl(Wert(seg, 0, 2));
        }

        /// <summary>Wert des Gruppendatenelements sub im Datenelement el, "" wenn nicht vorhanden</summary>
        internal static string Wert(MibelixSegment seg, int el, int sub)
        {
            if (el >= seg.Elemente.Count || sub >= seg.Elemente[el].SubElemente.Count)
                return "";
            return seg.Elemente[el].SubElemente[sub].Value ?? "";
        }

        private static string Wert(List<string> werte, int index)
        {
            return index < werte.Count ? werte[index] : "";
        }

        /// <summary>
        /// Werte der Parameter-Datenelementgruppe eines Parametersegments: das Datenelement nach
        /// dem Kopf mit den meisten Gruppendatenelementen (davor stehen nur Einzelwerte wie
        /// maximale Anzahl Aufträge, Anzahl Signaturen, Sicherheitsklasse).
        /// </summary>
        private static List<string> Parameter(MibelixSegment seg)
        {
            List<string> werte = new List<string>();
            int best = -1;
            for (int i = 1; i < seg.Elemente.Count; i++)
                if (best < 0 || seg.Elemente[i].SubElemente.Count > seg.Elemente[best].SubElemente.Count)
                    best = i;
            if (best > 0)
                foreach (MibelixSubElement sub in seg.Elemente[best].SubElemente)
                    werte.Add(sub.Value ?? "");
            return werte;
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
