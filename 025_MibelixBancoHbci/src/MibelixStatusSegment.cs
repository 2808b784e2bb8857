/*
 * Turns a bank reply segment into a list of status entries and classifies each entry. The
 * constructor re-parses the given segment's message text through the base class, so the status
 * segment holds its own element list. Every data element after the header then becomes one
 * MibelixStatusElement, and each entry derives its numeric code, severity and relevance from the
 * code string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Rückmeldesegment der Bank (HIRMG global, HIRMS zu einem Bezugssegment): jedes Datenelement
    /// nach dem Kopf ist eine Rückmeldung "Code:Bezugselement:Text[:Parameter...]".
    /// </summary>
    public class MibelixStatusSegment : MibelixSegment
    {
        private List<MibelixStatusElement> mStatusElemente = new List<MibelixStatusElement>();

        public MibelixStatusSegment(MibelixSegment seg)
            : base(seg == null ? "" : seg.ToString(), true)
        {
            // Starts at 1 because element 0 is the segment header; elements with no value or an
            // empty code are skipped, so StatusElemente can be empty.
            for (int i = 1; i < Elemente.Count; i++)
            {
                List<MibelixSubElement> subs = Elemente[i].SubElemente;
                if (subs.Count == 0 || string.IsNullOrEmpty(subs[0].Value))
                    continue;
                // Everything from the fourth group value on is rejoined with ':', e.g.
                // "3050::Saldo:a:b" gives code "3050", reference "", text "Saldo", parameters
                // "a:b".
                mStatusElemente.Add(new MibelixStatusElement(
                    subs[0].Value,
                    subs.Count > 1 ? subs[1].Value : "",
                    subs.Count > 2 ? subs[2].Value : "",
                    string.Join(":", subs.Skip(3).Select(s => s.Value))));
            }
        }

        public List<MibelixStatusElement> StatusElemente
        {
            get { return mStatusElemente; }
        }
    }

    /// <summary>
    /// Eine Rückmeldung: Code (0xxx Erfolg, 3xxx Warnung, 9xxx Fehler), Bezugselement, Text und
    /// Parameter (durch ':' getrennt).
    /// </summary>
    public class MibelixStatusElement
    {
        /// <summary>
        /// Rückmeldungen, die nur den Ablauf betreffen und dem Auftrag keine Meldung geben.
        /// </summary>
        private static readonly int[] NICHT_RELEVANT = new int[] { 10, 100, 3050, 3060, 3076, 3920 };

        public MibelixStatusElement(string code, string bezugsElement, string text, string parameter)
        {
            Code = code ?? "";
            int i;
            // A non-numeric code becomes 0, which Status reports as Success.
            IntCode = Int32.TryParse(Code, out i) ? i : 0;
            BezugsElement = bezugsElement ?? "";
            Text = text ?? "";
            Params = parameter ?? "";
        }

        public string Code { get; set; }
        public int IntCode { get; set; }
        public string BezugsElement { get; set; }
        public string Text { get; set; }
        public string Params { get; set; }

        public MibelixHbciStatus Status
        {
            get
            {
                // Only lower bounds are checked, e.g. 9010 is an Error, 3920 a Warning (though not
                // relevant), 20 a Success.
                if (IntCode >= 9000)
                    return MibelixHbciStatus.Error;
                if (IntCode >= 3000)
                    return MibelixHbciStatus.Warning;
                return MibelixHbciStatus.Success;
            }
        }

        public bool IsRelevant
        {
            get { return !NICHT_RELEVANT.Contains(IntCode); }
        }

        public override string ToString()
        {
            return Code + " " + Text + (string.IsNullOrEmpty(Params) ? "" : " (" + Params + ")");
        }
    }
}
