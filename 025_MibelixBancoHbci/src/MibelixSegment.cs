using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mibelix.Banco.Hbci.Resources;
using Mibelix.Banco.Hbci.Xml;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Ein Segment einer Nachricht: Datenelemente getrennt durch '+', deren Gruppendatenelemente
    /// durch ':', Ende mit '\'' (oder am Ende des Textes); '?' maskiert, "@Länge@" leitet binäre
    /// Daten ein (siehe ElementBase). Elemente[0] ist der Segmentkopf (Kennung:Nummer:Version[:Bezug]).
    /// Die Lage der benannten Elemente (Elements/SubElements) kommt aus der Syntax des Segments
    /// (033 Resources/Loader, "Number" = Position im Segment bzw. in der Gruppe, ab 1).
    /// </summary>
    public partial class MibelixSegment
    {
        #region Felder

        private List<MibelixElement> mElemente = new List<MibelixElement>();
        private SegmentVersion mSyntax = null;
        private bool mSyntaxGeladen = false;

        #endregion

        #region Konstruktoren

        /// <summary>
        /// Liest die empfangenen Bytes (ISO-8859-1) als ein Segment.
        /// </summary>
        public MibelixSegment(byte[] data)
        {
            Parse(Encoding.GetEncoding("iso-8859-1").GetString(data ?? new byte[0]));
        }

        public MibelixSegment(byte[] data, bool parse)
            : this(Encoding.GetEncoding("iso-8859-1").GetString(data ?? new byte[0]), parse)
        {
        }

        /// <summary>
        /// Liest den Rohtext als ein Segment (parse: der Text ist ein Segment in Nachrichtenform).
        /// </summary>
        public MibelixSegment(string raw, bool parse)
        {
            if (parse)
                Parse(raw ?? "");
        }

        /// <summary>
        /// Neues Segment in der Version, die die BPD für die Kennung nennen; ohne BPD-Angabe die
        /// höchste Version der Syntax.
        /// </summary>
        public MibelixSegment(string kennung, MibelixBPD bpd)
            : this(kennung, VersionAusBpd(kennung, bpd))
        {
        }

        /// <summary>
        /// Neues, leeres Segment der Kennung in der angegebenen Version.
        /// </summary>
        public MibelixSegment(string kennung, int version)
        {
            MibelixElement kopf = new MibelixElement();
            kopf.SubElemente.Add(new MibelixSubElement(kennung));
            kopf.SubElemente.Add(new MibelixSubElement("0"));
            kopf.SubElemente.Add(new MibelixSubElement(version.ToString()));
            mElemente.Add(kopf);
            kopf.Position = 1;
        }

        private static int VersionAusBpd(string kennung, MibelixBPD bpd)
        {
            int version = 0;
            try
            {
                if (bpd != null)
                    version = bpd.SegVersion(kennung);
            }
            catch (Exception)
            {
                version = 0;
            }
            List<int> versionen = SyntaxVersionen(kennung);
            if (versionen.Count == 0)
                return version > 0 ? version : 1;
            // Nur Versionen, die die Syntax kennt: die höchste bis zur Version der Bank.
            if (version > 0 && versionen.Contains(version))
                return version;
            int passend = versionen.Where(v => version <= 0 || v <= version).DefaultIfEmpty(0).Max();
            return passend > 0 ? passend : versionen.Max();
        }

        private static List<int> SyntaxVersionen(string kennung)
        {
            try
            {
                GVSyntax gv = Loader.LoadGV(kennung);
                if (gv != null)
                    return gv.SegmentVersions;
            }
            catch (Exception)
            {
            }
            return new List<int>();
        }

        #endregion

        #region Eigenschaften

        public List<MibelixElement> Elemente
        {
            get { return mElemente; }
        }

        /// <summary>
        /// Segmentkennung (z.B. "HKSAL").
        /// </summary>
        public string Kennung
        {
            get { return KopfWert(0); }
            set { SetzeKopf(0, value); mSyntaxGeladen = false; }
        }

        /// <summary>
        /// Segmentnummer in der Nachricht.
        /// </summary>
        public int Position
        {
            get { return ToInt(KopfWert(1)); }
            set { SetzeKopf(1, value.ToString()); PositionVorgegeben = true; }
        }

        /// <summary>
        /// Die Segmentnummer wurde von außen vorgegeben und bleibt beim Nummerieren der Nachricht.
        /// </summary>
        internal bool PositionVorgegeben { get; private set; }

        internal void SetzeNummer(int nr)
        {
            SetzeKopf(1, nr.ToString());
        }

        public int Version
        {
            get { return ToInt(KopfWert(2)); }
            set { SetzeKopf(2, value.ToString()); mSyntaxGeladen = false; }
        }

        /// <summary>
        /// Bezugssegment (nur in Antworten), 0 wenn keins angegeben ist.
        /// </summary>
        public int BezugsSegment
        {
            get { return ToInt(KopfWert(3)); }
        }

        private string KopfWert(int index)
        {
            if (mElemente.Count == 0 || mElemente[0].SubElemente.Count <= index)
                return index == 0 ? "" : "0";
            return mElemente[0].SubElemente[index].Value;
        }

        private void SetzeKopf(int index, string wert)
        {
            if (mElemente.Count == 0)
                mElemente.Add(new MibelixElement());
            MibelixElement kopf = mElemente[0];
            while (kopf.SubElemente.Count <= index)
                kopf.SubElemente.Add(new MibelixSubElement(""));
            kopf.SubElemente[index].Value = wert;
        }

        private static int ToInt(string s)
        {
            int i;
            return Int32.TryParse(s, out i) ? i : 0;
        }

        #endregion

        #region Syntax

        /// <summary>
        /// Die Syntax dieses Segments in seiner Version, null wenn keine vorliegt.
        /// </summary>
        private SegmentVersion Syntax
        {
            get
            {
                if (!mSyntaxGeladen)
                {
                    mSyntaxGeladen = true;
                    mSyntax = null;
                    try
                    {
                        GVSyntax gv = Loader.LoadGV(Kennung);
                        if (gv != null)
                            mSyntax = gv.Elements<SegmentVersion>().FirstOrDefault(sv => sv.SupportsVersion(Version));
                    }
                    catch (Exception)
                    {
                        mSyntax = null;
                    }
                }
                return mSyntax;
            }
        }

        /// <summary>
        /// Ein Name der Syntax gehört zu diesem Element, wenn er denselben Wert benennt (andere
        /// Schreibweisen sind im Enum als gleicher Wert geführt).
        /// </summary>
        internal static bool GleicherName<T>(string name, T wert) where T : struct
        {
            T gelesen;
            if (string.IsNullOrEmpty(name) || !Enum.TryParse<T>(name, false, out gelesen))
                return false;
            return gelesen.Equals(wert);
        }

        internal HbciSyntaxElement SyntaxElement(Elements element)
        {
            SegmentVersion sv = Syntax;
            if (sv == null)
                return null;
            return sv.HbciSyntaxElements.FirstOrDefault(se => GleicherName(se.ElementName, element));
        }

        /// <summary>
        /// Position (ab 1) des Gruppendatenelements in seiner Gruppe, 0 wenn unbekannt.
        /// </summary>
        internal static int SubPosition(HbciSyntaxElement se, SubElements sub)
        {
            if (se == null)
                return 0;
            HbciSyntaxSubElement s = se.HbciSyntaxSubElements.FirstOrDefault(x => GleicherName(x.ElementName, sub));
            return s == null ? 0 : (s.ElementNumber > 0 ? s.ElementNumber : 1);
        }

        /// <summary>
        /// Breite einer Gruppe (Anzahl der Gruppendatenelemente einer Wiederholung).
        /// </summary>
        internal static int GruppenBreite(HbciSyntaxElement se)
        {
            if (se == null)
                return 1;
            int breite = 0;
            foreach (HbciSyntaxSubElement s in se.HbciSyntaxSubElements)
                breite = Math.Max(breite, s.ElementNumber);
            return breite > 0 ? breite : 1;
        }

        public bool SyntaxElementExists(Elements element)
        {
            return SyntaxElement(element) != null;
        }

        public bool SyntaxElementExists(Elements element, SubElements sub)
        {
            return SubPosition(SyntaxElement(element), sub) > 0;
        }

        #endregion

        #region Elemente lesen

        /// <summary>
        /// Das Datenelement an seiner Position, null wenn die Syntax es nicht kennt oder das
        /// Segment so weit nicht reicht.
        /// </summary>
        public MibelixElement GetElement(Elements element)
        {
            HbciSyntaxElement se = SyntaxElement(element);
            if (se == null || se.ElementNumber < 1 || se.ElementNumber > mElemente.Count)
                return null;
            MibelixElement el = mElemente[se.ElementNumber - 1];
            el.Position = se.ElementNumber;
            el.SyntaxElement = se;
            return el;
        }

        /// <summary>
        /// Alle Datenelemente ab der Position des Elements (wiederholte Elemente bis zum Ende).
        /// </summary>
        public List<MibelixElement> ElementeFrom(Elements element)
        {
            List<MibelixElement> liste = new List<MibelixElement>();
            HbciSyntaxElement se = SyntaxElement(element);
            if (se == null || se.ElementNumber < 1)
                return liste;
            int ende = mElemente.Count;
            if (se.MaxCount > 1)
                ende = Math.Min(ende, se.ElementNumber - 1 + se.MaxCount);
            for (int i = se.ElementNumber - 1; i < ende; i++)
            {
                mElemente[i].Position = i + 1;
                mElemente[i].SyntaxElement = se;
                liste.Add(mElemente[i]);
            }
            return liste;
        }

        private MibelixSubElement GetSub(Elements element, SubElements? sub, int wiederholung)
        {
            HbciSyntaxElement se = SyntaxElement(element);
            if (se == null || se.ElementNumber < 1 || se.ElementNumber > mElemente.Count)
                return null;
            MibelixElement el = mElemente[se.ElementNumber - 1];
            int pos = 1;
            if (sub.HasValue)
            {
                pos = SubPosition(se, sub.Value);
                if (pos == 0)
                    return null;
            }
            int index = pos - 1 + wiederholung * GruppenBreite(se);
            if (index >= el.SubElemente.Count)
                return null;
            return el.SubElemente[index];
        }

        public MibelixSubElement GetSubElementMulti(MibelixElement el, Elements element, SubElements sub, int wiederholung)
        {
            HbciSyntaxElement se = SyntaxElement(element);
            int pos = SubPosition(se, sub);
            if (el == null || pos == 0)
                return new MibelixSubElement("");
            int index = pos - 1 + wiederholung * GruppenBreite(se);
            return index < el.SubElemente.Count ? el.SubElemente[index] : new MibelixSubElement("");
        }

        /// <summary>
        /// Wert des ganzen Elements; bei einer Datenelementgruppe alle Werte, getrennt durch ':'.
        /// </summary>
        public string GetValue(Elements element)
        {
            HbciSyntaxElement se = SyntaxElement(element);
            if (se == null || se.ElementNumber < 1 || se.ElementNumber > mElemente.Count)
                return "";
            return string.Join(ElementBase.TRENNER_GD.ToString(), mElemente[se.ElementNumber - 1].SubElemente.Select(s => s.Value));
        }

        public string GetValue(Elements element, SubElements sub)
        {
            MibelixSubElement s = GetSub(element, sub, 0);
            HbciSyntaxSubElement ss = s == null ? null : SyntaxElement(element).HbciSyntaxSubElements.FirstOrDefault(x => GleicherName(x.ElementName, sub));
            if (ss != null && ss.MaxCount > 1)   // wiederholtes Gruppendatenelement (z.B. Formate in HIEKAS): alle Werte, getrennt durch ':'
                return string.Join(ElementBase.TRENNER_GD.ToString(), GetElement(element).SubElemente.Skip(SubPosition(SyntaxElement(element), sub) - 1).Take(ss.MaxCount).Select(x => x.Value));
            return s == null ? "" : s.Value;
        }

        public int GetIntValue(Elements element)
        {
            return ToInt(GetValue(element));
        }

        public int GetIntValue(Elements element, SubElements sub)
        {
            return ToInt(GetValue(element, sub));
        }

        /// <summary>
        /// Binäre Daten des Elements; leer (nicht null), wenn keine vorliegen. Ein nicht binärer
        /// Wert wird als ISO-8859-1 geliefert.
        /// </summary>
        public byte[] GetBinaryBytes(Elements element)
        {
            MibelixSubElement s = GetSub(element, null, 0);
            if (s == null)
                return new byte[0];
            if (s.IsBinary)
                return s.BinBytes;
            return Encoding.GetEncoding("iso-8859-1").GetBytes(s.Value ?? "");
        }

        public string GetBinaryString(Elements element)
        {
            return Encoding.GetEncoding("iso-8859-1").GetString(GetBinaryBytes(element));
        }

        #endregion

        #region Elemente setzen

        /// <summary>
        /// Liefert das Gruppendatenelement an Position/Gruppe und legt fehlende leer an; null,
        /// wenn die Syntax das Element nicht kennt.
        /// </summary>
        private MibelixSubElement SubZumSetzen(Elements element, SubElements? sub)
        {
            HbciSyntaxElement se = SyntaxElement(element);
            if (se == null || se.ElementNumber < 2)
            {
                Log.Add("MibelixSegment " + Kennung + ":" + Version.ToString() + ": Element " + element.ToString()
                    + (sub.HasValue ? "/" + sub.Value.ToString() : "") + " nicht in der Syntax");
                return null;
            }
            int pos = 1;
            if (sub.HasValue)
            {
                pos = SubPosition(se, sub.Value);
                if (pos == 0)
                {
                    Log.Add("MibelixSegment " + Kennung + ": Gruppenelement " + sub.Value.ToString() + " nicht in " + element.ToString());
                    return null;
                }
            }
            while (mElemente.Count < se.ElementNumber)
                mElemente.Add(new MibelixElement());
            MibelixElement el = mElemente[se.ElementNumber - 1];
            while (el.SubElemente.Count < pos)
                el.SubElemente.Add(new MibelixSubElement(""));
            return el.SubElemente[pos - 1];
        }

        public void SetValue(Elements element, string value)
        {
            SetzeWert(SubZumSetzen(element, null), value);
        }

        public void SetValue(Elements element, int value)
        {
            SetValue(element, value.ToString());
        }

        public void SetValue(Elements element, SubElements sub, string value)
        {
            SetzeWert(SubZumSetzen(element, sub), value);
        }

        public void SetValue(Elements element, SubElements sub, int value)
        {
            SetValue(element, sub, value.ToString());
        }

        /// <summary>
        /// Setzt den Wert; mit escaped steht er schon in Nachrichtenform (maskiert, ':' trennt
        /// Gruppendatenelemente) und wird ab der Position des Elements so übernommen.
        /// </summary>
        public void SetValue(Elements element, string value, bool escaped)
        {
            if (!escaped)
            {
                SetValue(element, value);
                return;
            }
            MibelixSubElement erstes = SubZumSetzen(element, null);
            if (erstes == null)
                return;
            MibelixElement el = mElemente[SyntaxElement(element).ElementNumber - 1];
            el.SubElemente.Clear();
            string text = value ?? "";
            int pos = 0;
            while (true)
            {
                MibelixSubElement s = new MibelixSubElement(text, pos);
                el.SubElemente.Add(s);
                pos = s.EndePosition + 1;
                if (s.Trennzeichen != ElementBase.TRENNER_GD)
                    break;
            }
        }

        public void SetBinaryValue(Elements element, byte[] value)
        {
            MibelixSubElement s = SubZumSetzen(element, null);
            if (s != null)
                s.BinBytes = value ?? new byte[0];
        }

        // SEPA-XML in SCCCM (beginnt mit '<', erklärt UTF-8) geht als UTF-8, DTAZV und IDs (VOP) als ISO-8859-1
        public void SetBinaryValue(Elements element, string value)
        {
            SetBinaryValue(element, (element == Elements.SCCCM && (value ?? "").StartsWith("<") ? Encoding.UTF8 : Encoding.GetEncoding("iso-8859-1")).GetBytes(value ?? ""));
        }

        public void SetBinaryValue(Elements element, SubElements sub, byte[] value)
        {
            MibelixSubElement s = SubZumSetzen(element, sub);
            if (s != null)
                s.BinBytes = value ?? new byte[0];
        }

        public void SetBinaryValue(Elements element, SubElements sub, string value)
        {
            SetBinaryValue(element, sub, Encoding.GetEncoding("iso-8859-1").GetBytes(value ?? ""));
        }

        /// <summary>
        /// Ein Wert der Form "@Länge@Daten" mit passender Länge ist schon ein binärer Wert.
        /// </summary>
        private static void SetzeWert(MibelixSubElement s, string value)
        {
            if (s == null)
                return;
            string wert = value ?? "";
            if (wert.Length > 2 && wert[0] == ElementBase.BINAER)
            {
                int ende = wert.IndexOf(ElementBase.BINAER, 1);
                int laenge;
                if (ende > 1 && Int32.TryParse(wert.Substring(1, ende - 1), out laenge) && laenge == wert.Length - ende - 1)
                {
                    s.BinBytes = Encoding.GetEncoding("iso-8859-1").GetBytes(wert.Substring(ende + 1));
                    return;
                }
            }
            s.Value = wert;
        }

        #endregion

        #region Parsen und Ausgabe

        private void Parse(string raw)
        {
            int pos = 0;
            MibelixElement el = new MibelixElement();
            mElemente.Add(el);
            while (true)
            {
                MibelixSubElement sub = new MibelixSubElement(raw, pos);
                el.SubElemente.Add(sub);
                pos = sub.EndePosition + 1;
                if (sub.Trennzeichen == ElementBase.TRENNER_DE)
                {
                    el = new MibelixElement();
                    mElemente.Add(el);
                }
                else if (sub.Trennzeichen != ElementBase.TRENNER_GD)
                {
                    break;
                }
            }
            for (int i = 0; i < mElemente.Count; i++)
                mElemente[i].Position = i + 1;
            EndePosition = pos;
        }

        /// <summary>
        /// Position hinter dem Segmentende im gelesenen Text.
        /// </summary>
        internal int EndePosition { get; private set; }

        /// <summary>
        /// Die Datenelemente, getrennt durch '+', mit '\'' am Ende; leere Elemente und
        /// Gruppendatenelemente am Ende entfallen.
        /// </summary>
        public override string ToString()
        {
            List<string> teile = mElemente.Select(e => e.ToString()).ToList();
            while (teile.Count > 1 && teile[teile.Count - 1].Length == 0)
                teile.RemoveAt(teile.Count - 1);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < teile.Count; i++)
            {
                if (i > 0) sb.Append(ElementBase.TRENNER_DE);
                sb.Append(teile[i]);
            }
            sb.Append(ElementBase.TRENNER_SEGMENT);
            return sb.ToString();
        }

        public string Generate()
        {
            return ToString();
        }

        #endregion
    }
}
