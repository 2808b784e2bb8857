using System.Collections.Generic;
using System.Text;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Ein Datenelement (bzw. eine Datenelementgruppe) eines Segments: seine Gruppendatenelemente
    /// in der Reihenfolge der Nachricht. Geschrieben nach den Aufrufern; hier nur, was die
    /// Herstellerserver-Verbindung (012 MibelixComm) nutzt, der HBCI-Teil ergänzt seine Mitglieder.
    /// </summary>
    public partial class MibelixElement
    {
        private List<MibelixSubElement> mSubElemente = new List<MibelixSubElement>();

        public List<MibelixSubElement> SubElemente
        {
            get { return mSubElemente; }
        }

        /// <summary>
        /// Die Werte, getrennt durch ':', mit '?' vor Trennzeichen im Wert; binäre Werte als
        /// "@Länge@Daten".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < mSubElemente.Count; i++)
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
