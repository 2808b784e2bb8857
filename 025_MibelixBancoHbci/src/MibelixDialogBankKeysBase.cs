/*
 * Builds an anonymous key request for a bank: two HKISA segments, the encryption key "V" and then
 * the signing key "S", that differ only in key type, and it handles the reply. On reply, the
 * dialog's status and, for disk media, the key length are taken only from the first message's
 * response.
 */
using Mibelix.Banco.Procs;
using System.Security.Cryptography.X509Certificates;

namespace Mibelix.Banco.Hbci
{
    public class MibelixDialogBankKeysBase : MibelixDialogBase
    {
        public MibelixDialogBankKeysBase(MibelixDialogTyp typ, MibelixZugang ZugangsDaten)
            : base(typ, ZugangsDaten)
        {

        }

        public override void ResponseReceived(byte[] data, string msg, MibelixHbciAuftrag Auftr)
        {
            Log.Add("DialogBankKeys: ResponseReceived: Start");

            MibelixResponse antw = new MibelixResponse();
            antw.ParseResponse(data, Auftr, this);

            // Only the first message updates Status and KeyLen; later responses are parsed, but
            // neither is touched here.
            if (this.SendData.NachrichtenNr == 1)
            {
                if (Auftr != null)
                    Status = Auftr.Status;

                if (Zugang != null && Zugang.Medium == HbMedium.Disk)
                {
                    // KeyLen changes only when a disk security medium and an order exist;
                    // otherwise it keeps its old value.
                    if (this.SecMed != null && this.SecMed.Disk != null && Auftr != null)
                        Zugang.KeyLen = SecMed.Disk.LengthBankKeys(Auftr.AntwortNachricht);
                }
            }

            Log.Add("DialogBankKeys: ResponseReceived: End");
        }

        /// <summary>
        /// Adds the encryption segment before the signing one, so they keep that order. Returns
        /// false without changing msg only when the encryption segment is null.
        /// </summary>
        protected bool AddHKISA_Anonym(MibelixNachrichtBase msg)
        {
            MibelixSegment SegSig = Get_HKISA_Crypt_Anonym();

            if (SegSig != null)
            {
                msg.Segmente.Add(SegSig);

                MibelixSegment SegSig2 = Get_HKISA_Sign_Anonym();
                if (SegSig2 != null)
                    msg.Segmente.Add(SegSig2);

                return true;
            }
            else
                return false;
        }

        protected MibelixSegment Get_HKISA_Crypt_Anonym()
        {
            MibelixSegment SegSig = new MibelixSegment("HKISA", Bpd);

            SegSig.SetValue(Elements.SICHSCHL_ZWECK, 2);
            SegSig.SetValue(Elements.SICHSCHL_VERFAHREN, 124);
            // Dashes in Verfahren become colons, so "A-B" turns into "A:B".
            SegSig.SetValue(Elements.SICHSCHL_PROFIL, Zugang.Verfahren.Replace("-", ":"), true);

            SetSchluesselName(SegSig, "V");

            return SegSig;
        }

        protected MibelixSegment Get_HKISA_Sign_Anonym()
        {
            MibelixSegment SegSig = new MibelixSegment("HKISA", Bpd);

            SegSig.SetValue(Elements.SICHSCHL_ZWECK, 2);
            SegSig.SetValue(Elements.SICHSCHL_VERFAHREN, 124);
            SegSig.SetValue(Elements.SICHSCHL_PROFIL, Zugang.Verfahren.Replace("-", ":"), true);
            SetSchluesselName(SegSig, "S");

            return SegSig;
        }

        /// <summary>
        /// Fills every sub-element of the key name; only the key type comes from the caller.
        /// </summary>
        private void SetSchluesselName(MibelixSegment seg, string typ)
        {
            seg.SetValue(Elements.SICHSCHL_KEYNAME, SubElements.SCS_LAND, "280");
            seg.SetValue(Elements.SICHSCHL_KEYNAME, SubElements.BIC_OR_BLZ, Zugang.BLZ);
            seg.SetValue(Elements.SICHSCHL_KEYNAME, SubElements.USERID, "9999999999");
            seg.SetValue(Elements.SICHSCHL_KEYNAME, SubElements.KEYTYPE, typ);
            seg.SetValue(Elements.SICHSCHL_KEYNAME, SubElements.KEYNR, "999");
            seg.SetValue(Elements.SICHSCHL_KEYNAME, SubElements.KEYVERSION, "999");
        }
    }
}
