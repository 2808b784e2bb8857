using System;
using System.Collections.Generic;
using System.Text;

namespace Mibelix.Banco.Hbci
{
    #region MibelixNachrichtBase
    /// <summary>
    /// Eine HBCI/FinTS-Nachricht als Folge von Segmenten (z.B. eine gelesene Antwort).
    /// </summary>
    public class MibelixNachrichtBase
    {
        protected static readonly Encoding HbciEncoding = Encoding.GetEncoding("iso-8859-1");

        private List<MibelixSegment> mSegmente = new List<MibelixSegment>();

        public MibelixNachrichtBase()
        {
        }

        /// <summary>
        /// Liest die Segmente aus den Bytes (ISO-8859-1).
        /// </summary>
        public MibelixNachrichtBase(byte[] data)
        {
            Parse(HbciEncoding.GetString(data ?? new byte[0]));
        }

        public MibelixNachrichtBase(string text)
        {
            Parse(text ?? "");
        }

        public List<MibelixSegment> Segmente
        {
            get { return mSegmente; }
        }

        /// <summary>
        /// Hängt die Segmente des Textes an; Zeilenumbrüche zwischen Segmenten werden übergangen.
        /// </summary>
        public void Parse(string text)
        {
            foreach (string raw in MibelixBPD.Zerlege(text))
                mSegmente.Add(new MibelixSegment(raw, true));
        }

        /// <summary>
        /// Das erste Segment mit der Kennung, null wenn keins vorhanden ist.
        /// </summary>
        public MibelixSegment GetSegment(string kennung)
        {
            foreach (MibelixSegment seg in mSegmente)
                if (seg.Kennung == kennung)
                    return seg;
            return null;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (MibelixSegment seg in mSegmente)
                sb.Append(seg.ToString());
            return sb.ToString();
        }

        public virtual byte[] GetBytes()
        {
            return HbciEncoding.GetBytes(ToString());
        }
    }
    #endregion

    #region MibelixNachricht
    /// <summary>
    /// Eine zu sendende Nachricht: die Auftragssegmente in Segmente, beim Erzeugen umrahmt von
    /// Nachrichtenkopf (HNHBK) und -abschluss (HNHBS) mit Dialog-ID und Nachrichtennummer aus
    /// SendData; die Sicherheitssegmente setzt die abgeleitete Klasse.
    /// </summary>
    public abstract class MibelixNachricht : MibelixNachrichtBase
    {
        protected MibelixNachricht(MibelixZugang zugang, MibelixSendData sendData, MibelixBPD bpd)
        {
            Zugang = zugang;
            SendData = sendData;
            Bpd = bpd;
        }

        public MibelixZugang Zugang { get; set; }
        public MibelixSendData SendData { get; set; }
        public MibelixBPD Bpd { get; set; }

        /// <summary>
        /// TAN, die mit dieser Nachricht gesendet wird (PIN/TAN, Prozess 2).
        /// </summary>
        public string TAN { get; set; } = "";

        /// <summary>
        /// Die vollständige Nachricht, wie sie zuletzt erzeugt wurde.
        /// </summary>
        public string NachrichtText { get; private set; } = "";

        /// <summary>
        /// Nummeriert die Segmente ab 'start' (eine vorgegebene Nummer bleibt, die folgenden
        /// zählen von ihr weiter) und liefert die nächste freie Nummer.
        /// </summary>
        protected int Nummeriere(int start)
        {
            int nr = start;
            foreach (MibelixSegment seg in Segmente)
            {
                if (seg.PositionVorgegeben && seg.Position > nr)
                    nr = seg.Position;
                else
                    seg.SetzeNummer(nr);
                nr++;
            }
            return nr;
        }

        /// <summary>
        /// Der Inhalt zwischen Kopf und Abschluss; nrAbschluss liefert die Nummer für HNHBS.
        /// </summary>
        protected abstract string Inhalt(out int nrAbschluss);

        /// <summary>
        /// Erzeugt die Nachricht: HNHBK mit der Gesamtlänge (12 Stellen), Inhalt, HNHBS.
        /// </summary>
        public virtual string Generate()
        {
            int nrAbschluss;
            string inhalt = Inhalt(out nrAbschluss);
            string dialogID = SendData == null || string.IsNullOrEmpty(SendData.DialogID) ? "0" : SendData.DialogID;
            string nachrichtNr = SendData == null ? "1" : Math.Max(1, SendData.NachrichtenNr).ToString();
            string version = Zugang == null || Zugang.HbciVersion <= 0 ? "300" : Zugang.HbciVersion.ToString();
            string ende = "HNHBS:" + nrAbschluss.ToString() + ":1+" + nachrichtNr + "'";
            string kopfRest = ":1:3+{0}+" + version + "+" + MibelixElement.Maskiere(dialogID) + "+" + nachrichtNr + "'";
            int laenge = ("HNHBK" + string.Format(kopfRest, "000000000000")).Length + HbciEncoding.GetByteCount(inhalt) + ende.Length;
            NachrichtText = "HNHBK" + string.Format(kopfRest, laenge.ToString("D12")) + inhalt + ende;
            return NachrichtText;
        }

