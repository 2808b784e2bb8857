/*
 * Shared static state and lookup helpers for the registration and purchase flow. Mode,
 * KaufKontoID, ManuellerKauf and HKCCS_Bestand_ID are read by clsOnline and Database. They choose
 * the online steps, the paying account and the marker on the purchase order row. FunctionText maps
 * each feature value to a German display text and to the mibelixCommState level it returns through
 * abVer. The two version properties report this assembly's product version and the stored BanCo
 * version setting.
 */
using System;
using System.Diagnostics;
using Mibelix.Banco;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Comm
{
    internal static class Global
    {
        /// <summary>
        /// Read by clsOnline.StartOnline: Lizenzen goes straight to the transfer, Upgrade sends
        /// CheckUser, and any other mode sends SendUserData.
        /// </summary>
        public static WizMode Mode;
        public static int     SendCount = 0;
        /// <summary>
        /// DoZahlung looks the account up by this ID and also writes it as KontoID on the purchase
        /// order; if no account has this ID, DoZahlung reports the ID and stops.
        /// </summary>
        public static int     KaufKontoID = 0;                                        // KontoID für die Bezahlung der Freischaltung
        /// <summary>
        /// When set, StartOnline sends Pay and then CheckUser after a successful first send,
        /// instead of offering the transfer through DoZahlung.
        /// </summary>
        public static bool ManuellerKauf
        {    // Nicht Bezahlung sondern Weiter gewählt
            get;
            set;
        } = false;
        internal static DateTime BetaAblaufDatum = new DateTime(2025, 5, 1);
        /// <summary>
        /// BestandID written on the purchase order by clsOnline.ZahlungAuftragErstellen and used by
        /// Database.CheckFreischaltAuftrag to find that order again, so both sides must read this
        /// same value.
        /// </summary>
        internal static int HKCCS_Bestand_ID = -99;
        public static bool Finished = false;

        /// <summary>
        /// Returns the largest ID in the given table of the given connection as computed by
        /// RecordSet.GetMax; clsOnline.FindLastID makes the same call and adds 1 for the next ID.
        /// </summary>
        public static int   FindLastIDByDB(Db.Connection db, string sTable)
        {
            Db.RecordSet rs = new Db.RecordSet();
            return rs.GetMax("ID", sTable, db);
        }

        /// <summary>
        /// Every case assigns both the text and abVer, and so does the default, which satisfies the
        /// C# rule that an out parameter is set on every path.
        /// </summary>
        public static string FunctionText(BralaLia.mibelixFunctions Funct,
                                          out mibelixCommState abVer)
        {
            // This empty start value is always replaced by one of the cases or by the default.
            string sText = "";

            switch (Funct)
            {
                // Each case returns RegSpezial, RegProfi or RegBusiness as its level, with Ebics
                // below as the one exception.
                case BralaLia.mibelixFunctions.Archivierung:
                    abVer = mibelixCommState.RegProfi;
                    sText = "Archivierung";
                    break;
                case BralaLia.mibelixFunctions.Auslandszahlungen:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Auslandszahlungen";
                    break;
                case BralaLia.mibelixFunctions.Auswertung:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Auswertung";
                    break;
                case BralaLia.mibelixFunctions.BaufiRechner:
                    abVer = mibelixCommState.RegProfi;
                    sText = "Baufi-Rechner";
                    break;
                case BralaLia.mibelixFunctions.BudgetPlanung:
                    abVer = mibelixCommState.RegProfi;
                    sText = "Budget-Planung";
                    break;
                case BralaLia.mibelixFunctions.DepotKaufRechner:
                    abVer = mibelixCommState.RegProfi;
                    sText = "Depot-Verwaltung (Kauf/Verkauf/Chart)";
                    break;
                case BralaLia.mibelixFunctions.Depotbestand:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Depotbestand abrufen und anzeigen";
                    break;
                // The only case whose level is EbicsModul instead of one of the Reg levels.
                case BralaLia.mibelixFunctions.Ebics:
                    abVer = mibelixCommState.EbicsModul;
                    sText = "EBICS-Zugänge einrichten und nutzen";
                    break;
                case BralaLia.mibelixFunctions.EPay:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "E.Pay (Zahlungen automatisch aus der Zwischenablage übernehmen)";
                    break;
                case BralaLia.mibelixFunctions.ExportAuswertung:
                    abVer = mibelixCommState.RegProfi;
                    sText = "Export von Auswertungen im CSV-Format";
                    break;
                case BralaLia.mibelixFunctions.ExportADO:
                    abVer = mibelixCommState.RegBusiness;
                    sText = "ADO-Export";
                    break;
                case BralaLia.mibelixFunctions.ExportAdvanced:
                    abVer = mibelixCommState.RegProfi;
                    sText = "erweiterter Export / Import";
                    break;
                case BralaLia.mibelixFunctions.ExportQIFOFXFormat:
                    abVer = mibelixCommState.RegProfi;
                    sText = "Export im QIF- oder OFX-Format";
                    break;
                // Same text as ExportAdvanced but a different level (RegSpezial here, RegProfi
                // there), so the text alone does not tell the two features apart.
                case BralaLia.mibelixFunctions.ExportUmsaetze:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "erweiterter Export / Import";
                    break;
                case BralaLia.mibelixFunctions.ExportTANListe:
                    abVer = mibelixCommState.RegProfi;
                    sText = "TAN-Liste importieren/exportieren";
                    break;
                case BralaLia.mibelixFunctions.ExtraFarben:
                    abVer = mibelixCommState.RegProfi;
                    sText = "Eigene Farben für Umsatz-Markierung";
                    break;
                case BralaLia.mibelixFunctions.FestgeldVergleich:
                    abVer = mibelixCommState.RegProfi;
                    sText = "Festgeld-Vergleich";
                    break;
                case BralaLia.mibelixFunctions.FreistellVerwaltung:
                    abVer = mibelixCommState.RegProfi;
                    sText = "Freistellaufträge verwalten";
                    break;
                case BralaLia.mibelixFunctions.Glaeubiger:
                    abVer = mibelixCommState.RegBusiness;
                    sText = "Mehrere Gläubiger-IDs verwalten";
                    break;
                case BralaLia.mibelixFunctions.GPZImport:
                    abVer = mibelixCommState.RegBusiness;
                    sText = "Geplante Zahlungen importieren";
                    break;
                case BralaLia.mibelixFunctions.Kategorien:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Kategorien bearbeiten";
                    break;
                case BralaLia.mibelixFunctions.Kontenverwaltung:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Mehr als 3 Konten verwalten bzw. einrichten";
                    break;
                case BralaLia.mibelixFunctions.Kontengruppierung:
                    abVer = mibelixCommState.RegBusiness;
                    sText = "Konten auf der Übersichtsseite gruppieren können";
                    break;
                case BralaLia.mibelixFunctions.Konten:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Konten";
                    break;
                case BralaLia.mibelixFunctions.KontenOffline:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Offline-Konten anlegen und verwalten";
                    break;
                case BralaLia.mibelixFunctions.KontenPayPal:
                    abVer = mibelixCommState.RegProfi;
                    sText = "PayPal-Konten anlegen und abrufen";
                    break;
                case BralaLia.mibelixFunctions.KontoauszugAbrufen:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Elektronische Kontoauszüge";
                    break;
                case BralaLia.mibelixFunctions.KontoAlias:
                    abVer = mibelixCommState.RegProfi;
                    sText = "Mehrere wechselnde Sicherheitsmedien pro Konto";
                    break;
                case BralaLia.mibelixFunctions.Kostenstellen:
                    abVer = mibelixCommState.RegBusiness;
                    sText = "Kostenstellen";
                    break;
                case BralaLia.mibelixFunctions.KundenmeldungAnBank:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Kundenmeldung an Ihr Institut";
                    break;
                case BralaLia.mibelixFunctions.Lastschrift:
                    abVer = mibelixCommState.RegProfi;
                    sText = "Lastschriften";
                    break;
                case BralaLia.mibelixFunctions.LastschriftTermin:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Termin-Lastschriften";
                    break;
                case BralaLia.mibelixFunctions.Layout:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Layout anpassen";
                    break;
                case BralaLia.mibelixFunctions.LBS:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "LBS-Bausparkonten abrufen";
                    break;
                case BralaLia.mibelixFunctions.LuecksUeberbuch:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Daueraufträge und Terminüberweisungen";
                    break;
                case BralaLia.mibelixFunctions.PicIt:
                    abVer = mibelixCommState.RegProfi;
                    sText = "PicIt - Android-App für Fotoerkennung von Zahlungen";
                    break;
                case BralaLia.mibelixFunctions.PotenLast:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Erwartete Lastschriften";
                    break;
                case BralaLia.mibelixFunctions.PZAbgleich:
                    abVer = mibelixCommState.RegBusiness;
                    sText = "Abgleich/Erinnerung geplante Zahlungs-Eingänge";
                    break;
                case BralaLia.mibelixFunctions.PZUebersicht:
                    abVer = mibelixCommState.RegProfi;
                    sText = "Geplante Zahlungen";
                    break;
                case BralaLia.mibelixFunctions.Rechnungen:
                    abVer = mibelixCommState.RegBusiness;
                    sText = "Rechnungen erfassen";
                    break;
                case BralaLia.mibelixFunctions.RechteVerwaltung:
                    abVer = mibelixCommState.RegBusiness;
                    sText = "Rechte-Verwaltung";
                    break;
                case BralaLia.mibelixFunctions.Regeln:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Neue Regeln anlegen oder Regeln bearbeiten";
                    break;
                case BralaLia.mibelixFunctions.Sammelauftraege:
                    abVer = mibelixCommState.RegProfi;
                    sText = "Sammelaufträge anlegen und verwalten";
                    break;
                // Collective real-time transfers return RegBusiness, while the single real-time
                // transfer (EZU, further down) returns RegSpezial.
                case BralaLia.mibelixFunctions.SammelAuftraegeEZU:
                    abVer = mibelixCommState.RegBusiness;
                    sText = "Echtzeit-Sammelüberweisungen";
                    break;
                case BralaLia.mibelixFunctions.SammelRuecklast:
                    abVer = mibelixCommState.RegBusiness;
                    sText = "Rücklastschriften bei Sammellastschriften verwalten";
                    break;
                case BralaLia.mibelixFunctions.SammelSuche:
                    abVer = mibelixCommState.RegBusiness;
                    sText = "Sammelaufträge suchen";
                    break;
                case BralaLia.mibelixFunctions.SQLServer:
                    abVer = mibelixCommState.RegBusiness;
                    sText = "Nutzung einer SQL-Server-Datenbank";
                    break;
                case BralaLia.mibelixFunctions.Screenscraping:
                    abVer = mibelixCommState.RegProfi;
                    sText = "Konten über Screenscraping abrufen";
                    break;
                case BralaLia.mibelixFunctions.ScScDKB:
                    abVer = mibelixCommState.RegProfi;
                    sText = "DKB-Kreditkartenkonto abrufen";
                    break;
                case BralaLia.mibelixFunctions.Suchfunktion:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Suchfunktion über gesamte Datenbank";
                    break;
                case BralaLia.mibelixFunctions.TagesgeldOptimierer:
                    abVer = mibelixCommState.RegProfi;
                    sText = "Tagesgeld-Optimierer";
                    break;
                case BralaLia.mibelixFunctions.Terminauftraege:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Manuelle Terminaufträge";
                    break;
                case BralaLia.mibelixFunctions.Textbausteine:
                    abVer = mibelixCommState.RegProfi;
                    sText = "Textbausteine im Verwendungszweck";
                    break;
                case BralaLia.mibelixFunctions.UmsatzDateiverknuepfung:
                    abVer = mibelixCommState.RegProfi;
                    sText = "Datei mit Umsatz verknüpfen (zuordnen) können";
                    break;
                case BralaLia.mibelixFunctions.UmsatzEditieren:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Splitten und Editieren von Umsätzen";
                    break;
                case BralaLia.mibelixFunctions.UmsatzDruckUmgekehrterReihenfolge:
                	abVer = mibelixCommState.RegSpezial;
                	sText = "Umsatz-Druck in umgekehrter Reihenfolge";
                	break;
                case BralaLia.mibelixFunctions.UmsatzVorschau:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Umsatz-Vorschau";
                    break;
                case BralaLia.mibelixFunctions.USB_Version:
                    abVer = mibelixCommState.RegProfi;
                    sText = "USB-Version";
                    break;
                case BralaLia.mibelixFunctions.Users:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Mehr als einen Benutzer anlegen können";
                    break;
                case BralaLia.mibelixFunctions.Vertraege:
                    abVer = mibelixCommState.RegProfi;
                    sText = "Verträge";
                    break;
                case BralaLia.mibelixFunctions.VerwaltungWiederkehrend:
                    abVer = mibelixCommState.RegBusiness;
                    sText = "Verwaltung wiederkehrender Zahlungen";
                    break;
                case BralaLia.mibelixFunctions.VWFreigabe:
                    abVer = mibelixCommState.RegBusiness;
                    sText = "Freigabe von Zahlungsverkehrs-Dateien";
                    break;
                case BralaLia.mibelixFunctions.EZU:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Echtzeit-Überweisung";
                    break;
                case BralaLia.mibelixFunctions.OfflineBuchungSplitten:
                    abVer = mibelixCommState.RegProfi;
                    sText = "Offline-Buchung direkt bei Eingabe splitten";
                    break;
                case BralaLia.mibelixFunctions.Platzhalter:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Platzhalter im Verwendungszweck";
                    break;
                // Reading payments from a QR code returns RegProfi, while showing a payment as QR
                // code in the next case returns RegSpezial.
                case BralaLia.mibelixFunctions.QRCode_lesen:
                    abVer = mibelixCommState.RegProfi;
                    sText = "Zahlungen aus QR-Code einlesen";
                    break;
                case BralaLia.mibelixFunctions.QRCode_anzeigen:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Zahlung als QR-Code anzeigen";
                    break;
                case BralaLia.mibelixFunctions.RechnungZahlungErstellen:
                    abVer = mibelixCommState.RegBusiness;
                    sText = "Einzelne Rechnungen eingeben und addieren";
                    break;
                case BralaLia.mibelixFunctions.SkontoInVWZ:
                    abVer = mibelixCommState.RegProfi;
                    sText = "Bei Skonto-Abzug Text im Verwendungszweck eintragen";
                    break;
                case BralaLia.mibelixFunctions.VorlagenGroesserLimit:
                    abVer = mibelixCommState.RegSpezial;
                    sText = "Beliebig viele Zahlungsvorlagen pro Empfänger";
                    break;
                case BralaLia.mibelixFunctions.ZUGFeRD_Auswerten:
                    abVer = mibelixCommState.RegBusiness;
                    sText = "Zahlung aus pdf-Datei im ZUGFeRD-Format einlesen";
                    break;
                // Reached for any feature value without its own case; the caller then gets the
                // placeholder text together with RegBusiness.
                default:
                    sText = "---- Funktion nicht definiert ---";
                    abVer = mibelixCommState.RegBusiness;
                    break;
            }
            return sText;
        }

        /// <summary>
        /// Reads ProductVersion from the file version resource of the assembly containing this code
        /// (not the host program), loading it from disk on every access.
        /// </summary>
        public static string CommDllVersion
        {
            get
            {
                System.Reflection.Assembly oAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                FileVersionInfo oVersionInfo = FileVersionInfo.GetVersionInfo(oAssembly.Location);
                return oVersionInfo.ProductVersion;
            }
        }

        /// <summary>
        /// Read from the settings under alfsBancoVersion on every access, nothing is cached.
        /// </summary>
        public static string BanCoVersion
        {
            get
            {
                return BralaLia.GetSetting(BralaLia.mibelixSettings.alfsBancoVersion);
            }
        }
    }
}
