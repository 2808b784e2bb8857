/*
 * Builds SEPA XML for a single order and offers helpers that prepare order data: umlaut
 * replacement controlled by a cached option, splitting of tab-separated mandate data, and copying
 * of account fields. Generation errors are caught inside, logged, and end in an empty string.
 */
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using System;

namespace Mibelix.Banco.Hbci
{
	internal static class clsSepa
	{

		/// <summary>
		/// Set on the first ReplaceUmlaute call; the option is read only once, so later changes to
		/// it are not seen.
		/// </summary>
		private static bool mReplaceUmlauteLoaded;
		private static bool mReplaceUmlaute;

		public static string GeneriereSepaXmlEinzel(MibelixAuftrag Daten, MibelixBPD bpd, string painDesc)
		{
			try
			{
				MibelixSepa sepaNeu;
				string sepaXml = "";
				// Identifiers starting with HKC or HKIP use the Terminiert kind; all others use
				// Lastschrift.
				if ((Daten.Kennung.StartsWith("HKC")) || (Daten.Kennung.StartsWith("HKIP")))
				{
					sepaNeu = new MibelixSepa(mibelixGutLastKennung.Terminiert);
					sepaNeu.Add(Daten);
					sepaXml = sepaNeu.GenerateXML(painDesc, false);
				}
				else
				{
					sepaNeu = new MibelixSepa(mibelixGutLastKennung.Lastschrift);
					sepaNeu.Add(Daten);
					sepaXml = sepaNeu.GenerateXML(painDesc, false);
				}
				// The parser log is written when the XML is empty or when the parser-log option is
				// on.
				if (string.IsNullOrEmpty(sepaXml) || Option.BralaLia.Flag.ParserLog)
				{
					if (string.IsNullOrEmpty(sepaXml))
						Log.Add("XML leer !!!");
					Log.Add("Parser-Log:");
					Log.Add(Logger.Log);
					Log.Add("");
				}
				return sepaXml;
			}
			catch (Exception exc)
			{
				Log.Add("GeneriereSepaXmlEinzel: Fehler: " + exc.ToString());
				return "";
			}
		}

		private static string ReplaceUmlaute(string text)
		{
			if (!mReplaceUmlauteLoaded)
			{
				mReplaceUmlaute = Option.BralaLia.Flag.EbicsUmlauteErsetzen;
				Log.Add("  Umlaute ersetzen = " + mReplaceUmlaute.ToString());
				mReplaceUmlauteLoaded = true;
			}
			if (mReplaceUmlaute)
			{
				// Example: "Müßig" becomes "Muessig".
				string zwText = text.Replace("ä", "ae");
				zwText = zwText.Replace("ö", "oe");
				zwText = zwText.Replace("ü", "ue");
				zwText = zwText.Replace("Ä", "Ae");
				zwText = zwText.Replace("Ö", "Oe");
				zwText = zwText.Replace("Ü", "Ue");
				zwText = zwText.Replace("ß", "ss");
				return zwText;
			}
			else
				return text;
		}

		private static void SEPASetzeMandatsDaten(MibelixAuftrag Daten, string MandatsDaten)
		{
			try
			{
				// Expected format is reference, signature date and sequence type separated by
				// tabs, e.g. "M1\tD\tFRST". With only two parts the sequence falls back to RCUR;
				// with fewer parts the exception is caught and logged, and the reference may
				// already be set.
				string[] teile = MandatsDaten.Split('\t');
				Daten.Mandatsref = teile[0];
				Daten.DtOfSgntr = teile[1];

				if (teile.GetUpperBound(0) > 1)
					Daten.SequenceTyp = teile[2];
				else
				{
					Log.Add("Fehlerhafte Mandats-Daten - keine Sequenz");
					Daten.SequenceTyp = "RCUR";
				}
			}
			catch

			{
				Log.Add("Fehlerhafte Mandats-Daten: " + MandatsDaten);
			}
		}
		private static void FillAuftragsKonto(Procs.KontoDaten VonKonto, MibelixKonto Konto)
		{
			Konto.Nummer = VonKonto.KontoNummer;
			Konto.BLZ = VonKonto.BLZ_Konto;
			Konto.Waehrung = VonKonto.KontoWährung;
			Konto.IBAN = VonKonto.IBAN;
			Konto.BIC = VonKonto.BIC;
		}
	}
}
