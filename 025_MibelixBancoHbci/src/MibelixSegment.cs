using System.Collections.Generic;
using System.Text;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Ein Segment einer Nachricht, aus dem Rohtext gelesen: Datenelemente getrennt durch '+',
    /// deren Gruppendatenelemente durch ':', Ende mit '\'' (oder am Ende des Textes); '?' maskiert,
    /// "@Länge@" leitet binäre Daten ein (siehe ElementBase). Geschrieben nach den Aufrufern; hier
    /// nur, was die Herstellerserver-Verbindung (012 MibelixComm) nutzt, der HBCI-Teil ergänzt
    /// seine Mitglieder.
    /// </summary>
    public partial class MibelixSegment
    {
        private List<MibelixElement> mElemente = new List<MibelixElement>();

        /// <summary>
        /// Liest die empfangenen Bytes (ISO-8859-1) als ein Segment.
        /// </summary>
        public MibelixSegment(byte[] data)
        {
            Parse(Encoding.GetEncoding("iso-8859-1").GetString(data ?? new byte[0]));
        }

        /// <summary>
        /// Liest den Rohtext als ein Segment (parse: der Text ist ein Segment in Nachrichtenform).
        /// </summary>
        public MibelixSegment(string raw, bool parse)
        {
            if (parse)
                Parse(raw ?? "");
        }

        public List<MibelixElement> Elemente
        {
            get { return mElemente; }
        }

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
        }

        /// <summary>
        /// Die Datenelemente, getrennt durch '+', mit '\'' am Ende.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < mElemente.Count; i++)
            {
                if (i > 0) sb.Append(ElementBase.TRENNER_DE);
                sb.Append(mElemente[i].ToString());
            }
            sb.Append(ElementBase.TRENNER_SEGMENT);
            return sb.ToString();
        }
    }
}
