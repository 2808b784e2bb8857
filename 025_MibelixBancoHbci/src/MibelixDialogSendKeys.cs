/*
 * Builds and sends a message that submits the user's public keys to the bank: an HKIDN
 * identification segment, then one HKSAK segment per key, queued as a single job. Send() builds
 * HKIDN and then calls AddAllKeys, which picks the chip-card or file path by medium. Both paths
 * add the encryption key first and the signing key last; in the SyncKE chip mode, a "D" key
 * segment goes between them and the signing segment carries the card certificate. If a required
 * key is missing, the dialog is finished without sending. ResponseReceived parses the reply and,
 * for message number 1, copies the job status into the dialog.
 */
using Mibelix.Banco.Crypt;
using Mibelix.Banco.Misc;
using Mibelix.Banco.Procs;
using System;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Dialog of type SendKeys that uses the access data and the security medium passed to the base
    /// class.
    /// </summary>
    public class MibelixDialogSendKeys : MibelixDialogBase
    {
        public MibelixDialogSendKeys(MibelixZugang ZugangsDaten, Crypt.MibelixSecMed secMed) :
            base(MibelixDialogTyp.SendKeys, ZugangsDaten, secMed)
        {
        }

        public void Send()
        {
            // Segments go into msg in the order they are added, so HKIDN comes before every HKSAK
            // segment.
            MibelixNachricht msg = new MibelixNachrichtDatei(Zugang, SendData, Bpd);

            // Identifikation
            MibelixSegment seg = new MibelixSegment("HKIDN", Bpd);
            // The bank is identified by the fixed institute code plus the bank code from the
            // access data.
            seg.SetValue(Elements.Bankleitzahl, SubElements.Kreditinstitutscode, "280");
            seg.SetValue(Elements.Bankleitzahl, SubElements.Bankleitzahl, Zugang.BLZ);

            seg.SetValue(Elements.Kundenkennung, Zugang.KundenID);
            // The customer system ID and status are fixed literals here and do not come from the
            // access data.
            seg.SetValue(Elements.KundensystemID, "0");
            seg.SetValue(Elements.KundensystemStatus, "1");
            msg.Segmente.Add(seg);

            // Schlüssel
            if (!AddAllKeys(msg))
            {
                // msg is local, so any key segments already added are dropped along with it;
                // SendFinished ends the dialog without queuing a job.
                Log.Add("Send.AddHKSAK = false");
                SendFinished();
                return;
            }

            // Auftrag
            MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag
            {
                AuftragsNachricht = msg,
                Text = "Schlüssel senden"
            };
            // The job must be in m_Auftraege before StartSend is called.
            m_Auftraege.Add(auftrag);

            // Senden
            StartSend();
        }

        public override void ResponseReceived(byte[] data, string msg, MibelixHbciAuftrag Auftr)
        {
            MibelixResponse response = new MibelixResponse();
            response.ParseResponse(data, Auftr, this);

            // Status is copied only while SendData.NachrichtenNr is 1.
            if (SendData.NachrichtenNr == 1)
            {
                Status = Auftr.Status;
                // Only for this bank code does an error status end the dialog here; for other
                // banks the dialog is not finished in this method.
                if ((Zugang.BLZ == "70020270") && (Auftr.Status == MibelixHbciStatus.Error))
                    SendFinished();
            }
        }

        private bool AddAllKeys(MibelixNachrichtBase msg)
        {
            // Chipcard selects the chip variant; every other medium takes the file variant.
            if (Zugang.Medium == HbMedium.Chipcard)
                return AddHKSAK_Chip(msg);
            else
                return AddHKSAK_Datei(msg);
        }

        /// <summary>
        /// File variant: encryption key, then signing key, never with a certificate. If the
        /// encryption segment cannot be built, signing is not tried. If signing fails, the
        /// encryption segment stays in msg but false is returned.
        /// </summary>
        protected bool AddHKSAK_Datei(MibelixNachrichtBase msg)
        {
            Log.Add("AddHKSAK: Start");

            // Crypt
            if (Add_HKSAK_Crypt(msg))
            {
                // Sign
                Log.Add("AddHKSAK: Add Sign");
                if (Add_HKSAK_Sign(msg, false))
                {
                    Log.Add("AddHKSAK: Return = true");
                    return true;
                }
            }

            return false;
        }

        protected bool AddHKSAK_Chip(MibelixNachrichtBase msg)
        {
            // The same SyncKE condition also gates the KE segment below, so a certificate is
            // attached only when the "D" key is added.
            bool addZertifikat = Zugang.Modus == HbSecModus.SyncKE;

            Log.Add("AddHKSAK: Start");

            // Crypt
            if (Add_HKSAK_Crypt(msg))
            {
                if (Zugang.Modus == HbSecModus.SyncKE)
                {
                    Log.Add("RDH-7 : KE und Zertifikat hinzufügen");

                    // A missing KE key aborts even though the encryption segment is already in
                    // msg.
                    if (!Add_HKSAK_KE(msg))
                    {
                        Log.Add("AddHKSAK_KE: Return = false");
                        return false;
                    }
                }

                // Sign
                Log.Add("AddHKSAK: Add Sign");
                if (Add_HKSAK_Sign(msg, addZertifikat))
                {
                    Log.Add("AddHKSAK: Return = true");
                    return true;
                }
            }

            return false;
        }

        private bool Add_HKSAK_Crypt(MibelixNachrichtBase msg)
        {
            // Crypt
            MibelixSegment HKSAKEnc = Get_HKSAK_Crypt();
            // Get_HKSAK_Crypt returns null when UserCrypt has no public key, which turns into
            // false here.
            if (HKSAKEnc != null)
            {
                msg.Segmente.Add(HKSAKEnc);
                return true;
            }

            return false;
        }

        private bool Add_HKSAK_Sign(MibelixNachrichtBase msg, bool addZertifikat)
        {
            MibelixSegment sgHKSAKSig = Get_HKSAK_Sign();
            if (sgHKSAKSig != null)
            {
                Log.Add("Add_HKSAK_Sign: addZertifikat = " + addZertifikat);
                if (addZertifikat)
                {
                    int len = 0;

                    sgHKSAKSig.SetValue(Elements.Zertifikat, SubElements.Zertifikatstyp, "3");
                    // GetCertificate reports the length through len, which is only logged; the
                    // whole returned array is written into the segment.
                    byte[] cert = SecMed.Chipcard.GetCertificate(ref len);
                    Log.Add("Add_HKSAK_Sign: Zertifikat-Länge = " + len);
                    sgHKSAKSig.SetBinaryValue(Elements.Zertifikat, SubElements.Zertifikat, cert);
                }
                msg.Segmente.Add(sgHKSAKSig);
                return true;
            }

            return false;
        }

        private bool Add_HKSAK_KE(MibelixNachrichtBase msg)
        {
            tKey key = SecMed.secMedium.UserKE;
            // The check is on PublicKey, so a key with no public part counts as missing.
            if (key.PublicKey != null)
            {
                // The KE key is sent with key type "D".
                MibelixSegment seg = AddKey(key, "D");
                if (seg != null)
                {
                    msg.Segmente.Add(seg);
                    return true;
                }
                else return false;
            }
            else
            {
                Log.Add("Add_HKSAK_KE: UserKE == null");
                return false;
            }
        }

        protected MibelixSegment Get_HKSAK_Crypt()
        {
            tKey key = SecMed.secMedium.UserCrypt;
            if (key.PublicKey != null)
            {
                return AddKey(key, "V");
            }
            else
            {
                Log.Add("Get_HKSAK_Crypt: UserCrypt == null");
                return null;
            }
        }

        protected MibelixSegment Get_HKSAK_Sign()
        {
            tKey key = SecMed.secMedium.UserSign;
            if (key.PublicKey != null)
            {
                return AddKey(key, "S");
            }
            else
            {
                Log.Add("Get_HKSAK_Sign: UserSign == null");
                return null;
            }
        }

        /// <summary>
        /// Builds a new HKSAK segment but does not add it; each caller adds the returned segment to
        /// the message itself.
        /// </summary>
        private MibelixSegment AddKey(tKey key, string typ)
        {
            MibelixSegment seg;
            byte[] exp = { 1, 0, 1 };

            seg = new MibelixSegment("HKSAK", Bpd);
            seg.SetValue(Elements.VersionAnwendersignaturschlüssel, 2);
            seg.SetValue(Elements.Extern_Default, 112);
            // Hyphens become colons, e.g. "RDH-7" turns into "RDH:7".
            seg.SetValue(Elements.Verfahren, Zugang.Verfahren.Replace("-", ":"), true);

            seg.SetValue(Elements.Schlüsselbezeichnung, SubElements.Kreditinstitutscode, "280");
            seg.SetValue(Elements.Schlüsselbezeichnung, SubElements.Bankleitzahl, Zugang.BLZ);
            seg.SetValue(Elements.Schlüsselbezeichnung, SubElements.Benutzerkennung, Zugang.Benutzerkennung);
            seg.SetValue(Elements.Schlüsselbezeichnung, SubElements.Schlüsselart, typ);
            seg.SetValue(Elements.Schlüsselbezeichnung, SubElements.Schlüsselnummer, key.Nummer);
            seg.SetValue(Elements.Schlüsselbezeichnung, SubElements.Schlüsselversion, key.Version);

            // Type "V" gets usage "5"; the "S" and "D" types both get "6".
            if (typ == "V")
                seg.SetValue(Elements.Benutzerschlüsseldaten, SubElements.Schlüsselgebrauch, "5");
            else
                seg.SetValue(Elements.Benutzerschlüsseldaten, SubElements.Schlüsselgebrauch, "6");

            // Algorithm by case: chip with "D" gives 17; chip with "S" in SyncKE or SyncUser gives
            // 19; chip with "S" in any other mode gives 18; chip with "V" gives 18; every non-chip
            // key gives 2.
            if (Zugang.Medium == HbMedium.Chipcard)
            {
                if (typ == "D")
                    seg.SetValue(Elements.Benutzerschlüsseldaten, SubElements.Verschlüsselungsalgorithmus, "17");
                else if (typ == "S")
                {
                    if ((Zugang.Modus == HbSecModus.SyncKE) || (Zugang.Modus == HbSecModus.SyncUser))
                        seg.SetValue(Elements.Benutzerschlüsseldaten, SubElements.Verschlüsselungsalgorithmus, "19");
                    else seg.SetValue(Elements.Benutzerschlüsseldaten, SubElements.Verschlüsselungsalgorithmus, "18");
                }
                else seg.SetValue(Elements.Benutzerschlüsseldaten, SubElements.Verschlüsselungsalgorithmus, "18");
            }
            else seg.SetValue(Elements.Benutzerschlüsseldaten, SubElements.Verschlüsselungsalgorithmus, "2");

            seg.SetValue(Elements.Benutzerschlüsseldaten, SubElements.StatusDesSchlüssels, "10");
            seg.SetBinaryValue(Elements.Benutzerschlüsseldaten, SubElements.ÖffentlicherSchlüssel, key.PublicKey);

            seg.SetValue(Elements.Benutzerschlüsseldaten, SubElements.BezeichnerModulus, "12");
            // The exponent is the same fixed three bytes for every key; it is not taken from key.
            seg.SetBinaryValue(Elements.Benutzerschlüsseldaten, SubElements.Exponent, exp);

            seg.SetValue(Elements.Benutzerschlüsseldaten, SubElements.BezeichnerExponent, "13");

            return seg;
        }
    }
}
