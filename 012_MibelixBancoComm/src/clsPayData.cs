/*
 * Holds the payment data for a purchase or upgrade, plus one clsPayVersion per offered tier with
 * its prices. SplitPayData parses a raw string into a MibelixSegment and passes its first element
 * to WerteAusPDT. That method reads fixed positions and then repeated eight-field tier blocks.
 * After a read that yields at least one tier, MakePayDataString rebuilds the string with
 * SendPuffer in the same field order and caches it in PayDataString.
 */
using Mibelix.Banco.Hbci;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Mibelix.Banco.Comm
{
    internal class clsPayData
    {
        public string OldVerNr;
        public mibelixCommState OldRegVer;

        public string BIC;
        public string IBAN;
        public string VWZ;
        public string Name;

        public int AnzPlaetzeVerguenstigt;
        public string UpdatePreisProPlatz;

        internal string PayDataString;
        /// <summary>
        /// Index of the first sub-element of the repeated tier blocks; each block is eight fields
        /// long.
        /// </summary>
        private const int REPEAT = 12;
        public void Clear()
        {
            // OldRegVer is reset to Blocked rather than to the enum default.
            OldRegVer = mibelixCommState.Blocked;
            AnzPlaetzeVerguenstigt = 0;
            UpdatePreisProPlatz = "";
            BIC = "";
            IBAN = "";
            VWZ = "";
            Name = "";
            PayDataString = "";
            Versions.Clear();
        }
        private  List<clsPayVersion> mVersions = new List<clsPayVersion>();
        public List<clsPayVersion> Versions
        {
            get { return mVersions; }
        }
        /// <summary>
        /// Linear search that returns the first tier with that version, or null when none matches;
        /// any later duplicates are never returned.
        /// </summary>
        public clsPayVersion GetPayByVersion(mibelixCommState version)
        {
            foreach (clsPayVersion pay in mVersions)
            {
                if (pay.Version == version)
                    return pay;
            }
            return null;
        }
        internal bool WerteAusPDT(MibelixElement el)
        {
            try
            {
                bool found = false;
                if (el.SubElemente.Count < 11)
                    return false;
                // The tier list is emptied before parsing, so a new offer replaces the previous
                // one instead of adding to it.
                this.mVersions.Clear();
                this.OldRegVer = (mibelixCommState)LicFile.GetInt(el.SubElemente[3].Value);
                this.OldVerNr = el.SubElemente[4].Value;
                this.AnzPlaetzeVerguenstigt = Procs.MibelixProcs.StringToInt(el.SubElemente[5].Value);
                // Counts outside 0 to 20 are treated as none; for example, 25 or -1 become 0.
                if (this.AnzPlaetzeVerguenstigt > 20 || this.AnzPlaetzeVerguenstigt < 0)
                    this.AnzPlaetzeVerguenstigt = 0;
                this.UpdatePreisProPlatz = el.SubElemente[6].Value;
                this.Name = el.SubElemente[7].Value;
                this.VWZ = el.SubElemente[8].Value;
                // Sub-element 9 is not read; IBAN and BIC come from positions 10 and 11.
                this.IBAN = el.SubElemente[10].Value;
                this.BIC = el.SubElemente[11].Value;
                int index = REPEAT;
                clsPayVersion pay;
                // Each pass reads eight consecutive fields starting at index and then advances by
                // eight, so tiers start at 12, 20, 28 and so on until index exceeds Count minus
                // five.
                while (true)
                {
                    if (index > (el.SubElemente.Count - 5))
                    {
                        break;
                    }
                    pay = new clsPayVersion();
                    pay.Name = el.SubElemente[index].Value;
                    pay.Preis = el.SubElemente[index + 1].Value;
                    pay.Url = el.SubElemente[index + 2].Value;
                    pay.PreisNeu = el.SubElemente[index + 3].Value;
                    pay.Version = (mibelixCommState)LicFile.GetInt(el.SubElemente[index + 4].Value);
                    pay.Beschreibung = el.SubElemente[index + 5].Value;
                    pay.ModulPreis = el.SubElemente[index + 6].Value;
                    pay.PlatzPreis = el.SubElemente[index + 7].Value;
                    this.mVersions.Add(pay);
                    found = true;
                    pay = null;
                    index = index + 8;
                }
                // PayDataString is rebuilt only when at least one tier was parsed; otherwise it
                // keeps its previous value.
                if(found)
                {
                    this.PayDataString = MakePayDataString();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any parse failure, such as an index past the end or an unreadable number, is
                // shown in a message box and returns false, leaving the fields partly filled.
                MessageBox.Show(ex.Message, "WerteAusPDT", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
        internal bool SplitPayData(string data)
        {
            MibelixSegment seg = new MibelixSegment(data, true);
            // A first element with more than two sub-elements is required before the detailed
            // parse; anything shorter returns false without touching the fields.
            if (seg.Elemente.Count > 0 && seg.Elemente[0].SubElemente.Count > 2)
            {
                MibelixElement el = seg.Elemente[0];
                return WerteAusPDT(el);
            }
            return false;
        }

        internal string MakePayDataString()
        {
            SendPuffer Puffer = new SendPuffer("AIPDT");
            
            // Fields are written in the order WerteAusPDT reads them, with an empty string in the
            // slot of the unread sub-element 9.
            Puffer.Add((int)this.OldRegVer);
            Puffer.Add(this.OldVerNr);
            Puffer.Add(this.AnzPlaetzeVerguenstigt);
            Puffer.Add(this.UpdatePreisProPlatz);
            Puffer.Add(this.Name);
            Puffer.Add(this.VWZ);
            Puffer.Add("");
            Puffer.Add(this.IBAN);
            Puffer.Add(this.BIC);
            for (int i = 0; i < this.mVersions.Count; i++)
            {
                clsPayVersion version = this.mVersions[i];
                Puffer.Add(version.Name);
                Puffer.Add(version.Preis);
                // The Url slot is written as an empty string, so the rebuilt string carries no
                // tier URLs.
                Puffer.Add("");
                Puffer.Add(version.PreisNeu);
                Puffer.Add((int)version.Version);
                Puffer.Add(version.Beschreibung);
                Puffer.Add(version.ModulPreis);
                Puffer.Add(version.PlatzPreis);
            }
            return Puffer.Puffer;
        }
    }
    internal class clsPayVersion
    {
        public mibelixCommState Version;
        public string Name;
        public string Preis;
        public string PreisNeu;
        public string Beschreibung;
        public string ModulPreis;
        public string PlatzPreis;
        public string Url;


    }
}
