/*
 * Public entry points for the HBCI setup: a new access, a medium change, adding a medium to an
 * account and a profile change. Each one prepares the shared Global state, loading the stored
 * access data where one exists. It then shows the wizard modally and clears Db and Owner again.
 * The outcome comes from Global.Result, which pInitGlobalVars resets to false, except in
 * MediumAdd, which hands back Global.BankID instead.
 */
using System;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using System.Data;
using System.Security.Cryptography;
using System.Windows;
using Mibelix.Banco.Send;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Crypt;
using System.Windows.Controls;

namespace Mibelix.Banco.Hbci.Einr
{
    public class MibelixHbciEinr
    {
        public bool Start(Connection dB, Window owner)
        {
            try
            {
                pInitGlobalVars(dB, owner);

                Global.ChangeMedium = false;
                Global.AddMedium = false;
                // A fresh setup starts with no user or customer ID, so those wizard values begin
                // empty.
                Global.Profil = false;
                Global.Benutzer = "";
                Global.KundenId = "";

                frmWizard frmWizard = new frmWizard();

                frmWizard.Owner = owner;

                frmWizard.ShowDialog();

                pResetGlobalVars();

                return Global.Result;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "MibelixNetEinr.Start");

                return false;
            }
        }

        public bool MediumChange(Connection dB, Window owner,int BankID)
        {
            pInitGlobalVars(dB,owner);

            Global.OldBankID = BankID;
            Global.ChangeMedium = true;
            Global.Profil = false;
            Global.AddMedium = false;
            Global.ProfilAuto = false;

            // The wizard opens only when the old access exists; its stored bank code, version,
            // medium, mode and file become both the Old* values and the current values.
            if (pSetzeZugangsdaten(dB, BankID))
            {
                frmWizard frmWizard = new frmWizard();

                frmWizard.Owner = owner;

                frmWizard.ShowDialog();
            }

            pResetGlobalVars();

            return Global.Result;
        }

        public bool MediumAdd(Connection dB, Window owner, int KontoID, ref int BankID)
        {
            frmWizard frmWizard;
            RecordSet rsBank = new RecordSet();

            pInitGlobalVars(dB, owner);

            Global.OldBankID = BankID;
            Global.OldKontoID = KontoID;
            Global.ChangeMedium = false;
            Global.Profil = false;
            Global.AddMedium = true;

            // BankID 0 means the account has no access yet, so the wizard starts without preset
            // data; otherwise bank code and HBCI version are preset.
            if (BankID == 0)
            {
                frmWizard = new frmWizard();

                frmWizard.Owner = owner;

                frmWizard.ShowDialog();
            }
            else if (Global.SucheBankByID(BankID, rsBank))
            {
                Global.BLZ = rsBank.GetValue("Bankleitzahl");
                Global.HbciVersion = rsBank.GetLong("HBCIVersion");

                // Wizard starten
                frmWizard = new frmWizard();

                frmWizard.Owner = owner;

                frmWizard.ShowDialog();

                // Recordset schließen
                rsBank.Close();
            }
            else
            {
                MessageBox.Show("Bank nicht gefunden!", "HbciEinr.Convert");

                return false;
            }

            pResetGlobalVars();

            // The method returns true whether or not the wizard finished. BankID receives
            // Global.BankID, which BankDatenInTabelle sets when an access is stored.
            BankID = Global.BankID;

            return true;
        }

        public bool Profilwechsel(Connection dB, Window owner, int BankID, string text)
        {
            pInitGlobalVars(dB, owner);

            Global.OldBankID = BankID;
            Global.ChangeMedium = false;
            Global.Profil = true;
            Global.ProfilAuto = true;
            Global.ProfilText = text;
            Global.AddMedium = false;

            if (pSetzeZugangsdaten(dB, BankID))
            {
                frmWizard frmWizard = new frmWizard();

                frmWizard.ShowDialog();             
            }
            pResetGlobalVars();

            return Global.Result;
        }

        private void pInitGlobalVars(Connection db, Window owner)
        {
            Global.Db = db;
            Global.Owner = owner;
            Global.PathAllUser = BralaLia.GetSetting(BralaLia.mibelixSettings.DIR_ALLUSER);
            Global.PathFixData = BralaLia.GetSetting(BralaLia.mibelixSettings.DIR_FIXDATA);
            Global.Result = false;

            Log.ProtokollPath = BralaLia.Setting.PathLogfile;
            Log.Separator();
            Log.AddWithDate("Hbci-Einrichtung starten");
            Log.Separator();

        }

        private void pResetGlobalVars()
        {
            Global.Db = null;
            Global.Owner = null;
        }

        /// <summary>
        /// Loads the stored access into Global and turns the relatively stored key file path back
        /// into a full path; shows an error and returns false when no row has the ID.
        /// </summary>
        private bool pSetzeZugangsdaten(Connection db, int BankID)
            {
            RecordSet rs = new RecordSet();

            if (Global.SucheBankByID(BankID, rs))
            {
                Global.BLZ = rs.GetValue("Bankleitzahl");
                Global.HbciVersion = rs.GetLong("HBCIVersion");
                Global.OldMedium = (HbMedium)rs.GetLong("Sicherheitsmedium");
                Global.Medium = Global.OldMedium;
                Global.OldModus = (HbSecModus)rs.GetLong("Sicherheitsmodus");
                Global.Modus = Global.OldModus;
                MibelixSend send = new MibelixSend();
                Global.MediaFileName = BralaLia.GetFullPath(rs.GetValue("SicherheitsDatei"));
                send = null;

                rs.Close();

                return true;
            }
            else
            {
                MessageBox.Show("Bank nicht gefunden!", "HbciEinr.Convert");
                return false;
            }
        }

    }


}
