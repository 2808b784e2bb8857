/*
 * Builds HKTAN segments and evaluates HITAN replies for two-step TAN handling. MakeHKTAN4 supplies
 * the process-4 segment for an order. WerteAusHITAN reads the challenge, order reference and
 * process from the bank's reply, picks a prompt by the TAN method's mode, and for an entered TAN
 * adds a process-2 segment through MakeHKTAN2. The order reference and the decoupled flags are
 * static and shared, so each HITAN overwrites the reference.
 */
using System;
using System.Security.Policy;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Hbci
{
	internal static class clsTAN
	{

		private const string ZKA_TAN_OPT = "HHDOPT1";

		public static MibelixSegment MakeHKTAN4(MibelixBPD bpd, string SegKennung, MibelixTANVerfahren TANVerfahren, MibelixZugang zugang)
		{
			// SegmentVersion ist versionsabhängig und ist nicht zwingend das höchste TAN-Verfahren
			// Und danach wird geprüft, ob der Prozess überhaupt genutzt wird - ist das TAN-Verfahren zu alt, dann wird das Segment anders gefüllt
			if (TANVerfahren == null)
			{
				Log.Add("FEHLER: Kein aktives TAN-Verfahren gesetzt !!!!!!!");
				return new MibelixSegment("HKTAN", bpd);
			}
			// GetHKTANVersion returns at least 6, so whether the fields below are filled depends
			// on bpd.NeedSCAHKTAN6orHigher.
			int segVer = GetHKTANVersion(bpd, TANVerfahren);
			MibelixSegment seg = new MibelixSegment("HKTAN", segVer);
			seg.SetValue(Elements.TAN_PROZESS, 4);
			if ((segVer >= 6) && (bpd.NeedSCAHKTAN6orHigher))
			{
				seg.SetValue(Elements.SEGKENNUNG, SegKennung);
				// The medium name is sent only when more than one medium is active and the method
				// requires a name; otherwise, for process variant 1, two fixed fields are set
				// instead.
				if ((TANVerfahren.AnzAktTANMedien > 1) && (TANVerfahren.BezTANMediumErf))
				{
					seg.SetValue(Elements.TAN_MEDIUM_BEZ, Globals.EntwerteString(zugang.TanMediumBezeichnung));
				}
				else if (TANVerfahren.Prozess == 1)
				{
					seg.SetValue(Elements.WAEHRUNGSSCHLUESSEL, "@4@0000");
					seg.SetValue(Elements.DATENELEMENT_KENNUNG_ZEICHEN, "N");
				}
			}
			return seg;
		}

		/// <summary>
		/// Takes the method's segment version and falls back to the BPD maximum when it is below 1,
		/// then raises anything below 6 to 6. For example, version 0 with a BPD maximum of 5 gives
		/// 5 and then 6; version 7 stays 7.
		/// </summary>
		private static int GetHKTANVersion(MibelixBPD bpd, MibelixTANVerfahren verfahren)
		{
			int segVer = verfahren.SegmentVersion;
			if (segVer < 1)
			{
				segVer = bpd.MaxTANVersion;
			}
			if (segVer < 6)
			{
				segVer = 6;
			}
			return segVer;
		}

		/// <summary>
		/// Builds the second-step segment with process 2 and the reference taken from HITAN, and
		/// stores it on the order as TanSegment; the caller passes the version of the received
		/// HITAN segment.
		/// </summary>
		public static MibelixSegment MakeHKTAN2(MibelixHbciAuftrag auftr, string auftragsReferenz, int HKTANVersion)
		{
			MibelixSegment seg = new MibelixSegment("HKTAN", HKTANVersion);
			seg.SetValue(Elements.TAN_PROZESS, 2);
			seg.SetValue(Elements.AUFTRAGSREFERENZ, auftragsReferenz);
			seg.SetValue(Elements.DATENELEMENT_KENNUNG_ZEICHEN, "N");
			auftr.TanSegment = seg;
			return seg;
		}

		/// <summary>
		/// WerteAusHITAN writes the reference on every call; DecoupledStatusHITAN reports finished
		/// only when both flags are true.
		/// </summary>
		public static string AuftragsReferenz = "";
		public static bool DecoupledStatus = false;
		public static bool DecoupledFinished = false;

		public static void WerteAusHITAN(MibelixSegment seg, MibelixHbciAuftrag auftr, MibelixTANVerfahren tv, MibelixDialogBase dlg)
		{
			Log.Add("WerteAusHITAN: Start. Seg-Version: " + seg.Version.ToString());
			Log.Add("WerteAusHITAN: AuftragsStatus : " + auftr.Status.ToString());
			string challenge = seg.GetValue(Elements.CHALLENGE);
			//und optional noch Challenge_HHD_UC
			string challengeHHD;
			string tanProzess;
			string tanMediumBez = seg.GetValue(Elements.TAN_MEDIUM_BEZ);
			AuftragsReferenz = seg.GetValue(Elements.AUFTRAGSREFERENZ);
			tanProzess = seg.GetValue(Elements.TAN_PROZESS);
			Log.Add("WerteAusHITAN: Challenge      : " + challenge);
			Log.Add("WerteAusHITAN: TAN-Medium-Bez.: " + tanMediumBez);
			Log.Add("WerteAusHITAN: Auftragsref    : " + AuftragsReferenz);
			Log.Add("WerteAusHITAN: TAN-Prozess    : " + tanProzess);
			// Process "S" is a decoupled status reply: no challenge is shown and only the status
			// callback runs.
			if (tanProzess == "S")
			{ // decoupled
				DecoupledStatusHITAN(dlg);
			}
			else
			{ // Spezialbehandlung für manche Institute
			  // BAADER Bank
				if ((MibelixProcs.Left(AuftragsReferenz, 6) == "BAADER") && (seg.GetValue(Elements.TAN_PROZESS) == "4"))
				{
					Log.Add("Spezialfall Baader Bank");
					challenge = "Bitte geben Sie die übermittelte TAN ein";
				}
				if (challenge == "")
				{
					Log.Add("HITAN: kein Challenge");
				}
				else if (challenge == "nochallenge")
				{
					Log.Add("HITAN: NoChallenge");
					// For transactions the TAN step is dropped by clearing HasTanToSend; other
					// order types keep the flag.
					if (auftr.Typ == MibelixAuftragsTyp.Transaktion)
					{
						Log.Add("HITAN: NoChallenge: Transaktion");
						if (auftr.HasTanToSend)
						{
							auftr.HasTanToSend = false;
							Log.Info("TAN-Anfrage überspringen");
							Log.Add("HITAN: NoChallenge: SkipTAN");
						}
					}
				}
				else
				{
					auftr.HasTanToSend = true;
					// Success or Warning is downgraded to Sent so the order stays open until the
					// TAN step has run.
					if ((auftr.Status == MibelixHbciStatus.Success) || (auftr.Status == MibelixHbciStatus.Warning))
					{
						Log.Add("HITAN: Status war " + auftr.Status.ToString() + ", geändert auf Sent");
						auftr.Status = MibelixHbciStatus.Sent;
					}
					Log.Add("HITAN: TechID  " + tv.TechID);
					Log.Add("HITAN: ZKAVerf " + tv.ZKAVerfahren);
					// Spezialbehandlung für manuelle chipTAN-Eingabe
					if ((tv.TechID == "Manuell") && (tv.ZKAVerfahren == ZKA_TAN_OPT))
					{
						Log.Add("  Manuelles Verfahren");
						dlg.GetTAN(MibelixDialogBase.MibelixTANTyp.Zweischritt, "", challenge, "", null);
					}
					else
					{
						// Decoupled mode returns right here without sending a TAN and skips the
						// empty-TAN check below. A false result aborts sending, puts error 9999
						// first in the dialog errors and marks the order as Error.
						if (tv.Modus == MibelixTANVerfahren.eModus.Decoupled)
						{
							auftr.HasTanToSend = false;
							if (GetTANDecoupled(dlg, challenge))
							{
								Log.Add("WerteAusHITAN: GetTANDecoupled = True");
							}
							else
							{
								Log.Add("WerteAusHITAN: GetTANDecoupled = False");
								Log.Info("9999 - TAN-Bestätigung abgebrochen. Auftrag wird abgebrochen.");
								dlg.DoAbortSend("TAN-Eingabe Decoupled");
								dlg.Error.AddFirstError("TAN-Bestätigung abgebrochen", 9999);
								auftr.Status = MibelixHbciStatus.Error;
							}
							return;
						}
						else if (tv.Modus == MibelixTANVerfahren.eModus.Optisch)
						{
							Log.Add("optisches TAN-Verfahren Seg-Ver " + seg.Version.ToString());
							challengeHHD = seg.GetBinaryString(Elements.CHALLENGE_HHD_UC);
							Log.Info("ChallengeHHD: " + challengeHHD);
							dlg.GetTAN(MibelixDialogBase.MibelixTANTyp.Optic, challenge, challengeHHD, tanMediumBez, null);
						}
						else if (tv.Modus == MibelixTANVerfahren.eModus.Photo)
						{
							Log.Add("photoTAN-Verfahren Seg-Ver " + seg.Version.ToString());
							GetTanGrafik(seg, dlg, MibelixDialogBase.MibelixTANTyp.Photo, challenge);
						}
						else if (tv.Modus == MibelixTANVerfahren.eModus.USB)
						{
							Log.Add("chipTAN-USB-Verfahren Seg-Ver " + seg.Version.ToString());
							challengeHHD = seg.GetBinaryString(Elements.CHALLENGE_HHD_UC);
							Log.Add("  ChHHD: " + challengeHHD);
							dlg.GetTAN(MibelixDialogBase.MibelixTANTyp.Usb, challenge, challengeHHD, tanMediumBez, null);
						}
						else if (tv.Modus == MibelixTANVerfahren.eModus.QRCode)
						{
							Log.Add("chipTAN QR Verfahren Seg-Ver " + seg.Version.ToString());
							GetTanGrafik(seg, dlg, MibelixDialogBase.MibelixTANTyp.QR, challenge);
						}
						else
						{
							Log.Add("WerteAusHITAN: Else GetTAN Zweischritt");
							dlg.GetTAN(MibelixDialogBase.MibelixTANTyp.Zweischritt, challenge, "", "", null);
						}
					}
					// The TAN is read from the order after the prompt returns. An empty value
					// counts as a user abort: sending stops with error code 0 and the order is set
					// to Error.
					if (string.IsNullOrEmpty(auftr.TAN))
					{
						Log.Info("keine TAN eingegeben");
						Log.Info("Sendevorgang wird abgebrochen");
						dlg.Error.Zugang = dlg.Zugang;
						dlg.Error.AddError("Benutzer-Abbruch", 0);
						dlg.DoAbortSend("Keine TAN eingegeben / Abbruch bei WerteAusHITAN");
						auftr.Status = MibelixHbciStatus.Error;
					}
					else
					{
						MakeHKTAN2(auftr, AuftragsReferenz, seg.Version);
					}
				}
			}
		}

		/// <summary>
		/// Reports finished only when DecoupledStatus and DecoupledFinished are both set, otherwise
		/// not finished. Exceptions, including those from the callback, are logged and not
		/// rethrown.
		/// </summary>
		private static void DecoupledStatusHITAN(MibelixDialogBase dlg)
		{
			try
			{
				bool isFinished = false;
				Log.AddWithDate("DecoupledStatusHITAN: Start");
				if (DecoupledStatus)
				{
					if (DecoupledFinished)
					{
						Log.Add("DecoupledStatusHITAN: finished");
						isFinished = true;
					}
				}
				Log.AddWithDate("DecoupledStatusHITAN: DoCallback");
				dlg.DecoupledStatusRueckmeldung(isFinished);
			}
			catch (Exception ex)
			{
				Log.Error("DecoupledStatusHITAN", ex.ToString());
			}
		}

		/// <summary>
		/// True only if the decoupled prompt returns exactly "ok"; any other result, or an
		/// exception, gives false.
		/// </summary>
		private static bool GetTANDecoupled(MibelixDialogBase dlg, string challenge)
		{
			try
			{
				Log.AddWithDate("GetTANDecoupled");
				string result = dlg.GetTAN(MibelixDialogBase.MibelixTANTyp.Decoupled, challenge, "", "", null);
				Log.AddWithDate("GetTANDecoupled: result = " + result);
				if (result == "ok")
					return true;
				else
					return false;
			}
			catch (Exception ex)
			{
				Log.Error("GetTANDecoupled", ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// Expected layout: byte 1 holds the MIME text length, the MIME text starts at offset 2,
		/// then comes a two-byte big-endian image length, then the image. With "image/png" (9), pos
		/// becomes 11, the length is binData[11]*256+binData[12], and the image starts at 13 and
		/// must fill the rest exactly.
		/// </summary>
		private static void GetTanGrafik(MibelixSegment seg, MibelixDialogBase dlg, MibelixDialogBase.MibelixTANTyp typ, string challenge)
		{
			string zwChHHD = seg.GetBinaryString(Elements.CHALLENGE_HHD_UC);
			Log.Add("ChallengeHHD : " + MibelixProcs.Left(zwChHHD, 50));
			byte[] binData = seg.GetBinaryBytes(Elements.CHALLENGE_HHD_UC);
			Log.Add("Länge Bin : " + binData.Length.ToString());
			Log.Add("Bytes : " + MibelixProcs.Left(BitConverter.ToString(binData), 60));
			Log.Add("Bytes End : " + MibelixProcs.Right(BitConverter.ToString(binData), 60));
			string zwBase = System.Convert.ToBase64String(binData);
			Log.Add("Base64 komplett: " + zwBase);
			// Data of 9 bytes or fewer goes to the prompt as the raw string without an image.
			if ((zwChHHD.Length > 9) && (binData.Length > 9))
			{
				int lenMIME = binData[1];
				Log.Add("  LenMime = " + lenMIME.ToString());
				// Only a PNG image is extracted. For other MIME types, or an image length that
				// does not match the remaining bytes, the data is only logged and GetTAN is not
				// called.
				if (zwChHHD.Substring(2, 9) == "image/png")
				{
					int lenPNG;
					int pos = 2 + lenMIME;
					lenPNG = (int)binData[pos] * 256 + (int)binData[pos + 1];
					Log.Add("  LenPNG = " + lenPNG.ToString());
					pos = pos + 2;
					Log.Add("  pos = " + pos.ToString());
					if (lenPNG == (binData.Length - pos))
					{
						byte[] binPNG = new byte[lenPNG];
						Array.Copy(binData, pos, binPNG, 0, lenPNG);
						Log.Add("Bytes Grafik : " + MibelixProcs.Left(BitConverter.ToString(binPNG), 60));
						string base64 = System.Convert.ToBase64String(binPNG);
						Log.Add("Base64: Grafik: " + base64);
						Log.Add("Grafik as string Start = " + MibelixProcs.Left(BitConverter.ToString(binPNG), 60));
						Log.Add("Grafik as string End = " + MibelixProcs.Right(BitConverter.ToString(binPNG), 60));
						dlg.GetTAN(MibelixDialogBase.MibelixTANTyp.Photo, challenge, zwChHHD, "", binPNG);
					}
					else
					{
						Log.Add("  LenPNG falsch");
					}
				}
				else
				{
					Log.Add("  Mid(ChHHD..) = " + zwChHHD.Substring(3, 9));
				}
			}
			else
			{
				dlg.GetTAN(MibelixDialogBase.MibelixTANTyp.Photo, challenge, zwChHHD, "", null);
			}
		}

	}

}
