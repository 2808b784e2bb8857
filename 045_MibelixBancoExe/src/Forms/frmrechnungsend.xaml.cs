/*
 * Turns a set of selected invoices into payment orders charged to a giro account picked in the
 * dialog: either one single transfer per invoice in Aufträge, or one collective order in
 * SammelAufträge with one SammelEinzel row per invoice. The constructor stores the invoice IDs and
 * the expected count and total, and Init fills the account list and the checkboxes from saved
 * flags. The OK button runs Save, which validates with Plausi, dispatches to the single or
 * collective path, and then records the checkbox choices. The radio buttons set the shared fields
 * that decide the path, the order type and whether the instant-payment choice applies. Both paths
 * collect the invoices' own KontoID values in _RechKontoIDs, which Save reads afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Exe.Forms
{
	/// <summary>
	/// Interaction logic for frmRechnungSend.xaml
	/// </summary>
	public partial class frmRechnungSend : MibelixFormBase
	{
        int     _KontoID = 0;
        /// <summary>
        /// Number of selected invoices; the collective path checks its own row count against it
        /// before committing.
        /// </summary>
        int     _Anzahl = 0;
        /// <summary>
        /// Expected total rounded to two decimals; the collective path requires its discounted sum
        /// to match it exactly.
        /// </summary>
        double  _Betrag = 0;
        /// <summary>
        /// The paying account. It is replaced on every account selection change, so the KontoID
        /// property and Plausi always use the current choice.
        /// </summary>
        KontoDaten _kd;
        /// <summary>
        /// True selects single transfers, false a collective order; the rbEinzel and rbSammel
        /// handlers set it, and it starts as single.
        /// </summary>
        Boolean _Einzel = true;
        List<int> _RechIDs = new List<int>();
        /// <summary>
        /// Distinct KontoID values read from the invoice rows during a save. Save links the paying
        /// account as Gegenkonto only when exactly one value was collected.
        /// </summary>
        List<int> _RechKontoIDs = new List<int>();
        int _option = 0;
        

        /// <summary>
        /// RechIDs is kept by reference, not copied, and its Count becomes the expected number of
        /// orders. Betrag is rounded here so that the later comparison with the rounded collective
        /// sum works to the cent.
        /// </summary>
        public frmRechnungSend(int KontoID, double Betrag, List<int> RechIDs)
		{
			this.InitializeComponent();

            _KontoID = KontoID;
            _kd = User.Konten.ItemByID(_KontoID);
            _Anzahl = RechIDs.Count;
            _Betrag = Math.Round(Betrag, 2);
            _RechIDs = RechIDs;

            // When set, an order whose cash discount is applied gets " abzgl. Skonto" added to its
            // purpose text.
            mSkonto = BralaLia.Serializer.CurUser.Option.Flag.RechSkontoInVwz;

            Init();
        }

        /// <summary>
        /// Runs after InitializeComponent, because it writes to the XAML controls and selects the
        /// passed account in the combo box. That selection can raise cboKonto_SelectionChanged,
        /// which fills in the currency and balance labels.
        /// </summary>
        private void Init()
        {
			Background		= BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.WinHintergrund);
			tbUnten.Background = Background;
			Owner			= Global.MainWin;
			lblAnzahl.Content = _Anzahl.ToString();
            lblBetrag.Content = MibelixProcs.FormatBetragOut(_Betrag);

            // Only giro accounts with transfer rights are offered, so the passed KontoID may not
            // be in the list.
            User.Konten.Anzeige(cboKonto, false, mibelixKontoTyp.giro, BralaLia.mibelixRights.transfer);
            cboKonto.SelectKontoWithID(_KontoID);

            // The field and the checkbox start from the same saved flag; chkZuRech_Click keeps the
            // field in step with the checkbox after that.
            mAusgefuehrt = BralaLia.Flag.RechAusgefuehrtNachSend;
            chkAusgefuehrt.IsChecked = mAusgefuehrt;
            chkIPZ.IsChecked = BralaLia.Flag.RechAlsEchtzeitSenden;
            // The keys given here are the ones tbUnten_Click switches on.
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        public Int32 Option
        {
            get { return _option; }
        }

        private Boolean mAusgefuehrt = false;
		/// <summary>
		/// Read by the caller after the dialog closes; it mirrors chkAusgefuehrt.
		/// </summary>
		public Boolean Ausgefuehrt
		{
			get { return mAusgefuehrt; }
		}

        /// <summary>
        /// Follows the account currently selected in the combo box, not the KontoID passed to the
        /// constructor. Both save paths write this value as the orders' KontoID.
        /// </summary>
        public Int32 KontoID
        {
            get { return _kd.KontoID; }
        }

        /// <summary>
        /// Copied from the user option in the constructor and read by both save paths.
        /// </summary>
        private Boolean mSkonto = false;

        //--------------------------------------
        private void Save()
        {
            Boolean bOk = false;
            
            // On failed validation the form stays open, so the user can change the account or the
            // date and press OK again.
            if (!Plausi()) return;

            // Reset before each attempt, so a second OK press does not count invoice accounts from
            // an earlier run.
            _RechKontoIDs = new List<int>();
            if (_Einzel)    bOk = SaveAsEinzel();
            else            bOk = SaveAsSammel();

            if (bOk)
            {
                // Example: if all selected invoices carry KontoID 7, the Konten row with ID 7 gets
                // the paying account as Gegenkonto, and the account list is reloaded so the cache
                // shows the change. With invoices from two accounts, nothing is updated.
                if (_RechKontoIDs.Count == 1)
                {
                    KontoDaten kd =  cboKonto.SelectedItem as KontoDaten;
                    User.Db.Execute("Update Konten set Gegenkonto = " + kd.KontoID.ToString() + " where ID = " + _RechKontoIDs[0].ToString());
                    User.Konten.Fill(User.Db);
                }
                User.DataChanged = true;                
                DialogResult = true;
            }
            // The flags are stored and the form closes even when saving failed. The
            // instant-payment preference is stored only while its checkbox is enabled, so a
            // scheduled run leaves the saved choice as it was.
            BralaLia.Flag.RechAusgefuehrtNachSend  = chkAusgefuehrt.IsChecked.Value;
            if (chkIPZ.IsEnabled) BralaLia.Flag.RechAlsEchtzeitSenden = chkIPZ.IsChecked.Value;
            Close();
        }

        /// <summary>
        /// This checks whether the chosen paying account allows the required transfer type and
        /// whether a scheduled run has a date. Each failed check reports to the user and returns
        /// false.
        /// </summary>
        private Boolean Plausi()
        {
            if (_Einzel)
            {
                if (clsGVs.HbGVErlaubt("HKCCS", false, _kd.KontoID) == false)
                {
                    MessageBox.Show("Das gewählte Konto unterstützt keine SEPA-Überweisungen." + "\r\n" + "\r\n" +
                                    "Bitte ein anderes Konto wählen.", "Fällige Rechnungen ausführen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
            }

            if (!_Einzel)
            {
                if (clsGVs.HbGVErlaubt("HKCCM", false, _kd.KontoID) == false)
                {
                    MessageBox.Show("Das gewählte Konto unterstützt keine SEPA-Sammelüberweisungen." + "\r\n" + "\r\n" +
                                    "Bitte ein anderes Konto wählen.", "Fällige Rechnungen ausführen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
            }

            // A scheduled run builds its orders with the picked date, so it needs one.
            if (rbAm.IsChecked.Value && !dtAm.SelectedDate.HasValue)
            {
                MessageBox.Show("Bitte geben Sie ein gültiges Datum ein.", "Datum");
                return false;
            }

            return true;
        }

        private Boolean SaveAsEinzel()
        {
            try
            {
                // Both save paths read the invoice rows through this query, built from the
                // selected IDs.
                string sql = clsRechnung.GetSQL(_RechIDs);

                // The filter on ID 0 gives a recordset that is used only to append new rows.
                RecordSet rsSend = new RecordSet("Select * from Aufträge where ID = 0", User.Db);
                // New IDs continue from the highest ID in the table and count up by one per
                // invoice.
                Int32 newID = clsDb.FindLastID("Aufträge") + 1;

                // Skonto nur, wenn letzter Tag nicht überschritten ist.
                Int32 rechDatum = 0, Datum = 0;
                // Today's date as an integer. A SkontoDatum that does not parse stays 0, which is
                // lower than today, so such invoices are paid in full.
                Int32.TryParse(MibelixProcs.TodayHbci(), out Datum);

                Int32 iAnzahl = 0;
                String vwz = "";
                Double value = 0, prozent = 0;
                Int32 rechnungsKtoID = 0;

                using (RecordSet rs = new RecordSet(sql, User.Db))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        rechnungsKtoID = rs.GetLong("KontoID");
                        if (_RechKontoIDs.IndexOf(rechnungsKtoID) < 0) _RechKontoIDs.Add(rechnungsKtoID);
                        rsSend.AddNew();
                        rsSend.SetLong("ID", newID++);
                        // Uses the selected paying account; the invoice's own KontoID goes only
                        // into _RechKontoIDs.
                        rsSend.SetLong("KontoID", KontoID);
                        rsSend.SetValue("Name", rs.GetValue("Name"));
                        Int32.TryParse(rs.GetValue("SkontoDatum"), out rechDatum);
                        // The discount applies while today is on or before the discount date.
                        // Example: amount 200.00 with Skonto 2 gives 200 × 98 / 100 = 196.00; one
                        // day after the discount date the full 200.00 is sent.
                        if (rechDatum < Datum)
                        {
                            rsSend.SetValue("Betrag", rs.GetValue("Betrag1"));
                            vwz = rs.GetValue("VWZ1");
                        }
                        else
                        {
                            value = MibelixProcs.BetragWert(rs.GetValue("Betrag1"));
                            prozent = MibelixProcs.BetragWert(rs.GetValue("Skonto"));
                            value = value * (100 - prozent) / 100;
                            rsSend.SetValue("Betrag", MibelixProcs.FormatBetrag(value.ToString()));
                            vwz = rs.GetValue("VWZ1");
                            if (mSkonto) vwz += " abzgl. Skonto";
                        }
                        rsSend.SetValue("Währung", rs.GetValue("Währung"));
                        rsSend.SetValue("TextSchl", rs.GetValue("TextSchl"));
                        rsSend.SetValue("Vwz", vwz);
                        rsSend.SetValue("EmpfKonto", rs.GetValue("KontoNummer"));
                        rsSend.SetValue("EmpfBLZ", rs.GetValue("Bankleitzahl"));

                        // Instant payment needs the checkbox both ticked and enabled; rbAm
                        // disables it, so a scheduled run always falls back to the scheduled order
                        // type.
                        if ((chkIPZ.IsChecked.Value) && (chkIPZ.IsEnabled))
                        {
                            rsSend.SetValue("Kennung", "HKIPZ");
                        }
                        else
                        {
                            if (rbSofort.IsChecked.Value) rsSend.SetValue("Kennung", "HKCCS");
                            else
                            {
                                rsSend.SetValue("Kennung", "HKCSE");
                                // The scheduled branch reads dtAm.SelectedDate.Value; Plausi has
                                // made sure that a date is picked.
                                rsSend.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(dtAm.SelectedDate.Value));
                            }
                        }
                        rsSend.SetValue("EndToEndId", rs.GetValue("EndToEndId"));
                        rsSend.SetValue("Notiz", rs.GetValue("Notiz"));
                        rsSend.SetLong("KategorieID", rs.GetLong("Kategorie"));
                        rsSend.SetValue("Datum", MibelixProcs.TodayHbci());
                        rsSend.SetValue("Zeit", MibelixProcs.NowHbci());

                        rs.MoveNext();
                        iAnzahl++;
                    }

                    // Update runs once after the loop and is skipped when the query returned no
                    // rows.
                    if (iAnzahl > 0)    rsSend.Update();
                }
                rsSend.Close();

                // The variable for the purpose text is reused for the result message. The method
                // returns true whenever no exception occurs, including the zero-row case.
                if (iAnzahl == 0) vwz = "Der Auftrag konnte nicht gespeichert werden.";
                else if (iAnzahl == 1) vwz = "Der Auftrag wurde zu den offenen Aufträgen hinzugefügt.";
                else vwz = "Die Aufträge wurden zu den offenen Aufträgen hinzugefügt.";
                MessageBox.Show(vwz, "Rechungen ausführen", MessageBoxButton.OK, MessageBoxImage.Information);

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Fällige Rechnungen ausführen: Einzel", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Wraps the collective build. Only when the build returns a positive ID and an order
        /// record was written is that record read back and passed to clsSammel.AuftragEinfügen. A
        /// zero ID means the build failed or was declined and has already told the user.
        /// </summary>
        private Boolean SaveAsSammel()
        {
            try
            {
                Boolean bAuftrag = false;

                Int32 newSammelID = SaveAsSammel(ref bAuftrag);
                if (newSammelID > 0)
                {
                    if (bAuftrag)
                    {
                        using (RecordSet rs = new RecordSet("SELECT * FROM SammelAufträge WHERE Id = " + newSammelID.ToString(), User.Db))
                        {
                            rs.MoveFirst();
                            // The collective order is added to the open orders only when it has at
                            // least one item and a paying account.
                            if ((rs.GetLong("Anzahl") > 0) && (rs.GetLong("KontoID") > 0))
                            {
                                clsSammel.AuftragEinfügen(rs, 0);
                                clsAnzeige.ZeigeAnzahlAufträge();
                                MessageBox.Show("Der Sammelauftrag wurde zu den offenen Aufträgen hinzugefügt.", "Rechungen ausführen", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                    }
                }
                else return false;
                
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Fällige Rechnungen ausführen: Sammel", MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }
        }

        /// <summary>
        /// Builds the SammelEinzel rows and the SammelAufträge header in one database transaction
        /// and returns the new header ID, or 0 after any failure or refusal. New item rows are
        /// marked with SammelID -1 and are re-pointed to the header just before commit, so bAuftrag
        /// is set only once the header record has been filled.
        /// </summary>
        private Int32 SaveAsSammel(ref Boolean bAuftrag)
        {
            Int32 Id = 0;
            Double iBetrag = 0;

            try
            {
                // Daten für Zahlung holen

                string sql = clsRechnung.GetSQL(_RechIDs);
                using (RecordSet rs = new RecordSet(sql, User.Db))
                {
                    // Example: three invoice IDs selected but only two rows found means some
                    // invoices are missing, and the run stops before anything is written.
                    if (rs.RecordCount != _RechIDs.Count)
                    {
                        String meldung = "Gewählte Rechnungen = " + _RechIDs.Count.ToString() + ", gefundene Rechnungen = " + rs.RecordCount.ToString();
                        MessageBox.Show(clsSammel.MB_FEHLER + meldung, "Fällige Rechnungen ausführen: Sammel", MessageBoxButton.OK, MessageBoxImage.Error);
                        return 0;
                    }
                }

                // Rows still holding SammelID -1 would be picked up by this run's final update,
                // which links every -1 row to the new header. So leftovers are either moved to a
                // separate order first or the run stops.
                using (RecordSet rsEinzel = new RecordSet("Select * from SammelEinzel where SammelID = -1", User.Db))
                {
                    rsEinzel.MoveFirst();
                    if (!rsEinzel.EOF)
                    {
                        String meldung = "Es wurden " + rsEinzel.RecordCount.ToString() + " nicht zugeordnete Einzelaufträge gefunden. Möchten Sie diese zu einem Sammelauftrag hinzufügen?";
                        // SaveToTempSammel runs before BeginTrans, so the order it creates is not
                        // undone by a later rollback in this method.
                        if (MessageBox.Show(clsSammel.MB_FEHLER + meldung, "Fällige Rechnungen ausführen: Sammel", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) SaveToTempSammel();
                        else return 0;
                    }
                }

                // SammelEinzel anlegen und Daten füllen

		        RecordSet rs1 = new RecordSet("Select * from SammelEinzel", User.Db);

		        // IDs continue from the highest SammelEinzel ID and count up by one per invoice.
		        Int32 newID1 = clsDb.FindLastID("SammelEinzel") + 1;

                // Skonto nur, wenn letzter Tag nicht überschritten ist.
                Int32 rechDatum=0, Datum=0;
                Int32.TryParse(MibelixProcs.TodayHbci(), out Datum);

                Int32 iAnzahl = 0;

                String vwz = "";
                Double value = 0, prozent=0;
                Int32 rechnungsKtoID = 0;

                // Everything from here up to CommitTrans, meaning the item rows, the header and
                // the re-linking, is undone as one unit by the rollback calls below.
                User.Db.BeginTrans();   //-- Transaction: wenn was schief geht, dann alles wieder rückgängig.
                using (RecordSet rsEinzel = new RecordSet(sql, User.Db))
                {
                    rsEinzel.MoveFirst();
                    while (!rsEinzel.EOF)
                    {
                        rechnungsKtoID = rsEinzel.GetLong("KontoID");
                        if (_RechKontoIDs.IndexOf(rechnungsKtoID) < 0) _RechKontoIDs.Add(rechnungsKtoID);
                        rs1.AddNew();
                        rs1.SetLong("ID", newID1++);
                        rs1.SetValue("Konto_Empf", rsEinzel.GetValue("KontoNummer"));
                        rs1.SetValue("BLZ_Empf", rsEinzel.GetValue("Bankleitzahl"));
                        rs1.SetValue("Name", rsEinzel.GetValue("Name"));
                        Int32.TryParse(rsEinzel.GetValue("SkontoDatum"), out rechDatum);
                        if (rechDatum< Datum)
                        {
                            rs1.SetValue("Betrag", rsEinzel.GetValue("Betrag1"));
                            vwz = rsEinzel.GetValue("VWZ1");
                            // The running total adds the amount that was actually written for each
                            // row: the full amount here, the discounted value in the other branch.
                            iBetrag += MibelixProcs.BetragWert(rsEinzel.GetValue("Betrag1"));
                        }
                        else
                        {
                            value = MibelixProcs.BetragWert(rsEinzel.GetValue("Betrag1"));
                            prozent = MibelixProcs.BetragWert(rsEinzel.GetValue("Skonto"));
                            value = value * (100 - prozent) / 100;
                            rs1.SetValue("Betrag", MibelixProcs.FormatBetrag(value.ToString()));
                            vwz = rsEinzel.GetValue("VWZ1");
                            if (mSkonto) vwz += " abzgl. Skonto";
                            iBetrag += value;
                        }
                        rs1.SetValue("Währung", rsEinzel.GetValue("Währung"));
                        rs1.SetValue("TextSchl", rsEinzel.GetValue("TextSchl"));
                        rs1.SetValue("Vwz", vwz);
                        // The -1 marker is how the final UPDATE finds this run's rows to attach
                        // them to the new header.
                        rs1.SetLong("sammelID", -1);
                        if ((chkIPZ.IsChecked.Value) && (chkIPZ.IsEnabled))
                        {
                            rs1.SetValue("Kennung", "HKIPZ");
                        }
                        else
                        {
                            if (rbSofort.IsChecked.Value) rs1.SetValue("Kennung", "HKCCM");
                            else
                            {
                                rs1.SetValue("Kennung", "HKCME");
                            }
                        }
                        rs1.SetLong("Kategorie", rsEinzel.GetLong("Kategorie"));
                        rs1.SetValue("zusatz", rsEinzel.GetValue("Notiz"));
                        rs1.SetValue("EndToEndId", rsEinzel.GetValue("EndToEndId"));

                        iAnzahl++;
                        rsEinzel.MoveNext();
                    }
                }
                // Rounded the same way as _Betrag so that the comparison below is exact to the
                // cent.
                iBetrag = Math.Round(iBetrag, 2);
                // Example: invoices of 100.00 and 50.00, where the 50.00 one has a 2% discount
                // still open, give 149.00. A caller total of 150.00 then rolls everything back and
                // shows both figures.
                if ((iAnzahl != _Anzahl) || (_Betrag != iBetrag))
                {
                    rs1.Close();
                    User.Db.RollbackTrans();

                    String meldung = "Gewählte Rechnungen: Anzahl = " + _Anzahl.ToString() + ", Betrag = " + _Betrag.ToString();
                    meldung = meldung + "\r\n Sammelauftrag: Anzahl = " + iAnzahl.ToString() + ", Betrag = " + iBetrag.ToString();
                    MessageBox.Show(clsSammel.MB_FEHLER + meldung, "Fällige Rechnungen ausführen: Sammel", MessageBoxButton.OK, MessageBoxImage.Error);
                    return 0;
                }
                // The item rows are written inside the transaction; if creating the header fails
                // below, the rollback removes them again.
                rs1.Update();
                rs1.Close();

                // SammelAufträge anlegen und Daten füllen

                using (RecordSet rs = new RecordSet("Select * from SammelAufträge", User.Db))
                {
                    // A returned 0 means no header ID could be obtained, so the item rows already
                    // written are rolled back.
                    Id = clsSammel.GetNewSammelID();
                    if (Id == 0)
                    {
                        User.Db.RollbackTrans();
                        MessageBox.Show("Der Sammelauftrag konnte nicht erstellt werden!", "Fällige Rechnungen ausführen: Sammel", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return 0;
                    }

                    rs.AddNew();
                    rs.SetLong("ID", Id);
                    rs.SetValue("Name", "Sammel_Rechnung_" + DateTime.Now.ToString("dd.MM.yyyy_HH:mm:ss"));
                    rs.SetLong("status", 0);
                    rs.SetValue("RefNr", "");
                    // The header uses HKIPM for instant payment while its items carry HKIPZ; in
                    // the immediate and scheduled cases header and items share the same type. Only
                    // the scheduled case carries an execution date, checked earlier by Plausi.
                    if ((chkIPZ.IsChecked.Value) && (chkIPZ.IsEnabled))
                    {
                        rs.SetValue("AusfDatum", "");
                        rs.SetValue("Kennung", "HKIPM");
                    }
                    else
                    {
                        if (rbSofort.IsChecked.Value)
                        {
                            rs.SetValue("AusfDatum", "");
                            rs.SetValue("Kennung", "HKCCM");
                        }
                        else
                        {
                            rs.SetValue("Kennung", "HKCME");
                            rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(dtAm.SelectedDate.Value));
                        }
                    }
                    // From here on the caller knows a header record exists and will read it back.
                    bAuftrag = true;
                    rs.SetLong("Flags", 16);
                    rs.SetLong("KontoID", KontoID);
                    rs.SetValue("Währung", _kd.KontoWährung);
                    rs.SetLong("Anzahl", iAnzahl);
                    rs.SetValue("Betrag", MibelixProcs.FormatBetrag(iBetrag.ToString()));
                    rs.SetValue("Datum", MibelixProcs.TodayHbci());
                    rs.SetValue("Zeit", MibelixProcs.NowHbci());

                    rs.Update();
                }
                // Attaches every row still marked -1 to the new header; the leftover check earlier
                // ensures these are only this run's rows.
                User.Db.Execute("UPDATE SammelEinzel set SammelID = " + Id.ToString() + " where SammelID = -1");
                User.Db.CommitTrans();  //-- Transaction: wenn nichts schief ging, speichern
                clsAnzeige.ZeigeAnzahlSammelAuftr();
                return Id;
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Fällige Rechnungen ausführen: Sammel", MessageBoxButton.OK, MessageBoxImage.Error);
                // Any exception, including one thrown while reading or writing rows, undoes the
                // open transaction and reports failure with 0.
                User.Db.RollbackTrans();    //-- Transaction: etwas ging schief: Datenbank so lassen wie vorher
                return 0;
            }
        }

        /// <summary>
        /// Collects all SammelEinzel rows marked -1 under a new immediate collective order named
        /// with the current time. It is used only after the user agrees to keep earlier unassigned
        /// rows apart from the new run. The header's currency comes from User.AktivKonto, not from
        /// the selected paying account.
        /// </summary>
        private Boolean SaveToTempSammel()
        {
		    Int32 Id = clsSammel.GetNewSammelID();
            String Name = "Sammel_Nicht_Zugeordnet_" + DateTime.Now.ToString("dd.MM.yyyy_HH:mm:ss");
            using (RecordSet rs = new RecordSet("Select * from SammelAufträge", User.Db))
            {
                if (Id == 0)
                {
                    MessageBox.Show("Der Sammelauftrag konnte nicht erstellt werden.", "Fällige Rechnungen ausführen: Sammel", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                rs.AddNew();
                rs.SetLong("ID", Id);
                rs.SetValue("Name", Name);
                rs.SetLong("status", 0);
                rs.SetValue("RefNr", "");
                rs.SetValue("AusfDatum", "");
                rs.SetValue("Kennung", "HKCCM");
                rs.SetLong("Flags", 16);
                rs.SetLong("KontoID", KontoID);
                rs.SetValue("Währung", User.AktivKonto.KontoWährung);
                // The count 1 and the amount "0" are the initial header values written before
                // clsSammel.UpdateSammelDetails runs for the new ID.
                rs.SetLong("Anzahl", 1);
                rs.SetValue("Betrag", "0");               
                rs.Update();
            }
            // Sammeleinzelaufträge zuordnen
            User.Db.Execute("Update Sammeleinzel set SammelID = " + Id.ToString() + " where SammelID = -1");

            // Runs after the rows have been attached, so it works on the reassigned items.
            clsSammel.UpdateSammelDetails(Id);
            MessageBox.Show("Der Sammelauftrag '" + Name + "' wurde angelegt.", "Fällige Rechnungen ausführen: Sammel", MessageBoxButton.OK, MessageBoxImage.Information);
            return true;
        }

		#region Events
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Dispatches the toolbar keys added in Init; unknown keys are ignored.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    Save();
                    break;
                case "cancel":
                    Close();
                    break;
            }
        }

        /// <summary>
        /// Labels are updated only when the selected item is a KontoDaten, yet _kd takes the cast
        /// result in every case.
        /// </summary>
        private void cboKonto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _kd =  cboKonto.SelectedItem as KontoDaten;
            if (_kd != null)
            {
                lblAnzahl.Content = _Anzahl.ToString();
                lblBetrag.Content = MibelixProcs.FormatBetragOut(_Betrag) + " " + _kd.KontoWährung;
                // Shows the balance after payment. Example: balance 1,000.00 and total 250.00
                // display 750.00 followed by the account currency.
                lblSaldo.Content = MibelixProcs.FormatBetragOut(MibelixProcs.BetragWert(_kd.Saldo) - _Betrag) + " " + _kd.KontoWährung;
                hdKonto.Title = "Saldo vom " + MibelixProcs.ConvHbci2DateString(_kd.SaldoStand)
                            + " um " + MibelixProcs.ConvTime2String(_kd.SaldoZeit) + " Uhr "
                            + _kd.KontoWährung + " " + MibelixProcs.FormatBetragOut(_kd.Saldo);
            }

        }

        /// <summary>
        /// Immediate mode makes instant payment available again and turns off the date picker.
        /// </summary>
        private void rbSofort_Click(object sender, RoutedEventArgs e)
        {
            dtAm.IsEnabled = false;
            chkIPZ.IsEnabled = true;
        }

        /// <summary>
        /// Scheduled mode needs the date, and it turns off instant payment, which both save paths
        /// check through IsEnabled.
        /// </summary>
        private void rbAm_Click(object sender, RoutedEventArgs e)
        {
            dtAm.IsEnabled = true;
            chkIPZ.IsEnabled = false;
        }

        /// <summary>
        /// Selects the single-transfer validation in Plausi and the single-order path in Save.
        /// </summary>
        private void rbEinzel_Click(object sender, RoutedEventArgs e)
        {
            _Einzel = true;
        }

        private void rbSammel_Click(object sender, RoutedEventArgs e)
        {
            _Einzel = false;
        }

        /// <summary>
        /// Keeps the Ausgefuehrt property in step with the checkbox; Save separately stores the
        /// checkbox value as the default for next time.
        /// </summary>
        private void chkZuRech_Click(object sender, RoutedEventArgs e)
        {
            mAusgefuehrt             = chkAusgefuehrt.IsChecked.Value;
        }
		#endregion Events
    }
}
