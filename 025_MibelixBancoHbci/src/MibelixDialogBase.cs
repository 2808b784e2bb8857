using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mibelix.Banco.Crypt;
using Mibelix.Banco.Parser;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Basis aller HBCI/FinTS-Dialoge: hält Zugang, BPD/UPD und die Aufträge des Dialogs und sendet
    /// sie nacheinander (StartSend, synchron), jede Antwort geht an ResponseReceived der
    /// abgeleiteten Klasse. PIN/TAN über HTTPS (Base64 im Rumpf), Datei/Chipkarte über TCP
    /// (Port 3000). Nach der ersten Antwort reiht MibelixResponse das Dialogende (HKEND) ein.
    /// </summary>
    public abstract class MibelixDialogBase
    {
        #region Typen

        public enum MibelixTANTyp
        {
            Zweischritt,
            Optic,
            Photo,
            Usb,
            QR,
            Decoupled,
            // Namen anderer Versionen der aufrufenden Teile
            Optical = Optic,
            ChipTAN = Usb
        }

        /// <summary>
        /// Dialogstatus unter dem Namen anderer Versionen: Beendet = erfolgreich beendet.
        /// </summary>
        public static class eStatus
        {
            public const MibelixHbciStatus Beendet = MibelixHbciStatus.eDialogFinished;
        }

        public delegate void ShowInfoEventHandler(string sInfo);
        public delegate void SocketFehlerEventHandler(string source, string description);
        public delegate void FinishedEventHandler(object dialog);
        public delegate void RefreshEventHandler();
        public delegate void ProgressEventHandler(int prozent);
        public delegate void DecoupledStatusEventHandler(bool finished);
        public delegate string EnterTANEventHandler(MibelixAuftrag daten, MibelixTANVerfahren tanVerf, MibelixTANTyp typ,
            string challenge, string challengeHHD, string cardNr, byte[] grafik, string kartenleser);

        public event ShowInfoEventHandler ShowInfo;
        public event SocketFehlerEventHandler SocketFehler;
        public event FinishedEventHandler Finished;
        public event RefreshEventHandler Refresh;
        public event ProgressEventHandler Progress;
        public event DecoupledStatusEventHandler DecoupledStatus;
        public event EnterTANEventHandler EnterTAN;

        #endregion

        #region Felder

        private const int TIMEOUT_MS = 60000;
        private const int HBCI_PORT = 3000;
        private static readonly Encoding HbciEncoding = Encoding.GetEncoding("iso-8859-1");

        protected List<MibelixHbciAuftrag> m_Auftraege = new List<MibelixHbciAuftrag>();
        private bool mAbbruch = false;
        private bool mBeendet = false;
        private bool mSendetGerade = false;

        #endregion

        #region Konstruktoren

        protected MibelixDialogBase(MibelixDialogTyp typ, MibelixZugang zugang)
            : this(typ, zugang, true)
        {
        }

        protected MibelixDialogBase(MibelixDialogTyp typ, MibelixZugang zugang, bool clearLog)
        {
            if (clearLog)
                Log.Clear();
            DialogTyp = typ;
            Zugang = zugang;
            SendData = new MibelixSendData();
            Bpd = new MibelixBPD();
            Upd = new MibelixUPD();
            KIM = new MibelixKIM();
            Error = new HbciError();
            Error.Zugang = zugang;
            Status = MibelixHbciStatus.Unsent;
            if (zugang == null)
            {
                Error.AddError("Keine Zugangsdaten", 9999);
                Status = MibelixHbciStatus.Error;
            }
        }

        protected MibelixDialogBase(MibelixDialogTyp typ, MibelixZugang zugang, MibelixSecMed secMed)
            : this(typ, zugang, true)
        {
            SecMed = secMed;
        }

        #endregion

        #region Eigenschaften

        public MibelixDialogTyp DialogTyp { get; private set; }
        public MibelixZugang Zugang { get; set; }
        public MibelixSecMed SecMed { get; set; }
        public MibelixSendData SendData { get; private set; }
        public MibelixBPD Bpd { get; set; }
        public MibelixUPD Upd { get; set; }
        public MibelixKIM KIM { get; private set; }
        public HbciError Error { get; private set; }
        public MibelixHbciStatus Status { get; set; }
        public MibelixTANVerfahren AktivesTANVerfahren { get; set; }

        /// <summary>
        /// Aufträge, die der Dialog selbst hinzugefügt hat (HKSPA, Quittungen, Status-Abfragen).
        /// </summary>
        public int AnzahlAutoAuftraege { get; set; }

        /// <summary>
        /// Der Auftrag, dessen Nachricht gerade gesendet bzw. ausgewertet wird.
        /// </summary>
        public MibelixHbciAuftrag AuftragAktuell { get; set; }

        public List<MibelixHbciAuftrag> Auftraege
        {
            get { return m_Auftraege; }
        }

        #endregion

        #region Init

        /// <summary>
        /// Lädt die gespeicherten BPD des Instituts und bestimmt das aktive TAN-Verfahren; false,
        /// wenn der Zugang unvollständig ist.
        /// </summary>
        public virtual bool Init()
        {
            try
            {
                Error.Zugang = Zugang;
                if (Zugang == null || string.IsNullOrEmpty(Zugang.BLZ))
                {
                    if (!Error.Contains(9999))
                        Error.AddError("Zugangsdaten unvollständig (Bankleitzahl fehlt)", 9999);
                    Status = MibelixHbciStatus.Error;
                    return false;
                }
                if (!Bpd.IsLoaded)
                    Bpd.Load(Zugang.BLZ, Zugang.HbciVersion, "", true, false);
                if (Zugang.IsPinTan && !string.IsNullOrEmpty(Zugang.TANVerfahren) && Zugang.TANVerfahren != "999")
                {
                    AktivesTANVerfahren = Bpd.TANVerfByNumber(Zugang.TANVerfahren);
                    if (AktivesTANVerfahren == null)
                    {
                        // Verfahren noch nicht in den BPD (erster Dialog): Prozess 2 mit der höchsten HKTAN-Version.
                        AktivesTANVerfahren = new MibelixTANVerfahren();
                        AktivesTANVerfahren.Verfahren = Zugang.TANVerfahren;
                        AktivesTANVerfahren.Prozess = 2;
                        AktivesTANVerfahren.SegmentVersion = Bpd.MaxTANVersion;
                    }
                }
                Status = MibelixHbciStatus.Unsent;
                return true;
            }
            catch (Exception e)
            {
                Log.Error("MibelixDialogBase.Init", e.ToString());
                Error.AddError("Dialog kann nicht vorbereitet werden: " + e.Message, 9999);
                Status = MibelixHbciStatus.Error;
                return false;
            }
        }

        public string GetLog()
        {
            return Log.GetLog();
        }

        #endregion

        #region Auswertung (abgeleitete Klassen)

        /// <summary>
        /// Antwort der Bank auf die Nachricht des Auftrags.
        /// </summary>
        public abstract void ResponseReceived(byte[] data, string msg, MibelixHbciAuftrag auftr);

        /// <summary>
        /// Nach jedem Auftrag: ggf. eine Quittung senden oder überspringen (Standard-Dialog).
        /// </summary>
        protected virtual void CheckIfQuittungSend()
        {
        }

        #endregion

        #region Nachrichten

        /// <summary>
        /// Neue leere Nachricht in der Art des Zugangs (ohne Zugang bzw. anonym: unsigniert).
        /// </summary>
        protected MibelixNachricht NeueNachricht()
        {
            if (Zugang != null && Zugang.IsPinTan && DialogTyp != MibelixDialogTyp.Anonym)
                return new MibelixNachrichtPinTan(Zugang, SendData, Bpd);
            return new MibelixNachrichtDatei(Zugang, SendData, Bpd);
        }

        /// <summary>
        /// PIN/TAN mit Zwei-Schritt-Verfahren: HKTAN Prozess 4 mit Bezug auf HKIDN an die
        /// Dialog-Initialisierung.
        /// </summary>
        protected void AddHKTANorHKISA(MibelixNachricht nachricht)
        {
            if (Zugang == null || !Zugang.IsPinTan)
                return;
            if (string.IsNullOrEmpty(Zugang.TANVerfahren) || Zugang.TANVerfahren == "999")
                return;
            MibelixSegment tan = clsTAN.MakeHKTAN4(Bpd, "HKIDN", AktivesTANVerfahren, Zugang);
            if (tan != null)
                nachricht.Segmente.Add(tan);
        }

        /// <summary>
        /// Reiht das Dialogende (HKEND mit der Dialog-ID) als letzten Auftrag ein.
        /// </summary>
        public void AddDlgEndAuftrag()
        {
            foreach (MibelixHbciAuftrag a in m_Auftraege)
                if (a.Typ == MibelixAuftragsTyp.DialogEnde)
                    return;
            MibelixNachricht nachricht = NeueNachricht();
            MibelixSegment seg = new MibelixSegment("HKEND:0:1+" + MibelixElement.Maskiere(SendData.DialogID) + "'", true);
            nachricht.Segmente.Add(seg);
            MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
            auftrag.AuftragsNachricht = nachricht;
            auftrag.AuftragsSegment = seg;
            auftrag.Kennung = "HKEND";
            auftrag.Text = "Dialog-Ende";
            auftrag.AuftragsDaten.Kennung = "HKEND";
            auftrag.Typ = MibelixAuftragsTyp.DialogEnde;
            m_Auftraege.Add(auftrag);
        }

        #endregion

        #region Senden

        /// <summary>
        /// Sendet die Aufträge der Reihe nach; das Dialogende bleibt immer der letzte Auftrag.
        /// Nach einer TAN-Abfrage (HITAN) geht HKTAN Prozess 2 mit der TAN, nach einem
        /// Aufsetzpunkt (3040) die Folgeanfrage. Beendet die Bank den Dialog, bleiben die übrigen
        /// Aufträge ungesendet.
        /// </summary>
        protected void StartSend()
        {
            mAbbruch = false;
            mBeendet = false;
            mSendetGerade = true;
            PublicEvents.CancelDelegate abbrechen = delegate () { DoAbortSend("Abbruch durch den Benutzer"); };
            PublicEvents.CancelSend = abbrechen;
            try
            {
                SendData.AuftragsNr = 0;
                while (SendData.AuftragsNr < m_Auftraege.Count && !mAbbruch && !mBeendet)
                {
                    MibelixHbciAuftrag auftr = m_Auftraege[SendData.AuftragsNr];
                    if (auftr.Typ == MibelixAuftragsTyp.DialogEnde && SendData.AuftragsNr < m_Auftraege.Count - 1)
                    {
                        m_Auftraege.RemoveAt(SendData.AuftragsNr);
                        m_Auftraege.Add(auftr);
                        continue;
                    }
                    if (auftr.AuftragsNachricht == null || (SendData.DialogEnde && auftr.Typ != MibelixAuftragsTyp.DialogEnde))
                    {
                        SendData.AuftragsNr++;
                        continue;
                    }
                    if (SendData.DialogEnde && auftr.Typ == MibelixAuftragsTyp.DialogEnde)
                        break;
                    AuftragAktuell = auftr;
                    if (ShowInfo != null)
                        ShowInfo(auftr.Text);
                    SendeAuftrag(auftr);
                    if (!mAbbruch)
                        CheckIfQuittungSend();
                    SendData.AuftragsNr++;
                    if (Progress != null)
                        Progress(100 * Math.Min(SendData.AuftragsNr, m_Auftraege.Count) / Math.Max(1, m_Auftraege.Count));
                    if (Refresh != null)
                        Refresh();
                }
            }
            catch (Exception e)
            {
                Log.Error("StartSend", e.ToString());
                Error.AddError("Fehler beim Senden: " + e.Message, 9999);
                mAbbruch = true;
            }
            finally
            {
                if (PublicEvents.CancelSend == abbrechen)
                    PublicEvents.CancelSend = null;
                mSendetGerade = false;
            }
            if (mAbbruch)
                Status = MibelixHbciStatus.Error;
            else if (Status < MibelixHbciStatus.Error)
            {
                if (m_Auftraege.Count > 0 && m_Auftraege[0].Status >= MibelixHbciStatus.Error)
                    Status = m_Auftraege[0].Status;
                else
                    Status = Error.Count > 0 ? MibelixHbciStatus.Warning : MibelixHbciStatus.Success;
            }
            Log.Add("Dialog beendet: Status = " + Status.ToString());
            if (Finished != null)
                Finished(this);
        }

        /// <summary>
        /// Eine Nachricht des Auftrags senden und die Antwort auswerten lassen, mit TAN und
        /// Folgeanfragen.
        /// </summary>
        private void SendeAuftrag(MibelixHbciAuftrag auftr)
        {
            int folge = 0;
            MibelixNachricht nachricht = auftr.AuftragsNachricht;
            while (nachricht != null && !mAbbruch && !mBeendet && folge++ < 100)
            {
                if (auftr.Status < MibelixHbciStatus.Sent)
                    auftr.Status = MibelixHbciStatus.Sent;
                if (!SendeNachricht(nachricht, auftr))
                    return;
                nachricht = null;
                if (mAbbruch || mBeendet || SendData.DialogEnde)
                    return;
                int vpp = auftr.AuftragsNachricht.Segmente.FindIndex(s => s.Kennung == "HKVPP");
                if (vpp >= 0 && auftr.VopStatus == MibelixHbciAuftrag.eVopStatus.Polling)
                {
                    // Ergebnis der Empfängerüberprüfung noch offen: mit der Polling-ID erneut fragen
                    auftr.VopStatus = MibelixHbciAuftrag.eVopStatus.Keine;
                    auftr.AuftragsNachricht.Segmente[vpp].SetBinaryValue(Elements.PollingId, auftr.VopPollingID);
                    nachricht = auftr.AuftragsNachricht;
                    nachricht.TAN = "";
                }
                else if (vpp >= 0 && auftr.VopStatus == MibelixHbciAuftrag.eVopStatus.Confirmed)
                {
                    // Vom Benutzer bestätigt: der Auftrag geht mit HKVPA und der VOP-ID statt HKVPP erneut
                    MibelixSegment vpa = new MibelixSegment("HKVPA", Bpd);
                    vpa.SetBinaryValue(Elements.VOPId, auftr.PaymentStatus.VOPID);
                    auftr.AuftragsNachricht.Segmente[vpp] = vpa;
                    nachricht = auftr.AuftragsNachricht;
                    nachricht.TAN = "";
                }
                else if (auftr.HasTanToSend && auftr.TanSegment != null && !string.IsNullOrEmpty(auftr.TAN))
                {
                    // HKTAN Prozess 2 mit der eingegebenen TAN
                    nachricht = NeueNachricht();
                    nachricht.Segmente.Add(auftr.TanSegment);
                    nachricht.TAN = auftr.TAN;
                    auftr.HasTanToSend = false;
                    auftr.TanSegment = null;
                }
                else if (auftr.DoAufsetzPunkt)
                {
                    auftr.DoAufsetzPunkt = false;
                    if (!string.IsNullOrEmpty(auftr.AufsetzPunkt) && auftr.AuftragsSegment != null)
                        auftr.AuftragsSegment.SetValue(Elements.Aufsetzpunkt, auftr.AufsetzPunkt);
                    nachricht = auftr.AuftragsNachricht;
                    nachricht.TAN = "";
                }
                else if (auftr.Typ == MibelixAuftragsTyp.IPStatus && auftr.Status == MibelixHbciStatus.Unsent)
                {
                    // Status der Echtzeitüberweisung noch offen: nach kurzer Pause erneut fragen
                    Thread.Sleep(1000);
                    nachricht = auftr.AuftragsNachricht;
                }
            }
        }

        private bool SendeNachricht(MibelixNachricht nachricht, MibelixHbciAuftrag auftr)
        {
            SendData.NachrichtenNr++;
            if (nachricht.SendData == null)
                nachricht.SendData = SendData;
            // Schlüsseldatei: signiert und verschlüsselt wird mit dem Medium des Dialogs, das auch die Antwort
            // entschlüsselt; die anonymen Dialoge (Bankparameter, Bankschlüssel) bleiben unsigniert
            MibelixNachrichtDatei datei = nachricht as MibelixNachrichtDatei;
            if (datei != null && datei.SecMed == null && Zugang != null && !Zugang.IsPinTan && Zugang.Medium == Mibelix.Banco.Procs.HbMedium.DISK
                && DialogTyp != MibelixDialogTyp.Anonym && DialogTyp != MibelixDialogTyp.BankKeys && DialogTyp != MibelixDialogTyp.BankKeysLength)
            {
                if (SecMed == null) SecMed = MibelixDialogBankKeys.SecMedZumZugang(Zugang);
                datei.SecMed = SecMed;
            }
            byte[] daten = nachricht.GetBytes();
            if (datei != null && datei.SecMed != null && Zugang != null && !string.IsNullOrEmpty(Zugang.Benutzerkennung))
                HbciConfigFile.SetSignaturID(Zugang.BLZ, Zugang.Benutzerkennung, Zugang.SignaturID);
            Log.AddSend("Nachricht " + SendData.NachrichtenNr.ToString() + " (" + auftr.Text + ")", nachricht.NachrichtText);
            byte[] antwort = Uebertrage(daten);
            if (antwort == null)
            {
                auftr.Status = MibelixHbciStatus.Error;
                DoAbortSend("Keine Antwort des Instituts");
                return false;
            }
            ResponseReceived(antwort, "", auftr);
            return true;
        }

        /// <summary>
        /// Überträgt die Nachricht und liefert die Antwort, null bei einem Verbindungsfehler.
        /// </summary>
        protected virtual byte[] Uebertrage(byte[] daten)
        {
            try
            {
                if (Zugang != null && Zugang.IsPinTan)
                    return UebertrageHttp(daten);
                return UebertrageTcp(daten);
            }
            catch (Exception e)
            {
                Log.Error("Uebertrage", e.Message);
                Error.AddError("Verbindungsfehler: " + e.Message, 19999);
                if (SocketFehler != null)
                    SocketFehler("Uebertrage", e.Message);
                return null;
            }
        }

        private byte[] UebertrageHttp(byte[] daten)
        {
            string url = Zugang.URL ?? "";
            if (!url.Contains("://"))
                url = "https://" + url;
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            req.ContentType = "application/octet-stream";
            req.Timeout = TIMEOUT_MS;
            byte[] rumpf = HbciEncoding.GetBytes(Convert.ToBase64String(daten));
            req.ContentLength = rumpf.Length;
            using (Stream s = req.GetRequestStream())
                s.Write(rumpf, 0, rumpf.Length);
            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            using (Stream s = resp.GetResponseStream())
            using (MemoryStream ms = new MemoryStream())
            {
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// HBCI über TCP: die Antwort ist vollständig, wenn die im Nachrichtenkopf angegebene
        /// Länge gelesen ist (oder die Bank die Verbindung schließt).
        /// </summary>
        private byte[] UebertrageTcp(byte[] daten)
        {
            string host = Zugang == null ? "" : (Zugang.URL ?? "");
            int port = Zugang != null && Zugang.Port > 0 ? Zugang.Port : HBCI_PORT;
            using (TcpClient client = new TcpClient())
            {
                client.ReceiveTimeout = TIMEOUT_MS;
                client.SendTimeout = TIMEOUT_MS;
                client.Connect(host, port);
                NetworkStream s = client.GetStream();
                s.Write(daten, 0, daten.Length);
                MemoryStream ms = new MemoryStream();
                byte[] puffer = new byte[8192];
                int gesamt = -1;
                while (gesamt < 0 || ms.Length < gesamt)
                {
                    int n = s.Read(puffer, 0, puffer.Length);
                    if (n <= 0)
                        break;
                    ms.Write(puffer, 0, n);
                    if (gesamt < 0)
                        gesamt = NachrichtenLaenge(HbciEncoding.GetString(ms.ToArray()));
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Länge aus HNHBK ("HNHBK:1:3+000000000123+..."), -1 solange sie noch nicht gelesen ist.
        /// </summary>
        internal static int NachrichtenLaenge(string anfang)
        {
            int plus = anfang.IndexOf(ElementBase.TRENNER_DE);
            if (plus < 0 || anfang.Length < plus + 13)
                return -1;
            int laenge;
            return Int32.TryParse(anfang.Substring(plus + 1, 12), out laenge) ? laenge : -1;
        }

        /// <summary>
        /// Bricht das Senden ab: der laufende Auftrag wird noch ausgewertet, weitere Nachrichten
        /// gehen nicht mehr.
        /// </summary>
        public void DoAbortSend(string grund)
        {
            Log.Add("Sendevorgang abgebrochen: " + grund);
            mAbbruch = true;
        }

        /// <summary>
        /// Beendet den Dialog ohne weitere Nachrichten (auch ohne Dialogende); außerhalb des
        /// Sendens wird Finished gemeldet.
        /// </summary>
        protected void SendFinished()
        {
            Log.Add("Dialog beendet ohne weitere Nachrichten");
            mBeendet = true;
            if (!mSendetGerade && Finished != null)
                Finished(this);
        }

        #endregion

        #region TAN

        /// <summary>
        /// Fragt über EnterTAN die TAN (bei decoupled die Bestätigung, Ergebnis "ok") ab; die TAN
        /// wird am aktuellen Auftrag gespeichert.
        /// </summary>
        public string GetTAN(MibelixTANTyp typ, string challenge, string challengeHHD, string tanMediumBez, byte[] grafik)
        {
            string tan = "";
            if (EnterTAN != null)
            {
                tan = EnterTAN(AuftragAktuell == null ? null : AuftragAktuell.AuftragsDaten, AktivesTANVerfahren, typ,
                    challenge, challengeHHD, tanMediumBez, grafik, Zugang == null ? "" : Zugang.Kartenleser) ?? "";
            }
            if (AuftragAktuell != null && typ != MibelixTANTyp.Decoupled)
                AuftragAktuell.TAN = tan;
            return tan;
        }

        /// <summary>
        /// Ergebnis einer Statusabfrage im decoupled-Verfahren an die Anzeige melden.
        /// </summary>
        public void DecoupledStatusRueckmeldung(bool finished)
        {
            if (DecoupledStatus != null)
                DecoupledStatus(finished);
        }

        /// <summary>
        /// Decoupled: fragt mit HKTAN Prozess "S" und der Auftragsreferenz nach, ob der Auftrag
        /// in der App freigegeben ist. true, wenn die Freigabe vorliegt.
        /// </summary>
        public bool DecoupledSendStatusAbfrage()
        {
            try
            {
                clsTAN.DecoupledStatus = true;
                clsTAN.DecoupledFinished = true;
                int version = AktivesTANVerfahren != null && AktivesTANVerfahren.SegmentVersion >= 7 ? AktivesTANVerfahren.SegmentVersion : 7;
                MibelixSegment seg = new MibelixSegment("HKTAN", version);
                seg.SetValue(Elements.TANProzess, "S");
                seg.SetValue(Elements.Auftragsreferenz, clsTAN.AuftragsReferenz);
                seg.SetValue(Elements.WeitereTANfolgt, "N");
                MibelixNachricht nachricht = NeueNachricht();
                nachricht.Segmente.Add(seg);
                MibelixHbciAuftrag auftr = AuftragAktuell ?? new MibelixHbciAuftrag();
                if (!SendeNachricht(nachricht, auftr))
                    return false;
                return clsTAN.DecoupledFinished;
            }
            catch (Exception e)
            {
                Log.Error("DecoupledSendStatusAbfrage", e.ToString());
                return false;
            }
            finally
            {
                clsTAN.DecoupledStatus = false;
            }
        }

        #endregion
    }

    /// <summary>
    /// Dialogstatus unter dem Namen anderer Versionen der aufrufenden Teile.
    /// </summary>
    public static class MibelixDialogStatusEnum
    {
        /// <summary>Vorbereitung und Senden ohne Fehler abgeschlossen (Warnung oder Erfolg).</summary>
        public const MibelixHbciStatus PreparingFinished = MibelixHbciStatus.PreparingFinished;
    }

    /// <summary>
    /// Dialogstatus unter dem Namen anderer Versionen der aufrufenden Teile.
    /// </summary>
    public static class DialogStati
    {
        /// <summary>Antwort ohne Fehler erhalten (Warnung oder Erfolg).</summary>
        public const MibelixHbciStatus Response = MibelixHbciStatus.Warning;
    }
}
