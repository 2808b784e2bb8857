using System.Collections.Generic;
using System.Text;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Mehrzeiliger HBCI-Text (Name, Verwendungszweck): die Zeilen in ihrer Reihenfolge. In der
    /// Datenbank stehen sie durch Tabulator getrennt in einem Feld.
    /// </summary>
    public class MibelixHbciText
    {
        private List<string> mZeilen = new List<string>();
        private int mPos = 0;

        public MibelixHbciText()
        {
        }

        /// <summary>
        /// Text mit durch Tabulator getrennten Zeilen (ohne Tabulator: eine Zeile); leer: keine Zeile.
        /// </summary>
        public MibelixHbciText(string text)
        {
            SetAll(text, '\t');
        }

        public int Count
        {
            get { return mZeilen.Count; }
        }

        public void Add(string zeile)
        {
            mZeilen.Add(zeile ?? "");
        }

        /// <summary>
        /// Fügt den Text in Zeilen zu höchstens laenge Zeichen an (feste HBCI-Zeilenlänge, z.B. 35);
        /// leerer Text: keine Zeile.
        /// </summary>
        public void Add(string text, int laenge)
        {
            if (string.IsNullOrEmpty(text))
                return;
            if (laenge <= 0)
            {
                mZeilen.Add(text);
                return;
            }
            for (int i = 0; i < text.Length; i += laenge)
                mZeilen.Add(text.Substring(i, System.Math.Min(laenge, text.Length - i)));
        }

        /// <summary>
        /// Zeile i, "" wenn es sie nicht gibt.
        /// </summary>
        public string GetText(int i)
        {
            return i >= 0 && i < mZeilen.Count ? mZeilen[i] : "";
        }

        /// <summary>
        /// Setzt Zeile i; fehlende Zeilen davor werden leer angelegt.
        /// </summary>
        public void SetText(int i, string zeile)
        {
            if (i < 0)
                return;
            while (mZeilen.Count <= i)
                mZeilen.Add("");
            mZeilen[i] = zeile ?? "";
        }

        /// <summary>
        /// Erste Zeile; GetNext liefert dann die folgenden, "" nach der letzten.
        /// </summary>
        public string GetFirst()
        {
            mPos = 0;
            return GetText(0);
        }

        public string GetNext()
        {
            mPos++;
            return GetText(mPos);
        }

        /// <summary>
        /// Alle Zeilen, getrennt durch trenner (ohne Angabe Tabulator, wie in der Datenbank).
        /// </summary>
        public string GetAll(char trenner = '\t')
        {
            return string.Join(trenner.ToString(), mZeilen);
        }

        /// <summary>
        /// Alle Zeilen, getrennt durch den Text trenner (z.B. " " oder "").
        /// </summary>
        public string GetAll(string trenner)
        {
            return string.Join(trenner ?? "", mZeilen);
        }

        /// <summary>
        /// Ersetzt die Zeilen durch die Teile des Textes; leerer Text: keine Zeile.
        /// </summary>
        public void SetAll(string text, char trenner = '\t')
        {
            mZeilen.Clear();
            mPos = 0;
            if (string.IsNullOrEmpty(text))
                return;
            mZeilen.AddRange(text.Split(trenner));
        }

        /// <summary>
        /// Die Zeilen aneinandergehängt (HBCI teilt fortlaufenden Text in Zeilen fester Länge).
        /// </summary>
        public string AsString
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (string z in mZeilen)
                    sb.Append(z);
                return sb.ToString();
            }
            set
            {
                // Der ganze Text wird eine Zeile; leerer Text: keine Zeile.
                mZeilen.Clear();
                mPos = 0;
                if (!string.IsNullOrEmpty(value))
                    mZeilen.Add(value);
            }
        }

        public override string ToString()
        {
            return AsString;
        }
    }
}
