using System.Collections.Generic;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// SEPA-Datenformate (pain-Deskriptoren, z.B. "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09")
    /// aus den BPD: allgemein aus HISPAS, je Geschäftsvorfall aus dessen Parametersegment.
    /// pain.001 = Überweisung (Gut), pain.008 = Lastschrift (Last).
    /// </summary>
    public class MibelixPainDescriptor
    {
        private const string GUT = "pain.001";
        private const string LAST = "pain.008";

        private List<string> mAllgemein = new List<string>();
        private Dictionary<string, List<string>> mJeGV = new Dictionary<string, List<string>>();

        /// <summary>neuester Überweisungs-Deskriptor (HISPAS), "" wenn keiner bekannt</summary>
        public string GetNewestGut
        {
            get { return Neuester(mAllgemein, GUT); }
        }

        /// <summary>neuester Lastschrift-Deskriptor (HISPAS), "" wenn keiner bekannt</summary>
        public string GetNewestLast
        {
            get { return Neuester(mAllgemein, LAST); }
        }

        /// <summary>
        /// neuester Überweisungs-Deskriptor, den das Institut für den Geschäftsvorfall nennt;
        /// ohne eigene Angabe der neueste allgemeine.
        /// </summary>
        public string GetMaxGut(string kennung)
        {
            return Max(kennung, GUT);
        }

        /// <summary>
        /// neuester Lastschrift-Deskriptor für den Geschäftsvorfall; ohne eigene Angabe der
        /// neueste allgemeine.
        /// </summary>
        public string GetMaxLast(string kennung)
        {
            return Max(kennung, LAST);
        }

        internal void Clear()
        {
            mAllgemein.Clear();
            mJeGV.Clear();
        }

        /// <summary>
        /// Übernimmt alle Werte des Segments, die einen pain-Deskriptor enthalten.
        /// </summary>
        internal void Lese(string gvKennung, MibelixSegment seg)
        {
            List<string> liste;
            if (gvKennung == "HKSPA")
                liste = mAllgemein;
            else
            {
                if (!mJeGV.ContainsKey(gvKennung))
                    mJeGV.Add(gvKennung, new List<string>());
                liste = mJeGV[gvKennung];
            }
            for (int i = 1; i < seg.Elemente.Count; i++)
            {
                foreach (MibelixSubElement sub in seg.Elemente[i].SubElemente)
                {
                    if (sub.Value.Contains("pain.") && !liste.Contains(sub.Value))
                        liste.Add(sub.Value);
                }
            }
        }

        private string Max(string kennung, string art)
        {
            string desc = "";
            if (kennung != null && mJeGV.ContainsKey(kennung))
                desc = Neuester(mJeGV[kennung], art);
            if (desc == "")
                desc = Neuester(mAllgemein, art);
            return desc;
        }

        /// <summary>
        /// Neuester Deskriptor der Art: höchste Nachrichtenversion (letzte Zahl), bei gleicher
        /// Version die ISO-Variante (001.001.xx vor der DK-Variante 001.003.xx).
        /// </summary>
        private static string Neuester(List<string> liste, string art)
        {
            string best = "";
            int bestVer = -1, bestVar = int.MaxValue;
            foreach (string d in liste)
            {
                int pos = d.IndexOf(art);
                if (pos < 0)
                    continue;
                // "pain.001.001.09" -> Variante 1, Version 9
                string[] teile = d.Substring(pos).Split('.');
                int var = 0, ver = 0;
                if (teile.Length > 2) int.TryParse(teile[2], out var);
                if (teile.Length > 3) int.TryParse(teile[3], out ver);
                if (ver > bestVer || (ver == bestVer && var < bestVar))
                {
                    best = d;
                    bestVer = ver;
                    bestVar = var;
                }
            }
            return best;
        }
    }
}
