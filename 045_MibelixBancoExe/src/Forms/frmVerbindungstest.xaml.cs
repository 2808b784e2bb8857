/*
 * Connection test window. On load it reads the BankDaten rows and adds one test control per bank
 * that has a communication address. Each control is marked as an HBCI server or an EBICS server
 * according to its security mode. For HBCI entries the control calls back into CheckHbciServer,
 * which sends an anonymous dialog to the bank and returns success or the error text. Three
 * counters track banks listed, banks checked and banks that succeeded, and ZeigeBanken turns them
 * into the header title.
 */
using System;
using System.Windows;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.DockControls;

using Mibelix.Banco.Db;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmVerbindungstest : MibelixFormBase
    {
        private System.Timers.Timer mTimer = null;
        /// <summary>
        /// Counters shared by Window_Loaded, CheckHbciServer and ZeigeBanken. They are reset on
        /// each load.
        /// </summary>
        private int mAnzBanken = 0;
        private int mAnzChecked = 0;
        private int mAnzOk = 0;

        public frmVerbindungstest()
        {	
            InitializeComponent();

            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Banner);
        }

        #region Events

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        //-------------------------------------------------------------------
        #region HBCI-Server-Verbindung
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            testUpdate.URL = "https://www.hbci-vendor.example/Update/Update10/";

            testComm.URL = "https://server.hbci-vendor.example"; 

            mAnzBanken = 0;
            mAnzChecked = 0;
            mAnzOk = 0;

            RecordSet r = new RecordSet("SELECT * FROM BankDaten", User.Db);
            while (!r.EOF)
            {				
                string url = r.GetValue("Kommunikationsadresse");

                // Banks without a communication address get no test entry and are not counted.
                if (!String.IsNullOrEmpty(url))
                {
                    MibelixConnTest test = new MibelixConnTest();
                    test.Title = r.GetValue("BankName");

                    int smode = r.GetLong("Sicherheitsmodus");
                    HbSecModus secmode = (HbSecModus)smode;

                    // Security modes up to and including _Keyfile are treated as HBCI. Among them
                    // only _PinTan is tested as PIN/TAN; the rest are tested as chip card. Modes
                    // other than these and _EBICS are skipped.
                    if (secmode <= HbSecModus._Keyfile)
                    {
                        test.IsHbciServer = true;
                        test.PinTan = secmode == HbSecModus._PinTan;
                        test.Blz = r.GetValue("Bankleitzahl");
                        test.OnCheckHbciServer += CheckHbciServer;

                        test.URL = url;
                                
                        lstBanken.Items.Add(test);
                        mAnzBanken++;

                        ZeigeBanken();
                    }
                    else if (secmode == HbSecModus._EBICS)
                    {
                        // EBICS entries get no OnCheckHbciServer handler, so this window's
                        // CheckHbciServer is not called for them. They add to mAnzBanken but not
                        // to the checked or successful counts.
                        test.IsHbciServer = false;
                        test.PinTan = false;
                        test.IsEbicsServer = true;

                        test.Blz = r.GetValue("Bankleitzahl");                        

                        test.URL = url;

                        lstBanken.Items.Add(test);
                        mAnzBanken++;

                        ZeigeBanken();
                    }
                }

                r.MoveNext();
            }

            r.Close();
        }

        private bool CheckHbciServer(string url, string blz, bool pinTan, string titel, ref string result)
        {
            // Builds a minimal access with HBCI version 300 and the mode and medium that match
            // pinTan. The status is read right after Send returns.
            MibelixZugang z = new MibelixZugang();

            z.BLZ = blz;
            z.URL = url;
            z.HbciVersion = 300;
            if (pinTan)
            {
                z.Modus = HbSecModus._PinTan;
                z.Medium = HbMedium._PinTan;				
            }
            else
            {
                z.Modus = HbSecModus._DDV;
                z.Medium = HbMedium._Chipkarte; 
            }
            z.BankName = titel;
                
            MibelixDialogAnonym dlg = new MibelixDialogAnonym(z);
            dlg.Finished += new MibelixDialogBase.FinishedEventHandler(Dlg_Finished);
            dlg.Send();

            // Counted as checked whether or not the dialog succeeded.
            mAnzChecked++;

            // Any status at or beyond Beendet counts as success. Otherwise the dialog's error text
            // is returned through result.
            if (dlg.Status >= MibelixDialogBase.eStatus.Beendet)
            {
                result = "erfolgreich";
                mAnzOk++;
                ZeigeBanken();

                return true;
            }
            else
            {
                result = dlg.Error.MaxErrorText;
                ZeigeBanken();
                return false;
            }
        }

        private void Dlg_Finished(object dialog)
        {
            
        }

        private void ZeigeBanken()
        {
            // With 5 banks and 2 checked, the header reads "gesamt: 5 - geprüft bisher: 2". With
            // all 5 checked and 4 ok it shows "davon erfolgreich: 4", and with 5 ok "alle
            // erfolgreich". Before any check mAnzChecked is 0, so the else branch shows a success
            // count of 0.
            System.Action showAction = () =>
            {
                string text;
                if (mAnzBanken > 0)
                {
                    text = "gesamt: " + mAnzBanken.ToString() + " - ";
                    if (mAnzChecked > 0 && mAnzChecked < mAnzBanken)
                    {
                        text += "geprüft bisher: " + mAnzChecked.ToString();
                    }
                    else
                    {
                        if (mAnzOk < mAnzBanken)
                        {
                            text += "davon erfolgreich: " + mAnzOk.ToString();
                        }
                        else
                        {
                            text += "alle erfolgreich";
                        }
                    }
                }
                else
                {
                    text = "keine vorhanden";
                }
                headerZugaenge.Title = "Zugänge mit HBCI/FinTS - " + text;
            };
            // Dispatcher.Invoke runs the update on the window's UI thread and waits for it, so
            // ZeigeBanken can be called from a thread that does not own the header control.
            this.Dispatcher.Invoke(showAction);

        }

        #endregion

        //-------------------------------------------------------------------

        #endregion

        private void btnPing_Click(object sender, RoutedEventArgs e)
        {
            Global.StartProgram(Global.PathBanCo + "HbciPing10.exe", "");
        }
    }
}
