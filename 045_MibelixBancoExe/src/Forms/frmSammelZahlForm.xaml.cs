/*
 * Dialog for entering or editing the single orders of one collective order, stored as rows of the
 * SammelEinzel table. Mode 2 sets the form to debit type, and any other mode sets it to credit. In
 * edit mode, the Back and Forward buttons step in a circle through EinzelIDs, which the caller
 * sets after construction. Before each step, or before closing, CheckChanged compares the form
 * with the snapshot in mData and offers to save. Save updates the current row in edit mode;
 * otherwise it inserts a new row. It then refreshes the collective order's details and the list on
 * the open orders page.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System;
using System.Data;
using Mibelix.Banco.Db;
using Microsoft.Win32;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.WpfControls;
using Mibelix.Banco.Exe.Pages;

namespace Mibelix.Banco.Exe.Forms
{
	#region Ereignisse

	public partial class frmSammelZahlForm : MibelixFormBase

	{

		#region Datenelemente

		/// <summary>
		/// Snapshot taken in ShowData. While it is null, CheckChanged asks nothing.
		/// </summary>
		private clsEinzel mData;
		
		/// <summary>
		/// A value of 2 selects debits. Any other value selects credits.
		/// </summary>
		private int mModus = 0;
		/// <summary>
		/// Decides whether Save updates the row mEinzelID or inserts a new one. It is reset to
		/// false after a save or a clear.
		/// </summary>
		private bool mbEdit = false;
		private int mSammelID = 0;
		private int mEinzelID = 0;
		private List<int> lEinzelIDs = new List<int>();
		/// <summary>
		/// Index into lEinzelIDs of the entry now shown.
		/// </summary>
		private int mPosID = 0;
		/// <summary>
		/// Set by every save attempt and exposed through Changed.
		/// </summary>
		private bool mChanged = false;

		#endregion

		#region Ereignisse

		public frmSammelZahlForm(int Modus, int iSammelID = 0, int iEinzelID=0, bool bEdit=false)
		{
			this.InitializeComponent();
			this.mModus = Modus;
			this.mSammelID = iSammelID;
			this.mEinzelID = iEinzelID;
			this.mbEdit = bEdit;

			this.Init();
		}

		/// <summary>
		/// Setting the list in edit mode looks up the current entry's position. If the entry is
		/// missing, IndexOf gives -1, and Toggle then wraps from -1 to the first entry (forward) or
		/// the last one (back).
		/// </summary>
		public List<int> EinzelIDs {
			get { return lEinzelIDs; }
			set 
			{ 
				lEinzelIDs = value;
				if (this.mbEdit)
				{
					this.mPosID = lEinzelIDs.IndexOf(this.mEinzelID);
				}
			}
		}
		
		///<summary>
		/// True, wenn an diesem Formular Änderungen vorgenommen wurden 
		///</summary>
		public bool Changed { get { return this.mChanged; } }

		#endregion

		#region Routinen

		private void Init()
		{
			this.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Background);
			this.tbUnten.Background = this.Background;
			
			this.Owner = Global.MainWin;
			this.mibelixZahl.Init(User.Db, User.Kategorien, User.Konten, Global.Images);
			this.mibelixZahl.Modus = MibelixZahlform.MibelixZahlModus.Sammel;
			// Chooses the form type from the mode: debit for 2, credit otherwise.
			this.mibelixZahl.Typ = (this.mModus == 2) ? MibelixZahlform.MibelixZahlTyp.Last : MibelixZahlform.MibelixZahlTyp.Gut;
			this.mibelixZahl.Background = this.Background;

			if (this.mbEdit)
			{
				if (this.mModus == 2)
				{
					this.Title = "Einzellastschriften ändern";
					this.lblInfo.Content = "Hier ändern Sie die Daten einer Einzellastschrift";
				}
				else
				{
					this.Title = "Einzelüberweisungen ändern";
					this.lblInfo.Content = "Hier ändern Sie die Daten einer Einzelüberweisung";
				}
			}
			else
			{
				if (this.mModus == 2)
				{
					this.Title = "Einzellastschriften erfassen";
					this.lblInfo.Content = "Hier erfassen Sie die Daten einer Einzellastschrift";
				}
				else
				{
					this.Title = "Einzelüberweisungen erfassen";
					this.lblInfo.Content = "Hier erfassen Sie die Daten einer Einzelüberweisung";
				}
			}

			// The navigation buttons exist only in edit mode. Their keys "back" and "forward" are
			// handled in tbUnten_Click.
			if (this.mbEdit)
			{
				this.tbUnten.Add("Zurück", "back", "rueck");
				this.tbUnten.Add("Weiter", "forward", "vor");
			}
			this.tbUnten.Add("Schließen", "cancel");

			this.mibelixZahl.Focus();
		}
		
		private void ShowData()
		{
			try
			{
				// Loads the row for mEinzelID. If no row is found, the form keeps its current
				// contents. Any exception is swallowed and leaves mData unchanged.
				var rs = new RecordSet("Select * from SammelEinzel where ID = " + this.mEinzelID.ToString(), User.Db);
				rs.MoveFirst();
				if (!rs.EOF)
				{
					this.mibelixZahl.Clear(true);
					this.mibelixZahl.EmpfKontoNr = rs.GetValue("Konto_Empf");
					this.mibelixZahl.EmpfBLZ = rs.GetValue("BLZ_Empf");
					this.mibelixZahl.EmpfName = rs.GetValue("Name");
					this.mibelixZahl.Betrag = rs.GetValue("Betrag");
					this.mibelixZahl.Währung = rs.GetValue("Währung");
					this.mibelixZahl.Vwz = rs.GetValue("Vwz");
					this.mibelixZahl.Kategorie = rs.GetLong("Kategorie");
					this.mibelixZahl.EndToEndId = rs.GetValue("EndToEndId");
					this.mibelixZahl.MandatsRef = rs.GetValue("MandatsRef");
					this.mibelixZahl.TextSchl = rs.GetValue("TextSchl");
					this.mibelixZahl.Notiz = rs.GetValue("Notiz");
				}
				rs.Close();
				
				// The snapshot is taken after the fields are filled, so Check measures edits
				// against what was loaded.
				mData = new clsEinzel(this.mibelixZahl);
			}
			catch
			{ 
			}
		}

		private void mibelixZahl_ButtonClick(string Key, int ID, ref bool Cancel)
		{
			switch (Key)
			{
				case "Kategorie":
					break;
				case "KatSuche":
					break;
				case "Empfänger":
					break;
				case "EmpfSuche":
					break;
				// After the form is cleared, the next save inserts a new row instead of changing
				// the old one.
				case "clear":
					this.mbEdit = false;
					break;
				case "save":
					this.Save();
					// Once saved, further saves insert new rows.
					this.mbEdit = false;
					break;
			}
		}

		private void tbUnten_Click(string key)
		{
			switch (key)
			{
				case "back":
					this.Toggle(false);
					break;
				case "forward":
					this.Toggle(true);
					break;
				case "cancel":
					this.DoClose();
					break;
			}
		}

		/// <summary>
		/// Moves one entry forward or back and wraps at both ends. For example, with 3 IDs, forward
		/// from position 2 goes to 0 and back from 0 goes to 2. If the list is empty, the index
		/// lookup throws and the catch ends the step without loading anything.
		/// </summary>
		private void Toggle(bool forward)
		{
			try
			{
				// Pending edits must be offered for saving while mEinzelID and mbEdit still point
				// to the entry shown.
				this.CheckChanged();
				
				if (forward)
					this.mPosID = (this.mPosID == this.lEinzelIDs.Count-1) ? 0 : this.mPosID + 1;
				else
					this.mPosID = (this.mPosID < 1) ? this.lEinzelIDs.Count-1 : this.mPosID - 1;
				
				this.mEinzelID = this.lEinzelIDs[this.mPosID];
				
				this.ShowData();
				this.SelectEinzel();
				// The newly shown entry is an existing row, so the next save must update it.
				this.mbEdit = true;
			}
			catch
			{}
		}
		
		
		/// <summary>
		/// Offers to save first, because clearing the form afterwards would lose the edits.
		/// </summary>
		private void DoClose()
		{
			this.CheckChanged();

			this.mibelixZahl.Clear(true);
			this.Close();
		}

		/// <summary>
		/// Updates the list only when the current page is the collective orders page.
		/// </summary>
		private void AddEinzel()
		{	
			var page = Global.CurrentPage as pageSammelauftraege;
			if (page != null)
			{
				page.AddEinzel(this.mEinzelID, true);
			}
		}

		private void SelectEinzel()
		{
			var page = Global.CurrentPage as pageSammelauftraege;
			if (page != null)
			{
				page.SelectEinzel(this.mEinzelID);
			}
		}
		
		private void UpdateEinzel()
		{
			var page = Global.CurrentPage as pageSammelauftraege;
			if (page != null)
			{
				page.UpdateEinzel(this.mEinzelID);
			}
		}
		
		private void CheckChanged()
		{
			if (this.mData != null)
			{
				if (!this.mData.Check(this.mibelixZahl))
				{
					var diares = MessageBox.Show("Der Einzelauftrag wurde geändert. Möchten Sie die Änderungen übernehmen?", "Änderungen vorhanden",
						MessageBoxButton.YesNo, MessageBoxImage.Question);
					if (diares == MessageBoxResult.Yes)
					{
						this.Save();
					}
				}
			}
		}
		
		/// <summary>
		/// The changed flag is set before saving, even if the save then fails.
		/// </summary>
		private void Save()
		{
			this.mChanged = true;
			if (this.mbEdit)
				this.ChangeEinzel();
			else
				this.SaveEinzel();
		}

		private void SaveEinzel()
		{
			try
			{
				// Opens the rows of this collective order so a new row can be appended to them.
				RecordSet rs = new RecordSet("Select * from SammelEinzel where SammelID = " + this.mSammelID.ToString(), User.Db);
				if (rs.State() == (int)ADODB.ObjectStateEnum.adStateOpen)
				{
					rs.AddNew();
					// The new ID is the highest existing ID plus one.
					this.mEinzelID = clsDb.FindLastID("SammelEinzel") + 1;
					rs.SetLong("ID", this.mEinzelID);
					rs.SetValue("Kennung", clsSammel.GetSammelKennung(this.mibelixZahl.Typ == MibelixZahlform.MibelixZahlTyp.Gut, true));
					rs.SetLong("SammelID", this.mSammelID);
					this.SetEinzelData(rs);
					
					rs.Close();
					// After the row is closed, the collective order's details are recalculated.
					// The form is then cleared for the next entry, and the new row is added to the
					// page's list.
					clsSammel.UpdateSammelDetails(this.mSammelID);
					this.mibelixZahl.Clear(true);
					this.AddEinzel();
					// Resetting the snapshot makes it match the cleared form, so that form does
					// not count as changed.
					if (this.mData != null) 
						this.mData.Clear();
				}
				
			}
			catch (Exception ex)
			{
				MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "SaveEinzel: Speichern", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void ChangeEinzel()
		{
			try
			{
				RecordSet rs = new RecordSet("Select * from SammelEinzel where ID = " + this.mEinzelID.ToString(), User.Db);
				rs.MoveFirst();
				if (rs.State() == (int)ADODB.ObjectStateEnum.adStateOpen)
				{
					if (!rs.EOF)
					{
						// Writes over the existing row. The details and the page entry are
						// refreshed only when the row was found.
						this.SetEinzelData(rs);
						clsSammel.UpdateSammelDetails(this.mSammelID);
						this.UpdateEinzel();
						if (this.mData != null) 
							this.mData.Clear();
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "ChangeEinzel: Speichern", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Writes all eleven form fields, including the currency and the full mandate value even
		/// when it contains a tab, and then commits them with Update.
		/// </summary>
		private void SetEinzelData(RecordSet rs)
		{
			rs.SetValue("BLZ_Empf", this.mibelixZahl.EmpfBLZ);
			rs.SetValue("Konto_Empf", this.mibelixZahl.EmpfKontoNr);
			rs.SetValue("Name", this.mibelixZahl.EmpfName);
			rs.SetValue("Betrag", this.mibelixZahl.Betrag);
			rs.SetValue("Währung", this.mibelixZahl.Währung);
			rs.SetValue("Vwz", this.mibelixZahl.Vwz);
			rs.SetLong("Kategorie", this.mibelixZahl.Kategorie);
			rs.SetValue("EndToEndId", this.mibelixZahl.EndToEndId);
			rs.SetValue("MandatsRef", this.mibelixZahl.MandatsRef);
			rs.SetValue("Notiz", this.mibelixZahl.Notiz);
			rs.SetValue("TextSchl", this.mibelixZahl.TextSchl);
			rs.Update();
		}
		
		#endregion

		#region Window_Events

		/// <summary>
		/// Loads the entry once the window is shown, which also creates the snapshot that
		/// CheckChanged needs.
		/// </summary>
		private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
		{
			this.ShowData();
		}

		#endregion

 	}

	#endregion
	
}
