using System.Collections.Generic;
using System.Text;
using Mibelix.Banco.Hbci.Xml;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Ein Datenelement (bzw. eine Datenelementgruppe) eines Segments: seine Gruppendatenelemente
    /// in der Reihenfolge der Nachricht.
    /// </summary>
    public partial class MibelixElement
    {
        private List<MibelixSubElement> mSubElemente = new List<MibelixSubElement>();

        public List<MibelixSubElement> SubElemente
        {
            get { return mSubElemente; }
        }

        /// <summary>
        /// Position im Segment (ab 1, der Segmentkopf ist 1).
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// Syntax des Elements, gesetzt, wenn es über seinen Namen aus dem Segment geholt wurde.
        /// </summary>
        public HbciSyntaxElement SyntaxElement { get; set; }

        /// <summary>
        /// Binäre Daten des ersten Gruppendatenelements, null wenn nicht binär.
        /// </summary>
        public byte[] BinBytes
        {
            get { return mSubElemente.Count > 0 ? mSubElemente[0].BinBytes : null; }
        }

        /// <summary>
        /// Das Element in Nachrichtenform (maskiert).
        /// </summary>
        public string ValueEscaped
        {
            get { return ToString(); }
        }

        public string GetSubElementValue(SubElements sub)
        {
            return GetSubElementValue(sub, 0);
        }

        /// <summary>
        /// Wert des Gruppendatenelements in der angegebenen Wiederholung der Gruppe (ab 0); ""
        /// wenn es fehlt oder die Syntax es nicht kennt.
        /// </summary>
        public string GetSubElementValue(SubElements sub, int wiederholung)
        {
            int pos = MibelixSegment.SubPosition(SyntaxElement, sub);
            if (pos == 0)
                return "";
            int index = pos - 1 + wiederholung * MibelixSegment.GruppenBreite(SyntaxElement);
            return index < mSubElemente.Count ? mSubElemente[index].Value : "";
        }

        /// <summary>
        /// Die Werte, getrennt durch ':', mit '?' vor Trennzeichen im Wert; binäre Werte als
        /// "@Länge@Daten".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            int anzahl = mSubElemente.Count;
            while (anzahl > 1 && !mSubElemente[anzahl - 1].IsBinary && string.IsNullOrEmpty(mSubElemente[anzahl - 1].Value))
                anzahl--;
            for (int i = 0; i < anzahl; i++)
            {
                if (i > 0) sb.Append(ElementBase.TRENNER_GD);
                MibelixSubElement sub = mSubElemente[i];
                if (sub.IsBinary)
                    sb.Append(ElementBase.BINAER + sub.BinBytes.Length.ToString() + ElementBase.BINAER + sub.Value);
                else
                    sb.Append(Maskiere(sub.Value));
            }
            return sb.ToString();
        }

        internal static string Maskiere(string wert)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in wert ?? "")
            {
                if (c == ElementBase.TRENNER_GD || c == ElementBase.TRENNER_DE || c == ElementBase.TRENNER_SEGMENT ||
                    c == ElementBase.FREIGABE || c == ElementBase.BINAER)
                    sb.Append(ElementBase.FREIGABE);
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
