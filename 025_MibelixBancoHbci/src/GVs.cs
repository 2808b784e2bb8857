using System;
using System.Collections.Generic;
using System.Windows;

using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;



namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Builds the request segments for the business transactions; every method creates the segment
    /// at the version the BPD offers, unless a method lowers it explicitly.
    /// </summary>
    internal static class GVs
    {
		/// <summary>
		/// Abruf von ungesendeten Umsätzen
		/// </summary>
		/// <param name="auftragsDaten"></param>
		public static MibelixSegment DKBUM(MibelixBPD bpd, MibelixAuftrag auftragsDaten)
		{
			MibelixSegment seg = new MibelixSegment("DKBUM",bpd);
			
			seg.SetValue(Elements.Sortierung,auftragsDaten.Konto.Nummer);
			seg.SetValue(Elements.AuftraggeberKZ, auftragsDaten.Turnus);
			return seg;
			
			
		}
		/// <summary>
		/// Depot-Aufstellung
		/// </summary>
		/// <param name="auftragsDaten"></param>
		/// <returns></returns>
		public static MibelixSegment DKFAF(MibelixBPD bpd,MibelixAuftrag auftragsDaten)
		{
			MibelixSegment seg= new MibelixSegment("DKFAF", bpd);
			
			SetzeDepot(seg, auftragsDaten);
			
			return seg;
		}
		
		/// <summary>
		/// Kontenstatus-Segment erzeugen
		/// </summary>
		/// <param name="auftragsDaten"></param>
		/// <returns></returns>
		public static MibelixSegment DKKKS(MibelixBPD bpd, MibelixAuftrag auftragsDaten)
		{
			MibelixSegment seg = new MibelixSegment("DKKKS", bpd);
			
			SetzeNationaleKontoverbindung(seg, auftragsDaten);
			
			seg.SetValue(Elements.KontoNr,auftragsDaten.Konto.Nummer);
			seg.SetValue(Elements.KontoNrUnter,auftragsDaten.Konto.Unterkonto);
			
			return seg;
		}
		
		/// <summary>
		/// Kontoumsatz-Segment erzeugen
		/// </summary>
		/// <param name="auftragsDaten"></param>
		/// <returns></returns>
		public static MibelixSegment DKKKU(MibelixBPD bpd,  MibelixAuftrag auftragsDaten, string vonDatum, string bisDatum)
		{
			MibelixSegment seg = new MibelixSegment("DKKKU", bpd);
			
			SetzeNationaleKontoverbindung(seg, auftragsDaten);
			
			seg.SetValue(Elements.KontoNr,auftragsDaten.Konto.Nummer);
			seg.SetValue(Elements.KontoNrUnter,auftragsDaten.Konto.Unterkonto);
			
			if(!string.IsNullOrEmpty(vonDatum))
			{
				seg.SetValue(Elements.KontoUmsatzVon, vonDatum);
			}
			if(!string.IsNullOrEmpty(bisDatum))
			{
				seg.SetValue(Elements.KontoUmsatzBis, bisDatum);
			}
			
			return seg;
		}
		
		/// <summary>
		/// HKAUB-Segment zur Weitergabe von DTAUS-Datei erstellen
		/// </summary>
		/// <param name="auftragsDaten">MibelixAuftrag-Objekt</param>
		/// <param name="dtazv">DTAZV, Name von DTAUS-Datei</param>
		/// <returns></returns>
		public static MibelixSegment HKAUB(MibelixBPD bpd, MibelixAuftrag auftragsDaten, string dtazv)
		{
			MibelixSegment seg = new MibelixSegment("HKAUB", bpd);
			
			SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);
			
			//  Segmentversion ab 7 hat zusätzlich AuswertungsCode
			if(seg.Version > 7)
			{
				string code = bpd.GetValue("HIAUBS",Elements.Parameter, SubElements.UmschlagVerfahren);
				Log.Add("DTAZV-Handbuch: " + code);
				seg.SetValue(Elements.DateiFormat,code);
			}

			//Dateiname
			seg.SetBinaryValue(Elements.Datei, dtazv);
			
			return seg;
		}
		
		/// <summary>
		/// Creates HKBAZ Segment for getting balance      
		/// </summary>
		/// <param name="bpd">Bankparameter-Daten</param>
		/// <param name="auftragsDaten">IBAN + BIC</param>
		/// <returns></returns>
		public static MibelixSegment HKBAZ(MibelixBPD bpd, MibelixAuftrag auftragsDaten)
		{
			MibelixSegment seg;
			
			// Without loaded BPD, HKBAZ is used unchecked. With BPD, HKBAZ is preferred, DKBAZ is
			// the fallback, and null means neither is allowed, which callers must handle.
			if(bpd.IsLoaded)
			{
				if(bpd.GVs.IsAllowed("HKBAZ"))
				{
					seg = new MibelixSegment("HKBAZ", bpd);
				}
				else
				{
					if(bpd.GVs.IsAllowed("DKBAZ"))
					{
						seg = new  MibelixSegment("DKBAZ", bpd);
						seg.SetValue(Elements.AllePosten,"N");
					}
					else
					{
						return null;
					}
				}
			}
			else
			{
				seg = new MibelixSegment("HKBAZ", bpd);
			}
			
			SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);
			
			return seg;
		}
		
		/// <summary>
		/// Umsätze anfragen im CAMT-Format
		/// </summary>
		/// <param name="bpd">Bankparameter</param>
		/// <param name="auftragsDaten">IBAN und BIC</param>
		/// <returns></returns>
		public static MibelixSegment HKCAZ(MibelixBPD bpd, MibelixAuftrag auftragsDaten, string vonDatum, string bisDatum)
		{
			MibelixSegment seg = new MibelixSegment("HKCAZ", bpd);
			
			SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);

			string camt = bpd.GetValue("HICAZS",Elements.Parameter, SubElements.Container);
			if(string.IsNullOrEmpty(camt))
			{
				// Used when the bank states no camt format.
				camt = @"urn:iso:std:iso:20022:tech:xsd:camt.052.001.02";
			}
			seg.SetValue(Elements.CreditorScheme, SubElements.Format, camt);
			
			seg.SetValue(Elements.AllePosten, "N");
			
			if(! string.IsNullOrEmpty(vonDatum))
			{
				seg.SetValue(Elements.KontoUmsatzVon, vonDatum);
			}
            if(!string.IsNullOrEmpty(bisDatum))
			{
				seg.SetValue(Elements.KontoUmsatzBis, bisDatum);
			}
			
			return seg;
		}
			
		/// <summary>
		/// Einen SEPA-Sammelauftrag erzeugen
		/// </summary>
		/// <param name="bpd">Bankparameter</param>
		/// <param name="auftragsDaten">MibelixAuftrag-Objekt mit den transaktionen, Betrag und Absender</param>
		/// <param name="xml">XML-Daten</param>
		/// <returns></returns>
		public static MibelixSegment HKCCM(MibelixBPD bpd, MibelixAuftrag auftragsDaten, string xml, string painDesc)
		{
			MibelixSegment seg = new MibelixSegment("HKCCM", bpd);
			
			SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);
			
			//XML mit vorangestellter Datenlänge erstellen 
			string lenKey = "@" + xml.Length.ToString() + "@";
			string sdata = lenKey + xml;
			seg.SetValue(Elements.SCCCM,sdata);
			
			//XML-Version setzen
			seg.SetValue(Elements.SCXML, painDesc);
			
			return seg;
		}

		public static MibelixSegment Einzelauftrag(string kennung, MibelixBPD bpd, MibelixAuftrag auftragsDaten)
		{
			//Text des Segments
			MibelixSegment seg = new MibelixSegment(kennung, bpd);

			SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);
			
			//letzte unterstützte Pain-Version ermitteln
			string paindesc;
			// Direct debit kinds and HKBSE take the newest direct debit descriptor; all other
			// kinds take the highest one the bank allows for this identifier.
			if((kennung.StartsWith("HKD") || kennung=="HKBSE"))
			{
				// Für CamT-Abfrage wird letztes pain-desc. verwendet
				paindesc = bpd.PainDescriptor.GetNewestLast;
			}
			else
			{
				paindesc = bpd.PainDescriptor.GetMaxGut(kennung);
                
			}
			
			//SEPA Credit Transfer Message mit allen Transaktionen erstellen
			string sepaMsg = clsSepa.GeneriereSepaXmlEinzel(auftragsDaten, bpd, paindesc);
			string sepaXml = sepaMsg;
			
			//SCCCM-Daten setzen
			seg.SetBinaryValue(Elements.SCCCM, sepaXml);
			
			//Pain-Descriptor setzen, nur bei neueren Versionen notwendig, da nur dort optional
			seg.SetValue(Elements.SCXML,paindesc);

			//AuftragsID setzen

			if(kennung == "HKCSA" || kennung == "HKCSL" || kennung == "HKCDL" || kennung == "HKCDN" || kennung == "HKDDN" || kennung == "HKDDL" || kennung == "HKDSL" || kennung == "HKDSA")
			{
				Log.Add("AuftragsID: " + auftragsDaten.AuftragsId);
				seg.SetValue(Elements.AuftragsId, auftragsDaten.AuftragsId);
				
			}
			
			//Wenn Dauerauftrag
			if(kennung.StartsWith("HKCD") 
				|| kennung.StartsWith("HKDD") 
				|| kennung == "HKIPD" 
				)
			{
				FillDauerauftragDetails(seg, auftragsDaten);
			}
			return seg;
		}

		/// <summary>
		/// Bestand abrufen
		/// </summary>
		/// <param name="bpd">Bankparameter</param>
		/// <param name="auftragsDaten">MibelixAuftrag-Objekt mit den transaktionen, Betrag und Absender</param>
		/// <returns></returns>
		public static MibelixSegment HKCDB(MibelixBPD bpd, MibelixAuftrag auftragsDaten)
		{
			MibelixSegment seg = new MibelixSegment("HKCDB", bpd);
			
			SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);
			string paindesc = bpd.PainDescriptor.GetMaxGut("HKCDB");
		
			//Container.Descriptor schreiben
			seg.SetValue(Elements.Container, SubElements.Parameter, paindesc);
			
			return seg;
		}

		/// <summary>
		/// XML zu allen Aufträgen eines Kontos abrufen
		/// </summary>
		/// <param name="bpd">Bankparameter</param>
		/// <param name="auftragsDaten">MibelixAuftrag-Objekt mit den Transaktionen</param>
		/// <returns></returns>
		public static MibelixSegment HKCSB(MibelixBPD bpd, MibelixAuftrag auftragsDaten)
		{
			MibelixSegment seg = new MibelixSegment("HKCSB", bpd);
			
			SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);

			string paindesc = bpd.PainDescriptor.GetNewestGut;
			
			//Container.Descriptor schreiben
			seg.SetValue(Elements.Container, SubElements.Parameter, paindesc);
			
			return seg;
		}

		/// <summary>
		/// XML zu allen ausstehenden Aufträgen eines Kontos abrufen
		/// </summary>
		/// <param name="bpd">Bankparameter</param>
		/// <param name="auftragsDaten">MibelixAuftrag-Objekt mit den transaktionen, Betrag und Absender</param>
		/// <returns></returns>
		public static MibelixSegment HKDBS(MibelixBPD bpd, MibelixAuftrag auftragsDaten)
		{
			MibelixSegment seg = new MibelixSegment("HKDBS", bpd);
			
			SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);

			string paindesc = bpd.PainDescriptor.GetNewestLast;
		
			//Container.Descriptor schreiben
			seg.SetValue(Elements.Container, SubElements.Parameter, paindesc);
			
			return seg;
		}



		/// <summary>
		/// XML zu allen Aufträgen eines Kontos abrufen
		/// </summary>
		/// <param name="bpd">Bankparameter</param>
		/// <param name="auftragsDaten">MibelixAuftrag-Objekt mit den Transaktionen</param>
		/// <returns></returns>
		public static MibelixSegment HKDDB(MibelixBPD bpd, MibelixAuftrag auftragsDaten)
		{
			MibelixSegment seg = new MibelixSegment("HKDDB", bpd);
			
			SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);
			string paindesc = bpd.PainDescriptor.GetMaxLast("HKDDB");
			Log.Add("HKDDB: pain-Desc." + paindesc);
			//Container.Descriptor schreiben
			seg.SetValue(Elements.Container, SubElements.Parameter, paindesc);
			
			return seg;
		}
		
		
		/// <summary>
		/// SEPA-Lastschrift erzeugen
		/// </summary>
		/// <param name="bpd">Bankparameter, um Kontodaten des Absenders zu setzen</param>
		/// <param name="auftragsDaten">MibelixAuftrag</param>
		/// <returns></returns>
		public static MibelixSegment HKDSW(MibelixBPD bpd, MibelixAuftrag auftragsDaten)
		{
			MibelixSegment seg = new MibelixSegment("HKDSW", bpd);
			SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);
			//Ausführungsdatum und Einheit
			seg.SetValue(Elements.Ausfuhrungsdatum, SubElements.Datum, auftragsDaten.AusfDatum);
			seg.SetValue(Elements.Ausfuhrungsdatum, SubElements.Einheit, auftragsDaten.ZeitEinheit);
			
			//Betrag
			seg.SetValue(Elements.Betrag, SubElements.Wert, auftragsDaten.Betrag.Wert);
			seg.SetValue(Elements.Betrag, SubElements.Waehrung, auftragsDaten.Betrag.Waehrung);
			
			//Konto des Empfängers
			seg.SetValue(Elements.Konto, SubElements.IBAN, auftragsDaten.GegenKonto.IBAN);
			seg.SetValue(Elements.Konto, SubElements.BIC, auftragsDaten.GegenKonto.BIC);
			
			//Empfängername
			seg.SetValue(Elements.Name,auftragsDaten.Empfaenger);
			
			//EndToEndRef
			seg.SetValue(Elements.EndToEndRef,auftragsDaten.EndToEndID);
			
			//Verwendungszweck
			seg.SetValue(Elements.Verwendungszweck, auftragsDaten.Verwendungszweck);
			//AuftragsID
			seg.SetValue(Elements.AuftragsId, auftragsDaten.AuftragsId);
			//GläubigerID
			seg.SetValue(Elements.GlaeubigerId,auftragsDaten.GläubigerID);
			//Mandatsref
			seg.SetValue(Elements.MandatatsRef, auftragsDaten.Mandatsref);
			
			return seg;
		}
		
		/// <summary>
		/// Creates HKEKA Segment for getting Kontoauszug  
		/// </summary>
		/// <param name="bpd">Bankparameter-Daten</param>
		/// <param name="auftragsDaten">IBAN und BIC</param>
		/// <returns></returns>
		public static MibelixSegment HKEKA(MibelixBPD bpd, MibelixAuftrag auftragsDaten)
		{
			

			//Text des Segments
			MibelixSegment seg = new MibelixSegment("HKEKA", bpd);
			
			// Versions above 3 have no account number field, so without an IBAN the segment is
			// rebuilt with version 3 or the next lower one the bank offers.
			if(seg.Version > 3)
			{
				//Version 4 und 5 ohne Kontonr, verwende deshalb Version 3 falls IBAN nicht bekannt

				if(string.IsNullOrEmpty(auftragsDaten.Konto.IBAN))
				{
					// SegVersionFrom() gibt zurück, falls die angefragte Version nicht existiert, die niederere, sonst high.version
					var vers = bpd.SegVersionFrom("HKEKA", 3);
					Log.Add("HKEKA: Seg-Version, da IBAN fehlt: " + vers.ToString());
					// A result of 0 means no suitable lower version exists; the highest version is
					// used then.
					if(vers == 0) vers = bpd.SegVersion("HKEKA");
					seg = new MibelixSegment("HKEKA", vers);
				}
			}
			
			SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);
			
			//Format bestimmen, MT940-Format "1" oder MT940 Struktr "3". "3" hat Vorzug.  
			var formate = bpd.GetValue("HIEKAS", Elements.Parameter, SubElements.FormatKontoauszug);
			string format;
			// No format list in the BPD means format "3" is assumed; a list with neither "3" nor
			// "1" makes the method return null.
			if(string.IsNullOrEmpty(formate)) 
			{
				format="3";
			}
			else
			{
				// "3" hat Vorzug
				if(formate.Contains("3"))
				{
					format="3";
				}
				else
				{
					if(formate.Contains("1"))
					{
						format="1";
					}
					else
					{
						// fehlende Unterstützung für MT940-Konformen Kontoauszug
						Log.Add("Kein gültiges Kontoauszugsformat: "+ formate);
						return null;
					}
				}
			}
			
			//Datum bestimmen, falls NULL, dann den aktuellen Auszug
			string datum = auftragsDaten.AusfDatum;
			string nummer = auftragsDaten.AusfTag;

			//Format
			seg.SetValue(Elements.Format, format);
			
			if(!string.IsNullOrEmpty(datum))
			{
				seg.SetValue(Elements.Datum, datum);
			}
			//Nummer des KontoAuszugs
			if(!string.IsNullOrEmpty(nummer) && nummer.StringToInt() > 0)
			{
				Log.Add("HKEKA: Nummer = " + nummer);
				seg.SetValue(Elements.Nummer, nummer);
			}
			
			return seg;
		}
		
		/// <summary>
		/// Creates HKEKP Segment for getting Kontoauszug Preisobergrenze
		/// </summary>
		/// <param name="bpd">Bankparameter-Daten</param>
		/// <param name="auftragsDaten">IBAN und BIC</param>
		/// <returns></returns>
		public static MibelixSegment HKEKP(MibelixBPD bpd, MibelixAuftrag auftragsDaten)
		{
			//Text des Segments
			MibelixSegment seg = new MibelixSegment("HKEKP", bpd);

			SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);
			
			//Datum bestimmen, falls NULL, dann den aktuellen Auszug
			string datum = auftragsDaten.AusfDatum;
			string nummer = auftragsDaten.AusfTag;

			if(!string.IsNullOrEmpty(datum))
			{
				seg.SetValue(Elements.Datum, datum);
			}
			//Nummer des KontoAuszugs
			
			if(!string.IsNullOrEmpty(nummer) && nummer.StringToInt() > 0)
			{
				seg.SetValue(Elements.Nummer, nummer);
			}
			
			return seg;
		}
		
		
		
		/// <summary>
		/// Kontoabschluss-Info anfordern
		/// </summary>
		/// <param name="bpd">Bankparameter-Daten</param>
		/// <param name="auftragsDaten">MibelixAuftrag</param>
		/// <returns></returns>
		public static MibelixSegment HKKAU(MibelixBPD bpd, MibelixAuftrag auftragsDaten)
		{
			MibelixSegment seg = new MibelixSegment("HKKAU", bpd);
			
			SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);
			
			return seg;
		}
		
		/// <summary>
		/// Abruf des KontoAuszuges 
		/// </summary>
		/// <param name="bpd">Bankparameter, um Kontodaten des Absenders zu setzen</param>
		/// <param name="auftragsDaten">MibelixAuftrag</param>
		/// <returns></returns>
		public static MibelixSegment HKKAZ(MibelixBPD bpd, MibelixAuftrag auftragsDaten, string vonDatum, string bisDatum, MibelixZugang zugang)
		{
			MibelixSegment seg = new MibelixSegment("HKKAZ", bpd);

			//Longest possible version 

			if(seg.Version > 6)
			{
				//Version 7 ohne Kontonr, verwende deshalb Version 6
				
				if(string.IsNullOrEmpty(auftragsDaten.Konto.IBAN))
				{
					Log.Add("HKKAZ: Seg-Version 6, da IBAN fehlt");
					seg = new MibelixSegment("HKKAZ", 6);
				}
				else
				{
					if(!string.IsNullOrEmpty(auftragsDaten.Konto.Waehrung))
					{
						if(auftragsDaten.Konto.Waehrung != "EUR")
						{
							Log.Add("HKKAZ: Währung = " + auftragsDaten.Konto.Waehrung);
							// URL must not be null here, or ToLower throws.
							if(zugang.URL.ToLower().Contains("deutsche-bank"))
							{
								Log.Add("HKKAZ: Seg-Version 6, da Deutsche Bank Fremdwährungskonto");
								seg = new MibelixSegment("HKKAZ", 6);
							}
						}
					}
				}
			}
			
			SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);
			
			seg.SetValue(Elements.AllePosten, "N");
			
			if(! string.IsNullOrEmpty(vonDatum))
			{
				seg.SetValue(Elements.KontoUmsatzVon, vonDatum);
			}
			if(!string.IsNullOrEmpty(bisDatum))
			{
				seg.SetValue(Elements.KontoUmsatzBis, bisDatum);
			}
			
			return seg;
		}

		/// <summary>
		/// Kundenmeldung erzeugen
		/// </summary>
		/// <param name="bpd"></param>
		/// <param name="auftragsDaten"></param>
		/// <returns></returns>
		public static MibelixSegment HKKDM(MibelixBPD bpd, MibelixAuftrag auftragsDaten)
		{
			MibelixSegment seg = new MibelixSegment("HKKDM", bpd);
			
			SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);

			seg.SetValue(Elements.Betreff, auftragsDaten.Name);
			seg.SetValue(Elements.KeyIMText, auftragsDaten.Verwendungszweck);
			seg.SetValue(Elements.KeyIMEmpfaenger, auftragsDaten.Empfaenger);
			
			return seg;
		}
		
		/// <summary>
		/// Kontenstatus-Segment erzeugen
		/// </summary>
		/// <param name="auftragsDaten"></param>
		/// <returns></returns>
		public static MibelixSegment HKKKS(MibelixBPD bpd, MibelixAuftrag auftragsDaten)
		{
			MibelixSegment seg = new MibelixSegment("HKKKS", bpd);
			
			SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);
			
			seg.SetValue(Elements.KontoNr,auftragsDaten.Konto.Nummer);
			seg.SetValue(Elements.KontoNrUnter,auftragsDaten.Konto.Unterkonto);
			
			return seg;
		}
		
		/// <summary>
		/// Kontoumsatz-Segment erzeugen
		/// </summary>
		/// <param name="bpd">Bankparameter</param>
		/// <param name="auftragsDaten"></param>
		/// <returns></returns>
		public static MibelixSegment HKKKU(MibelixBPD bpd, MibelixAuftrag auftragsDaten, string vonDatum, string bisDatum)
		{
			MibelixSegment seg = new MibelixSegment("HKKKU", bpd);
			
			SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);
			
			seg.SetValue(Elements.KontoNr,auftragsDaten.Konto.Nummer);
			seg.SetValue(Elements.KontoNrUnter,auftragsDaten.Konto.Unterkonto);
			
			if(!string.IsNullOrEmpty(vonDatum))
			{
				seg.SetValue(Elements.KontoUmsatzVon, vonDatum);
			}
			if(!string.IsNullOrEmpty(bisDatum))
			{
				seg.SetValue(Elements.KontoUmsatzBis, bisDatum);
			}
			
			return seg;
		}
		
		/// <summary>
		/// Segment für vormerken eines Preisauskunftsauftrags erstellen
		/// </summary>
		/// <param name="bpd">Bankparameter-Daten</param>
		/// <param name="auftragsDaten">MibelixAuftrag</param>
		/// <returns></returns>
		public static MibelixSegment HKPPD(MibelixBPD bpd, MibelixAuftrag auftragsDaten)
		{
			MibelixSegment seg = new MibelixSegment("HKPPD", bpd);
			SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);
			
			//Empfängerkonto setzen
			seg.SetValue(Elements.BLZEmpf, auftragsDaten.GegenKonto.BLZ);
			seg.SetValue(Elements.KontoNrEmpf, auftragsDaten.GegenKonto.Nummer);
			
			//Betrag setzen
			seg.SetValue(Elements.PreisBetrag, SubElements.Wert, auftragsDaten.Betrag.Wert);
			seg.SetValue(Elements.PreisBetrag, SubElements.Waehrung, auftragsDaten.Betrag.Waehrung);		
			
			return seg;
		}
		/// <summary>
		/// KA3 anfordern
		/// </summary>
		/// <param name="auftragsDaten"></param>
		/// <returns></returns>
		public static MibelixSegment HKSAL(MibelixBPD bpd, MibelixAuftrag auftragsDaten, MibelixZugang zugang)
		{
			
			MibelixSegment seg = new MibelixSegment("HKSAL", bpd);

			//Segmente mit Version größer 6 verarbeiten das  HIVALSSegment, von Version 7 wird es nicht verstanden
			if(seg.Version > 6)
			{
				//Version 7 ohne Kontonr, verwende deshalb Version 6
				
				if(string.IsNullOrEmpty(auftragsDaten.Konto.IBAN))
				{
					var vers = bpd.SegVersionFrom("HKSAL", 6);
					Log.Add("HKSAL: Seg-Version, da IBAN fehlt: " + vers.ToString());
					if(vers == 0) vers = bpd.SegVersion("HKSAL");
					seg = new MibelixSegment("HKSAL", vers);
				}
				else
				{
					if(!string.IsNullOrEmpty(auftragsDaten.Konto.Waehrung))
					{
						if(auftragsDaten.Konto.Waehrung != "EUR")
						{
							Log.Add("HKSAL: Währung = " + auftragsDaten.Konto.Waehrung);
							if(zugang.URL.ToLower().Contains("deutsche-bank"))
							{
								Log.Add("HKSAL: Seg-Version 6, da Deutsche Bank Fremdwährungskonto");
								seg = new MibelixSegment("HKSAL", 6);
							}
						}
					}
				}
			}
			
			SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);
			
			seg.SetValue(Elements.AllePosten, "N");
			
			return seg;
		}
		
		/// <summary>
		/// Quittung eines Kreditinstitutes anfordern
		/// </summary>
		/// <returns>HKQTG</returns>
		public static MibelixSegment HKQTG(MibelixBPD bpd)
		{
			MibelixSegment seg = new MibelixSegment("HKQTG", bpd);
			
			return seg;
		}
		
		/// <summary>
		/// Segment für Umbuchung erstellen
		/// </summary>
		/// <param name="bpd">Bankparameter-Daten</param>
		/// <param name="auftragsDaten">MibelixAuftrag</param>
		/// <returns></returns>
		public static MibelixSegment HKUMB(MibelixBPD bpd, MibelixAuftrag auftragsDaten)
		{

			MibelixSegment seg = new MibelixSegment("HKUMB", bpd);
			
			SetzeNationaleKontoverbindung(seg, auftragsDaten);
			
			//Geht nur mit Deutscher Kontoverbindung
			seg.SetValue(Elements.Empfaenger, SubElements.Konto, auftragsDaten.GegenKonto.Nummer);
			seg.SetValue(Elements.Empfaenger, SubElements.KontoUnter, auftragsDaten.GegenKonto.Unterkonto);
			// The country code is fixed for a German account, so this transfer only works between
			// German accounts.
			seg.SetValue(Elements.Empfaenger, SubElements.LaenderKennz, "280");
			seg.SetValue(Elements.Empfaenger, SubElements.BLZ, auftragsDaten.GegenKonto.BLZ);
			
			seg.SetValue(Elements.EmpfaengerName, HbciText(auftragsDaten.Empfaenger));
			
			seg.SetValue(Elements.UmbuchungsBetrag, SubElements.Wert, HbciBetragWert(auftragsDaten.Betrag.Wert));
			seg.SetValue(Elements.UmbuchungsBetrag, SubElements.Waehrung, auftragsDaten.Betrag.Waehrung);
			
			//T940Schl muss größer 40 sein, sonst ist es ein SEPA-Codewort in den Umsatzbuchdaten
			if(auftragsDaten.TextSchl.StringToInt() < 40)
			{
				auftragsDaten.TextSchl = "51"; // Überweisungsauftrag
				
			}
			seg.SetValue(Elements.BuchungstextSchl, auftragsDaten.TextSchl);
			
			seg.SetValue(Elements.Verwendungszweck, HbciText(auftragsDaten.Verwendungszweck));
			
			return seg;
		}
		
		

		/// <summary>
		/// Wertpapiere übertragen
		/// </summary>
		/// <param name="bpd">Bankparameter, um Kontodaten des Absenders zu setzen</param>
		/// <param name="auftragsDaten">MibelixAuftrag</param>
		/// <returns></returns>
		public static MibelixSegment HKWPD(MibelixBPD bpd, MibelixAuftrag auftragsDaten)
		{
			MibelixSegment seg = new MibelixSegment("HKWPD", bpd);
			SetzeDepot(seg, auftragsDaten);
			
			
			return seg;
		}
		

		
		/// <summary>
		/// Wertpapiere übertragen ohne Limit
		/// </summary>
		/// <param name="bpd">Bankparameter, um Kontodaten des Absenders zu setzen</param>
		/// <param name="auftragsDaten">MibelixAuftrag</param>
		/// <returns></returns>
		public static MibelixSegment HKWPO(MibelixBPD bpd, MibelixAuftrag auftragsDaten)
		{
			MibelixSegment seg = new MibelixSegment("HKWPO", bpd);
			SetzeDepot(seg, auftragsDaten);
			
			seg.SetValue(Elements.KontoverbAddentauschExt, SubElements.Konto, auftragsDaten.GegenKonto.Nummer);
			seg.SetValue(Elements.KontoverbAddentauschExt, SubElements.BLZ, auftragsDaten.GegenKonto.BLZ);
			seg.SetValue(Elements.KontoverbAddentauschExt, SubElements.KontoUnter, auftragsDaten.GegenKonto.Unterkonto);
			seg.SetValue(Elements.VerwendungszweckWP, auftragsDaten.Verwendungszweck);
			
			return seg;
		}

		/// <summary>
		/// Einen SEPA-Sammelauftrag erzeugen
		/// </summary>
		/// <param name="kennung">Segmentkennung des Auftrags</param>
		/// <param name="auftr">MibelixHbciAuftrag Variable mit den transaktionen, Betrag und Absender</param>
		/// <returns></returns>
		public static MibelixSegment Sammelauftrag(string kennung, MibelixBPD bpd, MibelixHbciAuftrag auftr)
		{
			MibelixSegment seg = new  MibelixSegment(kennung , bpd);
			
			//Absenderkonto setzen
			SetzeAuftraggeberKonto(seg, bpd, auftr.AuftragsDaten);
			//Einzelbuchung
			if(bpd.GetValue("HICCMS", Elements.Parameter, SubElements.EinzelbuchungErlaubt) == "J")
			{
				if(auftr.SammelEinzelbuchung)
				{
					seg.SetValue(Elements.Einzelbuchung, "J");
				}
				else
				{
					seg.SetValue(Elements.Einzelbuchung, "N");
				}
			}
				
			//Betrag setzen
			seg.SetValue(Elements.SCKontrWert, SubElements.Wert, HbciBetragWert(auftr.AuftragsDaten.Betrag.Wert));
			seg.SetValue(Elements.SCKontrWert, SubElements.Waehrung, auftr.AuftragsDaten.Betrag.Waehrung);

			//unterstützte XML-Version setzen
			seg.SetValue(Elements.SCXML,auftr.PainDesc);
			Log.AddWithDate("Sammelauftrag PainDes = " + auftr.PainDesc);
			//XML Zeichenkette base 64 kodieren und base64-Length-Kennung davor schreiben 
			seg.SetBinaryValue(Elements.SCCCM, auftr.SepaXML);
						
			return seg;
		}

		/// <summary>
		/// Einzelauftrag Löschen für Terminauftrag und Sammeld erzeugen
		/// </summary>
		/// <param name="kennung">Segment-Kennung für KIdentifizierung</param>
		/// <param name="auftr">MibelixHbciAuftrag</param>
		/// <returns></returns>
		
		public static MibelixSegment SammelLoeschen(string kennung, MibelixBPD bpd, MibelixHbciAuftrag auftr)
		{
			MibelixSegment seg = new MibelixSegment(kennung, bpd);
			SetzeAuftraggeberKonto(seg, bpd, auftr.AuftragsDaten);
			
			//AuftragsID setzen
			seg.SetValue(Elements.AuftragsId, auftr.AuftragsDaten.AuftragsId);
			
			//ErstmalsAusf setzen
			seg.SetValue(Elements.ErstmalsFaellng, auftr.AuftragsDaten.ErstmalsAusf);
			
			//AusfDatum setzen
			seg.SetValue(Elements.Daelligk, auftr.AuftragsDaten.AusfDatum);
			
			//Turnus setzen
			seg.SetValue(Elements.Einreicher, auftr.AuftragsDaten.Turnus);
			
			// Betrag setzen
			seg.SetValue(Elements.Betrag2, SubElements.Wert, auftr.AuftragsDaten.Betrag.Wert);
			seg.SetValue(Elements.Betrag2, SubElements.Waehrung, auftr.AuftragsDaten.Betrag.Waehrung);
			
			return seg;
		}
		/// <summary>
		/// Bestand anzeigen.
		/// </summary>
		/// <param name="kennung">MibelixSegmentKennung, HKCMB, HKDMB oder HKBMB</param>
		/// <param name="bpd">BPD zum Abfragen der versionen</param>
		/// <param name="auftragsDaten">MibelixAuftrag</param>
		/// <returns></returns>
		public static MibelixSegment SammelBestand(string kennung, MibelixBPD bpd, MibelixAuftrag auftragsDaten)
		{
			MibelixSegment seg = new MibelixSegment(kennung, bpd);
			
			SetzeAuftraggeberKonto(seg, bpd, auftragsDaten);
			string paindesc = bpd.PainDescriptor.GetNewestGut;
			// Direct debit kinds (HKDMB, HKBMB) ask for the direct debit descriptor; all other
			// kinds use the credit transfer one.
			if(kennung.StartsWith("HKD") || kennung == "HKBMB")
			{
				paindesc = bpd.PainDescriptor.GetNewestLast;
			}
			
			//Container.Descriptor schreiben
			seg.SetValue(Elements.Container, SubElements.Parameter, paindesc);
			
			return seg;
		}
		
		// Private Funktionen, die den Segmenten auftragsDaten zuweisen
		/// <summary>
		/// Setzen des Absenderkontos
		/// </summary>
		///<param name="bpd">Bankparameter-Daten</param>
		///<param name="seg">Segment</param>
		///<param name="auftragsDaten">MibelixAuftrag</param>
		private static void SetzeAuftraggeberKonto(MibelixSegment seg, MibelixBPD bpd, MibelixAuftrag auftragsDaten)
		{
		
			// If the segment version has no IBAN field, only the national account (number, bank
			// code) can be sent.
			if(!seg.SyntaxElementExists(Elements.Kontoverbindung, SubElements.IBAN))
			{
				SetzeNationaleKontoverbindung(seg, auftragsDaten);
			}
			else
			{
				//Absenderkonto Strukturdaten: IBAN, BIC
				seg.SetValue(Elements.Kontoverbindung, SubElements.IBAN, auftragsDaten.Konto.IBAN.Trim());
				seg.SetValue(Elements.Kontoverbindung, SubElements.BIC, auftragsDaten.Konto.BIC.Trim());
				
				//IBAN kann nicht verwendet werden ?
				if(! string.IsNullOrEmpty(bpd.NationaleKontoVerbindungErlaubt))
				{
					if(bpd.NationaleKontoVerbindungErlaubt =="J")
					{
						SetzeNationaleKontoverbindung(seg, auftragsDaten);
					}
					else
					{
						// Without an IBAN the national account is set as the fallback, even when
						// the bank does not allow it.
						if(string.IsNullOrEmpty(auftragsDaten.Konto.IBAN))
						{
							Log.Add("SetzeAutraggeberKonto: IBAN leer");
							SetzeNationaleKontoverbindung(seg, auftragsDaten);
						}
					}
				}
				else
				{
					SetzeNationaleKontoverbindung(seg, auftragsDaten);
				}
			}
			
		}
		
		/// <summary>
		/// Setzen des Absenderkontos mit natioinaler Kontodaten, falls IBAN nicht verwendet werden kann
		/// </summary>
		/// <param name="seg">Segment</param>
		/// <param name="auftragsDaten">MibelixAuftrag</param>
		private static void SetzeNationaleKontoverbindung(MibelixSegment seg, MibelixAuftrag auftragsDaten)
		{
			//Absenderkonto Strukturdaten: KontoNummer, BLZ
			seg.SetValue(Elements.Kontoverbindung, SubElements.Konto, auftragsDaten.Konto.Nummer.Trim());
			seg.SetValue(Elements.Kontoverbindung, SubElements.BLZ, auftragsDaten.Konto.BLZ.Trim());
			seg.SetValue(Elements.Kontoverbindung, SubElements.LaenderKennz, "280");
			
			//Unterkontonummer falls angegeben
			if(!string.IsNullOrEmpty(auftragsDaten.Konto.Unterkonto))
			{
				seg.SetValue(Elements.Kontoverbindung, SubElements.KontoUnter, auftragsDaten.Konto.Unterkonto.Trim());
			}
		}
		
		/// <summary>
		/// Setzen des Absenderdepots
		/// </summary>
		/// <param name="seg">Segment</param>
		/// <param name="auftragsDaten">MibelixAuftrag</param>
		private static void SetzeDepot(MibelixSegment seg, MibelixAuftrag auftragsDaten)
		{
			//Depotnummer, BLZ
			seg.SetValue(Elements.Depot, SubElements.DepotNr, auftragsDaten.Konto.Nummer);
			seg.SetValue(Elements.Depot, SubElements.BLZ, auftragsDaten.Konto.BLZ);
			seg.SetValue(Elements.Depot, SubElements.LaenderKennz, "280");
			
			//Unterdepotkonto falls angegeben
			if(!string.IsNullOrEmpty(auftragsDaten.Konto.Unterkonto))
			{
				seg.SetValue(Elements.Depot, SubElements.KontoUnter, auftragsDaten.Konto.Unterkonto);
			}
		}
		
		/// <summary>
		/// Euro-Betrag in der Form ## ,##, ohne Punktuierung
		/// </summary>
		/// <param name="betrag">Betrag als string gewandelt auf zwei Nachkommastellen</param>
		/// <returns></returns>
		private static string HbciBetragWert(string betrag)
		{
			
			
			//Keine Punktuierung, ein führende und mehr als zwei folgende Nullen weglassen.
			if(betrag.Contains(","))
			{
				// Example: "1.234,50" becomes "1234,5" and "0,50" becomes ",5", which then gets
				// its leading zero back as "0,5". The trim also strips trailing zeros before the
				// comma, so "100" with no comma is returned unchanged but "100,00" turns into "1".
				var hbcibetg = betrag.Replace(".","").Trim(new Char[] {'0'});
				if(hbcibetg.StartsWith(","))
				{
					// A leading comma alone is not a valid amount, so one zero is put in front
					// again.
					hbcibetg = "0" + hbcibetg;
				}
				return hbcibetg;
			}
			else
				return  betrag;
		}
		
		/// <summary>
		/// Text konvertieren. Umwandlung in Großbuchstaben, Umlaute und Sonderzeichen werden ersetzt
		/// </summary>
		/// <param name="sIn">Eingangs-Text</param>
		/// <returns></returns>
		private static string HbciText(string sIn)
		{
			List<char> chs = new List<char>();
			string sGross = sIn.ToUpper();
			
			foreach (char ch in sGross)
			{
				switch(ch)
				{
					// These punctuation marks and the space pass through unchanged; all other
					// characters not listed and outside 0-9 and A-Z are dropped silently.
					case ' ': case '$': case '%': case '&': case '*': case ',': case '-': case '.': case '/' :
						chs.Add(ch);
						continue;
					// Umlauts are mapped to bracket characters so they survive the restricted
					// character set; the input is upper-cased first, so only the capital forms
					// need a case. 'ß' has no capital form under ToUpper and is matched as is.
					case 'Ä':
						chs.Add('[');
						continue;
					case 'Ö':
						chs.Add('\\');
						continue;
					case 'Ü':
						chs.Add(']');
						continue;
					case 'ß':
						chs.Add('~');
						continue;
				}
				if((ch>='0' && ch <= '9') || ch >= 'A' && ch <= 'Z')
				{
					chs.Add(ch);
				}
			}
			string s = new string(chs.ToArray());
			
			return s;

		}
		
		/// <summary>
		/// Details des Dauerauftrags setzen
		/// </summary>
		/// <param name="seg">Dauerauftrags-Segment HKCDN</param>
		/// <param name="auftr">MibelixAuftrag-Daten</param>
		private static void FillDauerauftragDetails(MibelixSegment seg, MibelixAuftrag auftr)
		{
			seg.SetValue(Elements.Dauerzeitentgelt, SubElements.Erstausfuehrung,auftr.ErstmalsAusf);
			seg.SetValue(Elements.Dauerzeitentgelt, SubElements.Timeunit ,auftr.ZeitEinheit);
			seg.SetValue(Elements.Dauerzeitentgelt, SubElements.Turnus, auftr.Turnus);
			seg.SetValue(Elements.Dauerzeitentgelt, SubElements.Tage ,auftr.AusfTag);
			seg.SetValue(Elements.Dauerzeitentgelt, SubElements.Letztmalig, auftr.LetztmalsAusf);
			if(seg.Kennung == "HKIPD")
			{
				// Only HKIPD gets this fixed time value.
				seg.SetValue(Elements.Dauerzeitentgelt, SubElements.AblaufAusfuehrung, "080000"); //Eintreffzeit des Auftrags am IP
			}
		}
		
		//Daten setzen
		public static void AddIPStatusAbfrage(MibelixDialogBase dlg, MibelixHbciAuftrag auftrIP, bool sammler)
		{
			// Errors are logged and shown to the user; no status query is queued then.
			try
			{
				string kennung;
				if(sammler) 
				{
					kennung = "HKISS";
				}
				else
				{
					kennung= "HKIPS";
				}

				
				
				Log.Add("AddIPStatusAbfrage: Start");
				// When the bank does not allow the query, nothing is added and the counter stays
				// unchanged.
				if(dlg.Bpd.GVs.IsAllowed(kennung))
				{
					Log.Add("AddIPStatus: " + kennung + " allowed.");
					MibelixNachricht nachricht;
					if(dlg.Zugang.IsPinTan)
					{
						nachricht = new MibelixNachrichtPinTan(dlg.Zugang, dlg.SendData ,dlg.Bpd);
					}
					else
					{
						nachricht = new MibelixNachrichtDatei(dlg.Zugang, dlg.SendData ,dlg.Bpd);
					}
					MibelixSegment seg = new MibelixSegment(kennung,  dlg.Bpd);
					MibelixAuftrag ebaDat = auftrIP.AuftragsDaten;
					MibelixKonto kto = ebaDat.Konto;
					SetzeAuftraggeberKonto(seg, dlg.Bpd, ebaDat);
					seg.SetValue(Elements.SCXML, dlg.Bpd.PainDescriptor.GetMaxGut(seg.Kennung));
					
					seg.SetValue(Elements.AuftragsId, ebaDat.AuftragsId);
					
					if(sammler)
					{
						// For a bulk query this overwrites the descriptor set above with the
						// container value from HIISSS.
						seg.SetValue(Elements.SCXML,dlg.Bpd.GetValue("HIISSS", Elements.Parameter, SubElements.Container));
					}
					
					nachricht.Segmente.Add(seg);
					//Wenn PIN/TAN dann HKTAN hinzufügen falls notwendig
					if(dlg.Zugang.IsPinTan && dlg.Bpd.TANIsNeeded(kennung))
					{
						MibelixSegment tanseg = clsTAN.MakeHKTAN4(dlg.Bpd, kennung, dlg.AktivesTANVerfahren, dlg.Zugang);
						// A missing HKTAN is only logged; the query is still queued without it.
						if(tanseg == null) 
						{
							Log.Add("HKTAN-Segment = null !!");
						}
						else
						{
							Log.Add(" AddIPS: TAN-Verfahren = >" + dlg.Zugang.TANVerfahren + "<" );
							Log.Add(" AddIPS: TAN-VerfahrenCount = " + dlg.Bpd.TANVerfahren.Count.ToString());
							nachricht.Segmente.Add(tanseg);
						}
					}
					
					//neuen Auftrag vorbereiten
					MibelixHbciAuftrag auftragStatus = new MibelixHbciAuftrag();
					auftragStatus.AuftragsNachricht = nachricht;
					auftragStatus.AuftragsSegment = seg;
					auftragStatus.Text = HbciSegmente.GetSegmentText(seg.Kennung);
					auftragStatus.Kennung = seg.Kennung;
					// The negated ID marks the status query as an automatic follow-up of the order
					// with the same positive ID.
					auftragStatus.AuftragsID = - auftrIP.AuftragsID;
					auftragStatus.Typ= MibelixAuftragsTyp.IPStatus;
					auftragStatus.ipAuftrag = auftrIP;
					// Inserted right after the order being sent now, so the status query goes out
					// as the next message of the dialog.
					dlg.Auftraege.Insert(dlg.SendData.AuftragsNr + 1, auftragStatus);
					dlg. AnzahlAutoAuftraege++;

				}
				
			}
			catch(Exception excpt)
			{
				Log.Add(excpt.ToString());
				MessageBox.Show(excpt.ToString(), "AddIPStatus");
			}
		}
		public static void SendNextIPStatusAbfrage(MibelixDialogBase dlg, MibelixHbciAuftrag auftr)
		{
			try
			{
				Log.Add("SendNextIPStatus: Start");
				
				Log.Add("SendNextIPStatus: Typ = " + auftr.Typ.ToString() +  " / " + auftr.Status.ToString());
				// The stored segment is reused; only a new message with a fresh HKTAN is built
				// around it.
				auftr.Status = MibelixHbciStatus.Sent;
				

				MibelixNachricht nachricht;
				if(dlg.Zugang.IsPinTan)
				{
					nachricht = new MibelixNachrichtPinTan(dlg.Zugang, dlg.SendData ,dlg.Bpd);
				}
				else
				{
					nachricht = new MibelixNachrichtDatei(dlg.Zugang, dlg.SendData ,dlg.Bpd);
				}
				nachricht.Segmente.Add(auftr.AuftragsSegment);
				//Wenn PIN/TAN dann HKTAN hinzufügen falls notwendig
				if(dlg.Zugang.IsPinTan && dlg.Bpd.TANIsNeeded(auftr.AuftragsSegment.Kennung))
				{
					Log.Add("SendNextIPStatus: HKTAN hinzufügen");
					MibelixSegment seg = clsTAN.MakeHKTAN4(dlg.Bpd, auftr.AuftragsSegment.Kennung, dlg.AktivesTANVerfahren, dlg.Zugang);
					nachricht.Segmente.Add(seg);
				}
				auftr.AuftragsNachricht = nachricht;
				
			}
			catch(Exception excpt)
			{
				Log.Add(excpt.ToString());
				MessageBox.Show(excpt.ToString(), "SendNextIPStatus");
			}
		}
    }
}
