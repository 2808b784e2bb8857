/*
 * Talks to a licensing and information server over an SSL socket and keeps the local user licence
 * record in step with its replies. A public Send call picks a window title from Modus and shows a
 * modal connection window. StartSend opens the socket, and its connect event runs DoSend, which
 * builds one request from mUser and related state through SendPuffer and writes it as UTF-8. Each
 * reply arrives in sock_onReceive and is dispatched by NachrichtAuswerten to a Verarbeite method
 * that updates mUser, mAktien, mInfos or mDSG; the transfer then either chains a further request
 * (CheckNew to GetNew to repeated GetFile, or one request per share) or disconnects and raises
 * Finished. Result and CommError carry the outcome back, most changes are persisted through
 * mLicFile.SaveUser, and the wizard methods, property setters and numeric Admin commands work on
 * the same mUser record.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Sockets;
using Forms = System.Windows.Forms;

namespace Mibelix.Banco.Comm
{
    public class MibelixComm
    {
        /// <summary>
        /// Frame markers for a request built by hand: SendAKDAT wraps its text as MSG_START +
        /// "AKDAT:" + BLZ + MSG_END, while every other request gets its framing from SendPuffer.
        /// </summary>
        private const string MSG_START = "ALFMSG:2:";
        private const string MSG_START_3 = "ALFMSG:3:";
        private const string MSG_END = ":MSGEND";
        /// <summary>
        /// Command codes for the Typ argument of Admin; each one selects exactly one branch there,
        /// and a Typ matching none of them makes Admin return false.
        /// </summary>
        private const int ADMIN_SAVE_USER = 1375;
        private const int ADMIN_RESET = 2000;
        private const int ADMIN_START_MINUS = 2001;
        private const int ADMIN_GET_LOG = 2002;
        private const int ADMIN_CLEAR_LOG = 2003;
        private const int ADMIN_RESTART_MINUS = 2004;
        private const int ADMIN_CHG_FILENR = 2005;
        private const int ADMIN_CLR_CHECK_DAT = 2006;
        private const int ADMIN_PRUEFE_DATEN = 2007;
        private const int ADMIN_GET_RESTART = 14792;
        private const int ADMIN_CHG_MODUL = 25217;
        private const int ADMIN_CHG_STATE = 31741;
        private const int ADMIN_CHG_TESTVER = 31911;
        private const int ADMIN_GET_SYS_INFO = 33114;
        private const int ADMIN_GET_SYS_INFO_DATUM = 33115;
        private const int ADMIN_CHG_SYS_INFO = 34123;
        private const int ADMIN_CLR_BASIS_KTO = 41324;
        private const int ERROR_KUNDE_NICHT_VORHANDEN = 9059;

        /// <summary>
        /// Shares whose prices are fetched one per request; mAktien.Abruf is the index of the share
        /// for the next request and advances after each AIWPK reply, or after an AIERR reply in a
        /// share mode.
        /// </summary>
        private colAktien mAktien = null;
        private clsInfos mInfos = null;
        private clsSupportData mSupportData = null;
        /// <summary>
        /// Loads and saves mUser and holds a reference to the UserDaten it was built with, so
        /// NewFile must reassign mLicFile.User whenever it replaces mUser.
        /// </summary>
        internal LicFile mLicFile = null;
        private UserDaten mUser = null;
        /// <summary>
        /// New name, mail and address values that SendAKCUD sends next to the current ones from
        /// mUser; filled through the internal UserNeu property.
        /// </summary>
        private UserDaten mUserNeu = null;
        /// <summary>
        /// Created anew by each StartSend; the five handlers attached there are removed again in
        /// EndSend.
        /// </summary>
        private MibelixSocket sock = null;
        /// <summary>
        /// Created by each Send; StartSend, the Verarbeite methods and EndSend all write to it, so
        /// Send must have created it before a transfer runs.
        /// </summary>
        private ConnWin mConnWin = null;
        /// <summary>
        /// Title of the connection window, also reused as caption of the error boxes in
        /// VerarbeiteAIERR.
        /// </summary>
        private string mConnWinTitle = "Freischaltung";
        private Error mError = null;
        private clsDSG mDSG = null;
        /// <summary>
        /// Files still to fetch: SendAKNEW resets it to 0, an AINEW reply sets it to a count from 1
        /// to 9, and each AIGET lowers it; sock_onReceive keeps sending AKGET while it is above
        /// zero.
        /// </summary>
        private int mAnzahlNeueDateien = 0;
        /// <summary>
        /// Owner window handed to every wizard and info dialog opened by this class.
        /// </summary>
        public Window Owner = null;

        #region "Delegates"

        public delegate void DelFinished();

        /// <summary>
        /// Raised by EndSend when a transfer ends, before the connection window is closed and the
        /// socket handlers are detached.
        /// </summary>
        public event DelFinished Finished;

        public delegate void DelProgress(string Text);

        /// <summary>
        /// Receives the connection window's own progress text when a handler was attached at the
        /// time Send ran; sock_onError also closes the window only when this event has a handler.
        /// </summary>
        public event DelProgress Progress;

        #endregion "Delegates"

        /// <summary>
        /// Starts a fresh log and builds every collaborator; LicFile receives mUser, so both work
        /// on one shared user record.
        /// </summary>
        public MibelixComm()
        {
            Log.ClearLog();
            Log.Add("Comm-Version: " + Global.CommDllVersion);
            mAktien = new colAktien();
            mDSG = new clsDSG();
            mInfos = new clsInfos();
            mUser = new UserDaten();
            mUserNeu = new UserDaten();
            mError = new Error();
            mLicFile = new LicFile(mUser);
            mSupportData = new clsSupportData();
        }

        /// <summary>
        /// Lighter constructor: only mUser and mLicFile are created, with withoutLoad passed on to
        /// LicFile; all other reference fields keep their null defaults.
        /// </summary>
        public MibelixComm(bool withoutLoad)
        {
            Log.ClearLog();
            Log.Add("Comm-Version: " + Global.CommDllVersion);
            Log.Add("withoutLoad");
            mUser = new UserDaten();
            mLicFile = new LicFile(mUser, withoutLoad);
        }

        #region "Senden"

        /// <summary>
        /// Builds a new socket, applies the proxy setting, wires its events and connects over SSL;
        /// the request itself is written later, when sock_onConnect runs DoSend. Because sock is
        /// replaced on every call, handlers from a previous transfer stay on the old socket only
        /// until EndSend removes them.
        /// </summary>
        internal void StartSend()
        {
            sock = new MibelixSocket();
            BralaLia.SetProxy(sock);
            sock.OnConnect += new MibelixSocket.OnConnectDel(sock_onConnect);
            sock.OnError += new MibelixSocket.OnErrorDel(sock_onError);
            sock.OnInformation += new MibelixSocket.OnInformationDel(sock_onInformation);
            sock.OnSent += new MibelixSocket.OnSentDel(sock_onSent);
            sock.OnReceiveBytes += new MibelixSocket.OnReceiveBytesDel(sock_onReceive);
            sock.UseSSL = true;
            sock.URL = "server.vendor.example";
            // A non-blank IP entry in section Comm of the ini file in the user path replaces the
            // default host, marks the socket as a test server and echoes the address in the
            // connection window.
            string iniFile = BralaLia.GetSetting(BralaLia.mibelixSettings.UserPath) + "BanCoZedi.ini";
            if (File.Exists(iniFile))
            {
                string url = clsINIFile.ReadIniValue(iniFile, "Comm", "IP");
                if (!String.IsNullOrWhiteSpace(url))
                {
                    sock.URL = url;
                    sock.TestServer = true;
                    mConnWin.AppendText("URL = " + url);
                }
            }
            // Reset just before connecting, so it reads false while this transfer runs.
            Global.Finished = false;
            sock.Connect();
        }

        /// <summary>
        /// Ends a transfer: raises Finished, closes the window, then removes the handlers added in
        /// StartSend. Removing a newly created delegate works because delegates with the same
        /// target and method compare equal.
        /// </summary>
        private void EndSend()
        {
            if (Finished != null)
            {
                Finished();
            }
            mConnWin.DoClose();
            sock.OnConnect -= new MibelixSocket.OnConnectDel(sock_onConnect);
            sock.OnError -= new MibelixSocket.OnErrorDel(sock_onError);
            sock.OnInformation -= new MibelixSocket.OnInformationDel(sock_onInformation);
            sock.OnSent -= new MibelixSocket.OnSentDel(sock_onSent);
            sock.OnReceiveBytes -= new MibelixSocket.OnReceiveBytesDel(sock_onReceive);
        }

        /// <summary>
        /// Clears the previous error, then writes the single request that belongs to the current
        /// Modus. CheckUser and CheckNew both send AKCHK; None, TGA and FGA send nothing.
        /// sock_onReceive calls this again after changing Modus or Abruf to chain follow-up
        /// requests.
        /// </summary>
        private void DoSend()
        {
            CommError.Code = mibelixCommFehler.NoError;
            switch (Modus)
            {
                case mibelixCommModus.None:
                    break;
                case mibelixCommModus.SendUserData:
                    SendAKUSR();
                    break;
                case mibelixCommModus.GetNew:
                    SendAKNEW();
                    break;
                case mibelixCommModus.GetFile:
                    SendAKGET();
                    break;
                case mibelixCommModus.GetDate:
                    SendAKDAT();
                    break;
                case mibelixCommModus.CheckUser:
                    SendAKCHK();
                    break;
                case mibelixCommModus.CheckNew:
                    SendAKCHK();
                    break;
                case mibelixCommModus.ChangeUser:
                    SendAKCUD();
                    break;
                case mibelixCommModus.DSG:
                    SendAKDSG();
                    break;
                case mibelixCommModus.Pay:
                    SendAKPAY();
                    break;
                case mibelixCommModus.PayData:
                    SendAKPDT();
                    break;
                case mibelixCommModus.RegData:
                    SendAKREG();
                    break;
                case mibelixCommModus.PWD:
                    SendAKPWD();
                    break;
                case mibelixCommModus.WPK:
                    SendAKWPK();
                    break;
                case mibelixCommModus.NewWPK:
                    SendNewWPK();
                    break;
                case mibelixCommModus.GetAllWPK:
                    SendGetAllWPK();
                    break;
                case mibelixCommModus.SendLog:
                    SendAKLOG();
                    break;
                case mibelixCommModus.Message:
                    SendAKMSG();
                    break;
                case mibelixCommModus.TGA:
                    break;
                case mibelixCommModus.FGA:
                    break;
                case mibelixCommModus.Support:
                    SendAKSPT();
                    break;
                case mibelixCommModus.SysInfo:
                    SendAKSYS();
                    break;
            }
        }

        /// <summary>
        /// Fields are appended in this order: BLZ, customer number, first and last name, mail, an
        /// empty field, the constant 10, the system checksum derived from the mail address, the
        /// state, the program version and 1 or 0 for the USB edition.
        /// </summary>
        private void SendAKCHK()
        {
            SendPuffer puffer = new SendPuffer("AKCHK");
            puffer.Add(mUser.BLZ);
            puffer.Add(mUser.KundenNr);
            puffer.Add(mUser.Vorname);
            puffer.Add(mUser.Nachname);
            puffer.Add(mUser.EMail);
            puffer.Add("");
            puffer.Add(10);
            puffer.Add(LicFile.GetSysCheckSum(mUser.EMail));
            // Example: a user in RegPlus or any higher state sends its numeric state; a user below
            // RegPlus sends an empty field in that position.
            if (mUser.State >= mibelixCommState.RegPlus)
                puffer.Add(((int)mUser.State).ToString());
            else
                puffer.Add("");
            puffer.Add(Global.BanCoVersion);
            if (BralaLia.IsUSBVersion)
            {
                puffer.Add(1);
            }
            else
            {
                puffer.Add(0);
            }
            SocketSend(puffer.Puffer);
        }

        /// <summary>
        /// Sends the current identity (BLZ, customer number, names, mail) followed by the new
        /// values from mUserNeu, so the caller must fill UserNeu before sending with Modus
        /// ChangeUser.
        /// </summary>
        private void SendAKCUD()
        {
            SendPuffer puffer = new SendPuffer("AKCUD");
            puffer.Add(mUser.BLZ);
            puffer.Add(mUser.KundenNr);
            puffer.Add(mUser.Vorname);
            puffer.Add(mUser.Nachname);
            puffer.Add(mUser.EMail);
            puffer.Add(mUserNeu.Vorname);
            puffer.Add(mUserNeu.Nachname);
            puffer.Add(mUserNeu.EMail);
            puffer.Add(mUserNeu.Strasse);
            puffer.Add(mUserNeu.PLZ);
            puffer.Add(mUserNeu.Ort);
            puffer.Add(mUserNeu.Anrede);
            puffer.Add(10);
            SocketSend(puffer.Puffer);
        }

        /// <summary>
        /// The only request assembled directly from the frame constants; it carries just the BLZ,
        /// and the AIDAT reply is only shown in the window.
        /// </summary>
        private void SendAKDAT()
        {
            string nachricht = MSG_START + "AKDAT:" + mUser.BLZ + MSG_END;
            SocketSend(nachricht);
        }

        /// <summary>
        /// Sends the identity plus the numeric DSG_Modus, which Send(mibelixCommDSG) stores before
        /// opening the window.
        /// </summary>
        private void SendAKDSG()
        {
            SendPuffer puffer = new SendPuffer("AKDSG");
            puffer.Add(mUser.BLZ);
            puffer.Add(mUser.KundenNr);
            puffer.Add(mUser.Vorname);
            puffer.Add(mUser.Nachname);
            puffer.Add(mUser.EMail);
            puffer.Add(((int)mDSG.DSG_Modus).ToString());
            puffer.Add(10);
            SocketSend(puffer.Puffer);
        }

        /// <summary>
        /// Asks for one file using mUser.DateiNr; VerarbeiteAIGET raises DateiNr to each received
        /// file number, so every repeated AKGET carries the highest number stored so far.
        /// </summary>
        private void SendAKGET()
        {
            SendPuffer puffer = new SendPuffer("AKGET");
            puffer.Add(mUser.BLZ);
            puffer.Add(mUser.KundenNr);
            puffer.Add(mUser.DateiNr);
            puffer.Add(10);
            SocketSend(puffer.Puffer);
        }

        /// <summary>
        /// Sends the identity plus date, time, text and content from mSupportData; the content is
        /// added with the second Add argument set to true, as in SendAKSPT.
        /// </summary>
        private void SendAKLOG()
        {
            SendPuffer puffer = new SendPuffer("AKLOG");
            puffer.Add(mUser.BLZ);
            puffer.Add(mUser.KundenNr);
            puffer.Add(mUser.Vorname);
            puffer.Add(mUser.Nachname);
            puffer.Add(mUser.EMail);
            puffer.Add(mSupportData.Datum);
            puffer.Add(mSupportData.Zeit);
            puffer.Add(mSupportData.Text);
            puffer.Add(mSupportData.Inhalt, true);
            SocketSend(puffer.Puffer);
        }

        /// <summary>
        /// Sends the identity, a 0 field, the stored system info and the support text.
        /// </summary>
        private void SendAKMSG()
        {
            SendPuffer puffer = new SendPuffer("AKMSG");
            puffer.Add(mUser.BLZ);
            puffer.Add(mUser.KundenNr);
            puffer.Add(mUser.Vorname);
            puffer.Add(mUser.Nachname);
            puffer.Add(mUser.EMail);
            puffer.Add(0);
            puffer.Add(mUser.SysInfo);
            puffer.Add(mSupportData.Text);
            SocketSend(puffer.Puffer);
        }

        /// <summary>
        /// Resets the pending file count before asking, so only the AINEW reply to this request can
        /// start the AKGET loop in sock_onReceive.
        /// </summary>
        private void SendAKNEW()
        {
            mAnzahlNeueDateien = 0;
            SendPuffer puffer = new SendPuffer("AKNEW");
            puffer.Add(mUser.BLZ);
            puffer.Add(mUser.KundenNr);
            puffer.Add(mUser.DateiNr);
            puffer.Add(10);
            SocketSend(puffer.Puffer);
        }

        /// <summary>
        /// Purchase request taken entirely from mUser: mail, two empty fields, the constant 10, the
        /// bought version number, system info, program version, voucher, modules, seats and price.
        /// </summary>
        private void SendAKPAY()
        {
            SendPuffer puffer = new SendPuffer("AKPAY");
            puffer.Add(mUser.BLZ);
            puffer.Add(mUser.KundenNr);
            puffer.Add(mUser.EMail);
            puffer.Add("");
            puffer.Add("");
            puffer.Add(10);
            puffer.Add(((int)mUser.KaufVersion).ToString());
            puffer.Add(mUser.SysInfo);
            puffer.Add(Global.BanCoVersion);
            puffer.Add(mUser.Gutschein);
            puffer.Add(mUser.KaufModule);
            puffer.Add(mUser.KaufPlaetze);
            puffer.Add(mUser.KaufPreis);
            SocketSend(puffer.Puffer);
        }

        /// <summary>
        /// The only request built with the second SendPuffer argument 3. Test version, system info
        /// and remaining days are appended only while a first test runs, meaning State is
        /// TestStarted and neither a restart test nor a module test is active; otherwise the
        /// request ends after the voucher.
        /// </summary>
        private void SendAKPDT()
        {
            SendPuffer puffer = new SendPuffer("AKPDT", 3);
            puffer.Add(mUser.BLZ);
            puffer.Add(mUser.KundenNr);
            puffer.Add(mUser.EMail);
            puffer.Add(10);
            puffer.Add(Global.BanCoVersion);
            if (BralaLia.IsUSBVersion)
            {
                puffer.Add(1);
            }
            else
            {
                puffer.Add(0);
            }
            puffer.Add("0");
            puffer.Add(mUser.Gutschein);
            if (mUser.State == mibelixCommState.TestStarted && !mUser.IsRestartTest && !mUser.IsModulTest)
            {
                puffer.Add((int)mUser.TestVer);
                puffer.Add(mUser.SysInfo);
                puffer.Add(mUser.RestTage);
            }
            SocketSend(puffer.Puffer);
        }

        /// <summary>
        /// Sends the identity, today's date from MibelixProcs.TodayHbci and the stored password
        /// user and id.
        /// </summary>
        private void SendAKPWD()
        {
            SendPuffer puffer = new SendPuffer("AKPWD");
            puffer.Add(mUser.BLZ);
            puffer.Add(mUser.KundenNr);
            puffer.Add(mUser.Vorname);
            puffer.Add(mUser.Nachname);
            puffer.Add(mUser.EMail);
            puffer.Add(MibelixProcs.TodayHbci());
            puffer.Add(mUser.PwdBenutzer);
            puffer.Add(mUser.PwdId);
            SocketSend(puffer.Puffer);
        }

        /// <summary>
        /// Smallest request: only BLZ and mail.
        /// </summary>
        private void SendAKREG()
        {
            SendPuffer puffer = new SendPuffer("AKREG");
            puffer.Add(mUser.BLZ);
            puffer.Add(mUser.EMail);
            SocketSend(puffer.Puffer);
        }

        /// <summary>
        /// Same fields as SendAKLOG plus the support file name placed before the content.
        /// </summary>
        private void SendAKSPT()
        {
            SendPuffer puffer = new SendPuffer("AKSPT");
            puffer.Add(mUser.BLZ);
            puffer.Add(mUser.KundenNr);
            puffer.Add(mUser.Vorname);
            puffer.Add(mUser.Nachname);
            puffer.Add(mUser.EMail);
            puffer.Add(mSupportData.Datum);
            puffer.Add(mSupportData.Zeit);
            puffer.Add(mSupportData.Text);
            puffer.Add(mSupportData.DateiName);
            puffer.Add(mSupportData.Inhalt, true);
            SocketSend(puffer.Puffer);
        }

        /// <summary>
        /// Same leading fields as SendAKMSG, without the support text.
        /// </summary>
        private void SendAKSYS()
        {
            SendPuffer puffer = new SendPuffer("AKSYS");
            puffer.Add(mUser.BLZ);
            puffer.Add(mUser.KundenNr);
            puffer.Add(mUser.Vorname);
            puffer.Add(mUser.Nachname);
            puffer.Add(mUser.EMail);
            puffer.Add(0);
            puffer.Add(mUser.SysInfo);
            SocketSend(puffer.Puffer);
        }

        /// <summary>
        /// Registration data. The version field is State when it is RegBasis or higher, else
        /// KaufVersion when that is RegBasis or higher, else 0; e.g. State below RegBasis with
        /// KaufVersion RegBasis sends the number of RegBasis.
        /// </summary>
        private void SendAKUSR()
        {
            SendPuffer puffer = new SendPuffer("AKUSR");
            puffer.Add(mUser.Vorname);
            puffer.Add(mUser.Nachname);
            puffer.Add(mUser.Strasse);
            puffer.Add(mUser.PLZ);
            puffer.Add(mUser.Ort);
            puffer.Add(mUser.EMail);
            puffer.Add(mUser.Anrede);
            puffer.Add(mUser.BLZ);
            puffer.Add(10);
            if (mUser.State >= mibelixCommState.RegBasis)
            {
                puffer.Add((int)mUser.State);
            }
            else if (mUser.KaufVersion >= mibelixCommState.RegBasis)
            {
                puffer.Add((int)mUser.KaufVersion);
            }
            else
            {
                puffer.Add(0);
            }
            puffer.Add(LicFile.GetSysCheckSum(mUser.EMail));
            puffer.Add("");
            puffer.Add("");
            puffer.Add(mUser.SofortKey);
            puffer.Add(Global.BanCoVersion);
            SocketSend(puffer.Puffer);
        }

        /// <summary>
        /// Asks for the date of the price data with an AKWDT request that has no fields of its own.
        /// </summary>
        private void SendAKWDT()
        {
            SendPuffer puffer = new SendPuffer("AKWDT");
            mConnWin.AppendText("Datum WP-Kurse anfordern");
            SocketSend(puffer.Puffer);
        }

        /// <summary>
        /// Requests prices for the share at index Abruf and sets SendCount to twice the number of
        /// shares. Colons in the name become spaces, since ':' separates the parts of the message
        /// frame.
        /// </summary>
        private void SendAKWPK()
        {
            Global.SendCount = mAktien.Count * 2;
            clsAktie aktie = mAktien.Item(mAktien.Abruf);
            SendPuffer puffer = new SendPuffer("AKWPK");
            string name = aktie.Name.Replace(":", " ");
            puffer.Add(aktie.WKN);
            puffer.Add(aktie.ISIN);
            puffer.Add(name);
            puffer.Add(aktie.VonDatum);
            puffer.Add(aktie.BisDatum);
            mConnWin.AppendText("WP-Kurs abrufen WKN=" + aktie.WKN + " ISIN=" + aktie.ISIN + " Name=" + aktie.Name);
            SocketSend(puffer.Puffer);
        }

        /// <summary>
        /// Like SendAKWPK, but first overwrites the share's VonDatum with today minus 365 days in
        /// Hbci form, so a full year of prices is asked for each share in turn.
        /// </summary>
        private void SendGetAllWPK()
        {
            Global.SendCount = mAktien.Count * 2;
            clsAktie aktie = mAktien.Item(mAktien.Abruf);
            aktie.VonDatum = MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(-365));
            SendPuffer puffer = new SendPuffer("AKWPK");
            string name = aktie.Name.Replace(":", " ");
            puffer.Add(aktie.WKN);
            puffer.Add(aktie.ISIN);
            puffer.Add(name);
            puffer.Add(aktie.VonDatum);
            puffer.Add(aktie.BisDatum);
            mConnWin.AppendText("Alle Kurse abrufen WKN=" + aktie.WKN + " ISIN=" + aktie.ISIN + " Name=" + aktie.Name);
            SocketSend(puffer.Puffer);
        }

        /// <summary>
        /// With shares present, GetLastDatum runs (writing to the window) and the AKWPK for share
        /// Abruf goes out. Since DoSend calls this method again for every later share in NewWPK
        /// mode, GetLastDatum runs before each share request, not only the first. With no shares
        /// nothing is sent and only a note appears.
        /// </summary>
        private void SendNewWPK()
        {
            if (mAktien.Count > 0)
            {
                Global.SendCount = mAktien.Count * 2;
                mAktien.GetLastDatum(mConnWin);
                SendAKWPK();
            }
            else
            {
                mConnWin.AppendText("keine Aktien vorhanden");
            }
        }

        /// <summary>
        /// Logs the full outgoing text, then sends it as UTF-8 bytes.
        /// </summary>
        private void SocketSend(string data)
        {
            Log.Add("Send: " + data);
            sock.Send(Encoding.UTF8.GetBytes(data));
        }

        #endregion "Senden"

        #region "Empfangen"

        /// <summary>
        /// Parses a reply into a MibelixSegment and takes sub-element 2 of its first element as the
        /// reply identifier, which picks one Verarbeite method. Replies with no element or fewer
        /// than three sub-elements are ignored. An identifier that is no member name of
        /// mibelixCommKennungen makes Enum.Parse throw.
        /// </summary>
        private void NachrichtAuswerten(byte[] data)
        {
            Log.Add("Receive: " + Encoding.ASCII.GetString(data));
            MibelixSegment seg = new MibelixSegment(data);
            // Kept so that a state changed by any handler can be followed by BralaLia.IsAllowed
            // with FUNCT_NONE after the switch.
            mibelixCommState stateVorher = mUser.State;
            if (seg.Elemente.Count > 0 && seg.Elemente[0].SubElemente.Count > 2)
            {
                MibelixElement el = seg.Elemente[0];
                string kennung = el.SubElemente[2].Value;
                mibelixCommKennungen typ = (mibelixCommKennungen)Enum.Parse(typeof(mibelixCommKennungen), kennung);
                switch (typ)
                {
                    case mibelixCommKennungen.AICHK:
                        VerarbeiteAICHK(el);
                        break;
                    case mibelixCommKennungen.AIDAT:
                        VerarbeiteAIDAT(seg);
                        break;
                    case mibelixCommKennungen.AIDSG:
                        VerarbeiteAIDSG(el);
                        break;
                    case mibelixCommKennungen.AIERR:
                        VerarbeiteAIERR(el);
                        break;
                    case mibelixCommKennungen.AIGET:
                        VerarbeiteAIGET(el);
                        break;
                    case mibelixCommKennungen.AILIZ:
                        VerarbeiteAILIZ(el);
                        break;
                    case mibelixCommKennungen.AINEW:
                        VerarbeiteAINEW(el);
                        break;
                    case mibelixCommKennungen.AIOLD:
                        VerarbeiteAIOLD(el);
                        break;
                    case mibelixCommKennungen.AIPAY:
                        VerarbeiteAIPAY(el);
                        break;
                    case mibelixCommKennungen.AIPDT:
                        VerarbeiteAIPDT(el);
                        break;
                    case mibelixCommKennungen.AIRMG:
                        VerarbeiteAIRMG(el);
                        break;
                    case mibelixCommKennungen.AISTP:
                        VerarbeiteAISTP(el);
                        break;
                    case mibelixCommKennungen.AIUSR:
                        VerarbeiteAIUSR(el);
                        break;
                    case mibelixCommKennungen.AIWPK:
                        VerarbeiteAIWPK(el);
                        break;
                }
                if (stateVorher != mUser.State)
                {
                    Log.Add("Nachricht Auswerten: StateChanged " + mUser.State.ToString());
                    BralaLia.IsAllowed(BralaLia.mibelixFunctions.FUNCT_NONE);
                }
            }
        }

        /// <summary>
        /// Accepts the reply only when sub-element 7 holds a state of RegBasis or higher; then
        /// copies state, customer number, BLZ, modules and licence count, recomputes SysInfo from
        /// the mail, clears SysInfoChgDatum, stamps today as CheckDatum and saves the user.
        /// </summary>
        private void VerarbeiteAICHK(MibelixElement el)
        {
            string stateText = el.SubElemente[7].Value;
            int stateNr = LicFile.GetInt(stateText);
            if (stateNr >= (int)mibelixCommState.RegBasis)
            {
                mibelixCommState state = (mibelixCommState)stateNr;
                mUser.State = state;
                mUser.KundenNr = el.SubElemente[3].Value;
                mUser.BLZ = el.SubElemente[5].Value;
                mUser.Module = LicFile.GetInt(el.SubElemente[8].Value);
                mUser.AnzLiz = LicFile.GetInt(el.SubElemente[9].Value);
                // A licence count of 0 becomes 1, so at least one licence is recorded.
                if (mUser.AnzLiz == 0) mUser.AnzLiz++;
                mUser.SysInfo = LicFile.GetSysCheckSum(mUser.EMail);
                mUser.SysInfoChgDatum = "";
                mUser.CheckDatum = MibelixProcs.TodayHbci();
                // Example: during a restart test with RegVer below the state sent by the server,
                // RegVer takes that state, the restart flag is cleared and RestTage becomes 0; an
                // equal or lower state leaves the test running.
                if (mUser.IsRestartTest && state > mUser.RegVer)
                {
                    mUser.RegVer = state;
                    mUser.IsRestartTest = false;
                    mUser.RestTage = 0;
                }
                // Sub-elements 11 to 16 are read only when index 16 exists, that is Count above
                // 16; otherwise name and address stay as stored.
                if (el.SubElemente.Count > 16)
                {
                    Log.Add("AICHK: Neue Daten übermittelt");
                    mUser.Vorname = el.SubElemente[11].Value;
                    mUser.Nachname = el.SubElemente[12].Value;
                    mUser.Strasse = el.SubElemente[13].Value;
                    mUser.PLZ = el.SubElemente[14].Value;
                    mUser.Ort = el.SubElemente[15].Value;
                    mUser.Anrede = el.SubElemente[16].Value;
                }
                mLicFile.SaveUser(true, true);
            }
        }

        private void VerarbeiteAIDAT(MibelixSegment seg)
        {
            mConnWin.AppendText("Datum: " + seg.ToString());
        }

        /// <summary>
        /// A flag equal to "1" at position 3 or 6 sets Eigene or Auftrag with the date from
        /// position 4 or 7; any other value clears that flag and its date.
        /// </summary>
        private void VerarbeiteAIDSG(MibelixElement el)
        {
            mConnWin.AppendText("DSG: " + el.ToString());
            if (el.SubElemente[3].Value == "1")
            {
                mDSG.Eigene = true;
                mDSG.EigeneDatum = el.SubElemente[4].Value;
            }
            else
            {
                mDSG.Eigene = false;
                mDSG.EigeneDatum = "";
            }
            if (el.SubElemente[6].Value == "1")
            {
                mDSG.Auftrag = true;
                mDSG.AuftragDatum = el.SubElemente[7].Value;
            }
            else
            {
                mDSG.Auftrag = false;
                mDSG.AuftragDatum = "";
            }
        }

        /// <summary>
        /// Marks Result as Error and CommError as Critical with the server text, then refines the
        /// code: 9041 and 9061 map to their enum codes, and 9061 also shows a hint box for users at
        /// RegBasis or above. 9210 turns Result back into Success with AktieNichtGefunden and names
        /// the current share; every other code shows a plain box.
        /// </summary>
        private void VerarbeiteAIERR(MibelixElement el)
        {
            string code = el.SubElemente[3].Value;
            string text = el.SubElemente[4].Value;
            mConnWin.AppendText("Fehler: " + code + " " + text);
            Result = mibelixCommResult.Error;
            CommError.Code = mibelixCommFehler.Critical;
            CommError.Text = text;
            int fehlerNr = LicFile.GetInt(code);
            if (fehlerNr == 9041)
            {
                CommError.Code = mibelixCommFehler.KundeNichtFreigeschaltet;
            }
            else if (fehlerNr == 9061)
            {
                CommError.Code = mibelixCommFehler.KundeNotFound;
                if (mUser.State >= mibelixCommState.RegBasis)
                {
                    Forms.MessageBox.Show(text + Environment.NewLine + Environment.NewLine +
                            "Bitte prüfen Sie Ihre Freischalt-Daten unter 'Extras > Freischaltung'.", "Freischaltung");
                }
            }
            else if (fehlerNr == 9210)
            {
                Result = mibelixCommResult.Success;
                CommError.Code = mibelixCommFehler.AktieNichtGefunden;
                // The share is named only while Abruf still points inside the list; otherwise the
                // plain error box is shown.
                if (mAktien.Count > mAktien.Abruf)
                {
                    clsAktie aktie = mAktien.Item(mAktien.Abruf);
                    if (aktie != null)
                        Forms.MessageBox.Show(aktie.Name + " / " + aktie.WKN + Environment.NewLine + Environment.NewLine + text, mConnWinTitle);
                }
                else
                {
                    Forms.MessageBox.Show("Fehler " + code + Environment.NewLine + text, mConnWinTitle);
                }
            }
            else
            {
                Forms.MessageBox.Show("Fehler " + code + Environment.NewLine + text, mConnWinTitle);
            }
            // Without this step sock_onReceive would request the same share again after the error,
            // since it sends while Abruf is below Count.
            if (Modus == mibelixCommModus.GetAllWPK || Modus == mibelixCommModus.NewWPK
                    || Modus == mibelixCommModus.WPK)
            {
                mAktien.Abruf++;
            }
        }

        /// <summary>
        /// Lowers the pending count first, so a file that cannot be written still counts as
        /// received. Positions 3 to 16 fill a clsFileInfo (content from the binary string of
        /// position 12, bank name and URL in lower case), which is saved to the database and added
        /// to mInfos before the file is written under DataPath plus Infos.
        /// </summary>
        private void VerarbeiteAIGET(MibelixElement el)
        {
            mAnzahlNeueDateien--;
            clsFileInfo info = new clsFileInfo();
            info.DateiNummer = MibelixProcs.StringToInt(el.SubElemente[3].Value);
            info.DateiName = el.SubElemente[4].Value;
            info.Typ = el.SubElemente[5].Value;
            info.VonDatum = el.SubElemente[6].Value;
            info.BisDatum = el.SubElemente[7].Value;
            string dauer = el.SubElemente[8].Value;
            info.AnzeigeDauer = MibelixProcs.StringToInt(dauer);
            string wichtigkeit = el.SubElemente[9].Value;
            info.Wichtigkeit = MibelixProcs.StringToInt(wichtigkeit);
            info.Titel = el.SubElemente[10].Value;
            string inhalt = el.SubElemente[12].BinString;
            info.BankBLZ = el.SubElemente[14].Value;
            info.BankName = el.SubElemente[15].Value.ToLower();
            info.BankURL = el.SubElemente[16].Value.ToLower();
            info.SaveToDb();
            mInfos.Add(info);
            mInfos.Loaded = true;
            // If the folder cannot be created, a box is shown and the method returns before the
            // file is written and before DateiNr is raised.
            string pfad = BralaLia.GetSetting(BralaLia.mibelixSettings.DataPath) + "Infos\\";
            if (!Directory.Exists(pfad))
            {
                Directory.CreateDirectory(pfad);
                if (!Directory.Exists(pfad))
                {
                    Forms.MessageBox.Show("Das Verzeichnis " + pfad + " konnte nicht angelegt werden.", "MibelixComm",
                            Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Hand);
                    return;
                }
            }
            // The received name is combined with the folder and normalised, and the file is
            // written only when the full path lies inside the folder; a name such as "..\x.txt"
            // resolves outside it and is only logged.
            string datei = Path.GetFullPath(Path.Combine(pfad, info.DateiName));
            if (LiegtInVerzeichnis(pfad, datei))
            {
                File.WriteAllText(datei, inhalt);
            }
            else
            {
                Log.Add("AIGET: Ungültiger Dateiname " + info.DateiName);
            }
            // DateiNr only grows: a file with an equal or lower number leaves it and the saved
            // user unchanged.
            if (info.DateiNummer > mUser.DateiNr)
            {
                mUser.DateiNr = info.DateiNummer;
                mLicFile.SaveUser(true, false);
            }
        }

        /// <summary>
        /// Expects datei to be a full path already. The folder is normalised and given a trailing
        /// separator before a case-insensitive prefix test, so "C:\Data\Infos2\a" does not match
        /// folder "C:\Data\Infos"; the length test rejects the folder path itself.
        /// </summary>
        private static bool LiegtInVerzeichnis(string verzeichnis, string datei)
        {
            string basis = Path.GetFullPath(verzeichnis);
            if (!basis.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basis += Path.DirectorySeparatorChar;
            }
            return datei.Length > basis.Length && datei.StartsWith(basis, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Fills licence info, payment data, customer number and BLZ from fixed positions 3 to 17;
        /// nothing is saved here.
        /// </summary>
        private void VerarbeiteAILIZ(MibelixElement el)
        {
            mUser.LizInfo.AnzGenutzt = el.SubElemente[3].IntValue;
            mUser.LizInfo.PlaetzeServer = el.SubElemente[4].IntValue;
            mUser.LizInfo.RegVer = (mibelixCommState)el.SubElemente[5].IntValue;
            mUser.LizInfo.Tage = el.SubElemente[6].IntValue;
            mUser.LizInfo.PreisProPlatz = el.SubElemente[7].Value;
            mUser.LizInfo.Meldung = el.SubElemente[8].Value;
            // HasInfo is set only when more seats are used than the server allows and is not
            // cleared in this method; ShowWizard clears it and ShowLizenzen reads it.
            if (mUser.LizInfo.AnzGenutzt > mUser.LizInfo.PlaetzeServer)
            {
                mUser.LizInfo.HasInfo = true;
            }
            Log.Add("AILIZ: AnzGenutzt = " + mUser.LizInfo.AnzGenutzt.ToString());
            Log.Add("AILIZ: Plaetze    = " + mUser.LizInfo.PlaetzeServer.ToString());
            Log.Add("AILIZ: Preis      = " + mUser.LizInfo.PreisProPlatz);
            mUser.PayData.IBAN = el.SubElemente[9].Value;
            mUser.PayData.BIC = el.SubElemente[10].Value;
            mUser.PayData.Name = el.SubElemente[11].Value;
            mUser.PayData.VWZ = el.SubElemente[12].Value;
            mUser.KundenNr = el.SubElemente[13].Value;
            mUser.BLZ = el.SubElemente[14].Value;
            mUser.LizInfo.Module = el.SubElemente[15].IntValue;
            mUser.LizInfo.IsNeuerPC = el.SubElemente[16].IntValue == 1;
            mUser.LizInfo.AnzahlAilizServer = el.SubElemente[17].IntValue;
        }

        /// <summary>
        /// Only counts from 1 to 9 are taken; e.g. "3" leaves three files pending, while "0" or
        /// "12" keeps the 0 set by SendAKNEW, so sock_onReceive disconnects.
        /// </summary>
        private void VerarbeiteAINEW(MibelixElement el)
        {
            string anzahlText = el.SubElemente[3].Value;
            int anzahl = MibelixProcs.StringToInt(anzahlText);
            if (anzahl > 0 && anzahl < 10)
            {
                mAnzahlNeueDateien = anzahl;
            }
        }

        /// <summary>
        /// Old-version data is stored and saved only when the version number in position 3 is 2 or
        /// more.
        /// </summary>
        private void VerarbeiteAIOLD(MibelixElement el)
        {
            mConnWin.AppendText("Bisherige Version: " + el.SubElemente[3].Value);
            int verNr = LicFile.GetInt(el.SubElemente[3].Value);
            if (verNr >= 2)
            {
                mUser.PayData.OldVerNr = el.SubElemente[3].Value;
                mUser.PayData.OldRegVer = (mibelixCommState)LicFile.GetInt(el.SubElemente[4].Value);
                mUser.OldModule = LicFile.GetInt(el.SubElemente[5].Value);
                mUser.OldAnzPlaetze = LicFile.GetInt(el.SubElemente[6].Value);
                mLicFile.SaveUser(true, false);
            }
        }

        /// <summary>
        /// Result is already Success from sock_onReceive; setting it again keeps it so after this
        /// reply.
        /// </summary>
        private void VerarbeiteAIPAY(MibelixElement el)
        {
            mConnWin.AppendText("Zahlung bestätigt");
            Result = mibelixCommResult.Success;
        }

        /// <summary>
        /// All parsing of this reply is done by PayData.WerteAusPDT.
        /// </summary>
        private void VerarbeiteAIPDT(MibelixElement el)
        {
            mUser.PayData.WerteAusPDT(el);
        }

        /// <summary>
        /// A code in position 3 that parses as an integer clears the error and confirms success; a
        /// non-numeric code leaves Result and CommError as they are.
        /// </summary>
        private void VerarbeiteAIRMG(MibelixElement el)
        {
            string code = el.SubElemente[3].Value;
            string text = el.SubElemente[4].Value;
            int nr = 0;
            if (int.TryParse(code, out nr))
            {
                CommError.Code = mibelixCommFehler.NoError;
                Result = mibelixCommResult.Success;
            }
        }

        /// <summary>
        /// Blocks the user, keeps the reason in SperrInfo, shows it in the window and saves.
        /// </summary>
        private void VerarbeiteAISTP(MibelixElement el)
        {
            string code = el.SubElemente[3].Value;
            string grund = el.SubElemente[4].Value;
            mConnWin.AppendText("Kunde gesperrt aus folgendem Grund:");
            mConnWin.AppendText(grund);
            mUser.State = mibelixCommState.Blocked;
            mUser.SperrInfo = grund;
            mLicFile.SaveUser(true, false);
        }

        /// <summary>
        /// Taken only when position 6 holds 10. The customer number is then always stored and the
        /// user saved; state, modules and licence count change only for a state of RegBasis or
        /// higher.
        /// </summary>
        private void VerarbeiteAIUSR(MibelixElement el)
        {
            mConnWin.AppendText("AIUSR: " + el.ToString());
            int version = MibelixProcs.StringToInt(el.SubElemente[6].Value);
            if (version == 10)
            {
                mUser.KundenNr = el.SubElemente[3].Value;
                string stateText = el.SubElemente[7].Value;
                int stateNr = LicFile.GetInt(stateText);
                if (stateNr >= (int)mibelixCommState.RegBasis)
                {
                    mUser.State = (mibelixCommState)stateNr;
                    mUser.Module = LicFile.GetInt(el.SubElemente[8].Value);
                    mUser.AnzLiz = LicFile.GetInt(el.SubElemente[9].Value);
                }
                mLicFile.SaveUser(true, false);
            }
        }

        /// <summary>
        /// Overwrites the identifiers of the share at Abruf with the reply values, then reads
        /// prices from position 6 and moves Abruf on to the next share.
        /// </summary>
        private void VerarbeiteAIWPK(MibelixElement el)
        {
            mConnWin.AppendText("WKN  : " + el.SubElemente[3].Value);
            mConnWin.AppendText("ISIN : " + el.SubElemente[4].Value);
            mConnWin.AppendText("Name : " + el.SubElemente[5].Value);
            clsAktie aktie = mAktien.Item(mAktien.Abruf);
            aktie.WKN = el.SubElemente[3].Value;
            aktie.ISIN = el.SubElemente[4].Value;
            aktie.Name = el.SubElemente[5].Value;
            if (el.SubElemente.Count > 6 && el.SubElemente[6].Value != "")
            {
                // Entries are split by '#', each entry by '*' into two parts for KursAdd; e.g.
                // "a*b#c*d" adds two prices, and an entry without '*' is skipped.
                string[] kurse = el.SubElemente[6].Value.Split(new char[] { '#' });
                for (int i = 0; i < kurse.Length; i++)
                {
                    string[] kurs = kurse[i].Split(new char[] { '*' });
                    if (kurs.Length > 1) aktie.KursAdd(kurs[0], kurs[1]);
                }
            }
            mAktien.Abruf++;
        }

        #endregion "Empfangen"

        #region "Socket-Events"

        /// <summary>
        /// The request is written only once the connection is established.
        /// </summary>
        private void sock_onConnect()
        {
            DoSend();
        }

        private void sock_onSent(string Data, int length)
        {
        }

        /// <summary>
        /// Shows the error text; the window is closed only when a Progress handler is attached, and
        /// no Result or CommError is set here.
        /// </summary>
        private void sock_onError(int code, string Text, string Source)
        {
            mConnWin.AppendText("OnError: " + Text);
            if (Progress != null)
            {
                mConnWin.DoClose();
            }
        }

        private void sock_onInformation(string Text)
        {
        }

        /// <summary>
        /// Each reply starts as Success, so only handlers such as AIERR turn it into Error. After
        /// handling, the mode picks the next step: a successful CheckNew switches to GetNew and
        /// sends AKNEW, GetNew and GetFile keep sending AKGET while files are pending, share modes
        /// send until Abruf reaches Count, and every other case disconnects.
        /// </summary>
        private void sock_onReceive(byte[] data)
        {
            Result = mibelixCommResult.Success;
            NachrichtAuswerten(data);
            // A failed check falls through to the final else and disconnects.
            if (Modus == mibelixCommModus.CheckNew && Result == mibelixCommResult.Success)
            {
                Modus = mibelixCommModus.GetNew;
                DoSend();
            }
            else if (Modus == mibelixCommModus.GetNew || Modus == mibelixCommModus.GetFile)
            {
                // Example: AINEW with 2 switches to GetFile and sends AKGET; the first AIGET
                // lowers the count to 1 and sends again, the second lowers it to 0 and
                // disconnects.
                if (mAnzahlNeueDateien > 0)
                {
                    Modus = mibelixCommModus.GetFile;
                    DoSend();
                }
                else
                {
                    Disconnect();
                }
            }
            else if (Modus == mibelixCommModus.WPK || Modus == mibelixCommModus.GetAllWPK
                    || Modus == mibelixCommModus.NewWPK)
            {
                if (mAktien.Abruf < mAktien.Count)
                {
                    DoSend();
                }
                else
                {
                    // Prices are written to the database only once, after the last share, and only
                    // when WriteDB is set.
                    if (mAktien.WriteDB)
                    {
                        mAktien.WriteToDB(mConnWin);
                    }
                    Disconnect();
                }
            }
            else
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Closes the socket before EndSend raises Finished and closes the window.
        /// </summary>
        private void Disconnect()
        {
            sock.Disconnect();
            EndSend();
        }

        #endregion "Socket-Events"

        #region "Public Modul"

        /// <summary>
        /// Resets Result, picks a window title by Modus (default Freischaltung), forwards Progress
        /// when a handler exists, and blocks in ShowDialog until the window closes; afterwards
        /// Result and CommError hold the outcome, and Modus may differ from its value before the
        /// call.
        /// </summary>
        public void Send()
        {
            Result = mibelixCommResult.Undefined;
            string title = "Verbindung zum Server";
            mConnWinTitle = "Freischaltung";
            if (Modus == mibelixCommModus.DSG)
            {
                mConnWinTitle = "Datenschutz";
            }
            else if (Modus == mibelixCommModus.SendLog)
            {
                mConnWinTitle = "Sendeprotokoll übermitteln";
            }
            else if (Modus == mibelixCommModus.Support)
            {
                mConnWinTitle = "Support-Dateien übermitteln";
            }
            else if (Modus == mibelixCommModus.NewWPK || Modus == mibelixCommModus.WPK
                    || Modus == mibelixCommModus.GetAllWPK)
            {
                mConnWinTitle = "Wertpapierkurse abrufen";
            }
            mConnWin = new ConnWin(mConnWinTitle, title);
            mConnWin.Comm = this;
            if (Progress != null)
            {
                mConnWin.Progress += new ConnWin.DelProgress(ConnWin_Progress);
            }
            mConnWin.ShowDialog();
        }

        private void ConnWin_Progress(string text)
        {
            if (Progress != null)
            {
                Progress(text);
            }
        }

        /// <summary>
        /// Stores the DSG mode for SendAKDSG and opens the window with the data-protection title.
        /// SendAKDSG runs only when Modus is DSG, which this overload does not set, and Progress is
        /// not forwarded here.
        /// </summary>
        public void Send(mibelixCommDSG dsgModus)
        {
            mDSG.DSG_Modus = dsgModus;
            Result = mibelixCommResult.Undefined;
            mConnWin = new ConnWin("Datenschutz", "Verbindung zum Server");
            mConnWin.Comm = this;
            mConnWin.ShowDialog();
        }

        /// <summary>
        /// At program start, a user above RegBasis with no pending system-info change and no
        /// restart test skips the wizard and gets true, after the data check described below. Every
        /// other case opens the wizard in PrgStart, Standard or, for a blocked user, Gesperrt mode
        /// and returns its Result; an exception is shown and gives false.
        /// </summary>
        public bool ShowWizard(bool start)
        {
            try
            {
                Log.Add("ShowWizard: start=" + start.ToString());
                if (start)
                {
                    if (User.State > mibelixCommState.RegBasis &&
                        String.IsNullOrEmpty(User.SysInfoChgDatum) &&
                        !User.IsRestartTest)
                    {
                        // Prüfe Daten alle 4 Monate :
                        if (String.IsNullOrEmpty(User.DatumPruefeDaten) ||
                            User.DatumPruefeDaten.Length != 8)
                        {
                            User.DatumPruefeDaten = MibelixProcs.TodayHbci();
                            mLicFile.SaveUser(true, false);
                        }
                        else
                        {
                            DateTime datum = MibelixProcs.ConvHbci2Date(User.DatumPruefeDaten);
                            // Example: a stored date plus four months that lies before today
                            // renews the date and shows the check wizard; if it falls on today or
                            // later, nothing happens.
                            datum = datum.AddMonths(4);
                            if (datum < DateTime.Today)
                            {                                
                                User.DatumPruefeDaten = MibelixProcs.TodayHbci();
                                mLicFile.SaveUser(true, false);
                                ShowWizardPruefeDaten();
                            }
                        }
                        Log.Add("ShowWizard: Return true");
                        return true;
                    }
                }
                WizMode mode = WizMode.Standard;
                if (start) mode = WizMode.PrgStart;
                // A blocked user always gets Gesperrt, even at program start.
                if (mUser.State == mibelixCommState.Blocked) mode = WizMode.Gesperrt;
                Log.Add("ShowWizard: Mode=" + mode.ToString());
                // Cleared so that ShowLizenzen stays quiet until a new AILIZ reply sets it again.
                mUser.LizInfo.HasInfo = false;
                Wizard wiz = new Wizard(mUser, this, mLicFile, mode);
                wiz.Owner = Owner;
                wiz.ShowDialog();
                Log.Add("ShowWizard: Return " + wiz.Result.ToString());
                return wiz.Result;
            }
            catch (System.Exception err)
            {
                MessageBox.Show(err.Message, "Comm_ShowWizard");
                return false;
            }
        }

        /// <summary>
        /// Loads old-format licence data and, if that works, marks the user as loaded, points the
        /// licence file at newFile and returns the result of saving; otherwise returns false
        /// without saving.
        /// </summary>
        public bool ConvertFile(string LicData, string newFile)
        {
            if (mLicFile.LadeOldUser(LicData))
            {
                mLicFile.LicenseFile = newFile;
                mLicFile.UserLoaded = true;
                return mLicFile.SaveUser(true, false);
            }
            else return false;            
        }

        /// <summary>
        /// Opens the wizard in PruefeDaten mode; its result is not evaluated.
        /// </summary>
        private void ShowWizardPruefeDaten()
        {
            WizMode mode = WizMode.PruefeDaten;
            Log.Add("ShowWizard: Mode=" + mode.ToString());
            Wizard wiz = new Wizard(mUser, this, mLicFile, mode);
            wiz.Owner = Owner;
            wiz.ShowDialog();
        }

        /// <summary>
        /// Replaces mUser with an empty record holding only BLZ and bank name, points mLicFile at
        /// this new record and at sFile, and saves. mUserNeu and the other fields keep their
        /// previous contents.
        /// </summary>
        public bool NewFile(string sFile, string BLZ, string BankName)
        {
            mUser = new UserDaten();
            mUser.BLZ = BLZ;
            mUser.BankName = BankName;
            mLicFile.UserLoaded = true;
            mLicFile.User = mUser;
            mLicFile.LicenseFile = sFile;
            return mLicFile.SaveUser(false, false);            
        }

        /// <summary>
        /// Opens the wizard for an unavailable function and returns its result. After a positive
        /// result a user who was in TestStarted only gets a log line; a user whose state is
        /// unchanged but whose KaufVersion is higher may start a 14-day restart test for that
        /// version.
        /// </summary>
        public bool ShowNotAvail(BralaLia.mibelixFunctions funct)
        {
            Log.Add("ShowNotAvail: Start");
            mibelixCommState verSave = mUser.State;
            Wizard wiz = new Wizard(mUser, this, mLicFile, WizMode.NotAvail, funct, 0);
            wiz.Owner = Owner;
            wiz.ShowDialog();
            Log.Add("ShowNotAvail: Result = " + wiz.Result.ToString());
            if (wiz.Result)
            {
                if (verSave == mibelixCommState.TestStarted)
                {
                    Log.Add("ShowNotAvail: TestVersion = " + mUser.TestVer.ToString());
                }
                else if (verSave == mUser.State && mUser.KaufVersion > mUser.State)
                {
                    Log.Add("ShowNotAvail: KaufVersion = " + mUser.KaufVersion.ToString());
                    Log.Add("ShowNotAvail: RestartVersion = " + mUser.RestartVer.ToString());
                    // Example: RestartVer below KaufVersion stores KaufVersion with today as
                    // RestartDatum and announces the test; a second call with the same KaufVersion
                    // shows the refusal instead, since RestartVer is no longer lower.
                    if (mUser.KaufVersion > mUser.RestartVer)
                    {
                        mUser.RestartVer = mUser.KaufVersion;
                        mUser.RestartDatum = MibelixProcs.TodayHbci();
                        mLicFile.SaveUser(true, false);
                        MessageBox.Show("Sie können diese höhere Version jetzt für 14 Tage kostenlos testen",
                                "Testen", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("Sie haben diese oder eine entsprechende Version bereits für 14 Tage kostenlos getestet.\nFalls Sie diese Version (erneut) testen möchten, wenden Sie sich bitte an den Support.",
                                "Testen", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
            return wiz.Result;
        }

        /// <summary>
        /// Same wizard in NotAvail mode for the licensing function, with the wanted seat count
        /// passed on.
        /// </summary>
        public bool ShowNotAvailLizenzen(int anzahl)
        {
            Log.Add("ShowNotAvailLizenzen: Start");
            Wizard wiz = new Wizard(mUser, this, mLicFile, WizMode.NotAvail, BralaLia.mibelixFunctions.FUNCT_LICENZIEREN, anzahl);
            wiz.Owner = Owner;
            wiz.ShowDialog();
            Log.Add("ShowNotAvailLizenzen: Result = " + wiz.Result.ToString());
            return wiz.Result;
        }

        public string FunctionText(BralaLia.mibelixFunctions Funct, out mibelixCommState abVer)
        {
            return Global.FunctionText(Funct, out abVer);
        }

        /// <summary>
        /// Opens the info window only when reading the infos from the database succeeds.
        /// </summary>
        public void ShowInfos()
        {
            if (mInfos.ReadFromDb())
            {
                frmInfo frmIn = new frmInfo(mInfos, this);
                frmIn.Owner = Owner;
                frmIn.ShowDialog();
            }
        }

        /// <summary>
        /// Shown only when AILIZ reported more used seats than allowed and RegVer is RegNetto or
        /// higher.
        /// </summary>
        public void ShowLizenzen()
        {
            if (mUser.LizInfo.HasInfo && mUser.RegVer >= mibelixCommState.RegNetto)
            {
                WizMode mode = WizMode.Lizenzen;
                Log.Add("ShowWizard: Mode=" + mode.ToString());
                Wizard wiz = new Wizard(mUser, this, mLicFile, mode);
                wiz.Owner = Owner;
                wiz.ShowDialog();
            }
        }

        /// <summary>
        /// Does nothing before the first Send, when no window exists yet.
        /// </summary>
        public void CancelSend()
        {
            if (mConnWin != null)
            {
                mConnWin.DoClose();
            }
        }

        #endregion "Public Modul"

        #region "Properties"

        public colAktien Aktien
        {
            get { return mAktien; }
        }

        public clsDSG DSG
        {
            get { return mDSG; }
        }

        /// <summary>
        /// Colon-separated test and restart data: the RegBasis number, the state (0 below
        /// RegBasis), days (always 0), StartDatum, the RestartVer number, RestartDatum and
        /// Modul1Test. Returns an empty string when the user cannot be loaded; the setter reads the
        /// same layout back.
        /// </summary>
        public string Datum
        {
            get
            {
                if (mLicFile.LadeUser())
                {
                    int tage = 0;
                    int alVer = 0;
                    if (mUser.State >= mibelixCommState.RegBasis) alVer = (int)mUser.State;
                    return ((int)mibelixCommState.RegBasis).ToString() + ":" + alVer.ToString() +
                            ":" + tage.ToString() + ":" + mUser.StartDatum + ":" + 
                            ((int)mUser.RestartVer).ToString() + ":" +
                            mUser.RestartDatum + ":" + mUser.Modul1Test;
                }
                else
                {
                    return "";
                }
            }
            // Accepts only text whose first field equals the RegBasis number. For a user below
            // RegBasis, field 1 gives the test version, or field 2 when field 1 is below RegBasis
            // and at least four fields exist, and field 3 can move StartDatum earlier. With at
            // least six fields the restart data is updated and field 6 sets Modul1Test.
            set
            {
                if (mLicFile.LadeUser())
                {
                    String[] dat = value.Split(new char[] { ':' });
                    if (dat.Length > 1)
                    {
                        mibelixCommState dVer;
                        if (dat[0] == ((int)mibelixCommState.RegBasis).ToString())
                        {
                            dVer = (mibelixCommState)MibelixProcs.StringToInt(dat[1]);
                            if (mUser.State < mibelixCommState.RegBasis)
                            {
                                if (dVer >= mibelixCommState.RegBasis)
                                {
                                    Log.Add("Set Datum (old Ver):" + value);
                                    mUser.TestVer = dVer;
                                    mUser.TestVerChange = false;
                                    mLicFile.SaveUser(true, false);
                                }
                                else if (dat.Length > 3)
                                {
                                    dVer = (mibelixCommState)MibelixProcs.StringToInt(dat[2]);
                                    Log.Add("Set Datum:" + value);
                                    if (dVer >= mibelixCommState.RegBasis)
                                    {
                                        mUser.TestVer = dVer;
                                        mUser.TestVerChange = false;
                                        mLicFile.SaveUser(true, false);
                                    }
                                    // string.Compare orders the dates as text; only an incoming
                                    // value that sorts before the stored StartDatum replaces it.
                                    if (string.Compare(mUser.StartDatum, dat[3]) > 0)
                                    {
                                        mUser.StartDatum = dat[3];
                                        mLicFile.SaveUser(true, false);
                                    }
                                }
                            }
                            if (dat.Length > 5)
                            {
                                // dVer holds field 1 here, or field 2 when that branch ran; only a
                                // value above RegBasis is replaced by field 4.
                                if (dVer > mibelixCommState.RegBasis)
                                {
                                    dVer = (mibelixCommState)MibelixProcs.StringToInt(dat[4]);
                                }
                                Log.SetLog("RestartTest: Set Datum:" + value);
                                // The non-short-circuit & evaluates both comparisons; the outcome
                                // equals that of &&.
                                if (dVer >= mUser.RestartVer
                                        & dVer >= mibelixCommState.RegBasis)
                                {
                                    // An empty stored date is always replaced; otherwise only an
                                    // incoming date that sorts earlier replaces it, together with
                                    // the version.
                                    if (string.Compare(mUser.RestartDatum, dat[5]) > 0 || mUser.RestartDatum == "")
                                    {
                                        mUser.RestartVer = dVer;
                                        mUser.RestartDatum = dat[5];
                                        mLicFile.SaveUser(true, false);
                                    }
                                }
                                if (dat.Length > 6)
                                    mUser.Modul1Test = dat[6];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tells whether a server check is due. Without mail or first name it returns false; below
        /// RegBasis, or at RegBasis with a customer number, true. Otherwise the first call of a day
        /// stamps today as CheckDatum, saves and returns true, and later calls that day return true
        /// only while the ini file exists in the user path. If the user cannot be loaded, true.
        /// </summary>
        public bool DoCheck
        {
            get
            {
                if (mLicFile.LadeUser())
                {
                    if (String.IsNullOrEmpty(mUser.EMail)
                            || String.IsNullOrEmpty(mUser.Vorname))
                    {
                        // Daten nicht hinreichend bekannt
                        return false;
                    }
                    else if (mUser.State < mibelixCommState.RegBasis)
                    {
                        return true;
                    }
                    else if (mUser.State == mibelixCommState.RegBasis && 
                             !String.IsNullOrEmpty(mUser.KundenNr))
                    {
                        return true;
                    }
                    else
                    {
                        if (mUser.CheckDatum != MibelixProcs.TodayHbci())
                        {
                            mUser.CheckDatum = MibelixProcs.TodayHbci();
                            mLicFile.SaveUser(true, false);
                            return true;
                        }
                        else
                        {
                            if (File.Exists(BralaLia.GetSetting(BralaLia.mibelixSettings.UserPath)
                                    + "BanCoZedi.ini"))
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
                else return true;
            }
        }

        public Error Error
        {
            get { return mError; }
        }

        /// <summary>
        /// Reads the infos from the database on first access; later reads return the loaded
        /// collection without going back to the database.
        /// </summary>
        public clsInfos Infos
        {
            get
            {
                if (!mInfos.Loaded)
                {
                    mInfos.ReadFromDb();
                }
                return mInfos;
            }
        }

        /// <summary>
        /// Setting a new path reloads the user from that file at once.
        /// </summary>
        public string LicenseFile
        {
            get { return mLicFile.LicenseFile; }
            set
            {
                mLicFile.LicenseFile = value;
                mLicFile.LadeUser();
            }
        }

        /// <summary>
        /// Chooses the request DoSend writes; sock_onReceive changes it from CheckNew to GetNew and
        /// from GetNew to GetFile during a transfer.
        /// </summary>
        public mibelixCommModus Modus { get; set; }

        public string StatusText
        {
            get { return mUser.StatusText; }
        }

        public clsSupportData SupportData
        {
            get { return mSupportData; }
        }

        public UserDaten User
        {
            get { return mUser; }
        }

        internal UserDaten UserNeu
        {
            get { return mUserNeu; }
        }

        /// <summary>
        /// Undefined after Send starts, Success after each reply unless a handler sets Error.
        /// </summary>
        public mibelixCommResult Result { get; set; }

        public string BasisKonto
        {
            get
            {
                return mUser.BasisKonto;
            }
            // Every assignment is saved at once.
            set
            {
                mUser.BasisKonto = value;
                mLicFile.SaveUser(true, false);
            }
        }

        public string ZahlDatum
        {
            get
            {
                return mUser.ZahlDatum;
            }
            // Saved only for the first non-empty value while the state is below RegZahl and
            // nothing is stored yet; any other assignment changes the value in memory only.
            set
            {
                if (mUser.State < mibelixCommState.RegZahl && mUser.ZahlDatum == ""
                        && !string.IsNullOrEmpty(value))
                {
                    mUser.ZahlDatum = value;
                    mLicFile.SaveUser(true, false);
                }
                else
                {
                    mUser.ZahlDatum = value;
                }
            }
        }

        #endregion "Properties"

        /// <summary>
        /// Shows the text of the unhandled exception in a message box.
        /// </summary>
        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string message = "Ein Fehler ist aufgetreten:\n" + (e.ExceptionObject as Exception).ToString();
            MessageBox.Show(message, "Fehler in MibelixNetComm");
        }

        #region "Admin"

        /// <summary>
        /// Runs one maintenance action on mUser selected by Typ. sParam is input for CHG_STATE and
        /// CHG_SYS_INFO and output for the restart hash, the log, the system info, its change date
        /// and the check date. Most branches return the result of SaveUser; unknown codes and
        /// out-of-range parameters return false.
        /// </summary>
        public bool Admin(int Typ, int iParam, ref string sParam)
        {
            if (Typ == ADMIN_SAVE_USER)
                return mLicFile.SaveUser(true, false);
            else if (Typ == ADMIN_RESET)
            {
                Log.Add("Admin_Reset");
                // Clears state, test, restart, customer number, check date, payment data and
                // module data; BLZ, names, mail and DateiNr stay.
                mUser.State = mibelixCommState.NotStarted;
                mUser.TestVer = mibelixCommState.NotStarted;
                mUser.StartDatum = "";
                mUser.LastDatum = "";
                mUser.KundenNr = "";
                mUser.CheckDatum = "";                
                mUser.PayData.Clear();
                mUser.OldAnzPlaetze = 0;
                mUser.Module = 0;
                mUser.Modul1Test = "";
                mUser.RestartDatum = "";
                mUser.RestartVer = mibelixCommState.NotStarted;
                return mLicFile.SaveUser(true, false);
            }
            else if (Typ == ADMIN_START_MINUS)
            {
                // iParam from 1 to 59 moves StartDatum that many days back; e.g. 10 makes the
                // start ten days earlier. Any other value falls through to the final false.
                if (iParam > 0 && iParam < 60)
                {
                    DateTime datum = MibelixProcs.ConvHbci2Date(mUser.StartDatum);
                    datum = datum.AddDays(-iParam);
                    mUser.StartDatum = MibelixProcs.ConvDate2Hbci(datum);
                    return mLicFile.SaveUser(true, false);
                }
            }
            else if (Typ == ADMIN_RESTART_MINUS)
            {
                // Needs a restart date; each date is moved back only when it has 8 characters, and
                // the user is saved even if neither was moved.
                if (iParam > 0 && iParam < 60 && mUser.RestartDatum != "")
                {
                    if (!string.IsNullOrEmpty(mUser.RestartDatum) && mUser.RestartDatum.Length == 8)
                    {
                        DateTime datum = MibelixProcs.ConvHbci2Date(mUser.RestartDatum);
                        datum = datum.AddDays(-iParam);
                        mUser.RestartDatum = MibelixProcs.ConvDate2Hbci(datum);
                    }
                    if (!string.IsNullOrEmpty(mUser.SysInfoChgDatum) && mUser.SysInfoChgDatum.Length == 8)
                    {
                        DateTime datum = MibelixProcs.ConvHbci2Date(mUser.SysInfoChgDatum);
                        datum = datum.AddDays(-iParam);
                        mUser.SysInfoChgDatum = MibelixProcs.ConvDate2Hbci(datum);
                    }
                    return mLicFile.SaveUser(true, false);
                }
            }
            else if (Typ == ADMIN_GET_RESTART)
            {
                // Hash for today from LicFile; nothing is saved.
                sParam = LicFile.GetHashRestart(DateTime.Today);
                return true;
            }
            else if (Typ == ADMIN_GET_LOG)
            {
                sParam = Log.GetLog();
                return true;
            }
            else if (Typ == ADMIN_CLEAR_LOG)
            {
                // Returns true even if saving after clearing the log fails.
                Log.Clear();
                mLicFile.SaveUser(true, false);
                return true;
            }
            else if (Typ == ADMIN_CHG_STATE)
            {
                mibelixCommState state = (mibelixCommState)iParam;
                Log.Add("Admin_CHG_STATE to " + state.ToString());
                // Accepts states from NotStarted to RegPremium; setting one clears restart data
                // and the system-info change date, and Blocked also stores sParam as the reason.
                if (state >= mibelixCommState.NotStarted &&
                    state <= mibelixCommState.RegPremium)
                {
                    mUser.SysInfoChgDatum = "";
                    mUser.RestartDatum = "";
                    mUser.RestartVer = mibelixCommState.NotStarted;
                    mUser.State = state;
                    if (state == mibelixCommState.Blocked) mUser.SperrInfo = sParam;
                    return mLicFile.SaveUser(true, false);
                }
                return false;
            }
            else if (Typ == ADMIN_CHG_TESTVER)
            {
                mibelixCommState state = (mibelixCommState)iParam;
                Log.Add("Admin_CHG_TESTSTATE to " + state.ToString());
                // Only RegBasis to RegPremium can become the test version; other values return
                // false without saving.
                if (state >= mibelixCommState.RegBasis &&
                    state <= mibelixCommState.RegPremium)
                {
                    mUser.TestVer = state;
                    return mLicFile.SaveUser(true, false);
                }
                return false;
            }
            else if (Typ == ADMIN_CHG_MODUL)
            {
                Log.Add("Admin_CHG_MODUL to " + iParam.ToString());
                // Only 0 and 1 are accepted.
                if (iParam >= 0 && iParam < 2)
                {
                    mUser.Module = iParam;
                    return mLicFile.SaveUser(true, false);
                }
                return false;
            }
            else if (Typ == ADMIN_GET_SYS_INFO)
            {
                sParam = mUser.SysInfo;
                return true;
            }
            else if (Typ == ADMIN_GET_SYS_INFO_DATUM)
            {
                sParam = mUser.SysInfoChgDatum;
                return true;
            }
            else if (Typ == ADMIN_CHG_SYS_INFO)
            {
                // The given text is stored and saved without any check.
                mUser.SysInfo = sParam;
                return mLicFile.SaveUser(true, false);
            }
            else if (Typ == ADMIN_CHG_FILENR)
            {
                // Sets DateiNr directly, so the next AKNEW or AKGET carries this number;
                // VerarbeiteAIGET only ever raises it.
                mUser.DateiNr = iParam;
                return mLicFile.SaveUser(true, false);
            }
            else if (Typ == ADMIN_CLR_CHECK_DAT)
            {
                mUser.CheckDatum = "";
                return mLicFile.SaveUser(true, false);
            }
            else if (Typ == ADMIN_CLR_BASIS_KTO)
            {
                mUser.BasisKonto = "";
                return mLicFile.SaveUser(true, false);
            }
            else if (Typ == ADMIN_PRUEFE_DATEN)
            {
                // Toggles the check date: an empty one becomes today minus 190 days, more than
                // four months back, so the next ShowWizard at start shows the check; a set one is
                // cleared, which that ShowWizard replaces by today without showing anything.
                if (String.IsNullOrEmpty(mUser.DatumPruefeDaten))
                {
                    mUser.DatumPruefeDaten = MibelixProcs.ConvDate2Hbci(
                        DateTime.Today.AddDays(-190));
                }
                else
                {
                    mUser.DatumPruefeDaten = "";
                }
                sParam = mUser.DatumPruefeDaten;
                return mLicFile.SaveUser(true, false);
            }
            return false;
        }

        #endregion // Admin
    }
}
