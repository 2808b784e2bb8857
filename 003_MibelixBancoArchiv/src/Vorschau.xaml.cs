using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using System.Collections.Generic;
using System.Windows.Controls;
using Mibelix.Banco.Controls;
using System.Windows;
using Mibelix.Banco.Wizard;
using System;
using System.IO;
using System.Linq;

namespace Mibelix.Banco.Archiv {
	/// <summary>
	/// Interaction logic for Vorschau.xaml
	/// </summary>
	public partial class Vorschau : MibelixWizardPage{
		public Vorschau() {
			InitializeComponent();
		}

		public Grid GetGrid() { return grd; }

		public override bool OnLoad() {
			lst.Visibility = Visibility.Hidden;
			// Es werden die Konten etc. angezeigt, für die Es Umsätze vor dem ausgewählten Buchungsdatum gibt
			ShowInfos();
			return true;
		}

		/// <summary>
		/// Returns false in every case; a successful run ends by closing the whole form instead of
		/// moving on.
		/// </summary>
		public override bool Plausi() {
			bool bRes = false;
			// Wenn es keine Konten mit entsprechenden Umsätzen gibt kann auch nicht weitergesichert werden
			// Dann liegt der Fehler vielleicht in der falschen Bank
			if( lbl.Content.ToString().Contains("Es wurden keine Daten") ) 
				return false;
			// Cleared first so that "comp" is set only when this run succeeds.
			Global.gResult = "";
			switch (Global.gModus) {
				case Global.eModus.Mod_NewArchive:
					// The list that ShowProgress appends to is emptied and shown only when a new
					// archive is built.
					lst.Items.Clear();
					lst.Visibility = Visibility.Visible;
					bRes = Archiv.NewArchive();
				break;
				case Global.eModus.Mod_OldArchive:
					bRes = Archiv.AddToArchive();
				break;
			}
			if (bRes) {
				Global.gResult = "comp";
				// Remembers the folder of the file named in txtDatei as the user's archive path.
				BralaLia.Serializer.CurUser.Option.Setting.ExPathArchiv = System.IO.Path.GetDirectoryName(Global.gfrm.d.txtDatei.Text);
				MessageBox.Show("Die Daten wurden erfolgreich archiviert.", "Archivierung beendet", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				Global.gfrm.Close();
			}
			return false;
		}

		private void ShowInfos() {
			SearchAccounts();
			string sText = "";
			// es sind die Konten gefunden worden, für die Es Umsätze vor dem ausgewählten Buchungsdatum gibt
			if(Global.gKontoIDs.Count > 0 ) { 
				// ist "die Rede" Singular oder Plural
				if( Global.gKontoIDs.Count == 1)
					sText = "Es wurden Daten für " + Global.gBankIDs.Count.ToString() + " Institut(e) und 1 Konto gefunden.";
				else
					sText = "Es wurden Daten für " + Global.gBankIDs.Count.ToString() + " Institut(e) und " + Global.gKontoIDs.Count.ToString() + " Konten gefunden.";
				sText += Environment.NewLine + "Um die Daten zu archivieren, klicken Sie auf 'Starten'";
			}
			else {
				// Plausi detects the empty result by the opening words of this text, so keep the
				// two in step.
				sText = "Es wurden keine Daten vor dem " + Global.gDatumBis.ToShortDateString() + " gefunden."; 
			}
			lbl.Content = sText;
		}

		private void SearchAccounts() {
			// Rebuilt on every call. gKontoIDs and gUmsCount hold one entry per account at the
			// same index; gBankIDs holds each bank once.
			Global.gKontoIDs = new List<int>();
			Global.gUmsCount = new List<int>();
			Global.gBankIDs = new List<int>();
			RecordSet rst = new RecordSet();
            // Bookings on the chosen date itself are not counted, as every query uses a strict <.
            string sDate = MibelixProcs.ConvDate2Hbci(Global.gDatumBis);

            int nCount = 0;
			// alle Konten durchgehen und dann die Umsätze mit einer SQL-Abfrage herausfinden
			foreach (KontoDaten kd in Global.gKonten.Items) {
				// alle Umsätze mit kleinerem BuchungsDatum als das Ausgewählte
				rst = new RecordSet("select count(*) from umsätze where KontoID = " + kd.KontoID.ToString() + 
									" AND Buchungsdatum < '" + sDate + "'", Global.gDB);
				// The tables are tried in the order umsätze, UmsZusatz, OffeneUmsätze, and the
				// first with rows wins. The count comes from that table alone, e.g. 3 in umsätze
				// and 5 in UmsZusatz gives 3.
				if ((nCount = rst.GetLong("count(*)")) > 0) {
					Global.gKontoIDs.Add(kd.KontoID);
					Global.gUmsCount.Add(nCount);
					if (Global.gBankIDs.IndexOf(kd.BankID) < 0)
						Global.gBankIDs.Add(kd.BankID);
				}
				else {
					// alle VoPA-Umsätze mit kleinerem BuchungsDatum als das Ausgewählte
					rst = new RecordSet("select count(*) from UmsZusatz where KontoID = " + kd.KontoID.ToString() + 
										" AND Buchungsdatum < '" + sDate + "'", Global.gDB);
					if ((nCount = rst.GetLong("count(*)")) > 0) {
						Global.gKontoIDs.Add(kd.KontoID);
						Global.gUmsCount.Add(nCount);
						if ( Global.gBankIDs.IndexOf(kd.BankID) < 0)
							Global.gBankIDs.Add(kd.BankID);
					}
					else {
						// alle OffeneUmsätze mit kleinerem BuchungsDatum als das Ausgewählte
						rst = new RecordSet("select count(*) from OffeneUmsätze where KontoID = " + kd.KontoID.ToString() + 
											" AND Buchungsdatum < '" + sDate + "'", Global.gDB);
						if ((nCount = rst.GetLong("count(*)")) > 0) {
							Global.gKontoIDs.Add(kd.KontoID);
							Global.gUmsCount.Add(nCount);
							if (Global.gBankIDs.IndexOf(kd.BankID) < 0)
								Global.gBankIDs.Add(kd.BankID);
						}
					}
				}
			}
		}
		
		public void ShowProgress(string sText) {
			lst.Items.Add(sText);
		}
	}
}
