/*
 * Holds the shared state of the HBCI access setup wizard in static fields, along with the steps
 * that act on that state. Those steps fetch the bank parameter data, work out which security
 * procedures the bank allows, fill the security-mode combo box, and write the access row to the
 * BankDaten table. Callers must fill fields such as BLZ, HbciVersion, Modus, Medium and Verfahren
 * first. HoleBPD fetches the parameters, and then GetParameter sets the bRDH/bRAH flags that
 * zeigeComboBoxSicherheit reads. HbciFirstInit writes the BankDaten row before initialising and
 * deletes it again on failure; with ChangeMedium set, it then moves accounts from OldBankId to
 * BankId.
 */
using System;
using System.IO;
using System.Windows;
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Misc;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Send;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Hbci.Chip
{
	internal static class Global
	{
		/// <summary>
		/// Kind of setup in progress, stored in Verfahren. Only AlteDatei passes KeyLen on to
		/// HoleBPD. NeueDatei makes the combo box offer selectable file modes, and it is passed as
		/// neueDatei to the first initialisation.
		/// </summary>
		public enum einrTyp : int
		{
			PinTan = 0,
			Chipkarte = 1,
			NeueDatei = 2,
			AlteDatei = 3,
		}

		public static MibelixSerializer mSerializer;
		public static MibelixStandardReader stdReader;
		public static eVersion mVersion;
		public static einrTyp Verfahren;
		public static frmWizard gWiz;
		public static bool bKeysFree;
		public static bool Result;
		public static int BankId;
		public static string BLZ;
		public static int HbciVersion;
		public static HbSecModus Modus;
		public static HbMedium Medium;
		/// <summary>
		/// Key length in bits. When an existing file has a value above zero, the combo box shows a
		/// single fixed entry built from it.
		/// </summary>
		public static int KeyLen;
		public static int Port;
		/// <summary>
		/// When true, HoleBPD sends an access object carrying only KeyLen, and the combo box lists
		/// the file modes the same way as for a new file.
		/// </summary>
		public static bool Profil;
		public static string ProfilCardNr;
		/// <summary>
		/// When set, a BankDaten match gets a new row instead of being overwritten, and the
		/// accounts are moved to that row after a successful init.
		/// </summary>
		public static bool ChangeMedium;
		public static bool AddMedium;
		public static int OldBankId;
		public static int OldKontoId;
		public static HbSecModus OldModus;
		public static HbMedium OldMedium;
		public static bool NewChipcardOnly;
		public static string BankName;
		public static string Benutzer;
		public static string KundenId;
		public static string URL;
		public static string CardNr;
		public static string MediaFileName;

		public static Connection Db = null;
		public static MibelixSend Send = new MibelixSend();
		public static Window Owner = null;
		public static MibelixCardReader mReader = null;
		public static string gPIN = "";
		public static string Kartenleser = "";
		public static string PathAllUser = "";
		public static string PathCurUser = "";
		public static string PathFixData = "";
		public static MibelixUser User = new MibelixUser();
		/// <summary>
		/// Security-procedure flags, reset and set by GetParameter from the bank parameters and
		/// read when the combo box is filled.
		/// </summary>
		public static bool bRDH1 = false;
		public static bool bRDH2 = false;
		public static bool bRDH7 = false;
		public static bool bRDH9 = false;
		public static bool bRDH10 = false;
		public static bool bRAH7 = false;
		public static bool bRAH9 = false;
		public static bool bRAH10 = false;
		public static string LabelBenKennung = "";
		public static string LabelKundenId = "";
		/// <summary>
		/// When true, an existing matching row is reused without asking and without adding a new
		/// row.
		/// </summary>
		private static bool mbRetry = false;

		public static bool HoleBPD()
		{
			// The working directory is set to the program path before sending, so any relative
			// paths used by the send layer resolve against it.
			Directory.SetCurrentDirectory(BralaLia.GetSetting(BralaLia.mibelixSettings.PathProgram));
			bool ok = false;
			MibelixSend send = new MibelixSend();
			MibelixZugang zugang = new MibelixZugang();
			if (!Profil)
			{
				zugang.BLZ = BLZ;
				zugang.BankName = BankName;
				zugang.HbciVersion = HbciVersion;
				zugang.URL = URL;
				zugang.Modus = Modus;
				zugang.Port = Port;
				zugang.Medium = Medium;
			}
			// Only an existing key file carries its key length; every other setup sends 0.
			if (Verfahren == einrTyp.AlteDatei)
				zugang.KeyLen = KeyLen;
			else
				zugang.KeyLen = 0;
			ok = send.HoleBPD(zugang, null);
			if (ok)
			{
				// Labels and flags are refreshed only after a successful fetch; after a failure
				// the previous values stay.
				GetParameter();
			}
			return ok;
		}

		/// <summary>
		/// Loads the stored parameter data for BLZ and HbciVersion from the current-user path and
		/// sets the PIN/TAN field labels and the procedure flags. Returns whether Load succeeded,
		/// but the flag step below runs either way.
		/// </summary>
		public static bool GetParameter()
		{
			bool ok = false;
			MibelixBPD bpd = new MibelixBPD();
			// Everything is reset first so that values from an earlier bank cannot carry over.
			bRDH1 = false;
			bRDH2 = false;
			bRDH7 = false;
			bRDH9 = false;
			bRDH10 = false;
			bRAH7 = false;
			bRAH9 = false;
			bRAH10 = false;
			LabelBenKennung = "Benutzerkennung:";
			LabelKundenId = "Kunden-ID:";
			string pfad = BralaLia.GetSetting(BralaLia.mibelixSettings.PathCurUser);
			if (bpd.Load(BLZ, HbciVersion, pfad, false, false))
			{
				ok = true;
				if (Modus == HbSecModus.PinTan)
				{
					string text = bpd.GetValue("HIPINS", Elements.PinTanInformationen, SubElements.TextBenutzerkennung);
					// The bank's placeholder texts USERID and CUSTID become German labels; an
					// empty text keeps the default label.
					if (text == "USERID") text = "Anmeldename:";
					if (text != "") LabelBenKennung = text;
					text = bpd.GetValue("HIPINS", Elements.PinTanInformationen, SubElements.TextKundenId);
					if (text == "CUSTID") text = "Kunden-ID:";
					if (text != "") LabelKundenId = text;
				}
			}
			// File media get flags only for HBCI version 300. For any other version all file flags
			// stay false, so a new-file combo box stays empty and hidden.
			if (Medium == HbMedium.Datei && HbciVersion == 300 && Modus != HbSecModus.PinTan)
			{
				MibelixSicherheitsverfahren verfahren = bpd.SicherheitsVerfahren;
				// An empty procedure string counts as allowing every file procedure listed here.
				if (verfahren.VerfahrenString == "")
				{
					bRDH1 = true;
					bRDH2 = true;
					bRDH10 = true;
					bRAH10 = true;
				}
				else
				{
					bRDH1 = verfahren.IsSupported(HbSecModus.RDH1);
					bRDH2 = verfahren.IsSupported(HbSecModus.RDH2);
					bRDH10 = verfahren.IsSupported(HbSecModus.RDH10);
					bRAH10 = verfahren.IsSupported(HbSecModus.RAH10);
				}
			}
			else if (Medium == HbMedium.Chipkarte && Modus != HbSecModus.PinTan)
			{
				MibelixSicherheitsverfahren verfahren = bpd.SicherheitsVerfahren;
				// Same rule for chip cards: an empty string enables RDH-1, RDH-7, RDH-9, RAH-7 and
				// RAH-9.
				if (verfahren.VerfahrenString == "")
				{
					bRDH1 = true;
					bRDH7 = true;
					bRDH9 = true;
					bRAH7 = true;
					bRAH9 = true;
				}
				else
				{
					bRDH1 = verfahren.IsSupported(HbSecModus.RDH1);
					bRDH7 = verfahren.IsSupported(HbSecModus.RDH7);
					bRDH9 = verfahren.IsSupported(HbSecModus.RDH9);
					bRAH7 = verfahren.IsSupported(HbSecModus.RAH7);
					bRAH9 = verfahren.IsSupported(HbSecModus.RAH9);
				}
			}
			return ok;
		}

		/// <summary>
		/// Shows the security combo box for the current medium. For an existing file with KeyLen
		/// 2048 and Modus RDH2, it shows one disabled entry "2048 Bit (RDH-2)". For an existing
		/// file with KeyLen 0, the box is left as it was.
		/// </summary>
		public static void zeigeComboBoxSicherheit(MibelixComboBox cboSicherheit)
		{
			if (Medium == HbMedium.Datei || Medium == HbMedium.Diskette)
			{
				if (Verfahren == einrTyp.NeueDatei || Profil)
				{
					zeigeSicherheitDatei(cboSicherheit);
					SetComboSicherheit(cboSicherheit);
				}
				else if (KeyLen > 0)
				{
					cboSicherheit.Items.Clear();
					string text = KeyLen.ToString() + " Bit";
					if (Modus == HbSecModus.RDH1) text += " (RDH-1)";
					else if (Modus == HbSecModus.RDH2) text += " (RDH-2)";
					else if (Modus == HbSecModus.RDH10) text += " (RDH-10)";
					else if (Modus == HbSecModus.RAH10) text += " (RAH-10)";
					cboSicherheit.Items.Add(text);
					cboSicherheit.SelectedIndex = 0;
					cboSicherheit.IsEnabled = false;
					cboSicherheit.Visibility = Visibility.Visible;
				}
			}
			else if (Medium == HbMedium.Chipkarte)
			{
				zeigeSicherheitChipkarte(cboSicherheit);
				SetComboSicherheit(cboSicherheit);
			}
		}

		/// <summary>
		/// bRDH1 plays no part here. Only RAH-10, RDH-10 and RDH-2 are offered, in that order, so
		/// RAH-10 becomes the default when Modus matches none of them.
		/// </summary>
		private static void zeigeSicherheitDatei(MibelixComboBox cboSicherheit)
		{
			cboSicherheit.Items.Clear();
			if (bRDH2 | bRDH10 | bRAH10)
			{
				if (bRAH10)
				{
					cboSicherheit.Items.Add(new SicherheitsModus(HbSecModus.RAH10, "bis 4096 Bit (RAH-10)"));
				}
				if (bRDH10)
				{
					cboSicherheit.Items.Add(new SicherheitsModus(HbSecModus.RDH10, "bis 4096 Bit (RDH-10)"));
				}
				if (bRDH2)
				{
					cboSicherheit.Items.Add(new SicherheitsModus(HbSecModus.RDH2, "bis 2048 Bit (RDH-2)"));
				}
			}
		}

		private static void zeigeSicherheitChipkarte(MibelixComboBox cboSicherheit)
		{
			cboSicherheit.Items.Clear();
			// The list stays empty, which hides the box, when the current mode is RDH-1 and the
			// bank allows RDH-1. The caller runs SetComboSicherheit again after this, repeating
			// the same selection.
			if (!(Modus == HbSecModus.RDH1 && bRDH1) && (bRDH7 | bRDH9 | bRAH7 | bRAH9))
			{
				if (bRDH7)
				{
					cboSicherheit.Items.Add(new SicherheitsModus(HbSecModus.RDH7, "RDH-7"));
				}
				if (bRDH9)
				{
					cboSicherheit.Items.Add(new SicherheitsModus(HbSecModus.RDH9, "RDH-9"));
				}
				if (bRAH7)
				{
					cboSicherheit.Items.Add(new SicherheitsModus(HbSecModus.RAH7, "RAH-7"));
				}
				if (bRAH9)
				{
					cboSicherheit.Items.Add(new SicherheitsModus(HbSecModus.RAH9, "RAH-9"));
				}
				SetComboSicherheit(cboSicherheit);
			}
		}

		/// <summary>
		/// Selects the entry whose Modus equals Global.Modus, or else the first entry, and enables
		/// the box only when it has more than one entry. Example: with entries RDH-7 and RDH-9 and
		/// Modus RDH9, index 1 is selected and the box is enabled.
		/// </summary>
		private static void SetComboSicherheit(MibelixComboBox cboSicherheit)
		{
			if (cboSicherheit.Items.Count > 0)
			{
				for (int i = 0; i < cboSicherheit.Items.Count; i++)
				{
					SicherheitsModus eintrag = cboSicherheit.Items[i] as SicherheitsModus;
					if (eintrag != null && Modus == eintrag.Modus)
					{
						cboSicherheit.SelectedIndex = i;
						break;
					}
				}
				// Clearing the items resets SelectedIndex to -1, so this fallback applies whenever
				// no entry matched.
				if (cboSicherheit.SelectedIndex < 0)
				{
					cboSicherheit.SelectedIndex = 0;
				}
				if (cboSicherheit.Items.Count > 1)
					cboSicherheit.IsEnabled = true;
				else
					cboSicherheit.IsEnabled = false;
				cboSicherheit.Visibility = Visibility.Visible;
			}
			else
			{
				cboSicherheit.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Writes the BankDaten row first, because the send layer works from BankId. The card
		/// reader is connected only to pass reader.HasSPE() on. FalschElement starts as Kein and
		/// afterwards holds the element reported by the send layer. If writing the row fails, the
		/// method returns false without sending.
		/// </summary>
		public static bool HbciFirstInit(ref HbElementTyp FalschElement)
		{
			MibelixSend send = new MibelixSend();
			FalschElement = HbElementTyp.Kein;
			bool ok = false;
			if (BankDatenInTabelle())
			{
				bool neueDatei = Verfahren == einrTyp.NeueDatei;
				MibelixCardReader reader = new MibelixCardReader(User);
				reader.Connect();
				bool hasSPE = reader.HasSPE();
				ok = send.HbciFirstInit(BankId, Db, Owner, neueDatei, hasSPE, out FalschElement);
				if (ok)
				{
					if (ChangeMedium)
					{
						ConvertKonten();
					}
				}
				else
				{
					// On failure the row for BankId is deleted, and that includes an existing row
					// that had just been overwritten.
					Db.Execute("DELETE FROM BankDaten WHERE ID = " + BankId.ToString());
				}
			}
			return ok;
		}

		/// <summary>
		/// Walks every BankDaten row and leaves rsBank positioned on the first one matching both
		/// BLZ and user id. Returns false when there is no match or after showing an error message.
		/// </summary>
		private static bool SucheBank(string Benutzer, string BLZ, RecordSet rsBank)
		{
			try
			{
				rsBank.Open("SELECT * FROM BankDaten", Db);
				rsBank.MoveFirst();
				while (!rsBank.EOF)
				{
					if (rsBank.GetValue("Bankleitzahl") == BLZ && rsBank.GetValue("Benutzerkennung") == Benutzer)
					{
						return true;
					}
					rsBank.MoveNext();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "SucheBank");
			}
			return false;
		}

		/// <summary>
		/// Leaves rsBank open on the matching row; returns true when any row has this ID.
		/// </summary>
		public static bool SucheBankByID(int BankId, RecordSet rsBank)
		{
			try
			{
				rsBank.Open("SELECT * FROM BankDaten WHERE ID = " + BankId.ToString(), Db);
				return !rsBank.EOF;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "SucheBank");
				return false;
			}
		}

		/// <summary>
		/// Highest ID in the table; callers add 1 to get the ID for a new row.
		/// </summary>
		private static int FindLastID(string sTable, Connection dB)
		{
			RecordSet rs = new RecordSet();
			return rs.GetMax("ID", sTable, dB);
		}

		/// <summary>
		/// Sets BankId and saves the access fields. With no match, a new row is added using the
		/// highest ID plus 1. A match under ChangeMedium also gets a new row, so the old one
		/// remains for moving accounts. Any other match asks first, overwrites on Yes and returns
		/// false on No.
		/// </summary>
		private static bool BankDatenInTabelle()
		{
			try
			{
				RecordSet rsBank = new RecordSet();
				if (SucheBank(Benutzer, BLZ, rsBank))
				{
					BankId = rsBank.GetLong("ID");
					if (!mbRetry)
					{
						if (ChangeMedium)
						{
							rsBank.AddNew();
							BankId = FindLastID("BankDaten", Db) + 1;
							rsBank.SetLong("ID", BankId);
						}
						else
						{
							if (BralaLia.MsgBox("Ein Zugang mit diesen Daten ist bereits vorhanden:" + Environment.NewLine + "Bankleitzahl " + BLZ + Environment.NewLine + "Benutzerkennung " + Benutzer + Environment.NewLine + Environment.NewLine + "Möchten Sie diesen Zugang überschreiben?", "Einrichtung", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
								return false;
						}
					}
				}
				else
				{
					rsBank.AddNew();
					BankId = FindLastID("BankDaten", Db) + 1;
					rsBank.SetLong("ID", BankId);
				}
				rsBank.SetValue("Benutzerkennung", Benutzer);
				rsBank.SetValue("Bankleitzahl", BLZ);
				rsBank.SetLong("BankLand", 280);
				rsBank.SetValue("BankName", BankName);
				rsBank.SetValue("MediumName", BankName);
				rsBank.SetValue("Kommunikationsadresse", URL);
				rsBank.SetValue("KundenId", KundenId);
				rsBank.SetLong("Port", Port);
				rsBank.SetLong("Sicherheitsmedium", (int)Medium);
				rsBank.SetLong("HbciVersion", HbciVersion);
				rsBank.SetLong("Sicherheitsmodus", (int)Modus);
				// For a file medium this holds the relative file path; for any other medium it
				// holds the card number.
				if (Medium == HbMedium.Datei)
					rsBank.SetValue("SicherheitsDatei", BralaLia.GetRelativePath(MediaFileName));
				else
					rsBank.SetValue("SicherheitsDatei", CardNr);
				rsBank.SetValue("TANVerfahren", "");
				rsBank.SetValue("PIN", "");
				rsBank.SetLong("KeyLen", KeyLen);
				// Flags is written only when adding a medium, so an overwritten row otherwise
				// keeps its previous Flags value.
				if (AddMedium) rsBank.SetLong("Flags", 8);
				rsBank.Update();
				rsBank.Close();
				return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "BankDatenInTabelle");
				return false;
			}
		}

		/// <summary>
		/// Replaces the stored card number of one access and shows a message when no row has that
		/// ID.
		/// </summary>
		public static void UpdateCardNrForBank(int BankID, string CardNr)
		{
			using (RecordSet rsBank = new RecordSet("SELECT * FROM BankDaten WHERE ID = " + BankID.ToString(), Db))
			{
				rsBank.MoveFirst();
				if (!rsBank.EOF)
				{
					rsBank.SetValue("Sicherheitsdatei", CardNr);
					rsBank.Update();
				}
				else
				{
					MessageBox.Show("Konnte Zugang nicht finden", "Kartennummer ändern");
				}
			}
		}

		/// <summary>
		/// Moves every account of OldBankId to BankId. A KundenId equal to the old user id becomes
		/// Benutzer. When the new access already holds the same account number and bank code, that
		/// duplicate row is deleted and its KundenId is kept. The question about deleting the old
		/// access is asked even when the old row was not found, reporting 0 accounts.
		/// </summary>
		private static void ConvertKonten()
		{
			int anzahl = 0;
			string kundenId, alteBenutzerkennung;
			RecordSet rsAlteBank = new RecordSet();
			if (OldBankId != BankId)
			{
				if (SucheBankByID(OldBankId, rsAlteBank))
				{
					alteBenutzerkennung = rsAlteBank.GetValue("Benutzerkennung");
					RecordSet rsNeueKonten = new RecordSet("SELECT * FROM Konten WHERE BankID = " + BankId.ToString(), Db);
					RecordSet rsAlteKonten = new RecordSet("SELECT * FROM Konten WHERE BankID = " + OldBankId.ToString(), Db);
					rsAlteKonten.MoveFirst();
					while (!rsAlteKonten.EOF)
					{
						kundenId = rsAlteKonten.GetValue("KundenId");
						if (kundenId == alteBenutzerkennung) kundenId = Benutzer;
						// The new accounts are searched only when that record set reports state 1.
						if (rsNeueKonten.State() == 1)
						{
							rsNeueKonten.MoveFirst();
							while (!rsNeueKonten.EOF)
							{
								if (rsNeueKonten.GetValue("KontoNummer") == rsAlteKonten.GetValue("KontoNummer") && rsNeueKonten.GetValue("BLZ_Konto") == rsAlteKonten.GetValue("BLZ_Konto"))
								{
									kundenId = rsNeueKonten.GetValue("KundenId");
									rsNeueKonten.Delete(true);
									break;
								}
								rsNeueKonten.MoveNext();
							}
						}
						rsAlteKonten.SetLong("BankID", BankId);
						rsAlteKonten.SetValue("KundenId", kundenId);
						anzahl++;
						rsAlteKonten.MoveNext();
					}
					rsAlteKonten.Update();
					rsNeueKonten.Close();
					rsAlteKonten.Close();
				}
				if (BralaLia.MsgBox("Es wurden " + anzahl.ToString() + " Konten auf den neuen Zugang übertragen" + Environment.NewLine + "Möchten Sie den alten Zugang löschen?", "Alten Zugang löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					Db.Execute("DELETE FROM BankDaten WHERE ID = " + OldBankId.ToString());
				}
			}
		}
	}
}