        public override byte[] GetBytes()
        {
            return HbciEncoding.GetBytes(Generate());
        }

        protected static string Esc(string wert)
        {
            return MibelixElement.Maskiere(wert ?? "");
        }

        protected static string Jetzt()
        {
            return DateTime.Now.ToString("yyyyMMdd") + ":" + DateTime.Now.ToString("HHmmss");
        }

        /// <summary>
        /// Anonymer Dialog (Kunden-ID 9999999999): ohne Signatur und Verschlüsselung.
        /// </summary>
        protected bool IstAnonym
        {
            get
            {
                foreach (MibelixSegment seg in Segmente)
                    if (seg.Kennung == "HKIDN" && seg.GetValue(Elements.Kundenid) == "9999999999")
                        return true;
                return false;
            }
        }
    }
    #endregion

    #region MibelixNachrichtPinTan
    /// <summary>
    /// PIN/TAN-Nachricht (FinTS 3.0 Sicherheitsverfahren PIN/TAN): Signaturkopf HNSHK mit dem
    /// TAN-Verfahren als Sicherheitsfunktion, Auftragssegmente, Signaturabschluss HNSHA mit PIN
    /// (und TAN), alles im Verschlüsselungsrahmen HNVSK/HNVSD (Nummern 998/999).
    /// </summary>
    public class MibelixNachrichtPinTan : MibelixNachricht
    {
        private static readonly Random Zufall = new Random();

        public MibelixNachrichtPinTan(MibelixZugang zugang, MibelixSendData sendData, MibelixBPD bpd)
            : base(zugang, sendData, bpd)
        {
        }

        /// <summary>
        /// Sicherheitsfunktion: das TAN-Verfahren des Zugangs, ohne (oder bei Einschritt) 999.
        /// </summary>
        private string Sicherheitsfunktion
        {
            get
            {
                string verf = Zugang == null ? "" : Zugang.TANVerfahren;
                return string.IsNullOrEmpty(verf) ? "999" : verf;
            }
        }

        protected override string Inhalt(out int nrAbschluss)
        {
            if (IstAnonym)
            {
                nrAbschluss = Nummeriere(2);
                StringBuilder sb = new StringBuilder();
                foreach (MibelixSegment seg in Segmente)
                    sb.Append(seg.ToString());
                return sb.ToString();
            }
            string blz = Esc(Zugang.BLZ);
            string benutzer = Esc(string.IsNullOrEmpty(Zugang.Benutzerkennung) ? Zugang.KundenID : Zugang.Benutzerkennung);
            string ksid = Esc(string.IsNullOrEmpty(Zugang.KundenSystemID) ? "0" : Zugang.KundenSystemID);
            string kontrollRef = Zufall.Next(1000000, 9999999).ToString();

            int nrNach = Nummeriere(3);
            StringBuilder signiert = new StringBuilder();
            signiert.Append("HNSHK:2:4+PIN:" + (Sicherheitsfunktion == "999" ? "1" : "2") + "+" + Sicherheitsfunktion + "+" + kontrollRef
                + "+1+1+1::" + ksid + "+1+1:" + Jetzt() + "+1:999:1+6:10:16+280:" + blz + ":" + benutzer + ":S:0:0'");
            foreach (MibelixSegment seg in Segmente)
                signiert.Append(seg.ToString());
            string pin = Esc(Zugang.PIN);
            if (!string.IsNullOrEmpty(TAN))
                pin += ":" + Esc(TAN);
            signiert.Append("HNSHA:" + nrNach.ToString() + ":2+" + kontrollRef + "++" + pin + "'");
            nrAbschluss = nrNach + 1;

            string daten = signiert.ToString();
            string vsk = "HNVSK:998:3+PIN:" + (Sicherheitsfunktion == "999" ? "1" : "2") + "+998+1+1::" + ksid + "+1:" + Jetzt()
                + "+2:2:13:@8@00000000:5:1+280:" + blz + ":" + benutzer + ":V:0:0+0'";
            string vsd = "HNVSD:999:1+@" + HbciEncoding.GetByteCount(daten).ToString() + "@" + daten + "'";
            return vsk + vsd;
        }
    }
    #endregion

