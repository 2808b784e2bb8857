/*
 * Entry points that switch an existing HBCI access to a chip card. Each one reads the access data
 * for BankID into Global, opens frmWizard modally and returns Global.Result.
 * GetStandardKartenleser runs before pInitGlobalVars, because the latter looks up the stored
 * reader name. pSetzeZugangsdaten then loads BLZ, version, medium and mode, and pResetGlobalVars
 * clears the connection, owner and wizard afterwards.
 */
using System.Windows;
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Hbci.Chip
{
	public class MibelixNewChipcard
	{
		private bool _NewChipcard = false;

		public MibelixNewChipcard()
		{
		}

		/// <summary>
		/// Write-only. It also sets Global.NewChipcardOnly, which ShowWizard sets back to false
		/// before loading the wizard.
		/// </summary>
		public bool NewChipcard
		{
			set
			{
				_NewChipcard = value;
				Global.NewChipcardOnly = value;
			}
		}

		public bool MediumChange(Connection dB, Window owner, int BankID)
		{
			GetStandardKartenleser(dB, BankID);
			pInitGlobalVars(dB, owner);
			Global.OldBankId = BankID;
			Global.ChangeMedium = true;
			Global.Profil = false;
			Global.AddMedium = false;
			Global.Medium = HbMedium.Chipkarte;
			Global.Verfahren = Global.einrTyp.Chipkarte;
			// When the row is found, this replaces Medium with the stored medium, while Verfahren
			// stays Chipkarte; the wizard opens only in that case.
			if (pSetzeZugangsdaten(dB, BankID))
			{
				Global.gWiz = new frmWizard();
				Global.gWiz.Owner = owner;
				Global.gWiz.ShowDialog();
			}
			pResetGlobalVars();
			return Global.Result;
		}

		/// <summary>
		/// Works like MediumChange, but also hands the reader name to Global.User and calls
		/// LoadWizard before showing the dialog.
		/// </summary>
		public bool ShowWizard(Connection dB, Window owner, int BankID)
		{
			GetStandardKartenleser(dB, BankID);
			pInitGlobalVars(dB, owner);
			Global.OldBankId = BankID;
			Global.ChangeMedium = true;
			Global.Profil = false;
			Global.AddMedium = false;
			Global.Medium = HbMedium.Chipkarte;
			Global.Verfahren = Global.einrTyp.Chipkarte;
			Global.User.Kartenleser = Global.Kartenleser;
			if (pSetzeZugangsdaten(dB, BankID))
			{
				Global.gWiz = new frmWizard();
				Global.NewChipcardOnly = false;
				Global.gWiz.LoadWizard();
				Global.gWiz.Owner = owner;
				Global.gWiz.ShowDialog();
			}
			pResetGlobalVars();
			return Global.Result;
		}

		private void pInitGlobalVars(Connection db, Window owner)
		{
			Global.Db = db;
			Global.Owner = owner;
			Global.PathAllUser = BralaLia.GetSetting(BralaLia.mibelixSettings.PathAllUser);
			Global.PathCurUser = BralaLia.GetSetting(BralaLia.mibelixSettings.PathCurUser);
			Global.PathFixData = BralaLia.GetSetting(BralaLia.mibelixSettings.PathFixData);
			Global.mReader = new MibelixCardReader();
			Global.mSerializer = BralaLia.Serializer;
			bool gefunden = false;
			// Picks the HBCI reader whose name matches the stored one. If none matches, the first
			// configured reader becomes the standard and its name replaces Kartenleser. With no
			// readers, stdReader keeps its earlier value.
			foreach (MibelixStandardReader reader in Global.mSerializer.AllUsers.Readers.Reader)
			{
				if (reader.IsHBCI && reader.Reader == Global.Kartenleser)
				{
					Global.stdReader = reader;
					gefunden = true;
					break;
				}
			}
			if (!gefunden && Global.mSerializer.AllUsers.Readers.Reader.Count > 0)
			{
				Global.stdReader = Global.mSerializer.AllUsers.Readers.Reader[0];
				Global.Kartenleser = Global.stdReader.Reader;
			}
			// Reset so that a wizard closed without success reports false.
			Global.Result = false;
		}

		private void pResetGlobalVars()
		{
			Global.Db = null;
			Global.Owner = null;
			Global.gWiz = null;
		}

		private bool pSetzeZugangsdaten(Connection db, int BankID)
		{
			RecordSet rsBank = new RecordSet();
			if (Global.SucheBankByID(BankID, rsBank))
			{
				Global.BLZ = rsBank.GetValue("Bankleitzahl");
				Global.HbciVersion = rsBank.GetLong("HBCIVersion");
				Global.OldMedium = (HbMedium)rsBank.GetLong("Sicherheitsmedium");
				Global.Medium = Global.OldMedium;
				Global.OldModus = (HbSecModus)rsBank.GetLong("Sicherheitsmodus");
				Global.Modus = Global.OldModus;
				Global.BankId = BankID;
				rsBank.Close();
				return true;
			}
			else
			{
				MessageBox.Show("Bank nicht gefunden!", "HbciEinr.Convert");
				return false;
			}
		}

		/// <summary>
		/// Leaves Kartenleser unchanged when no row has this ID.
		/// </summary>
		private void GetStandardKartenleser(Connection dB, int BankID)
		{
			using (RecordSet rsBank = new RecordSet("select * from BankDaten where ID = " + BankID.ToString(), dB))
			{
				rsBank.MoveFirst();
				if (!rsBank.EOF)
				{
					Global.Kartenleser = rsBank.GetValue("Kartenleser");
				}
			}
		}
	}
}
