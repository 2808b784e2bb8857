using System.Collections.Generic;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Vom Institut unterstützte Sicherheitsverfahren (BPD-Segment HISHV), z.B. "RDH" mit den
    /// Versionen 1 und 10, "DDV" Version 1, "PIN" Version 1.
    /// </summary>
    public class MibelixSicherheitsverfahren
    {
        private List<string> mVerfahren = new List<string>();

        /// <summary>
        /// Die unterstützten Verfahren als "Code-Version", durch Komma getrennt (z.B.
        /// "RDH-1, RDH-10, DDV-1"); leer, wenn die BPD kein HISHV enthalten.
        /// </summary>
        public string VerfahrenString
        {
            get { return string.Join(", ", mVerfahren); }
        }

        /// <summary>
        /// Wird das Sicherheitsverfahren des Modus vom Institut unterstützt?
        /// </summary>
        public bool IsSupported(HbSecModus modus)
        {
            string profil = Profil(modus);
            if (profil == "")
                return false;
            // PIN/TAN: jede Version des Verfahrens PIN
            if (profil.StartsWith("PIN-"))
                return mVerfahren.Exists(v => v.StartsWith("PIN-"));
            return mVerfahren.Contains(profil);
        }

        internal void Clear()
        {
            mVerfahren.Clear();
        }

        /// <summary>
        /// Liest die Verfahren aus dem HISHV-Segment: je Datenelementgruppe ab dem zweiten
        /// Datenelement der Code, gefolgt von den unterstützten Versionen.
        /// </summary>
        internal void Lese(MibelixSegment seg)
        {
            for (int i = 2; i < seg.Elemente.Count; i++)
            {
                List<MibelixSubElement> subs = seg.Elemente[i].SubElemente;
                if (subs.Count < 2 || subs[0].Value == "")
                    continue;
                for (int j = 1; j < subs.Count; j++)
                {
                    string v = subs[0].Value + "-" + subs[j].Value;
                    if (subs[j].Value != "" && !mVerfahren.Contains(v))
                        mVerfahren.Add(v);
                }
            }
        }

        /// <summary>
        /// Sicherheitsprofil des Modus als "Code-Version" (z.B. RDH_10 -> "RDH-10"), "" wenn
        /// der Modus kein HBCI-Verfahren ist.
        /// </summary>
        internal static string Profil(HbSecModus modus)
        {
            switch (modus)
            {
                case HbSecModus.RDH: return "RDH-1";
                case HbSecModus.RDH_2: return "RDH-2";
                case HbSecModus.RDH_3: return "RDH-3";
                case HbSecModus.RDH_5: return "RDH-5";
                case HbSecModus.RDH_7: return "RDH-7";
                case HbSecModus.RDH_9: return "RDH-9";
                case HbSecModus.RDH_10: return "RDH-10";
                case HbSecModus.RAH_7: return "RAH-7";
                case HbSecModus.RAH_9: return "RAH-9";
                case HbSecModus.RAH_10: return "RAH-10";
                case HbSecModus.DDV: return "DDV-1";
                case HbSecModus.HBCI_PIN_TAN: return "PIN-2";
                default: return "";
            }
        }
    }
}
