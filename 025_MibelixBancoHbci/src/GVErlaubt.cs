using System.Collections.Generic;
using System.Text;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Ein erlaubter Geschäftsvorfall: Segmentkennung (z.B. "HKSAL") und die Segmentversionen,
    /// die das Institut dafür anbietet (aus den BPD; bei der UPD ohne Versionen).
    /// </summary>
    public class GVErlaubt
    {
        private List<int> mVersionen = new List<int>();

        public GVErlaubt(string kennung)
        {
            Kennung = kennung;
        }

        /// <summary>Segmentkennung des Auftrags (HK.../DK...)</summary>
        public string Kennung { get; private set; }

        /// <summary>Klartext des Geschäftsvorfalls</summary>
        public string Text
        {
            get { return HbciSegmente.GetSegmentText(Kennung); }
        }

        /// <summary>angebotene Segmentversionen</summary>
        public List<int> Versionen
        {
            get { return mVersionen; }
        }

        /// <summary>
        /// Höchste angebotene Version, 0 wenn keine bekannt ist.
        /// </summary>
        public int MaxVersion()
        {
            int max = 0;
            foreach (int v in mVersionen)
                if (v > max) max = v;
            return max;
        }

        internal void AddVersion(int version)
        {
            if (version > 0 && !mVersionen.Contains(version))
                mVersionen.Add(version);
        }
    }

    /// <summary>
    /// Liste der erlaubten Geschäftsvorfälle (BPD: alle Parametersegmente; UPD: je Konto).
    /// ToString ergibt die Form, die in BankDaten.GVs und Konten.GVs gespeichert wird:
    /// "HKSAL:7+HKKAZ:7+..." (Kennung, bei BPD mit höchster Version).
    /// </summary>
    public class GVErlaubtListe
    {
        private List<GVErlaubt> mGVs = new List<GVErlaubt>();

        public List<GVErlaubt> GVs
        {
            get { return mGVs; }
        }

        public int Count
        {
            get { return mGVs.Count; }
        }

        public void Clear()
        {
            mGVs.Clear();
        }

        /// <summary>
        /// Fügt den Geschäftsvorfall hinzu bzw. ergänzt dessen Version.
        /// </summary>
        public GVErlaubt Add(string kennung, int version)
        {
            GVErlaubt gv = Item(kennung);
            if (gv == null)
            {
                gv = new GVErlaubt(kennung);
                mGVs.Add(gv);
            }
            gv.AddVersion(version);
            return gv;
        }

        public GVErlaubt Item(string kennung)
        {
            foreach (GVErlaubt gv in mGVs)
                if (gv.Kennung == kennung)
                    return gv;
            return null;
        }

        /// <summary>
        /// Ist der Geschäftsvorfall erlaubt?
        /// </summary>
        public bool IsAllowed(string kennung)
        {
            return Item(kennung) != null;
        }

        /// <summary>
        /// Höchste angebotene Segmentversion des Geschäftsvorfalls, 0 wenn nicht erlaubt.
        /// </summary>
        public int MaxVersion(string kennung)
        {
            GVErlaubt gv = Item(kennung);
            return gv == null ? 0 : gv.MaxVersion();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (GVErlaubt gv in mGVs)
            {
                if (sb.Length > 0) sb.Append('+');
                sb.Append(gv.Kennung);
                if (gv.MaxVersion() > 0)
                    sb.Append(':').Append(gv.MaxVersion());
            }
            return sb.ToString();
        }
    }
}
