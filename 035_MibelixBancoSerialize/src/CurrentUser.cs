/*
 * Holds one user's stored program state as plain data classes: on/off switches, typed settings
 * with built-in defaults, window placement records, dock page lookups, currency rate entries and a
 * stored version number. CurrentUser is the root object; it owns the version, grid, option, dock
 * page, export and window collections, and offers lookups that search those lists by string key.
 * Defaults live in field initializers and backing fields, so a newly constructed object already
 * carries them before anything is assigned. MibelixUpdate reads CurrentUser.Version.Nummer and
 * runs the upgrade step for that number, receiving the all-users, current-user and color objects
 * by reference. eSerializeModus lists the choices current user, all users and both, with file as a
 * second name for the first.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.Generic;

namespace Mibelix.Banco.Serialize
{
    /// <summary>
    /// Every switch is a bool property. Auto-properties start false. The properties built on an
    /// explicit backing field start with that field's initializer, and all but one of those
    /// initializers are true, so a fresh Flags object already has those switches on. Changing such
    /// a default means editing the backing field's initializer, not the property.
    /// </summary>
    public class Flags
    {
        public bool DruckBeleg { get; set; }
        public bool DruckSdoUmsDetails { get; set; }
        public bool OffAuftrFragen { get; set; }
        public bool SendIfOnline { get; set; }
        public bool UmsNeuShow { get; set; }
        public bool UmsNeuRead { get; set; }
        public bool UmsNeuIfExist { get; set; }
        public bool ShowAuftragNeu { get; set; }
        public bool AuszgKundenInfos { get; set; }
        public bool SaldoAbrufDatum { get; set; }
        public bool DruckBetrFarbig { get; set; }
        public bool DruckUmsKatFull { get; set; }
        public bool CheckCardInserted { get; set; }
        public bool AuszugInDB { get; set; }
        public bool BelegSammelDetails { get; set; }
        public bool DruckBelegLast { get; set; }
        public bool AuszgAbrufEKP { get; set; }
        public bool AuswShowNulls { get; set; }
        public bool AuswVwzDetails { get; set; }
        public bool AuswBuchDetailNotiz { get; set; }
        public bool AuswBuchDetailSaldo { get; set; }
        public bool AuswParentKat { get; set; }
        public bool AuswSitzungSave { get; set; }
        public bool AuswHidePcntCol { get; set; }
        public bool AuswHideSummeCol { get; set; }
        public bool AuswInaktivKonto { get; set; }
        public bool AuswShowOptionsTop { get; set; }
        public bool UmsShowOffen { get; set; }
        public bool UmsNeueOben { get; set; }
        public bool UmsMehrzeilig { get; set; }
        /// <summary>
        /// Initialized to true, so UmsAutoResize reads true until something assigns false.
        /// </summary>
        private bool _UmsAutoResize = true;
        public bool UmsAutoResize { get { return _UmsAutoResize; } set { _UmsAutoResize = value; } }
        public bool UmsReadManual { get; set; }
        public bool UmsReadColor { get; set; }
        public bool UmsDoFilter { get; set; }
        public bool UmsShowMT942 { get; set; }
        public bool UmsCheckLas { get; set; }
        public bool UmsShowVorIfExist { get; set; }
        private bool _UmsShowDetailsInGrid = true;
        public bool UmsShowDetailsInGrid { get { return _UmsShowDetailsInGrid; } set { _UmsShowDetailsInGrid = value; } }
        public bool UmsShowDetailsPopup { get; set; }
        public bool UmsShowDetailsExtended { get; set; }
        public bool UmsVwzJoin { get; set; }
        public bool UmsZahlVWZHinzu { get; set; }
        public bool UmsZahlBetragAb { get; set; }
        public bool UmsDruckSaldo { get; set; }
        public bool UmsTooltip { get; set; }
        public bool UmsVwzKurz { get; set; }
        public bool UmsNameKurz { get; set; }
        public bool UmsBelegRelativ { get; set; }
        public bool UmsPayPalShowAll { get; set; }
        public bool PayPalDetailsAbruf { get; set; }
        public bool UmsRegelAssAuto { get; set; }
        public bool UmsVorKalenderMonat { get; set; }
        public bool UmsRegelAnwenden { get; set; }
        public bool UmsRegelAnwendenVorschau { get; set; }
        public bool UmsDruckAbsteigend { get; set; }
        public bool UmsDruckChronologisch { get; set; }
        public bool UmsDruckEndToEndId { get; set; }
        public bool UmsKatNurEinAusZeigen { get; set; }
        public bool UmsKatAufklappen { get; set; }
        public bool AnzOptExpert { get; set; }
        public bool ExpNameDT { get; set; }
        public bool ExpUmsValuta { get; set; }
        public bool AutoClose { get; set; }
        public bool ShowInsertMedium { get; set; }
        public bool SaldoCheck { get; set; }
        public bool ShowTan { get; set; }
        public bool UsePinPad { get; set; }
        public bool SendAutoSdo { get; set; }
        public bool SendAutoUms { get; set; }
        public bool SendAskReq { get; set; }
        public bool ShowKIM { get; set; }
        public bool OnlUseSoftPad { get; set; }
        public bool OnlWarnCapsLock { get; set; }
        public bool ParserLog { get; set; }
        public bool OnlPinPadShift { get; set; }
        public bool OnlPinPadNumbers { get; set; }
        public bool OnlAbrufSofortSnd { get; set; }
        public bool OnlShowConnWin { get; set; }
        public bool OnlNetLog { get; set; }
        public bool OnlAbrufAlleKonten { get; set; }
        public bool OnlShowMultiMedien { get; set; }
        public bool ReminderInTray { get; set; }
        public bool BudgetUmsWarnung { get; set; }
        public bool BudgetSummeJahr { get; set; }
        public bool SammelAssistent { get; set; }
        public bool SammelEinzelbuchung { get; set; }
        public bool SammelWiederkFaellig { get; set; }
        public bool SammelCheckDoppel { get; set; }
        public bool AutoAbrufShow { get; set; }
        public bool AutoAbrufFirstShown { get; set; }
        public bool AutoAbrufAskSend { get; set; }
        public bool EbicsMT940Save { get; set; }
        public bool EbicsMT940Replace { get; set; }
        public bool EbicsTrace { get; set; }
        public bool EbicsVmk { get; set; }
        public bool EbicsAbrufZugang { get; set; }
        public bool SSCExtendedLog { get; set; }
        public bool SSCShowBrowser { get; set; }
        public bool SSCSingleStep { get; set; }
        public bool ZahlAutoComplete { get; set; }
        public bool ZahlSaveEmpf { get; set; }
        public bool ZahlEmpfBetrag { get; set; }
        public bool ZahlShowCtrlWin { get; set; }
        public bool ZahlUseDefaultKonto { get; set; }
        public bool ZahlNeuStop { get; set; }
        public bool ZahlAutoEPay { get; set; }
        public bool ZahlSaveAllEmpfZahl { get; set; }
        public bool ZahlFocusHighlight { get; set; }
        public bool ZahlShowOfflineWin { get; set; }
        public bool ZahlSkontoInVwz { get; set; }
        public bool RechSkontoInVwz { get; set; }
        public bool RechAusgefuehrtNachSend { get; set; }
        public bool ZahlShowNurEmpf { get; set; }
        public bool ZahlFavRechts { get; set; }
        public bool ZahlShowSendCtlWin { get; set; }
        public bool ZahlEmpfVwz { get; set; }
        public bool ExAutoADO { get; set; }
        public bool ExAutoPrgEnd { get; set; }
        public bool ExMT940Warnung { get; set; }
        public bool ImVariant { get; set; }
        public bool ImFormat { get; set; }
        public bool ImKonto { get; set; }
        public bool ImXMLPassThrough { get; set; }
        public bool ImXMLDeleteAfterImport { get; set; }
        public bool ImXMLCopyAfterImport { get; set; }
        public bool ImXMLOneSammel { get; set; }
        public bool ImZahlSammel { get; set; }
        public bool ImZahlEinzel { get; set; }
        public bool ImZahlSent { get; set; }
        public bool ImZahlMultiPay { get; set; }
        public bool ImZahlSaveEmpf { get; set; }
        public bool ImSaveProfile { get; set; }
        public bool ImRegelAbgleich { get; set; }
        public bool ImUTF8 { get; set; }
        public bool ExUTF8 { get; set; }
        public bool ImNoDelUmsTag { get; set; }
        public bool BackupAuto { get; set; }
        public bool BackupWarn { get; set; }
        public bool BackupZip { get; set; }
        public bool BackupUnzipDel { get; set; }
        public bool BackupAutoAsk { get; set; }
        public bool BackupNameDT { get; set; }
        public bool PlanStartShow { get; set; }
        public bool PlanAbrufShow { get; set; }
        public bool MenuAutoShow { get; set; }
        public bool MenuMinimized { get; set; }
        public bool DruckQuerformat { get; set; }
        public bool DruckEinzeilig { get; set; }
        public bool KontoAutoSort { get; set; }
        public bool AnzKontenSaldo { get; set; }
        public bool AnzKontenIcon { get; set; }
        public bool AuszgUseSubDir { get; set; }
        public bool EbicsUmlauteErsetzen { get; set; }
        public bool AnzKontenNeuLink { get; set; }
        public bool PlanungEinmaligDelete { get; set; }
        public bool AnzPageSammel { get; set; }
        public bool AnzPageZahlVerkehr { get; set; }
        public bool AnzPageZusatz { get; set; }
        public bool AnzPagePlanung { get; set; }
        public bool AnzPageDepot { get; set; }
        public bool WiederkehrendLast { get; set; }
        public bool KontenGruppieren { get; set; }
        public bool KontenGruppiertDrucken { get; set; }
        public bool MenuAnimation { get; set; }
        public bool ProxyUseProxy { get; set; }
        public bool ProxyNeedAuth { get; set; }
        public bool ShowMsgKorrekturbuchung { get; set; }
        public bool ExpMultiDatei { get; set; }
        public bool ExpBuchungstag { get; set; }
        public bool UseChipTANHHD14 { get; set; }
        /// <summary>
        /// This is the only backing field in Flags initialized to false, so it starts the same way
        /// an auto-property would.
        /// </summary>
        private bool _OnlAbrufMaxTage = false;
        public bool OnlAbrufMaxTage { get { return _OnlAbrufMaxTage; } set { _OnlAbrufMaxTage = value; } }
        public bool SSCUseIng { get; set; }
        public bool OnlTanGrafikLinks { get; set; }
        public bool OnlListeAbrufLoeschen { get; set; }
        public bool TANGrafikLinks { get; set; }
        private bool _AnzKontenSaldoRot = true;
        public bool AnzKontenSaldoRot { get { return _AnzKontenSaldoRot; } set { _AnzKontenSaldoRot = value; } }
        public bool DecoupledManuell { get; set; }
        public bool UmsSortKonto { get; set; }
        private bool _UmsNotizComplete = true;
        public bool UmsNotizComplete { get { return _UmsNotizComplete; } set { _UmsNotizComplete = value; } }
        public bool ExDoGespExport { get; set; }
        public bool Willkommen9Shown { get; set; }
        private bool _SendDeleteAbrufByCancel = true;
        public bool SendDeleteAbrufByCancel { get { return _SendDeleteAbrufByCancel; } set { _SendDeleteAbrufByCancel = value; } }
        public bool TANGrossbuchstaben { get; set; }
        private bool _MenuGrundfunktionen = true;
        public bool MenuGrundfunktionen { get { return _MenuGrundfunktionen; } set { _MenuGrundfunktionen = value; } }
        private bool _ZahlCheckDoppelt = true;
        public bool ZahlCheckDoppelt { get { return _ZahlCheckDoppelt; } set { _ZahlCheckDoppelt = value; } }
        private bool _DruckUmsKategorie = true;
        public bool DruckUmsKategorie { get { return _DruckUmsKategorie; } set { _DruckUmsKategorie = value; } }
        public bool DruckUmsKontoinhaber { get; set; }
        public bool RechCheckFaellig { get; set; }
        public bool RechAlsEchtzeitSenden { get; set; }
        private bool _ZahlUseBetrag = true;
        public bool ZahlUseBetrag { get { return _ZahlUseBetrag; } set { _ZahlUseBetrag = value; } }
        private bool _ZahlLastShowAutoSammel = true;
        public bool ZahlLastShowAutoSammel { get { return _ZahlLastShowAutoSammel; } set { _ZahlLastShowAutoSammel = value; } }
        public bool KategorienZugeklapptOeffnen { get; set; }
        public bool VopOptOut { get; set; }
        public bool ZahlDatenButtonsCollapsed { get; set; }
        public bool DruckDatumUhrzeit { get; set; }
        private bool _VopNameAuto = true;
        public bool VopNameAuto { get { return _VopNameAuto; } set { _VopNameAuto = value; } }
        private bool _EbicsVmkDeleteOld = true;
        public bool EbicsVmkDeleteOld { get { return _EbicsVmkDeleteOld; } set { _EbicsVmkDeleteOld = value; } }
        public bool StartZahlEchtzeit { get; set; }
        private bool _VopShowMatch = true;
        public bool VopShowMatch { get { return _VopShowMatch; } set { _VopShowMatch = value; } }
        public bool CamtEinzelposten { get; set; }
        public bool ExpCamtAddNotizToVWZ { get; set; }
        public bool ExpVwzKurz { get; set; }
        private bool _DafueShowStart = true;
        public bool DafueShowStart { get { return _DafueShowStart; } set { _DafueShowStart = value; } }
        public bool DataCodeChanged { get; set; }
        public bool KeinHttpClientWCopyV4 { get; set; }
        public bool Minimalbetrieb { get; set; }
        private bool _AbrufOnline = true;
        public bool AbrufOnline { get { return _AbrufOnline; } set { _AbrufOnline = value; } }
        public bool SendNowDefault { get; set; }
        public bool SendManuSperr { get; set; }
        public bool TrxPerPageA4 { get; set; }
        private bool _UmbOfflText = true;
        public bool UmbOfflText { get { return _UmbOfflText; } set { _UmbOfflText = value; } }
        public bool SofortUpload { get; set; }
    }

    /// <summary>
    /// Numeric, text and a few bool settings. Most are auto-properties that start at 0, false or
    /// null. A handful carry explicit defaults through a backing field or an initializer. Paths,
    /// file names and several sizes and counts are kept as strings, so any numeric use of them
    /// needs a conversion by the caller.
    /// </summary>
    public class Settings
    {
        public string PathLogfile { get; set; }
        /// <summary>
        /// Both the grid and the control font size start at 12 rather than 0.
        /// </summary>
        private int _GridFontSize = 12;
        public int GridFontSize { get { return _GridFontSize; } set { _GridFontSize = value; } }
        private int _ControlFontSize = 12;
        public int ControlFontSize { get { return _ControlFontSize; } set { _ControlFontSize = value; } }
        public int AnzeigeOffeneAuftraege { get; set; }
        public int AnzeigeGesendeteAuftraege { get; set; }
        public int GesendeteAuftrZeitraum { get; set; }
        public string StartSeite { get; set; }
        public string LetzteSeite { get; set; }
        public int StartMonate1 { get; set; }
        public int StartMonate2 { get; set; }
        public int StartMonate3 { get; set; }
        /// <summary>
        /// Because of this auto-property initializer, a fresh Settings holds this four-part,
        /// colon-separated string instead of null.
        /// </summary>
        public string UmsFilterExpander { get; set; } = "1:1:1:1";
        public string AktivKontoID { get; set; }
        public string UmsAbfrageAb { get; set; }
        public string PdfPath { get; set; }
        public string UmsZeilen { get; set; }
        public string UmsVorZeitraum { get; set; }
        public string ZahlUebTabelle { get; set; }
        public string Skonto { get; set; }
        public int MultiPaySuche { get; set; }
        public string TreeFontSize { get; set; }
        public string ZahlTabZusatz { get; set; }
        public string ZahlSplitPos { get; set; }
        public string PathBackup { get; set; }
        public string BackupNr { get; set; }
        public string BackupAnz { get; set; }
        public string BackupManLast { get; set; }
        public string BackupWarn { get; set; }
        public string PathBackupMan { get; set; }
        public string BackupPathKompl { get; set; }
        public string RegVer { get; set; }
        public string LogZeitraum { get; set; }
        public string OptTANSizeOld { get; set; }
        public string UmsZahlVWZHinzu { get; set; }
        public string UmsZahlBetragAb { get; set; }
        public string UmsRegelAnwAuf { get; set; }
        public string DruckLayout { get; set; }
        public int DruckBelegProSeite { get; set; }
        public string BanCoKurzName { get; set; }
        public string AutoAbrufArt { get; set; }
        public string AutoAbrufTurnus { get; set; }
        public string AutoAbrufDatum { get; set; }
        public string EbicsMT940Pfad { get; set; }
        public string EbicsMT940Format { get; set; }
        public string ExQIFPath { get; set; }
        public string ExDTAPathEx { get; set; }
        public string ExDTAPathIm { get; set; }
        public string ExADOPath { get; set; }
        public string ExADOAutoPath { get; set; }
        public string ExUmsCSVPathEx { get; set; }
        public string ExUmsCSVPathIm { get; set; }
        public string ExKontoKompl { get; set; }
        public string ExMT940Path { get; set; }
        public string ExCSVPath { get; set; }
        public string ExDepotPath { get; set; }
        public string ExPathArchiv { get; set; }
        public string ExPathTAN { get; set; }
        public string ExXMLPath { get; set; }
        public string ExOFXPath { get; set; }
        public string ExDATEVPath { get; set; }
        public string ExCSVTrennz { get; set; }
        /// <summary>
        /// This is the backing store for ImCSVTrennzeichen, which is declared several properties
        /// further down, so moving either one means keeping the pair in step.
        /// </summary>
        private string _ImCSVTrennzeichen = "";
        public string ExDTIPathIm { get; set; }
        public string ImXMLFile { get; set; }
        public string ImQIFFile { get; set; }
        public string ImMT940File { get; set; }
        public string ImCSVFile { get; set; }
        public string ImCAMTFile { get; set; }
        public string ImXMLCopyPath { get; set; }
        /// <summary>
        /// Get and set pass straight through to _ImCSVTrennzeichen with no check.
        /// </summary>
        public string ImCSVTrennzeichen { get { return _ImCSVTrennzeichen; } set { _ImCSVTrennzeichen = value; } }
        public string ExCSVFile { get; set; }
        public string ExMT940File { get; set; }
        public string ExQIFFile { get; set; }
        public string ExDATEVFile { get; set; }
        public string ExCamtFile { get; set; }
        public string ExExcelFile { get; set; }
        public string ExExcelPath { get; set; }
        public string MenuFavs { get; set; }
        public string MenuAutoEntries { get; set; }
        public string MenuFontSize { get; set; }
        public string MenuWidth { get; set; }
        public string DruckBereich { get; set; }
        public string DruckDarstellung { get; set; }
        public string StartGrid1 { get; set; }
        public string StartGrid2 { get; set; }
        public string StartGrid3 { get; set; }
        public int StartEigeneVorlageGrid1 { get; set; }
        public int StartEigeneVorlageGrid2 { get; set; }
        public int StartEigeneVorlageGrid3 { get; set; }
        public int StartEigeneVorlBreiteCol1 { get; set; }
        public int StartEigeneVorlBreiteCol2 { get; set; }
        public int StartEigeneVorlBreiteCol3 { get; set; }
        public int StartKonto1 { get; set; }
        public int StartKonto2 { get; set; }
        public int StartKonto3 { get; set; }
        public string Layout { get; set; }
        public int RowMinHeight { get; set; }
        public int GridLayout { get; set; }
        public int RowMinHeightAuto { get; set; }
        public int BudLangformZeitraum { get; set; }
        public bool BudAktuellerMonat { get; set; }
        public bool BudStichtag { get; set; }
        public int BudSollIstZeitraum { get; set; }
        public int BudSollIstAbweichung { get; set; }
        public bool BudSollIstAnzeige { get; set; }
        public int BudSollIstAnzeigeTyp { get; set; }
        public int BudSollIstFilter { get; set; }

        public bool BudDiagZeitraumArt { get; set; }
        public int BudDiagZeitraum { get; set; }
        public bool BudDiagDarstellung { get; set; }
        public int BudDiagCBO { get; set; }
        public int BudDiagAnzeigeTyp { get; set; }

        public bool BudProjektZeitraumArt { get; set; }
        public int BudProjektZeitraum { get; set; }
        public bool BudProjektLabel { get; set; }
        public int BudProjektCBO { get; set; }

        public bool DepotChart { get; set; }
        public string DepotChartMarkierung { get; set; }
        public string DepotChartZeitraum { get; set; }
        public int DepotChartAbweichung { get; set; }
        public int DepotChartAnzeigeTyp { get; set; }
        public int DepotChartDarstellung { get; set; }
        public bool DepotLegende { get; set; }
        public bool DepotBeschriftung { get; set; }

        public int StartBreiteLinks { get; set; }
        public int StartBreiteColumn2 { get; set; }
        public int ProxyTyp { get; set; }
        public string ProxyAdresse { get; set; }
        public string ProxyPort { get; set; }
        public string ProxyUsername { get; set; }
        public string ProxyPassword { get; set; }
        public string AuswSpalten { get; set; }
        private bool _AuswKatZuklappen = true;
        public bool AuswKatZuklappen { get { return _AuswKatZuklappen; } set { _AuswKatZuklappen = value; } }
        /// <summary>
        /// Starts at 2, so a fresh Settings reports GridLines as 2 rather than 0.
        /// </summary>
        private int _GridLines = 2;
        public int GridLines { get { return _GridLines; } set
            {
                if (string.IsNullOrEmpty(value.ToString())) _GridLines = 0; else _GridLines = value;
            } }
        /// <summary>
        /// Starts at 5, the same number that the setter's first branch stores.
        /// </summary>
        private int _GridPadding = 5;
        public int GridPadding
        {
            get { return _GridPadding; }
            set
            {
                if (string.IsNullOrEmpty(value.ToString()))
                    _GridPadding = 5;
                else
                    _GridPadding = value;
            }
        }
        /// <summary>
        /// Starts at 1, matching the value the setter's first branch stores.
        /// </summary>
        private int _Rueck_Bereich = 1;
        public int Rueck_Bereich
        {
            get { return _Rueck_Bereich; }
            set
            {
                if (string.IsNullOrEmpty(value.ToString()))
                    _Rueck_Bereich = 1;
                else
                    _Rueck_Bereich = value;
            }
        }
        /// <summary>
        /// A fresh Settings reports ZahlTabs as 255.
        /// </summary>
        private int _ZahlTabs = 255;
        public int ZahlTabs
        {
            get { return _ZahlTabs; }
            set
            {
                if (string.IsNullOrEmpty(value.ToString()))
                    _ZahlTabs = 1;
                else
                    _ZahlTabs = value;
            }
        }
        public int FunkMouseOver { get; set; }
        public int SperrenNach { get; set; }
        public int TANGrafikBreite { get; set; }
        /// <summary>
        /// Starts at -1, the same value the setter's first branch stores, so a fresh Settings
        /// reports -1 here.
        /// </summary>
        private int _UmsatzAnzeigeZeitraum = -1;
        public int UmsatzAnzeigeZeitraum { get { return _UmsatzAnzeigeZeitraum; } set { if (string.IsNullOrEmpty(value.ToString())) _UmsatzAnzeigeZeitraum = -1; else _UmsatzAnzeigeZeitraum = value; } }
        public int SammelPageShow { get; set; }
        public string SkontoText { get; set; }
        public int AuswertungIndex { get; set; }
        public int UebersichtGrafikIndex { get; set; }
        public bool DepotScaleGrafik { get; set; }
        /// <summary>
        /// Starts at 6, which the setter's first branch also uses.
        /// </summary>
        private int _LastschriftVorlaufzeit = 6;
        public int LastschriftVorlaufzeit { get { return _LastschriftVorlaufzeit; } set { if (string.IsNullOrEmpty(value.ToString())) _LastschriftVorlaufzeit = 6; else _LastschriftVorlaufzeit = value; } }
        public string ImOFXFile { get; set; }
        public string InstallDatum { get; set; }
        public string SscBearbeiter { get; set; }
        public string SammellaufPfad { get; set; }
    }

    /// <summary>
    /// Stored version number of the user settings. MibelixUpdate dispatches its upgrade steps on
    /// this value.
    /// </summary>
    public class VersionNr
    {
        /// <summary>
        /// Nummer is 0 on a newly built VersionNr. UpdateSerializer's switch has no case for 0, so
        /// for a fresh CurrentUser it returns without running any step.
        /// </summary>
        public int Nummer { get; set; }
    }

    /// <summary>
    /// Every member is a public field created by an initializer, so none of them is null on a fresh
    /// instance. If code sets DockBars or Windows to null, or puts a null element into them, the
    /// lookup methods below throw when they reach the foreach or the Key access.
    /// </summary>
    public class CurrentUser
    {
        public VersionNr Version = new VersionNr();
        public MibelixAppGuid AppGUIDs = new MibelixAppGuid();
        public MibelixGrid Grid = new MibelixGrid();

        /// <summary>
        /// In C#, field initializers run before the constructor body, including the initializer for
        /// Exports declared below, so Exports already exists here. The body then assigns it two new
        /// empty lists, Fields and LastExports, replacing whatever they held, so both start empty
        /// and not null.
        /// </summary>
        public CurrentUser()
        {
            Exports.Fields = new List<Felder>();
            Exports.LastExports = new List<LastExport>();
        }
        public Options Option = new Options();
        /// <summary>
        /// Dock pages are searched in list order by the lookups below. Nothing checks that keys are
        /// unique, so when pages share a key, the first one in list order wins for GetDockPage and
        /// PageDockBars.
        /// </summary>
        public List<DockPage> DockBars = new List<DockPage>();
        public Export Exports = new Export();
        /// <summary>
        /// GetWindow only appends a record when no entry with that key exists, so records added
        /// through it are one per key.
        /// </summary>
        public List<Form> Windows = new List<Form>();

        /// <summary>
        /// Two-level search: it walks the pages in list order, and inside every page whose Key
        /// equals sDockBarPage it walks PageDockBars for a Key equal to sDockBar, returning the
        /// first hit. A matching page without the bar does not end the search, so a later page with
        /// the same key is still tried. Example: pages A[x] and A[y]; DockBar("A","y") passes over
        /// the first A and returns y from the second. Keys are compared with string ==, which is
        /// ordinal and case-sensitive. Returns null when nothing matches, and it never creates
        /// anything.
        /// </summary>
        public DockBar DockBar(string sDockBarPage, string sDockBar)
        {
            foreach (DockPage page in DockBars)
            {
                if (page.Key == sDockBarPage)
                {
                    foreach (DockBar dockbar in page.PageDockBars)
                    {
                        if (dockbar.Key == sDockBar)
                            return dockbar;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the bar list of the first page whose Key equals sKey, and stops there, unlike
        /// DockBar, which keeps searching after a matching page. The list itself is returned, not a
        /// copy, so adding or removing through the result changes that page. A null result means no
        /// page has the key. A found page returns whatever its own list holds, so callers must tell
        /// null apart from an empty list.
        /// </summary>
        public List<DockBar> PageDockBars(string sKey)
        {
            foreach (DockPage page in DockBars)
            {
                if (page.Key == sKey)
                {
                    return page.PageDockBars;
                }
            }
            return null;
        }
        /// <summary>
        /// Linear search by Key that returns the first page in list order, or null. Unlike
        /// GetWindow, it never adds an entry, so callers must handle null.
        /// </summary>
        public DockPage GetDockPage(string sKey)
        {
            foreach (DockPage page in DockBars)
            {
                if (page.Key == sKey)
                    return page;
            }
            return null;
        }
        /// <summary>
        /// Get-or-create: returns the first Form whose Key equals sKey. When none exists, it builds
        /// one with Top, Left, Width and Height at 0 and IsMaximized false, appends it to Windows
        /// and returns it. The result is therefore never null, and a second call with the same key
        /// returns that same object. Zero sizes are what a freshly created record reports. A null
        /// sKey matches a Form whose Key is null; if there is none, it creates one with a null Key.
        /// </summary>
        public Form GetWindow(string sKey)
        {
            foreach (Form window in Windows)
            {
                if (window.Key == sKey)
                    return window;
            }
            Form nwindow = new Form();
            nwindow.Top = 0;
            nwindow.Left = 0;
            nwindow.Height = 0;
            nwindow.Key = sKey;
            nwindow.IsMaximized = false;
            nwindow.Width = 0;
            // Appending before returning is what lets later calls with this key find this record
            // instead of creating another.
            Windows.Add(nwindow);
            return nwindow;
        }
    }
    /// <summary>
    /// One rate entry: a double Kurs paired with a Währung string. Nothing here checks either
    /// value.
    /// </summary>
    public class MibelixUmKurs
    {
        public double Kurs { get; set; }
        public string Währung { get; set; }
    }
    /// <summary>
    /// The list is created by its initializer, so it starts empty, not null. Entries are not keyed,
    /// so two entries may share a Währung, and nothing here picks between them.
    /// </summary>
    public class MibelixUmKurse
    {
        public List<MibelixUmKurs> Kurs = new List<MibelixUmKurs>();
    }
    /// <summary>
    /// Upgrade dispatcher for stored settings. UpdateSerializer reads the current user's
    /// Version.Nummer and calls the step that matches it; any other number returns without change.
    /// All three objects are passed by ref, so a step can replace them outright and the caller's
    /// variables see the new instances.
    /// </summary>
    public static class MibelixUpdate
    {
        /// <summary>
        /// Only 800 has a case, so supporting another version means adding a case label and a
        /// matching private step. Each call runs at most one step and does not loop, so a step that
        /// changes Nummer does not trigger a further step in the same call.
        /// </summary>
        public static void UpdateSerializer(ref AllUsers mibelixAllUsers, ref CurrentUser mibelixCurUser, ref MibelixColors mibelixColors)
        {
            switch (mibelixCurUser.Version.Nummer)
            {
                case 800: Update_800(ref mibelixAllUsers, ref mibelixCurUser, ref mibelixColors); break;
                default: return;
            }
        }
        /// <summary>
        /// Takes the caller's variables by ref, in the same order as UpdateSerializer, so any
        /// reassignment here reaches the original caller.
        /// </summary>
        private static void Update_800(ref AllUsers mibelixAllUsers, ref CurrentUser mibelixCurUser, ref MibelixColors mibelixColors)
        {
            
        }
    }

    /// <summary>
    /// Stored placement of one window: position and size as doubles, a maximized flag, and the Key
    /// by which CurrentUser.GetWindow finds it. It is a plain data record, so assigning these
    /// values moves nothing on screen by itself.
    /// </summary>
    public class Form
    {
        public string Key { get; set; }
        public double Top { get; set; }
        public double Left { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public bool IsMaximized { get; set; }
    }

    /// <summary>
    /// The values are CurUser 0, AllUsers 1 and All 2. file is assigned CurUser, so it is the same
    /// value and not a fourth member: file == CurUser is true, and a switch cannot list both as
    /// separate case labels.
    /// </summary>
    public enum eSerializeModus
    {
        CurUser, AllUsers, All,
        file = CurUser     // Optionendatei eines Benutzers
    }
}
