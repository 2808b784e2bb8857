using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mibelix.Banco.Parser;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// User-Parameter-Daten (UPD) eines Benutzers: Kopf aus HIUPA (Benutzerkennung, UPD-Version,
    /// UPD-Verwendung) und je Konto ein HIUPD mit Kontoverbindung, Inhaber und erlaubten
    /// Geschäftsvorfällen.
    /// </summary>
    public class MibelixUPD
    {
        #region Felder
        private List<MibelixUPDKonto> mKonten = new List<MibelixUPDKonto>();
        #endregion

        #region Eigenschaften
        public List<MibelixUPDKonto> Konten { get { return mKonten; } }
        /// <summary>Benutzerkennung aus HIUPA</summary>
        public string KundenID { get; private set; } = "";
        public int UPDVersion { get; private set; }
        /// <summary>UPD-Verwendung 0: nicht aufgeführte Geschäftsvorfälle sind gesperrt</summary>
        public bool NurErlaubteGVs { get; private set; }
        /// <summary>UPD wurden im Dialog neu empfangen</summary>
        public bool Changed { get; set; }
        #endregion

        #region Functions
        public void Clear()
        {
            mKonten.Clear();
            KundenID = "";
            UPDVersion = 0;
            NurErlaubteGVs = false;
        }

        /// <summary>
        /// HIUPA: Benutzerkennung + UPD-Version + UPD-Verwendung
        /// </summary>
        public void AddUPA(MibelixSegment seg)
        {
            KundenID = MibelixBPD.Wert(seg, 1, 0);
            int v;
            int.TryParse(MibelixBPD.Wert(seg, 2, 0), out v);
            UPDVersion = v;
            NurErlaubteGVs = MibelixBPD.Wert(seg, 3, 0) == "0";
        }

        /// <summary>
        /// HIUPD: ein Konto der UPD
        /// </summary>
        public void AddUPD(MibelixSegment seg)
        {
            mKonten.Add(new MibelixUPDKonto(seg));
        }

        /// <summary>
        /// Fehlt bei einem Konto die IBAN und bietet das Institut HKSPA an, wird im Dialog als
        /// nächste Nachricht die Abfrage der SEPA-Kontoverbindungen eingereiht (einmal je Dialog).
        /// </summary>
        public void CheckIfHKSPASend(MibelixDialogBase dlg)
        {
            bool ohneIBAN = false;
            foreach (MibelixUPDKonto k in mKonten)
                if (string.IsNullOrEmpty(k.IBAN)) ohneIBAN = true;
            if (!ohneIBAN || !dlg.Bpd.GVs.IsAllowed("HKSPA"))
                return;
            foreach (MibelixHbciAuftrag a in dlg.Auftraege)
                if (a.Kennung == "HKSPA")
                    return;

            Log.Add("UPD: Konto ohne IBAN - HKSPA anfordern");
            MibelixNachricht nachricht;
            if (dlg.Zugang.IsPinTan)
                nachricht = new MibelixNachrichtPinTan(dlg.Zugang, dlg.SendData, dlg.Bpd);
            else
                nachricht = new MibelixNachrichtDatei(dlg.Zugang, dlg.SendData, dlg.Bpd);
            // ohne Kontoverbindung: alle Konten des Benutzers
            MibelixSegment seg = new MibelixSegment("HKSPA", dlg.Bpd);
            nachricht.Segmente.Add(seg);
            if (dlg.Zugang.IsPinTan && dlg.Bpd.TANIsNeeded("HKSPA"))
            {
                MibelixSegment tanseg = clsTAN.MakeHKTAN4(dlg.Bpd, "HKSPA", dlg.AktivesTANVerfahren, dlg.Zugang);
                if (tanseg != null)
                    nachricht.Segmente.Add(tanseg);
            }
            MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
            auftrag.AuftragsNachricht = nachricht;
            auftrag.AuftragsSegment = seg;
            auftrag.Kennung = "HKSPA";
            auftrag.Text = HbciSegmente.GetSegmentText("HKSPA");
            auftrag.AuftragsDaten.Kennung = "HKSPA";
            auftrag.Typ = MibelixAuftragsTyp.SPA;
            auftrag.AuftragsID = -1;
            dlg.Auftraege.Insert(System.Math.Min(dlg.SendData.AuftragsNr + 1, dlg.Auftraege.Count), auftrag);
            dlg.AnzahlAutoAuftraege++;
        }
        #endregion
    }

    /// <summary>
    /// Ein Konto der UPD (HIUPD Version 4 bis 6).
    /// </summary>
    public class MibelixUPDKonto
    {
        private static readonly Regex GVKennung = new Regex("^[HD]K[A-Z]{3}$");

        public MibelixUPDKonto()
        {
        }

        /// <summary>
        /// Liest das HIUPD-Segment: Kontoverbindung (Nummer:Unterkonto:Land:BLZ), ab Version 6
        /// IBAN, Kunden-ID, ab Version 5 Kontoart, Währung, Inhaber 1 und 2, Produktbezeichnung,
        /// Kontolimit und danach je Datenelement ein erlaubter Geschäftsvorfall.
        /// </summary>
        public MibelixUPDKonto(MibelixSegment seg)
        {
            int version;
            int.TryParse(MibelixBPD.Wert(seg, 0, 2), out version);
            Nummer = MibelixBPD.Wert(seg, 1, 0);
            if (seg.Elemente.Count > 1 && seg.Elemente[1].SubElemente.Count < 4)
            {   // ohne Unterkontomerkmal
                BLZ = MibelixBPD.Wert(seg, 1, 2);
            }
            else
            {
                Unterkonto = MibelixBPD.Wert(seg, 1, 1);
                BLZ = MibelixBPD.Wert(seg, 1, 3);
            }
            int i = 2;
            if (version >= 6)
                IBAN = MibelixBPD.Wert(seg, i++, 0);
            KundenID = MibelixBPD.Wert(seg, i++, 0);
            if (version >= 5)
            {
                int art;
                int.TryParse(MibelixBPD.Wert(seg, i++, 0), out art);
                Kontoart = art;
            }
            Waehrung = MibelixBPD.Wert(seg, i++, 0);
            string name1 = MibelixBPD.Wert(seg, i++, 0);
            string name2 = MibelixBPD.Wert(seg, i++, 0);
            if (name1 != "") Kontoinhaber.Add(name1);
            if (name2 != "") Kontoinhaber.Add(name2);
            Produktbezeichnung = MibelixBPD.Wert(seg, i++, 0);
            i++;    // Kontolimit
            for (; i < seg.Elemente.Count; i++)
            {
                string gv = MibelixBPD.Wert(seg, i, 0);
                if (GVKennung.IsMatch(gv))
                    GVs.Add(gv, 0);
            }
        }

        public string Nummer { get; set; } = "";
        public string Unterkonto { get; set; } = "";
        public string BLZ { get; set; } = "";
        public string IBAN { get; set; } = "";
        public string BIC { get; set; } = "";
        public string KundenID { get; set; } = "";
        /// <summary>Kontoart (1-9 Kontokorrent, 30-39 Depot ...)</summary>
        public int Kontoart { get; set; }
        public string Waehrung { get; set; } = "";
        public MibelixHbciText Kontoinhaber { get; set; } = new MibelixHbciText();
        /// <summary>erster Name des Kontoinhabers</summary>
        public string Name
        {
            get { return Kontoinhaber.GetFirst(); }
        }
        public string Produktbezeichnung { get; set; } = "";
        /// <summary>ID des Kontos in der Datenbank (0 = nicht neu angelegt)</summary>
        public int KontoID { get; set; }
        /// <summary>für das Konto erlaubte Geschäftsvorfälle</summary>
        public GVErlaubtListe GVs { get; set; } = new GVErlaubtListe();
    }
}