    #region MibelixNachrichtDatei
    /// <summary>
    /// Nachricht für Sicherheitsdatei und Chipkarte (HBCI-RDH/DDV). Ohne Zugang (anonymer Dialog,
    /// Abruf der Bankschlüssel) gehen die Segmente unsigniert zwischen Kopf und Abschluss. Mit
    /// der Sicherheitsdatei (SecMed) werden sie mit dem Signierschlüssel des Benutzers signiert
    /// (HNSHK/HNSHA: SHA-256, RSASSA-PSS) und, wenn der Chiffrierschlüssel der Bank vorliegt,
    /// verschlüsselt (HNVSK/HNVSD: Sitzungsschlüssel 2-Key-Triple-DES, bei RAH AES-256, CBC mit
    /// IV = 0, mit dem öffentlichen Schlüssel der Bank nach PKCS#1 verschlüsselt). Chipkarten
    /// haben kein SecMed: ihre Segmente gehen unsigniert.
    /// </summary>
    public class MibelixNachrichtDatei : MibelixNachricht
    {
        private static readonly Random Zufall = new Random();

        /// <summary>
        /// Sicherheitsdatei mit den Schlüsseln; der Dialog setzt sie vor dem Senden.
        /// </summary>
        public Crypt.MibelixSecMed SecMed { get; set; }

        public MibelixNachrichtDatei(MibelixZugang zugang, MibelixSendData sendData, MibelixBPD bpd)
            : base(zugang, sendData, bpd)
        {
        }

        public MibelixNachrichtDatei(MibelixSendData sendData, MibelixBPD bpd)
            : base(null, sendData, bpd)
        {
        }

        protected override string Inhalt(out int nrAbschluss)
        {
            if (Zugang == null || SecMed == null || IstAnonym || !SecMed.Disk.SicherGeladen())
            {
                nrAbschluss = Nummeriere(2);
                StringBuilder sb = new StringBuilder();
                foreach (MibelixSegment seg in Segmente)
                    sb.Append(seg.ToString());
                return sb.ToString();
            }
            Crypt.tKey sign = SecMed.secMedium.UserSign;
            Crypt.tKey bank = SecMed.secMedium.BankCrypt;
            string profil = Zugang.Verfahren.Replace('-', ':');
            string blz = Esc(Zugang.BLZ);
            string benutzer = Esc(string.IsNullOrEmpty(Zugang.Benutzerkennung) ? Zugang.KundenID : Zugang.Benutzerkennung);
            string ksid = Esc(string.IsNullOrEmpty(Zugang.KundenSystemID) ? "0" : Zugang.KundenSystemID);
            string kontrollRef = Zufall.Next(1000000, 9999999).ToString();
            bool aes = profil.StartsWith("RAH");

            int nrNach = Nummeriere(3);
            StringBuilder signiert = new StringBuilder();
            // Sicherheitsfunktion 1 (Non-Repudiation of Origin) bei RDH, 2 (Authentisierung) bei RAH
            signiert.Append("HNSHK:2:4+" + profil + (aes ? "+2+" : "+1+") + kontrollRef + "+1+1+1::" + ksid + "+" + Zugang.SignaturID.ToString() + "+1:" + Jetzt()
                + "+1:3:1+6:10:19+280:" + blz + ":" + benutzer + ":S:" + sign.Nummer.ToString() + ":" + sign.Version.ToString() + "'");
            foreach (MibelixSegment seg in Segmente)
                signiert.Append(seg.ToString());
            byte[] signatur = Crypt.MibelixCrypt.SignierePss(HbciEncoding.GetBytes(signiert.ToString()), sign.PrivateKey);
            signiert.Append("HNSHA:" + nrNach.ToString() + ":2+" + kontrollRef + "++@" + signatur.Length.ToString() + "@" + HbciEncoding.GetString(signatur) + "'");
            Zugang.SignaturID++;
            nrAbschluss = nrNach + 1;
            if (bank.PublicKey == null)
                return signiert.ToString();

            byte[] sitzung = new byte[aes ? 32 : 16];
            using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                rng.GetBytes(sitzung);
            byte[] daten = Crypt.MibelixCrypt.Verschluessele(sitzung, HbciEncoding.GetBytes(signiert.ToString()));
            byte[] schluessel;
            using (System.Security.Cryptography.RSACryptoServiceProvider rsa = new System.Security.Cryptography.RSACryptoServiceProvider())
            {
                rsa.PersistKeyInCsp = false;
                rsa.ImportParameters(new System.Security.Cryptography.RSAParameters { Modulus = bank.PublicKey, Exponent = bank.Exponent ?? new byte[] { 1, 0, 1 } });
                schluessel = rsa.Encrypt(sitzung, false);
            }
            string vsk = "HNVSK:998:3+" + profil + "+4+1+1::" + ksid + "+1:" + Jetzt() + "+2:2:" + (aes ? "14" : "13") + ":@" + schluessel.Length.ToString() + "@"
                + HbciEncoding.GetString(schluessel) + ":6:1+280:" + blz + ":" + benutzer + ":V:" + bank.Nummer.ToString() + ":" + bank.Version.ToString() + "+0'";
            string vsd = "HNVSD:999:1+@" + daten.Length.ToString() + "@" + HbciEncoding.GetString(daten) + "'";
            return vsk + vsd;
        }
    }
    #endregion
}
