/*
 * Serves as the static entry point to the options layer: its enums give numbers to rights,
 * settings, functions, pages and flags, and many alias members let callers' own names resolve to
 * an existing entry. On first use the static constructor reads the program paths and picks the
 * all-user and per-user settings folders. It then copies the all-user template from the fixed-data
 * folder when that file is missing and builds the serializer that MibelixConfig uses. Assigning
 * SettingsFile logs a user in and reapplies the proxy, while the other helpers resolve relative
 * paths and show dialogs owned by Owner.
 */
using Mibelix.Banco.Serialize;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace Mibelix.Banco.Option
{
    /// <summary>
    /// All members are static, so the static constructor runs once before the first member is used
    /// from anywhere. Any of them, even MsgBox or GetFullPath, can therefore be the call that
    /// triggers the path setup and serializer creation, including their message boxes.
    /// </summary>
    public static class BralaLia
    {
        #region Allgemeines

        /// <summary>
        /// Sicht through Abruf take 1 to 8 in declaration order after None (0). Every member after
        /// DBAdmin is an alias carrying the number of its target, so Read, View and printonly all
        /// equal Sicht (1). Two aliases of one entry can't appear as separate cases in one switch,
        /// and Enum.ToString on such a value may print any of the names that share it.
        /// </summary>
        public enum mibelixRights
        {
            None = 0,
            Sicht,
            Buch,
            Ums,
            Send,
            Konten,
            Admin,
            Saldo,
            Abruf,
            /// <summary>
            /// Set explicitly, so it stays 99 however many members are inserted before it. A member
            /// added right after Abruf without an initializer would get 9.
            /// </summary>
            DBAdmin = 99,
            // weitere Namen der Aufrufer für bestehende Einträge
            Sichtbar = Sicht, KontoSichtbar = Sicht, Read = Sicht, Right_Read = Sicht, View = Sicht, view = Sicht,
            visible = Sicht, SEHEN = Sicht, einsehen = Sicht, mibelixLesen = Sicht, _AR_RKontenliste = Sicht,
            IsKontoErlaubt = Sicht, printonly = Sicht,
            /// <summary>
            /// Buch (2) gathers writing and ordering names as well as address rights such as
            /// AdresseBearbeiten and AdresseExportieren; a check for any of them is a check for 2.
            /// </summary>
            Buchen = Buch, Buchung = Buch, Write = Buch, mibelixR_ReadWrite = Buch, Aufträge_anlegen = Buch,
            Auftraege = Buch, all = Buch, Pay = Buch, transfer = Buch, RECHNUNG = Buch, Sammel = Buch,
            rtBuchungsDatumGeaendert = Buch, urlasttraegerbearbeiten = Buch, rightAufOrder = Buch,
            AdresseBearbeiten = Buch, AdresseExportieren = Buch,
            /// <summary>
            /// Ums (3) collects turnover names together with list names such as ueberweisungen and
            /// ErledigteAuftraege, so all of these compare equal to each other.
            /// </summary>
            Umsatz = Ums, Umsätze = Ums, Umsaetze = Ums, Umsätze_lesen = Ums, IsUmsLesen = Ums, UmsZeigenA = Ums,
            tnUmsaetze = Ums, showUmsatz = Ums, showByCounting = Ums, UmsatzschauenAlle = Ums,
            UmsichttAnzeigen = Ums, ConnectWithViewRights = Ums, DDData = Ums, Auswertung = Ums,
            ErledigteAuftraege = Ums, ueberweisungen = Ums, sammelueberweisungen = Ums,
            /// <summary>
            /// SendOnline here is Send (4), while mibelixFunctions has its own SendOnline alias of
            /// Online (91); the same name means different numbers in the two enums.
            /// </summary>
            Senden = Send, R_Senden = Send, VersendenAuftrag = Send, RightCanSend = Send, SendOnline = Send,
            SendOnlineAuftraege = Send, UmsMitSenden = Send, RIGHT_SEPAEINZELUEBERWEISUNG = Send,
            /// <summary>
            /// Saldo is 7, after Admin (6), even though its aliases come after the Send aliases
            /// here; the order of alias lines has no effect on any value.
            /// </summary>
            AnzeigenSaldo = Saldo, Salden = Saldo, SaldenSehen = Saldo, SaldoZeigenA = Saldo, zeigeSaldo = Saldo,
            listen_saldo = Saldo, DBZeigtJahresSaldo = Saldo, tnKontoStaende = Saldo, urumsanzeige = Saldo,
            IsSaldoLesen = Saldo, KonteninfosLesen = Saldo, EigeneKontoInhalte = Saldo, Grundeinstellungen = Saldo,
            Abrufen = Abruf, R_Abruf = Abruf, RIGHT_ABRUF = Abruf, RightUpdate = Abruf,
            /// <summary>
            /// Datenhaltung is the only name mapped to Konten (5), and no alias maps to Admin or
            /// DBAdmin, so those two are reached only by their own names.
            /// </summary>
            Datenhaltung = Konten,
        }

        /// <summary>
        /// Members without an initializer count on from the previous one, so PathRoot is 0 and
        /// ImgStart, the 106th entry, is 105. The appended block continues with GutLas_Path at 106
        /// up to AllOpt_PfadImExOFX at 110. Inserting a member above would shift every later
        /// number, while the aliases, bound by name, would follow along.
        /// </summary>
        public enum mibelixSettings
        {
            PathRoot,
            PathSkin,
            PathFixData,
            PathAppData,
            PathAllUser,
            PathLayout,
            PathLogfile,
            Version,
            VersionBeta,
            VersionReal,
            UpdateDate,
            UpdateInterval,
            UpdateLastCheck,
            BanCoName,
            BanCoKurzName,
            AktivUser,
            StartAllUser,
            DefaultBLZ,
            OptTANSize,
            OptTANType,
            OptTANSpeed,
            PathUserData,
            StartUser,
            BackColor,
            BackColorHb,
            BackColorControls,
            BackColorGrafik,
            ForeColor,
            ForeColorHb,
            ForeColorGrafik,
            GridColorSelBack2,
            GridColorSelText,
            GridLines,
            GridFontSize,
            GridColorLasWarn,
            GridRowHeight,
            StartSeite,
            LetzteSeite,
            StartMonate,
            AktivKontoID,
            UmsAbfrageAb,
            MwSt,
            PdfPath,
            UmsZeilen,
            UmsVorZeitraum,
            ZahlUebTabelle,
            Skonto,
            MultiPaySuche,
            ZahlTabZusatz,
            ZahlSplitPos,
            PathBackup,
            BackupNr,
            BackupAnz,
            BackupManLast,
            BackupWarn,
            PathBackupMan,
            BackupPathKompl,
            RegVer,
            LogZeitraum,
            UmsZahlVWZHinzu,
            UmsZahlBetragAb,
            UmsRegelAnwAuf,
            MenuWidth,
            DruckBereich,
            DruckDarstellung,
            DruckLayout,
            AutoAbrufArt,
            AutoAbrufTurnus,
            AutoAbrufDatum,
            EbicsMT940Pfad,
            EbicsMT940Format,
            ExQIFPath,
            ExDTAPathEx,
            ExDTAPathIm,
            ExADOPath,
            ExADOAutoPath,
            ExUmsCSVPathEx,
            ExUmsCSVPathIm,
            ExKontoKompl,
            ExMT940Path,
            ExCSVPath,
            ExDepotPath,
            ExPathArchiv,
            ExPathTAN,
            ExXMLPath,
            ExOFXPath,
            ExDATEVPath,
            ExCSVTrennz,
            ExDTIPathIm,
            ImXMLFile,
            ImQIFFile,
            ImMT940File,
            ImCSVFile,
            ImCAMTFile,
            ImXMLCopyPath,
            ExCSVFile,
            ExMT940File,
            ExQIFFile,
            ExDATEVFile,
            ExCamtFile,
            MenuFavs,
            MenuAutoEntries,
            MenuFontSize,
            ImgAssBackg,
            ImgInfo,
            ImgStart,
            // neue Einträge (nur am Ende anfügen)
            GutLas_Path, ssc_BearbeiterTaMa, InstallDatum, XF_MibelixUmsatzXLSExportPath, AllOpt_PfadImExOFX,
            // weitere Namen der Aufrufer für bestehende Einträge
            ABProgName = BanCoName, AS_PROD = BanCoName, Application = BanCoName, Banco = BanCoName,
            MibelixCommTitel_Long = BanCoName, OptionProgname = BanCoName, PrgName = BanCoName,
            Produktname = BanCoName, Group = BanCoName, PrintFooterLeft = BanCoName,
            /// <summary>
            /// BanCoKurzName is 14, the title that the MsgBox overloads without a Titel read. Names
            /// such as mibelixRootPath map here and not to PathRoot, so they return this text
            /// rather than a folder.
            /// </summary>
            BankName = BanCoKurzName, ProgrammName = BanCoKurzName, mibelixNameOfSoftware = BanCoKurzName,
            mibelixRootPath = BanCoKurzName, Suchw = BanCoKurzName, AnzPlaetzeMsgText = BanCoKurzName,
            MibelixVersion = Version, ProgrammVersion = Version, programVersion = Version, VersionBanco = Version,
            alfsBancoVersion = Version, PrgVersion = Version, mibelixBuildDate = Version,
            Date = UpdateDate,
            /// <summary>
            /// PathRoot (0) gathers program, ini and document folder names.
            /// GetSetting(mibelixSettings.EXEPath) and GetSetting(mibelixSettings.PathRoot) pass
            /// the same number to MibelixConfig and so return the same value.
            /// </summary>
            AllOpt_DatafilePath = PathRoot, BanCoRoot = PathRoot, EXEPath = PathRoot, IniPath = PathRoot,
            MIBELIX = PathRoot, PathBanCo = PathRoot, PathProgram = PathRoot, ProgramPath = PathRoot,
            atPathRoot = PathRoot, optPathRoot = PathRoot, setProgData = PathRoot, mibelixProgPath = PathRoot,
            mibelixPATHROOT = PathRoot, RootPath = PathRoot, DocPath = PathRoot,
            BankOFolder = PathFixData, AllOpt_FIXDatename = PathFixData, DIR_FIXDATA = PathFixData,
            FixPath = PathFixData, InstallDir = PathFixData, atPathFixData = PathFixData,
            optPathFixData = PathFixData, setFixData = PathFixData, MSDBPath = PathFixData, LoginPath = PathFixData,
            mibelixAppPath = PathFixData, VorlagenPfad = PathFixData, alfsSystemPath = PathFixData,
            sdProgrammordner = PathFixData, DIR_BINDATA = PathFixData, BPD = PathFixData,
            GlobalBPDPath = PathFixData, AllOpt_SetupFiles = PathFixData,
            DIR_ALLUSER = PathAllUser, BankPath = PathAllUser, MIBELIX_PATH_COMMON_DATA = PathAllUser,
            PathCommon = PathAllUser, UpdatePath = PathAllUser,
            /// <summary>
            /// PathAppData is 3. Names such as LogPath, TempPath and Error below all read and write
            /// that one setting, so changing one changes what the others return.
            /// </summary>
            AS_PFAD8 = PathAppData, AllOpt_AppdataPath = PathAppData, AppDataPath = PathAppData,
            DataSigByPath = PathAppData, PathAppdata = PathAppData, PathCurUser = PathAppData,
            PathData = PathAppData, atPathAppData = PathAppData, optPathAppData = PathAppData,
            setAppData = PathAppData, pathAppData = PathAppData, MIBELIX_PATH_APP_DATA = PathAppData,
            UserPath = PathAppData, SettingPath = PathAppData, DIR_USER = PathAppData, BankUsersPath = PathAppData,
            mibelix_UserData = PathAppData, mibelix_XmlSettings = PathAppData, DatenPath = PathAppData,
            BenutzerVerzeichnis = PathAppData, sCurUserPath = PathAppData, MibelixBmpPath = PathAppData,
            UserDirectory = PathAppData, FilePath = PathAppData, TempPath = PathAppData, Error = PathAppData,
            LogPath = PathAppData, SolutionPath = PathAppData, BankAdmin = PathAppData, pathLog = PathAppData,
            ProgPath = PathAppData,
            /// <summary>
            /// PathUserData is 21. DataPath and DatenPfad map here, while DatenPath above maps to
            /// PathAppData (3), so similar spellings give different settings.
            /// </summary>
            UserDB = PathUserData, Pfad_Daten = PathUserData, alfsBasePath = PathUserData, DatenPfad = PathUserData,
            DataPath = PathUserData, EmvPath = PathUserData, UserDir = PathUserData, BasisPath = PathUserData,
            Recentdbu = PathUserData, AllOpt_UserFiles = PathUserData,
            DatSkin = PathSkin, Sets_LocalSharedWithoutBackslash = PathSkin,
            BANCO_EXE_LOGIN_BACKGROUND = ImgStart, Wallpaper = ImgStart, acf_imgBack = ImgStart,
            BackImageLocal = ImgAssBackg, BeraterBackImage = ImgAssBackg, BannerKonvertImage = ImgAssBackg,
            BKP = ImgAssBackg,
            BgFarbe = ImgInfo, bgImageSendeliste = ImgInfo, cstrMibelixSendBild = ImgInfo, stWallpaperSend = ImgInfo,
            Auszug = PdfPath, AuszugOrdner = PdfPath, AuszugPfad = PdfPath, EbicsAuszugPfad = PdfPath,
            setAuszDir = PdfPath, setPdfPath = PdfPath, OPT_PDFPATH = PdfPath,
            /// <summary>
            /// ErrProtDays and LogZeitraum share one number, so the error log period can be read
            /// under either name.
            /// </summary>
            ErrProtDays = LogZeitraum,
            LastPage = LetzteSeite, PageProgramBeenden = LetzteSeite,
            UmsRegelAnwendenAuf = UmsRegelAnwAuf,
            SkontoInProzent = Skonto, TRskonto = Skonto,
            menuFavs = MenuFavs, RibbonFavoriten = MenuFavs,
            RibbonAuto = MenuAutoEntries,
            RibbonFontSize = MenuFontSize, menu_FontSize = MenuFontSize,
            ExpTrennzeichen = ExCSVTrennz, optSeparatorIndex = ExCSVTrennz,
            EbicsSaveMt94XFormat = EbicsMT940Format,
            EbicsSaveMt94XPath = EbicsMT940Pfad,
            BackupIndex = BackupNr,
            AllOpt_LetztesKonto = AktivKontoID,
            AUTOABRUF_ABRUFART = AutoAbrufArt,
            AUTOABRUF_WANN = AutoAbrufTurnus,
            DRUCK_LAYOUT = DruckLayout, DefaultPrintLayout = DruckLayout, PrintLayout = DruckLayout,
            BackupPath1 = PathBackup, optBackupSicherungsPfad = PathBackup,
            BackupPath2 = PathBackupMan, PathSicherungRes = PathBackupMan,
            optBackup = BackupManLast,
            optBackupAuto = BackupAnz,
            gc2ADOPath = ExADOPath, al_fsSavePath = ExADOPath, optADOPath = ExADOPath,
            DBUsername = ExADOAutoPath,
            optExpPath = ExCSVPath, XF_MibelixUmsatzCSVExportPath = ExCSVPath,
            optMT940Path = ExMT940Path, XF_MibelixUmsatzMT940ExportPath = ExMT940Path,
            umsaetzeImportMT940_Old = ExMT940Path,
            optQIFPath = ExQIFPath, XF_MibelixUmsatzQIFExportPath = ExQIFPath, umsaetzeImportQIF_Old = ExQIFPath,
            optOFXPath = ExOFXPath, XF_MibelixUmsatzOFXExportPath = ExOFXPath,
            optATXPath = ExDATEVPath, XF_MibelixUmsatzDATEVExportPath = ExDATEVPath,
            /// <summary>
            /// The CAMT export names map to ExXMLPath, while umsaetzeImportCAMT maps to ImCAMTFile
            /// below; umsaetzeImportCAMT_Old and umsaetzeImportCAMT are therefore different
            /// settings.
            /// </summary>
            optCamtPath = ExXMLPath, XF_MibelixUmsatzCAMTExportPath = ExXMLPath, umsaetzeImportCAMT_Old = ExXMLPath,
            optMibelixPath = ExKontoKompl,
            optDepotPath = ExDepotPath,
            umsaetzeImportCSV = ImCSVFile, AllOpt_PfadImExCSV = ImCSVFile,
            umsaetzeImportMT940 = ImMT940File, AllOpt_PfadImExSWI = ImMT940File,
            umsaetzeImportQIF = ImQIFFile, AllOpt_PfadImExQIF = ImQIFFile,
            umsaetzeImportCAMT = ImCAMTFile, AllOpt_PfadImExXMLCT = ImCAMTFile,
            ausländerImportXML = ImXMLFile, AllOpt_PfadImExXML = ImXMLFile,
            umsaetzeImportDTAUS = ExDTAPathIm, AllOpt_PfadImExDTA = ExDTAPathIm,
            ausländerImportDTAZV = ExDTIPathIm, AllOpt_PfadDTASend = ExDTIPathIm,
            /// <summary>
            /// In the same way, umsaetzeImportCSV_Old is ExUmsCSVPathIm while umsaetzeImportCSV is
            /// ImCSVFile, two separate entries.
            /// </summary>
            umsaetzeImportCSV_Old = ExUmsCSVPathIm, AllOpt_PfadImEx = ExUmsCSVPathIm,
            LastDir = GutLas_Path,
            /// <summary>
            /// Implicit values follow the textual predecessor, alias or not. A bare member added
            /// after this line would take 111, AllOpt_PfadImExOFX (110) plus one, which is why new
            /// plain entries belong in the block above the aliases.
            /// </summary>
            umsaetzeImportOFX = AllOpt_PfadImExOFX,
        }

        /// <summary>
        /// DoRefresh is pinned at 0 and the rest count on, so Lizenzen, the last original entry, is
        /// 93 and the appended block runs from ExpFlexADO (94) to GPZImport (116). IsAllowed
        /// receives only the number, so every alias below is checked exactly like its target.
        /// </summary>
        public enum mibelixFunctions
        {
            DoRefresh = 0,
            DBPath,
            EmpfSuche,
            EPay,
            ExportAll,
            KatEdit,
            KontenEasy,
            KontenOffl,
            OnlTermin,
            PrintAll,
            Suchfunktion,
            UmsShowFull,
            UmsLayout,
            Ausland,
            Auswertung,
            AutoAbruf,
            DepotShow,
            ExpSpezial,
            Handy,
            KontenFull,
            Kontoauszug,
            Kundenmeldung,
            LastCheck,
            LastTermin,
            Layout,
            Planung,
            RegelEdit,
            TerminManuel,
            Umbuchung,
            UmsVorschau,
            UmsEdit,
            UserFull,
            Vertraege,
            ZahlPlatzhalter,
            ZahlVorlagen,
            Archiv,
            Baufi,
            Budget,
            BudgetHN,
            DepotFull,
            DruckAuszug,
            EmpfSkonto,
            ExpAuswCSV,
            ExpAutoADO,
            ExpAZV,
            ExpTANListe,
            ExpQIF_OFX,
            Farben,
            Festgeld,
            Freistell,
            KontoMedien,
            Lastschrift,
            LBSBauspar,
            PayPal,
            PicIt,
            PlanZahl,
            Sammel,
            ShowMT942,
            Ssc,
            Ssc_DKB,
            Tagesgeld,
            Textbausteine,
            UmsDateiZuor,
            USBVersion,
            ZahlOffSplit,
            ZahlEchtzeit,
            ZahlQRCode,
            ZahlQRExport,
            ZahlSkontoText,
            ActiveX,
            ExportDatev,
            ExportCamt,
            GlaeubigerID,
            ImportAutoOrdner,
            ImportOpos,
            KontenGruppen,
            Kostenstellen,
            MedienSave,
            PlanEingang,
            Rechnungen,
            Rechte,
            SammelEchtzeit,
            SammelRueck,
            SammelSuche,
            SQLServer,
            UmsDruckAbsteigend,
            Wiederkehrend,
            ZahlDateiFreigabe,
            ZahlRechnungen,
            ZahlZUGFeRD,
            Zahlungsverkehr,
            Online,
            EBICS,
            Lizenzen,
            // neue Einträge (nur am Ende anfügen)
            ExpFlexADO, FunctionKeys, KontoKarten, KontoListe, KontoLogos, KontoPopup, KontoQueue, KontoSplit,
            KonvDiba, KonvVoba, KonvWeb, Mobile, ProcessFile, RemoteOnline, RemoteUSB, RemoteWeb, UsbSync, AdoSync,
            OCRPDF, Dafue, GetKryptoUmsatz, Kreditkartenabrechnungen, GPZImport,
            // weitere Namen der Aufrufer für bestehende Einträge
            ABGEWEISENE_AUTOMATISCH_AUSBUCHEN = DoRefresh, FUNCT_NONE = DoRefresh, Null = DoRefresh,
            mibelixUnknown = DoRefresh, GELDWERT_LESEN = DoRefresh,
            /// <summary>
            /// The licensing and workstation names all resolve to Lizenzen (93).
            /// </summary>
            FUNCT_LICENZIEREN = Lizenzen, TERMINALSERVER = Lizenzen, MibelixCommArbeitsplaetze = Lizenzen,
            Ebics = EBICS, MibelixCommEBICS = EBICS, BBNKDFUE_ZIP_EINLESEN = EBICS, Ebcis_anlegen = EBICS,
            Archivierung = Archiv, aArchiv = Archiv, fcArchiv = Archiv,
            Auslandszahlungen = Ausland, Auslandsueberweisung = Ausland, HKAOM = Ausland, ttAusland = Ausland,
            Berechtigung_Utransfer = Ausland,
            BaufiRechner = Baufi,
            BudgetPlanung = Budget, tabHaushalt_faktisch = Budget,
            DepotKaufRechner = DepotFull, WPK = DepotFull, ebDepotOrder = DepotFull,
            mibelixDepotorderbuch = DepotFull, mibelixWertpapiere_Kaufen = DepotFull, aShow_Depot = DepotFull,
            ALFBMU_Wertpapiererfassung = DepotFull, Neues_Offline_Depot_anlegen = DepotFull,
            Depotbestand = DepotShow, WPD = DepotShow, ebDepot = DepotShow, aPortfolio = DepotShow,
            tabDepotÜbersicht = DepotShow, Berechtigung_Depot = DepotShow,
            ExportAuswertung = ExpAuswCSV,
            ExportADO = ExpAutoADO,
            ExportAdvanced = ExpSpezial, admExpSetup = ExpSpezial, feature33 = ExpSpezial,
            ExportAsChipXMLVorhanden = ExpSpezial, MibelixB_Import_DTA = ExpSpezial,
            ExportQIFOFXFormat = ExpQIF_OFX, QIF = ExpQIF_OFX,
            ExportUmsaetze = ExportAll, Export = ExportAll, anExport = ExportAll, ExportDatei = ExportAll,
            eingeschr_Konto = ExportAll,
            ExportTANListe = ExpTANListe,
            ExtraFarben = Farben, EditFinishColors = Farben, Zugriff_auf_Chart_Farben = Farben, EXTERN = Farben,
            UmsMark = Farben, currEinstChart = Farben, fnAuswCol = Farben, mibelixUmsatzFlag = Farben,
            FestgeldVergleich = Festgeld,
            FreistellVerwaltung = Freistell,
            Glaeubiger = GlaeubigerID, MultiGlaeubigerID = GlaeubigerID, PremiumGlaeubigerId = GlaeubigerID,
            Kategorien = KatEdit,
            Kontenverwaltung = KontenFull, bUpgrade = KontenFull, bZusätzlichesKonto = KontenFull,
            Kontengruppierung = KontenGruppen, KontenGruppieren = KontenGruppen, KontoGruppen = KontenGruppen,
            mibelixSettingsAdmin = KontenGruppen,
            Konten = KontenEasy,
            KontenOffline = KontenOffl, OfflineBuchungen = KontenOffl, IDC_ONLY_OFFLINE = KontenOffl,
            ttOfflinekonten = KontenOffl, AfNoHBCI = KontenOffl, AfNoSsc = KontenOffl, AfNoPlugIn = KontenOffl,
            KontenPayPal = PayPal, GetPayPalUmsatz = PayPal, PayPalVG = PayPal,
            PayPal_Transfer_Allgemein_Online_Abruf_manuell = PayPal,
            KontoauszugAbrufen = Kontoauszug, HKKDM = Kontoauszug, Berechtigung_BuchAz = Kontoauszug,
            Berechtigung_Kontodaten = Kontoauszug,
            KontoAlias = KontoMedien, KontoZugaenge = KontoMedien, NewMedium = KontoMedien,
            userMultiBank = KontoMedien, aEquityCompleteness = KontoMedien,
            KundenmeldungAnBank = Kundenmeldung, aNewBroadcast = Kundenmeldung,
            LastschriftTermin = LastTermin,
            LBS = LBSBauspar,
            LuecksUeberbuch = OnlTermin, GetBestand = OnlTermin, ttDauerauftrag = OnlTermin,
            Berechtigung_DaueraufZ = OnlTermin, Berechtigung_TermAz = OnlTermin,
            PotenLast = LastCheck, funcUmsTimer = LastCheck,
            PZAbgleich = PlanEingang, FktAutoPlan = PlanEingang, Options_Funktion47 = PlanEingang,
            PZUebersicht = PlanZahl, Chain53 = PlanZahl, afBearbAuftr = PlanZahl, rauUmsEinPlan = PlanZahl,
            RechteVerwaltung = Rechte, RechteMenu = Rechte, UserRights = Rechte,
            Regeln = RegelEdit, rauUmsExp = RegelEdit,
            ZahlungsdateienExportieren = Sammel, Sammelauftraege = Sammel, SEPASammelmassenzahlungen = Sammel,
            background_sammelauf = Sammel, aEditCollectiveOrder = Sammel, HbQueueAdd = Sammel,
            ManuellErlaubt = Sammel, rauUmsZahlung = Sammel, MibelixB_Import_DTA_Sammel = Sammel,
            Berechtigung_Sammel = Sammel,
            SammelAuftraegeEZU = SammelEchtzeit, flbSepaEzueb = SammelEchtzeit,
            SammelRuecklast = SammelRueck,
            Screenscraping = Ssc, SSC = Ssc, SSCG = Ssc, Neues_Konto_Screenscraping_anlegen = Ssc,
            ScScDKB = Ssc_DKB,
            TagesgeldOptimierer = Tagesgeld,
            Terminauftraege = TerminManuel, UseManuell = TerminManuel,
            UmsatzDateiverknuepfung = UmsDateiZuor, AdminOptionen = UmsDateiZuor,
            UmsatzEditieren = UmsEdit, Transkationen = UmsEdit, feHBCI = UmsEdit, rauUmsSplit = UmsEdit,
            UmsatzDruckUmgekehrterReihenfolge = UmsDruckAbsteigend,
            UmsatzVorschau = UmsVorschau, AbfrageVorschau = UmsVorschau, allowTerminUmsatzView = UmsVorschau,
            Automat = UmsVorschau, fcOnlineBanking = UmsVorschau,
            USB_Version = USBVersion,
            Users = UserFull, FktAllUsers = UserFull, FktUserChange = UserFull, UserAddUser = UserFull,
            UserLoginNew = UserFull, BenutzerDatenbankenAnzeige = UserFull, benutzerVerwalten = UserFull,
            aPersonalManaging = UserFull,
            VerwaltungWiederkehrend = Wiederkehrend, MultiPayModule = Wiederkehrend,
            zero1ZahlungDurchfuehren = Wiederkehrend,
            VWFreigabe = ZahlDateiFreigabe,
            EZU = ZahlEchtzeit, SEPA_Instant = ZahlEchtzeit, eSepaInstant = ZahlEchtzeit,
            OfflineBuchungSplitten = ZahlOffSplit, OfflineBuchungenSplit = ZahlOffSplit,
            IDC_MENU_SPLIT = ZahlOffSplit,
            Platzhalter = ZahlPlatzhalter,
            QRCode_lesen = ZahlQRCode, ttQRScan = ZahlQRCode,
            QRCode_anzeigen = ZahlQRExport, ttqrExport = ZahlQRExport,
            RechnungZahlungErstellen = ZahlRechnungen, ANCUrteile = ZahlRechnungen,
            SkontoInVWZ = ZahlSkontoText,
            VorlagenGroesserLimit = ZahlVorlagen,
            ZUGFeRD_Auswerten = ZahlZUGFeRD, ttqrZugferd = ZahlZUGFeRD,
            BanKostenstellen = Kostenstellen, KostenstellenAnzeigen = Kostenstellen, fKostenstelle = Kostenstellen,
            fctDoKostenstellen = Kostenstellen, pKostenstellen = Kostenstellen,
            Drucken = PrintAll, DruckenAufträge = PrintAll, fcDruckAuftraege = PrintAll,
            fcDruckÜberweisung = PrintAll, TransferPrint = PrintAll, f00301_Ausdrucken = PrintAll,
            Chain01 = PrintAll, Pruefung = PrintAll,
            aPrintPayment = UmsShowFull, bKeinen90Tage = UmsShowFull,
            fkassenbuchkontoauszug = DruckAuszug,
            CAMT = ExportCamt,
            DATEV = ExportDatev,
            A35Importieren = ImportAutoOrdner, A49Einplanen = ImportAutoOrdner,
            ALFOPOS_Start = ImportOpos,
            MibelixHBCISend = Online, SendOnline = Online, HKCSE = Online, Berechtigung_Bereitst = Online,
            HKDSE = Lastschrift, HKDSW = Lastschrift, Berechtigung_SEPA = Lastschrift,
            IntDauerauftrag = Umbuchung, UmbuchungAndere = Umbuchung, rauUmbuchungErstellen = Umbuchung,
            Rechnung = Rechnungen, Neues_Rechnungs_Konto_anlegen = Rechnungen,
            UMSNEU_PLANUNG = Planung, aBCSetting = Planung, aEinstellung = Planung,
            aPaymentCenter = Zahlungsverkehr, frmZahlungsverkehr = Zahlungsverkehr,
            /// <summary>
            /// This Skonto is a mibelixFunctions alias of EmpfSkonto. The member Skonto of
            /// mibelixSettings is unrelated, since each enum has its own names and numbers.
            /// </summary>
            Skonto = EmpfSkonto,
            OptTextbausteine = Textbausteine,
            ttEPay = EPay,
            FktSQLServer = SQLServer,
            Einstellungen = Layout,
            /// <summary>
            /// A bare member added after this alias would take Kreditkartenabrechnungen (115) plus
            /// one, 116, the value GPZImport already has.
            /// </summary>
            Berechtigung_EKR = Kreditkartenabrechnungen,
        }

        /// <summary>Typ der Gruppen in der Tabelle Gruppen (1 = Kontengruppen).</summary>
        public enum mibelixGruppenTyp { cbKonten = BanCoKonstanten.GRP_TYP_KTO }

        /// <summary>Spalte Typ der Tabelle Aufträge (0 = offen, 1 = gesendet).</summary>
        public enum eAuftragTyp { KontoAufträge = BanCoKonstanten.AUFT_TYP_OFFEN }
        /// <summary>Spalte Status der Tabelle Aufträge (0 = sendebereit).</summary>
        public enum eAuftragStatus { OffenerAuftrag = 0 }

        /// <summary>
        /// Einstellung SperrenNach (Minuten bis zur Sperre): -1 = keine Sperre vorhanden (Anzeige
        /// ausblenden), 0 = nie sperren; die Optionsseite bietet -1 bis 90 an.
        /// </summary>
        public enum SperrenTyp { NichtVorhanden = -1, Nie = 0 }

        /// <summary>Spalte Status der Umsätze: 1 = neu abgeholt (UMS_STATUS_NEU), 0 = alt.</summary>
        public enum mibelixUmsStatus { alt = 0, neu = BanCoKonstanten.UMS_STATUS_NEU }

        /// <summary>
        /// Spalte Typ der Tabelle Bestand (BanCoKonstanten.BE_TYP_*), wie clsGVs die Bestände der
        /// Bank löscht: Einzahlung = terminierte SEPA-Überweisung (HKCSL), Auszahlung = terminierte
        /// SEPA-Lastschrift (HKDSL), Dauerauftrag (HKCDL), Lastschrift = SEPA-Dauerlastschrift
        /// (HKDDL). Die "immer aktuellen" Typen Giro bis Depot schreibt kein Teil des Programms; sie
        /// haben eigene, sonst unbenutzte Nummern.
        /// </summary>
        public enum mibelixBestandTyp
        {
            typDauerauftragAlt = BanCoKonstanten.BE_TYP_DA_ONLINE,
            typEinzahlung = BanCoKonstanten.BE_TYP_SEPA_TU_ONLINE,
            typAuszahlung = BanCoKonstanten.BE_TYP_SEPA_LAS_ONLINE,
            typDauerauftrag = BanCoKonstanten.BE_TYP_SEPA_DA_ONLINE,
            typLastschrift = BanCoKonstanten.BE_TYP_SEPA_LAS_DA,
            ktoPlanEingang = BanCoKonstanten.BE_TYP_PLAN_EIN,   // geplanter Zahlungseingang
            /// <summary>
            /// DafueUms is an alias, so it and ktoPlanEingang name the same Typ value and match
            /// each other in comparisons and switches.
            /// </summary>
            DafueUms = ktoPlanEingang,
            /// <summary>
            /// These five are literal numbers and not in sequence, so each keeps its value wherever
            /// members are added; none of them follows from the constants above.
            /// </summary>
            typGiro = 3,
            typSchließung = 10,
            typÜberzugSVerw = 11,
            typNoPosition = 18,
            typDepot = 19
        }

        /// <summary>
        /// None is 0 and the original pages run to Zusatz at 42. The appended block takes 43
        /// (PgVertrNeu) to 50 (PgTermReiter), and GetPageColor and GetPageTitle switch on these
        /// numbers.
        /// </summary>
        public enum mibelixPages
        {
            None = 0,
            Auftraege,
            AuftraegeOffen,
            AuftraegeGesendet,
            Auswertung,
            Budgetplanung,
            Datei,
            Depot,
            DepotChart,
            DepotKauf,
            DepotTop,
            DepotOrderbuch,
            Favoriten,
            Freistell,
            Handy,
            InfosVonMibelix,
            KIM,
            Kontenverwaltung,
            Kontoauszuege,
            Kundenmeldung,
            MainMenu,
            Nachrichten,
            Planung,
            PlanLast,
            PlanZahl,
            Rechnungen,
            Ruecklastschriften,
            Sammel,
            Sicherheit,
            Start,
            Suche,
            Uebersicht,
            Umsaetze,
            Umsatzliste,
            Umsatzvorschau,
            Vertraege,
            Verwalten,
            Wiederkehrend,
            ZahlDateiFreigabe,
            Zahlung,
            Zahlungsverkehr,
            Zugaenge,
            Zusatz,
            // neue Einträge (nur am Ende anfügen)
            PgVertrNeu, PgVertrAend, PgUmsaetzeMulti, wfrmPageEchtzeit, toolbarmitte, PgTermEinzel, PgTermMehrfach, PgTermReiter,
            // weitere Namen der Aufrufer für bestehende Einträge
            Active = None, Invalid = None, NotSet = None, UNBEKANNT = None, Undefiniert = None, none = None,
            /// <summary>
            /// All nine aliases of None, among them Active and Invalid, get Brushes.Black from
            /// GetPageColor and "---" from GetPageTitle.
            /// </summary>
            global = None, segment = None, wpfErw = None,
            OverView = Uebersicht, UEBERSICHT = Uebersicht, aUebersicht = Uebersicht, paUebersicht = Uebersicht,
            allgemein = Uebersicht,
            Startseite = Start, paUebersichtAlle = Start,
            Turnover = Umsaetze, KtoUmsaetze = Umsaetze, pgNavigation = Umsaetze, UmsatzGrid = Umsaetze,
            paUmsaetze = Umsaetze, umsaetze = Umsaetze, mibelixTools = Umsaetze, PgUmsaetze = Umsaetze,
            DiaryUmsatz = Umsatzliste, paUmsaetzeAlle = Umsatzliste, umsatzliste = Umsatzliste,
            PgUmsaetz7 = Umsatzliste,
            DiaryAvis = Umsatzvorschau, PgProtokoll = Umsatzvorschau,
            DiaryEDObrief = Kontoauszuege, kontoauszug = Kontoauszuege, PgAuszuege = Kontoauszuege,
            m4mu_Turnover = Auswertung, ptAktuell = Auswertung, PgUmsDelegiert = Auswertung,
            Zahlungen = Zahlung, cZahlung = Zahlung, FormZahlungNeben = Zahlung, pgOfflineAuftrag = Zahlung,
            PgZahlungsform = Zahlung,
            /// <summary>
            /// PgKontoauszug maps to Sammel (27), not to Kontoauszuege, so it gets the Sammel color
            /// and the title "Sammelaufträge".
            /// </summary>
            Sammelauftrag = Sammel, sammelaeuftr = Sammel, WorkingPage = Sammel, PgKontoauszug = Sammel,
            Payment1 = Zahlungsverkehr, Statusinfo = Zahlungsverkehr,
            LimitBookings = Wiederkehrend,
            OpenOrders = Rechnungen,
            Bankmeldungen = Ruecklastschriften,
            Orders = Auftraege, AuftraegePage = Auftraege, auftraege = Auftraege, pAuftraege = Auftraege,
            PgAufträge = Auftraege,
            EigeneOrder = AuftraegeOffen, AuftraegeNeuPage = AuftraegeOffen, pgAuftraege = AuftraegeOffen,
            pgAuftragNeu = AuftraegeOffen, FormAuftragsliste = AuftraegeOffen, FormAuswertung = AuftraegeOffen,
            /// <summary>
            /// PgAuftrEinzel and PgAuftrMehrfach are aliases of AuftraegeOffen and
            /// AuftraegeGesendet, while PgTermEinzel and PgTermMehrfach above are members of their
            /// own with values 48 and 49.
            /// </summary>
            PgAuftrEinzel = AuftraegeOffen,
            WorkingOrder = AuftraegeGesendet, pgAuftraegeSent = AuftraegeGesendet,
            PgAuftrMehrfach = AuftraegeGesendet,
            Settings = Planung,
            Basis_Data = PlanZahl,
            Zus_Data = PlanLast, Lastschrift = PlanLast,
            SaldoEinstellung = Budgetplanung, PgBudgetlauf = Budgetplanung,
            Portfolio = Depot, aDerivate = Depot, PgBestand = Depot,
            Depot_Analyse = DepotChart,
            Depot_Summary = DepotTop, ebWertpapier = DepotTop,
            FIFO_Summary = DepotKauf,
            bookingList = DepotOrderbuch,
            Additional = Zusatz,
            m4mu_WebCenter = Freistell,
            Mailversand = Handy,
            /// <summary>
            /// Einstellungen here is Kontenverwaltung (17), whereas in mibelixFunctions
            /// Einstellungen is an alias of Layout.
            /// </summary>
            Personen = Kontenverwaltung, KontoVerwaltung = Kontenverwaltung, Einstellungen = Kontenverwaltung,
            project = Vertraege, PgVertraege = Vertraege,
            m4mu_bankfolder = Zugaenge, Setup = Zugaenge, ChipVerw = Zugaenge, Chipverwaltung = Zugaenge,
            BroadcastList = Nachrichten, hilfe = Nachrichten,
            Nachricht_Neu = Kundenmeldung,
            Nachricht_iO = KIM, mitBankSupp = KIM,
            Nachricht_Alle = InfosVonMibelix, mitBancoSupp = InfosVonMibelix,
            /// <summary>
            /// A bare member added after this alias would take Suche (30) plus one, 31, the value
            /// of Uebersicht.
            /// </summary>
            PgUmsSuche = Suche,
        }

        /// <summary>
        /// DruckBeleg is 1, CamtEinzelposten, the last original entry, is 132, and the appended
        /// block runs from DafueShowStart (133) to DruckUmsKategorie (143). UmsatzPlanungUngeprueft
        /// at the end is set to 1 and so compares equal to DruckBeleg and FragenAufRechnung;
        /// GetFlag given it reads the DruckBeleg flag. UmsZahlVWZHinzu and UmsZahlBetragAb exist
        /// here and in mibelixSettings with different numbers.
        /// </summary>
        public enum mibelixFlags
        {
            None = 0,
            DruckBeleg,
            DruckSdoUmsDetails,
            OffAuftrFragen,
            SendIfOnline,
            UmsNeuShow,
            UmsNeuRead,
            UmsNeuIfExist,
            ShowAuftragNeu,
            AuszgKundenInfos,
            SaldoAbrufDatum,
            CheckCardInserted,
            AuszugInDB,
            BelegSammelDetails,
            AuszgAbrufEKP,
            AuszgUseSubDir,
            DruckBetrFarbig,
            DruckUmsKatFull,
            DruckBelegLast,
            DruckQuerformat,
            DruckEinzeilig,
            AuswShowNulls,
            AuswVwzDetails,
            AuswBuchDetailNotiz,
            UmsShowOffen,
            UmsMehrzeilig,
            UmsAutoResize,
            UmsReadManual,
            UmsShowMT942,
            UmsCheckLas,
            ShowMsgKorrekturbuchung,
            UmsVwzJoin,
            UmsZahlVWZHinzu,
            UmsZahlBetragAb,
            UmsDruckSaldo,
            UmsBelegRelativ,
            UmsPayPalShowAll,
            UmsRegelAssAuto,
            UmsVorKalenderMonat,
            UmsRegelAnwenden,
            UmsDruckAbsteigend,
            UmsDruckEndToEndId,
            AnzOptExpert,
            AnzKontenSaldo,
            AnzKontenIcon,
            AutoClose,
            AutoDisconnect,
            ShowInsertMedium,
            SaldoCheck,
            ShowTan,
            UsePinPad,
            SendAutoSdo,
            SendAutoUms,
            SendAskReq,
            ShowKIM,
            OnlUseSoftPad,
            OnlWarnCapsLock,
            ParserLog,
            OnlPinPadShift,
            OnlPinPadNumbers,
            OnlAbrufSofortSnd,
            OnlShowConnWin,
            OnlNetLog,
            OnlAbrufAlleKonten,
            OnlShowMultiMedien,
            OnlAbrufMaxTage,
            ReminderInTray,
            BudgetUmsWarnung,
            BudgetSummeJahr,
            SammelAssistent,
            SammelEinzelbuchung,
            SammelWiederkFaellig,
            SammelCheckDoppel,
            AutoAbrufShow,
            AutoAbrufFirstShown,
            AutoAbrufAskSend,
            EbicsMT940Save,
            EbicsMT940Replace,
            EbicsTrace,
            EbicsVmk,
            SSCShowBrowser,
            SSCExtendedLog,
            SSCSingleStep,
            ZahlAutoComplete,
            ZahlSaveEmpf,
            ZahlEmpfBetrag,
            ZahlShowCtrlWin,
            ZahlUseDefaultKonto,
            ZahlNeuStop,
            ZahlAutoEPay,
            ZahlSaveAllEmpfZahl,
            ZahlShowOfflineWin,
            ZahlSkontoInVwz,
            ZahlShowNurEmpf,
            ZahlFavRechts,
            ZahlShowSendCtlWin,
            ZahlEmpfVwz,
            ExAutoADO,
            ExAutoPrgEnd,
            ExMT940Warnung,
            ImVariant,
            ImFormat,
            ImKonto,
            ImXMLPassThrough,
            ImXMLDeleteAfterImport,
            ImXMLCopyAfterImport,
            ImXMLOneSammel,
            ImZahlSammel,
            ImZahlEinzel,
            ImZahlSent,
            ImZahlMultiPay,
            ImZahlSaveEmpf,
            ImSaveProfile,
            BackupAuto,
            LoginAuto,
            USBShowStart,
            BackupWarn,
            BackupZip,
            BackupUnzipDel,
            BackupAutoAsk,
            PlanStartShow,
            PlanAbrufShow,
            MenuAutoShow,
            MenuMinimized,
            PayPalDetailsAbruf,
            ZahlFocusHighlight,
            AuswSitzungSave,
            DruckKontoinhaber,
            ZahlCheckDoppelt,
            RechCheckFaellig,
            ZahlLastShowAutoSammel,
            DruckDatumUhrzeit,
            CamtEinzelposten,
            // neue Einträge (nur am Ende anfügen)
            DafueShowStart, DataCodeChanged, KeinHttpClientWCopyV4, Minimalbetrieb, Online, SEND_NOW_DEFAULT,
            SendManuSperr, TrxPerPageA4, UMBOFFL_TEXT, flagSofortUpload, DruckUmsKategorie,
            // weitere Namen der Aufrufer für bestehende Einträge
            // Meldungs-Optionen ohne Einstellung (MsgBox ohne Merk-Flag)
            DoNotSendToHbLog = None, ImportantMessage = None, UserAction = None, WriteOnlyToLog = None,
            /// <summary>
            /// These names equal None (0) and share its number; a switch on a mibelixFlags value
            /// can't tell them apart from None.
            /// </summary>
            UmsatzNormal = None,
            // Vorgabe-Schaltfläche der MsgBox (kein Flag, daher unter 0: die Merk-Option bleibt verborgen)
            MsgBox_DefButton1 = -1, MsgBox_DefButton2 = -2,
            /// <summary>
            /// Every member from here on has an initializer. A bare one at this point would follow
            /// MsgBox_DefButton2 and get -1, the value of MsgBox_DefButton1.
            /// </summary>
            AuszgSaveInDB = AuszugInDB,
            AuszugSubDir = AuszgUseSubDir,
            AutoAbrufAnzeigen = AutoAbrufShow,
            AutoAbrufChanged = AutoAbrufAskSend,
            BackupManualWarn = BackupWarn,
            CheckPlanEingang = PlanStartShow, OptionenFlag60 = PlanStartShow,
            OptionenFlag61 = PlanAbrufShow,
            DblEntriesQuestionOnSend = ZahlCheckDoppelt,
            EbicsSaveMt94X = EbicsMT940Save,
            EbicsSaveMt94XReplace = EbicsMT940Replace,
            FragenAufRechnung = DruckBeleg,
            Hinweis_Gelesen11 = CheckCardInserted,
            Hinweis_Gelesen3 = OffAuftrFragen,
            /// <summary>
            /// Three names resolve to MenuAutoShow, so reading or setting any of them touches the
            /// same flag.
            /// </summary>
            MenuFav_Open = MenuAutoShow, RibbonAuto = MenuAutoShow, showframeRibbonUnsichtbar = MenuAutoShow,
            RibbonMinimized = MenuMinimized,
            NeueKIMMeldungen = ShowKIM, alsAngemeldetDarstellen = ShowKIM,
            NeueUmsLeerAnzeigen = UmsNeuIfExist,
            NeueUmsaetzeAnzeigen = UmsNeuShow,
            OPTION_VVK_ABRUFEN = UmsShowMT942,
            SaldenweitergabeAutom = SendAutoSdo,
            UmsatzWeitergabeAutom = SendAutoUms,
            ShowComm = OnlShowConnWin,
            ShowMsgBoxes = OnlWarnCapsLock, mibelixNoCapsLock = OnlWarnCapsLock,
            ShowTAN = ShowTan,
            TREnblAutoVorschlag = ZahlAutoComplete,
            TREnblFrageOff = ZahlShowOfflineWin,
            TREnblSkonToVwz = ZahlSkontoInVwz,
            TREnblSpeicherBetrag = ZahlEmpfBetrag, ZaRetAm = ZahlEmpfBetrag,
            TREnblSpeicherVZW = ZahlEmpfVwz,
            TREnblSpeicherZahlung = ZahlSaveAllEmpfZahl,
            TREnblTriggerEPay = ZahlAutoEPay,
            TRNeueZahlung = ZahlShowCtrlWin, ZeigeSave = ZahlShowCtrlWin,
            TRBTANeueZahlung = ZahlShowSendCtlWin, ZeigeUeberweisung = ZahlShowSendCtlWin,
            TRSpeicherNeuerEmpf = ZahlSaveEmpf, ZahlCreateNew = ZahlSaveEmpf,
            UmsCheckMissing = ShowMsgKorrekturbuchung,
            UmsZahlBetragAbziehen = UmsZahlBetragAb,
            UmsatzLastCheck = UmsCheckLas,
            UmsatzListe_VWZ_All = AuswVwzDetails,
            UseSammelLast = ZahlLastShowAutoSammel,
            UserLoginNoPopup = LoginAuto,
            ZahlBelegImmerLetzterNeuerSatz = DruckBelegLast,
            ZahlView4_Konto = ZahlUseDefaultKonto,
            ZeigeImmerSendeListe = OnlShowMultiMedien,
            debugLog = OnlNetLog,
            lFlagExtendedLog = EbicsTrace,
            lFlagParserLog = ParserLog,
            flagKontoauszugMT940Holen = AuszgAbrufEKP,
            saldokassenbuch = UmsDruckSaldo,
            // Werte der Spalte Umsätze.Flags (1 = Dauerauftrag-Umsatz noch abgleichen)
            UmsatzPlanungUngeprueft = 1,
        }

        /// <summary>
        /// Registration levels with gaps between their numbers (10, 15, 20, 30, 35). Within this
        /// class only VersionText reads them.
        /// </summary>
        private enum mibelixCommRegVer
        {
            RegBasis = 10,
            RegEasy = 15,
            RegSpezial = 20,
            RegProfi = 30,
            RegBusiness = 35
        }

        #endregion

        #region Variablen

        /// <summary>
        /// Folder name that GetSettDefaultPath appends to the common and per-user application-data
        /// folders.
        /// </summary>
        private const string BANCO10 = "MIBELIXBanCo10";
        /// <summary>
        /// File name used in place of Paths.ini by SetSettingPaths and SetSettingPathsWithMove when
        /// IsUSBVersion is true.
        /// </summary>
        private const string INI_USB = "USB.ini";
        /// <summary>
        /// Exposed through Farben; created during type initialization, independent of whether the
        /// serializer could be built.
        /// </summary>
        private static clsFarben mFarben = new clsFarben();
        /// <summary>
        /// Stays null until SetAllUserFiles succeeds. Flag, Setting, SettAllUser, GetPageColor and
        /// the window-position helpers dereference it, so they throw NullReferenceException while
        /// it is null.
        /// </summary>
        private static MibelixSerializer mSerialise = null;
        /// <summary>
        /// Empty until SettingsFile is assigned and LoginUser has returned for that file.
        /// </summary>
        private static string mSettFile = "";
        private static colRechte mRechte = new colRechte();
        /// <summary>
        /// Static field initializers run in textual order before the static constructor body, so
        /// this object exists when the constructor calls ReadPaths.
        /// </summary>
        private static MibelixPaths mPath = new MibelixPaths();

        /// <summary>
        /// Parent for the windows opened by ShowOptions, InputBox and the MsgBox overloads that
        /// build a MsgBox window; while it is null they open without an owner.
        /// </summary>
        public static Window Owner = null;

        #endregion

        #region Konstruktor und Destruktor

        static BralaLia()
        {
            try
            {
                // Runs before GetSettingPaths, which reads mPath.IsUSBVersion and mPath.Root, and
                // before SetAllUserFiles, which reads mPath.FixData.
                mPath.ReadPaths();

                // The all-user file is set up only when both settings folders were found or
                // created. On false the error was already shown and mSerialise stays null.
                if (GetSettingPaths())
                {
                    SetAllUserFiles();
                    // SetAllUserFiles leaves mSerialise null after its own message box when it
                    // cannot copy the template, and this check then shows a second one.
                    if (mSerialise != null)
                    {
                        // Hands the serializer and paths to MibelixConfig, which GetSetting,
                        // SetSetting, GetFlag and SetFlag call.
                        MibelixConfig.SetSerialize(mSerialise, mPath);
                        // Points the serializer at the template Options.aop10 in the fixed-data
                        // folder, the same file SettingsFile copies for a new user.
                        mSerialise.FixData = mPath.FixData + "Options.aop10";
                    }
                    else
                    {
                        MessageBox.Show("Serialiser konnte nicht erzeugt werden", "BralaLia");
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are caught, so the type still initializes and later calls do not meet
                // a TypeInitializationException; they may find mSerialise null instead.
                MessageBox.Show(e.ToString(), "BralaLia Konstruktor");
            }
        }

        #endregion

        #region Einstellungsdateien

        public static string SettingsFile
        {
            get { return mSettFile; }
            // A missing file is first created as a copy of the template. If that copy fails the
            // setter shows the error and returns, leaving mSettFile and the logged-in user as they
            // were.
            set
            {
                //alles neue anlegen oder upgraden
                if (!File.Exists(value))
                {
                    try
                    {
                        string file = mPath.FixData + "Options.aop10";
                        // File.Copy throws if the target folder does not exist or the template is
                        // missing, and both cases land in the catch below.
                        File.Copy(file, value);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Optionen-Datei konnte nicht angelegt werden:\n" +
                                        value + "\n" +
                                        "\n" +
                                        "Fehler:" + e.Message);
                        return;
                    }
                }
                // LoginUser gets the file plus the layout and per-user folders. mSettFile is
                // stored only after it returns, so an exception from it leaves the old value.
                mSerialise.LoginUser(value, mPath.Layouts, mPath.CurUser);
                mSettFile = value;
                // Reapplies the proxy from the newly loaded user's flags and settings; passing
                // null configures no socket.
                SetProxy(null);
            }
        }

        /// <summary>
        /// Reads mSerialise.CurUser directly, so it throws while the serializer is null and returns
        /// the Flags object of whichever user the serializer currently holds.
        /// </summary>
        public static Flags Flag
        {
            get { return mSerialise.CurUser.Option.Flag; }
        }

        /// <summary>
        /// Any exception, for example with no user loaded yet, shows a message box with its text
        /// and reads as false. A caller therefore can't tell an unset flag from a failed read.
        /// </summary>
        public static bool GetFlag(mibelixFlags flag)
        {
            try
            {
                return MibelixConfig.GetFlag(flag);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "BralaLia.GetFlag");
                return false;
            }
        }

        /// <summary>
        /// Unlike GetFlag there is no catch here: exceptions from MibelixConfig reach the caller.
        /// </summary>
        public static void SetFlag(mibelixFlags flag, bool newValue)
        {
            MibelixConfig.SetFlag(flag, newValue);
        }

        /// <summary>
        /// Like Flag, this reads mSerialise.CurUser directly and throws while the serializer is
        /// null.
        /// </summary>
        public static Settings Setting
        {
            get { return mSerialise.CurUser.Option.Setting; }
        }

        /// <summary>
        /// Holds the data of the all-user file created by SetAllUserFiles, and throws
        /// NullReferenceException when the serializer couldn't be created.
        /// </summary>
        public static AllUsers SettAllUser
        {
            get { return mSerialise.AllUsers; }
        }

        public static MibelixPaths Paths
        {
            get { return mPath; }
        }

        /// <summary>
        /// Decides whether the settings live in the Optionen folder under the program root and
        /// whether USB.ini replaces Paths.ini.
        /// </summary>
        public static bool IsUSBVersion
        {
            get { return mPath.IsUSBVersion; }
        }

        /// <summary>
        /// Every exception becomes an empty string, so a missing serializer or an unreadable
        /// setting looks like an empty value; GetLong turns that "" into 0.
        /// </summary>
        public static string GetSetting(mibelixSettings setting)
        {
            try
            {
                return MibelixConfig.GetSetting(setting);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Exceptions are swallowed, so a failed write leaves no trace for the caller.
        /// </summary>
        public static void SetSetting(mibelixSettings setting, string newValue)
        {
            try
            {
                MibelixConfig.SetSetting(setting, newValue);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gibt wie bei alten VB-BanCo-Versionen einen Zahlenwert zurück
        /// (der je nach Vorzeichen hex oder dec interpretiert wurde)
        /// </summary>
        public static Int32 GetLong(mibelixSettings setting)
        {
            try
            {
                string val = GetSetting(setting);
                Int32 intVal = 0;
                // A value such as "&H1F" is read as hex after dropping the two-character prefix,
                // so "1F" gives 31. "&HFFFFFFFF" gives -1 because HexNumber fills all 32 bits. The
                // check is case-sensitive, so "&h1F" skips this branch, fails TryParse and returns
                // 0.
                if (val.StartsWith("&H"))
                {
                    intVal = Int32.Parse(val.Substring(2), System.Globalization.NumberStyles.HexNumber);
                    return intVal;
                }
                // Decimal text such as "-5" gives -5. Empty or non-numeric text gives 0, which
                // callers cannot tell from a stored 0.
                if (Int32.TryParse(val, out intVal)) return intVal;
                
                return 0;

            }
            catch (Exception)
            {
                // Reached when the hex part is not valid hex, such as "&HZZ", or holds more than
                // eight hex digits.
                return 0;
            }
        }

        /// <summary>
        /// Reads CurUser and AllUser from section Paths. A blank value keeps what the caller passed
        /// in, so callers set the defaults first. Both reads finish before either ref is assigned,
        /// so if either throws, both stay untouched.
        /// </summary>
        public static void ReadPathsIni(string PathsIni, ref string CurUser, ref string AllUser)
        {
            try
            {
                string cu = clsINIFile.ReadIniValue(PathsIni, "Paths", "CurUser");
                string au = clsINIFile.ReadIniValue(PathsIni, "Paths", "AllUser");

                if (!string.IsNullOrWhiteSpace(cu)) CurUser = cu;
                if (!string.IsNullOrWhiteSpace(au)) AllUser = au;
            }
            catch (Exception x)
            {
                MessageBox.Show("Fehler bei ReadPathsIni:" + x.ToString(), "BralaLia");
            }
        }

        /// <summary>
        /// Only the all-user file BanCoAll.ini in mPath.AllUser is supported. AllUser = false shows
        /// a notice and returns "", as does any exception.
        /// </summary>
        public static string ReadIni(string Section, string Key, bool AllUser)
        {
            try
            {
                if (AllUser) return clsINIFile.ReadIniValue(mPath.AllUser + "BanCoAll.ini", Section, Key);
                else
                {
                    MessageBox.Show("ReadINI wird nur noch für AllUser unterstützt", "BralaLia");
                    return "";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Uses the same file as ReadIni but has no catch, so write errors propagate; AllUser =
        /// false only shows a notice and writes nothing.
        /// </summary>
        public static void WriteIni(string Section, string Key, string Value, bool AllUser)
        {
            if (AllUser) clsINIFile.WriteIniValue(mPath.AllUser + "BanCoAll.ini", Section, Key, Value);
            else
            {
                MessageBox.Show("WriteINI wird nur noch für AllUser unterstützt", "BralaLia");
            }
        }

        /// <summary>
        /// Creates both folders, then records them in an ini file in the default all-user folder
        /// only when they differ from the defaults; choosing the defaults deletes Paths.ini
        /// instead. The comparison is an exact string match, so a default ending in a backslash and
        /// the same folder typed without one count as different and still write the file. The
        /// method returns true once it reaches the end, and errors from creating folders or writing
        /// are thrown to the caller.
        /// </summary>
        public static bool SetSettingPaths(string AllUser, string CurUser)
        {
            // di and df are the default all-user and per-user folders, each ending in a backslash,
            // and the new paths are compared with them below.
            string di = GetSettDefaultPath(true);
            string df = GetSettDefaultPath(false);

            // Falls die eingegebenen Pfade schon existieren, dann übernehmen.
            // Andernfalls versuchen sie zu erzeugen.

            if (!Directory.Exists(CurUser))
            {
                Directory.CreateDirectory(CurUser);
            }
            if (!Directory.Exists(AllUser))
            {
                Directory.CreateDirectory(AllUser);
            }

            // Nur, wenn die Pfade anders als die neuen Standardpfade sind,
            // wird die Paths.ini erzeugt bzw. wieder entfernt, 
            // damit nicht bei jedem Start die leere Paths.ini erzeugt wird.
            if (AllUser != di || CurUser != df)
            {
                string ini_file;
                // Immer im Installationsverzeichnis der Programmdateien
                if (IsUSBVersion)
                {
                    // In USB mode the file is USB.ini in the default all-user folder instead of
                    // Paths.ini.
                    ini_file = di + INI_USB;
                }
                else
                {
                    // ggf Spezialpfad anlegen
                    // (oder in Loginmain, falls von Optionsdlg aus aufgerufen wird)
                    if (!Directory.Exists(di))
                    {
                        // The default all-user folder can differ from AllUser, so it is created
                        // here to hold Paths.ini.
                        Directory.CreateDirectory(di);
                    }
                    ini_file = di + "Paths.ini";
                }

                // Both keys are written together, so a later ReadPathsIni finds both values and
                // replaces both defaults.
                clsINIFile.WriteIniValue(ini_file, "Paths", "AllUser", AllUser);
                clsINIFile.WriteIniValue(ini_file, "Paths", "CurUser", CurUser);
            }
            else
            {
                if (!IsUSBVersion)
                {
                    // In this branch AllUser equals di and was created above, so the folder
                    // exists. File.Delete does nothing when Paths.ini itself is absent, and
                    // GetSettingPaths then falls back to the defaults.
                    System.IO.File.Delete(di + "Paths.ini");
                }
            }



            return true;
            //ende: SetSettingPaths
        }

        /// <summary>
        /// Performs the same steps as SetSettingPaths on the same arguments: it creates the
        /// folders, then writes or deletes the ini file by the same comparison and returns true at
        /// the end.
        /// </summary>
        public static bool SetSettingPathsWithMove(string AllUser, string CurUser)
        {
            string di = GetSettDefaultPath(true);
            string df = GetSettDefaultPath(false);

            // Falls die eingegebenen Pfade schon existieren, dann übernehmen.
            // Andernfalls versuchen sie zu erzeugen.

            if (!Directory.Exists(CurUser))
            {
                Directory.CreateDirectory(CurUser);
            }
            if (!Directory.Exists(AllUser))
            {
                Directory.CreateDirectory(AllUser);
            }

            // Nur, wenn die Pfade anders als die neuen Standardpfade sind,
            // wird die Paths.ini erzeugt bzw. wieder entfernt, 
            // damit nicht bei jedem Start die leere Paths.ini erzeugt wird.
            if (AllUser != di || CurUser != df)
            {
                string ini_file;
                // Immer im Installationsverzeichnis der Programmdateien
                if (IsUSBVersion)
                {
                    ini_file = di + INI_USB;

                }
                else
                {
                    // ggf Spezialpfad anlegen
                    // (oder in Loginmain, falls von Optionsdlg aus aufgerufen wird)
                    if (!Directory.Exists(di))
                    {
                        Directory.CreateDirectory(di);
                    }
                    ini_file = di + "Paths.ini";

                }

                clsINIFile.WriteIniValue(ini_file, "Paths", "AllUser", AllUser);
                clsINIFile.WriteIniValue(ini_file, "Paths", "CurUser", CurUser);
            }
            else
            {
                if (!IsUSBVersion)
                {
                    System.IO.File.Delete(di + "Paths.ini");
                }
            }



            return true;
        }

        /// <summary>
        /// Picks the settings folders in layers. It starts from the defaults under the special
        /// folders, then in USB mode uses one Optionen folder under the program root for both,
        /// otherwise Paths.ini overrides if present. Both folders are created if missing and only
        /// then stored in mPath, so mPath.AllUser and mPath.CurUser keep their earlier values when
        /// anything fails.
        /// </summary>
        private static bool GetSettingPaths()
        {
            // Declared before the try so that the catch can show how far the selection got.
            string userSettingsPath = "";
            string allUserSettingsPath = "";

            try
            {
                // liest Pfad zu den Einstellungen

                string di = GetSettDefaultPath(true);
                string df = GetSettDefaultPath(false);

                // Standardeinstellungen: Allgemein und Pers
                allUserSettingsPath = di;
                userSettingsPath = df;

                // ggf. Pfade aus Paths.Ini
                if (mPath.IsUSBVersion)
                {
                    // In USB mode the per-user and all-user folders are the same Root +
                    // "Optionen\" folder, and Paths.ini is not consulted.
                    userSettingsPath = mPath.Root + "Optionen\\";
                    allUserSettingsPath = mPath.Root + "Optionen\\";
                }
                else
                {
                    if (File.Exists(di + "Paths.ini"))
                    {
                        // The user folder goes in as the CurUser ref and the all-user folder as
                        // AllUser; values left blank in the file keep the defaults set above.
                        ReadPathsIni(di + "Paths.ini", ref userSettingsPath, ref allUserSettingsPath);
                    }
                }

                // ggf. anlegen
                if (!Directory.Exists(userSettingsPath))
                {
                    Directory.CreateDirectory(userSettingsPath);
                }
                if (!Directory.Exists(allUserSettingsPath))
                {
                    Directory.CreateDirectory(allUserSettingsPath);
                }

                // Stored only after both folders exist, so SetAllUserFiles and SettingsFile can
                // rely on mPath.AllUser and mPath.CurUser being present folders.
                mPath.AllUser = allUserSettingsPath;
                mPath.CurUser = userSettingsPath;

                return true;
            }
            catch (Exception e)
            {
                // The message shows the paths reached so far, which are still the defaults if the
                // failure came before the overrides.
                MessageBox.Show("Fehler beim Lesen der Einstellungspfade:" + Environment.NewLine +
                    "AllUser = " + allUserSettingsPath + Environment.NewLine +
                    "CurUser = " + userSettingsPath + Environment.NewLine + Environment.NewLine + e.ToString(), "BralaLia GetSettingPath");
                // The constructor then skips creating the serializer.
                return false;
            }
        }

        /// <summary>
        /// The result always ends with a backslash. For example, an ApplicationData of
        /// C:\Users\X\AppData\Roaming gives C:\Users\X\AppData\Roaming\MIBELIXBanCo10\.
        /// </summary>
        private static string GetSettDefaultPath(bool AllUser)
        {
            string path = "";
            // CommonApplicationData holds the files shared by all users, while ApplicationData is
            // the current user's roaming folder.
            if (AllUser) path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            else path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            // Adds a separator only if the special folder lacks one, so the folder name is never
            // preceded by a doubled backslash.
            if (!path.EndsWith("\\")) path += "\\";
            path += BANCO10 + "\\";

            return path;
        }

        #endregion

        #region Berechtigungen

        public static colRechte Rechte
        {
            // Shared collection created during type initialization; every caller of Rechte gets
            // this same object.
            get { return mRechte; }
        }

        /// <summary>
        /// Zeigt, ob eine Funktion angesprochen werden darf.
        /// </summary>
        /// <param name="func">Funktions-ID als mibelixFunctions</param>
        public static bool IsAllowed(mibelixFunctions func)
        {
            // Delegates with bShow = false, so a denied function just returns false without
            // opening a window.
            return clsFreischalt.IsFunctionAllowed(func, false);
        }
        /// <summary>
        /// Zeigt, ob eine Funktion angesprochen werden darf.
        /// Wenn nicht erlaubt, wird auf Wunsch ein Fenster angezeigt.
        /// </summary>
        /// <param name="func">Funktions-ID als mibelixFunctions</param>
        /// <param name="bShow">Wahr: bei Unerlaubt wird ein Fenster mit einem Hinweiss geöffnet.</param>
        public static bool IsAllowed(mibelixFunctions func, bool bShow)
        {
            return clsFreischalt.IsFunctionAllowed(func, bShow);
        }

        /// <summary>
        /// Maps each registration level to its display name. Any other number, such as
        /// (mibelixCommRegVer)25, gives "".
        /// </summary>
        private static string VersionText(mibelixCommRegVer regVer)
        {
            switch (regVer)
            {
                case mibelixCommRegVer.RegBasis:
                    return "Basis-Version";
                case mibelixCommRegVer.RegSpezial:
                    return "Spezial-Version";
                case mibelixCommRegVer.RegProfi:
                    return "Profi-Version";
                case mibelixCommRegVer.RegBusiness:
                    return "Business-Version";
                case mibelixCommRegVer.RegEasy:
                    return "Easy-Version";
                default:
                    return "";
            }
        }
        #endregion

        #region relative und absolute Pfade

        /// <summary>
        /// A relative path is joined to Root and normalized, so Root "C:\Prog\" with
        /// "..\Daten\a.csv" gives "C:\Daten\a.csv". A rooted path, including one without a drive
        /// such as "\Daten", comes back unchanged, and any exception, for example from illegal
        /// characters, returns the input as given.
        /// </summary>
        public static string GetFullPath(string Root, string path)
        {
            try
            {
                if (!Path.IsPathRooted(path))
                {
                    string absPath = Path.Combine(Root, path);
                    return Path.GetFullPath(absPath);
                }
                else
                {
                    return path;
                }
            }
            catch
            {
                return path;
            }
        }
        /// <summary>
        /// Resolves against mPath.Root, the same base GetRelativePath(string) uses, so for a file
        /// below Root the two overloads convert back and forth.
        /// </summary>
        public static string GetFullPath(string path)
        {
            return GetFullPath(mPath.Root, path);
        }

        public static string GetRelativePath(string absPath, string relTo)
        {
            // Paths starting with a backslash, which includes UNC paths such as \\server\share,
            // are returned as they are.
            if (absPath.StartsWith("\\"))
            {
                // Auf ein anderes Laufwerk -> absoluten Pfad benutzen
                return absPath;
            }
            else
            {
                try
                {
                    // new Uri needs an absolute path. A relative absPath throws UriFormatException
                    // and ends in the catch, which shows a message and returns it unchanged.
                    Uri pathUri = new Uri(absPath);
                    // Folder must end in a slash
                    if (!relTo.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    {
                        // Without the trailing separator MakeRelativeUri treats the last folder as
                        // a file name. relTo "C:\Prog" would turn "C:\Prog\Daten\a.txt" into
                        // "Prog/Daten/a.txt" instead of "Daten/a.txt".
                        relTo += System.IO.Path.DirectorySeparatorChar;
                    }
                    Uri folderUri = new Uri(relTo);
                    // MakeRelativeUri yields '/' separators and escapes such as %20 for spaces.
                    // The replace restores backslashes and UnescapeDataString the spaces, so
                    // "Mein%20Ordner/a.txt" ends as "Mein Ordner\a.txt".
                    return Uri.UnescapeDataString(folderUri.MakeRelativeUri(pathUri).ToString().Replace('/', System.IO.Path.DirectorySeparatorChar));
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message + Environment.NewLine +
                                    "AbsPath = " + absPath + Environment.NewLine +
                                    "Relativ = " + relTo, "BralaLia.GetRelativePath");
                    return absPath;
                }
            }

        }
        public static string GetRelativePath(string absPath)
        {
            // Relative to mPath.Root, the base GetFullPath(string) resolves against.
            return GetRelativePath(absPath, mPath.Root);
        }

        /// <summary>
        /// Returns true for any path that doesn't contain the ProgramFilesX86 folder as an exact,
        /// case-sensitive substring. For a path that does, it asks the user, with No as the default
        /// button, and returns true only on Yes.
        /// </summary>
        public static bool PathIsNotProgramFiles(string path)
        {
            string pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            if (path.Contains(pf))
            {
                if (MessageBox.Show("Auf einen Ordner unterhalb des Programmordners\n" +
                    pf + "\nhat das Programm in der Regel keine ausreichenden Schreibrechte." +
                    "\nDies kann zu Problemen führen und wird nicht empfohlen.\n" +
                    "\n" +
                    "Möchten Sie diesen Pfad trotzdem wählen?", "Pfad prüfen", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    return true;
                }
                else return false;
            }
            else return true;
        }

        /// <summary>
        /// DefaultFolder is reduced with Path.GetDirectoryName, so "C:\Daten\a.csv" and "C:\Daten\"
        /// both open "C:\Daten", while "C:\Daten" opens "C:\". With no default the PathUserData
        /// setting is used. Cancel gives "", and any other result returns the chosen folder ending
        /// in exactly one backslash.
        /// </summary>
        public static string BrowseFolder(string Text, string DefaultFolder)
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.Description = "Bitte wählen Sie den gewünschten Pfad für die allgemeinen Einstellungen";

            if (string.IsNullOrWhiteSpace(DefaultFolder)) fbd.SelectedPath = BralaLia.GetSetting(mibelixSettings.PathUserData);
            else fbd.SelectedPath = Path.GetDirectoryName(DefaultFolder);

            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.Cancel) return "";

            if (fbd.SelectedPath.EndsWith("\\")) return fbd.SelectedPath;
            else return fbd.SelectedPath + "\\";
        }

        #endregion

        #region allgemeine Fensterfunktionen
        /// <summary>
        /// Starts Explorer only for an existing folder; files and missing paths do nothing.
        /// </summary>
        public static void OpenExplorer(string path)
        {
            if (Directory.Exists(path)) Process.Start("explorer.exe", path);
        }
        /// <summary>
        /// Shows the options window modally with Owner as parent and false for its constructor
        /// flag, and returns its Result once it closes.
        /// </summary>
        public static bool ShowOptions()
        {
            OptionWindow opt = new OptionWindow(false);
            opt.Owner = Owner;
            opt.ShowDialog();
            return opt.Result;
        }

        public static bool ShowOptions(string Funktion)
        {
            OptionWindow opt = new OptionWindow(false);
            opt.Owner = Owner;
            // ShowPage runs before ShowDialog so the requested page is the one open when the modal
            // window appears; ShowDialog then blocks until it closes.
            opt.ShowPage(Funktion);
            opt.ShowDialog();
            return opt.Result;
        }

        public static bool ShowOptions(bool IsSQLServer)
        {
            // The only overload that passes a caller-chosen value to the OptionWindow constructor;
            // the other two pass false.
            OptionWindow opt = new OptionWindow(IsSQLServer);
            opt.Owner = Owner;
            opt.ShowDialog();
            return opt.Result;
        }

        /// <summary>
        /// Text goes to the prompt and Titel to the window caption. This overload sets Password but
        /// no default text, while the next one sets default text and leaves Password as the window
        /// has it.
        /// </summary>
        public static string InputBox(string Titel, string Text, bool Password)
        {
            InputBox ib = new InputBox();
            ib.Owner = Owner;
            ib.myTitel.Text = Text;
            ib.Title = Titel;
            ib.Password = Password;
            ib.ShowDialog();
            // Result is read after the modal dialog has closed, so it holds whatever the window
            // set while it was open.
            return ib.Result;
        }

        public static string InputBox(string Titel, string Text, string DefaultText)
        {
            InputBox ib = new InputBox();
            ib.Owner = Owner;
            ib.myTitel.Text = Text;
            ib.Title = Titel;
            ib.txtInput.Text = DefaultText;
            ib.ShowDialog();
            return ib.Result;
        }

        public static MessageBoxResult MsgBox(string Text)
        {
            // The title comes from the BanCoKurzName setting, which is "" if the setting can't be
            // read.
            string Titel = BralaLia.GetSetting(mibelixSettings.BanCoKurzName);
            return MsgBox(Text, Titel, MessageBoxButton.OK);
        }
        public static MessageBoxResult MsgBox(string Text, string Titel)
        {
            return MsgBox(Text, Titel, MessageBoxButton.OK);
        }
        public static MessageBoxResult MsgBox(string Text, string Titel, MessageBoxButton button)
        {
            // Setting Owner can throw, for example when the owner window has not been shown yet;
            // the empty catch then lets the box open without an owner instead of failing.
            MsgBox msg = new MsgBox(button);
            try
            {
                msg.Owner = Owner;
            }
            catch { }
            msg.myText.Text = Text;
            msg.Title = Titel;
            msg.ShowDialog();
            return msg.Result;
        }
        public static MessageBoxResult MsgBox(string Text, MessageBoxButton button)
        {
            MsgBox msg = new MsgBox(button);
            try
            {
                msg.Owner = Owner;
            }
            catch { }
            msg.myText.Text = Text;
            // Same title source as MsgBox(string): the BanCoKurzName setting.
            msg.Title = BralaLia.GetSetting(mibelixSettings.BanCoKurzName);
            msg.ShowDialog();
            return msg.Result;
        }
        public static MessageBoxResult MsgBox(string Text, MessageBoxButton button, MessageBoxImage image)
        {
            MsgBox msg = new MsgBox(button, image);
            try
            {
                msg.Owner = Owner;
            }
            catch { }
            msg.myText.Text = Text;
            msg.Title = BralaLia.GetSetting(mibelixSettings.BanCoKurzName);
            msg.ShowDialog();
            return msg.Result;
        }
        public static MessageBoxResult MsgBox(string Text, string Titel, MessageBoxButton button, MessageBoxImage image)
        {
            // Passing the image to the MsgBox constructor is the only difference from the
            // three-argument overload with a title.
            MsgBox msg = new MsgBox(button, image);
            try
            {
                msg.Owner = Owner;
            }
            catch { }
            msg.myText.Text = Text;
            msg.Title = Titel;
            msg.ShowDialog();
            return msg.Result;
        }

        /// <summary>
        /// Uses the system MessageBox rather than the MsgBox window, so the default button is
        /// honoured but Owner is not applied.
        /// </summary>
        public static MessageBoxResult MsgBox(string Text, string Titel, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult)
        {
            //ohne eigenes Fenster mit Standard-Default

            return MessageBox.Show(Text, Titel, button, image, defaultResult);
        }

        public static MessageBoxResult MsgBox(string Text, string Titel, MessageBoxButton button, MessageBoxImage image, mibelixFlags flag)
        {
            // The flag goes only to the MsgBox constructor here; the existing comments in
            // mibelixFlags note that its negative MsgBox_DefButton values mark the default button.
            MsgBox msg = new MsgBox(button, image, flag);
            try
            {
                msg.Owner = Owner;
            }
            catch { }
            msg.myText.Text = Text;
            msg.Title = Titel;
            msg.ShowDialog();
            return msg.Result;
        }
        public static MessageBoxResult MsgBox(string Text, string Titel, MessageBoxButton button, mibelixFlags flag)
        {
            MsgBox msg = new MsgBox(button, flag);
            try
            {
                msg.Owner = Owner;
            }
            catch { }
            msg.myText.Text = Text;
            msg.Title = Titel;
            // Besides passing the flag to the constructor, this overload also assigns it to
            // optFlag.Flag before the dialog opens.
            msg.optFlag.Flag = flag;
            msg.ShowDialog();
            return msg.Result;
        }


        /// <summary>
        /// Related pages share one base color from Colors.Seiten. The Depot subpages use Depot,
        /// Auswertung, Kontoauszuege and Umsatzvorschau use Umsaetze, and Rechnungen and
        /// Wiederkehrend use Zahlungsverkehr. Pages without a case, such as Start, Datei,
        /// Favoriten, Sicherheit, Verwalten and the PgTerm pages, get Brushes.Black. The method
        /// reads mSerialise directly, so it throws while the serializer is null.
        /// </summary>
        public static Brush GetPageColor(mibelixPages page)
        {
            switch (page)
            {
                case mibelixPages.Auftraege:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Auftraege);
                case mibelixPages.AuftraegeOffen:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Auftraege);
                case mibelixPages.AuftraegeGesendet:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Auftraege);
                case mibelixPages.Auswertung:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Umsaetze);
                case mibelixPages.Budgetplanung:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Planung);
                case mibelixPages.Depot:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Depot);
                case mibelixPages.DepotChart:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Depot);
                case mibelixPages.DepotKauf:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Depot);
                case mibelixPages.DepotTop:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Depot);
                case mibelixPages.DepotOrderbuch:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Depot);
                case mibelixPages.Freistell:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Zusatz);
                case mibelixPages.Handy:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Zusatz);
                case mibelixPages.InfosVonMibelix:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Nachrichten);
                case mibelixPages.KIM:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Nachrichten);
                case mibelixPages.Kontenverwaltung:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Zusatz);
                case mibelixPages.Kontoauszuege:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Umsaetze);
                case mibelixPages.Kundenmeldung:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Nachrichten);
                case mibelixPages.MainMenu:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Uebersicht);
                case mibelixPages.Nachrichten:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Nachrichten);
                case mibelixPages.Planung:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Planung);
                case mibelixPages.PlanLast:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Planung);
                case mibelixPages.PlanZahl:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Planung);
                case mibelixPages.Rechnungen:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Zahlungsverkehr);
                case mibelixPages.Ruecklastschriften:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Zahlungsverkehr);
                case mibelixPages.Sammel:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Sammel);
                case mibelixPages.Suche:
                    // Suche is the one page that takes a color from Colors.Farben, the search-text
                    // color, instead of a page color.
                    return mSerialise.Colors.Farben.GetColor(BanCoColors.eColors.Suche_Suchtext);
                case mibelixPages.Uebersicht:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Uebersicht);
                case mibelixPages.Umsaetze:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Umsaetze);
                case mibelixPages.Umsatzliste:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Umsaetze);
                case mibelixPages.Umsatzvorschau:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Umsaetze);
                case mibelixPages.Vertraege:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Zusatz);
                case mibelixPages.Wiederkehrend:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Zahlungsverkehr);
                case mibelixPages.ZahlDateiFreigabe:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Zahlungsverkehr);
                case mibelixPages.Zahlung:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Zahlung);
                case mibelixPages.Zahlungsverkehr:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Zahlungsverkehr);
                case mibelixPages.Zugaenge:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Zusatz);
                case mibelixPages.Zusatz:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Zusatz);
                // Both contract pages fall through to one return and share the Zusatz color.
                case mibelixPages.PgVertrNeu:
                case mibelixPages.PgVertrAend:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Zusatz);
                case mibelixPages.PgUmsaetzeMulti:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Umsaetze);
                case mibelixPages.wfrmPageEchtzeit:
                    return mSerialise.Colors.Seiten.GetColor(mibelixPages.Zahlung);
                default:
                    // Also reached by every alias of None, since they carry the number 0.
                    return Brushes.Black;
            }
        }

        /// <summary>
        /// Pages without a case, such as MainMenu or Start, show "---".
        /// </summary>
        public static string GetPageTitle(mibelixPages page)
        {
            // An alias returns the title of its target, so PgUmsaetze gives "Umsätze" and
            // PgKontoauszug gives "Sammelaufträge". Sicherheit, toolbarmitte and the PgTerm pages
            // also fall to the default.
            switch (page)
            {
                case mibelixPages.Auftraege:
                    return "Aufträge";
                case mibelixPages.AuftraegeOffen:
                    return "Offene Aufträge";
                case mibelixPages.AuftraegeGesendet:
                    return "Gesendete Aufträge";
                case mibelixPages.Auswertung:
                    return "Auswertung";
                case mibelixPages.Budgetplanung:
                    return "Budgetplanung";
                case mibelixPages.Depot:
                    return "Depotaufstellung";
                case mibelixPages.DepotChart:
                    return "Charts";
                case mibelixPages.DepotKauf:
                    return "Kauf und Verkauf";
                case mibelixPages.DepotOrderbuch:
                    return "Orderbuch";
                case mibelixPages.DepotTop:
                    return "Wertpapiere";
                case mibelixPages.Datei:
                    return "Datei";
                case mibelixPages.Favoriten:
                    return "Favoriten";
                case mibelixPages.Freistell:
                    return "Freistellungsaufträge";
                case mibelixPages.Handy:
                    return "Handy laden";
                case mibelixPages.InfosVonMibelix:
                    return "Mitteilungen von MIBELIX";
                case mibelixPages.KIM:
                    return "Infos Ihres Kreditinstituts";
                case mibelixPages.Kontenverwaltung:
                    return "Konten verwalten";
                case mibelixPages.Kontoauszuege:
                    return "Kontoauszüge";
                case mibelixPages.Kundenmeldung:
                    return "Nachricht an Kreditinstitut";
                case mibelixPages.Nachrichten:
                    return "Nachrichten";
                case mibelixPages.PlanLast:
                    return "Bekannte Lastschriften";
                case mibelixPages.Planung:
                    return "Planung";
                case mibelixPages.PlanZahl:
                    return "Geplante Zahlungen";
                case mibelixPages.Rechnungen:
                    return "Fällige Rechnungen";
                case mibelixPages.Ruecklastschriften:
                    return "Rücklastschriften";
                case mibelixPages.Sammel:
                    return "Sammelaufträge";
                case mibelixPages.Suche:
                    return "Suche";
                case mibelixPages.Uebersicht:
                    return "Übersicht";
                case mibelixPages.Umsaetze:
                    return "Umsätze";
                case mibelixPages.Umsatzliste:
                    return "Umsatzliste";
                case mibelixPages.Umsatzvorschau:
                    return "Umsatzvorschau";
                case mibelixPages.Vertraege:
                    return "Verträge";
                case mibelixPages.Verwalten:
                    return "Verwalten";
                case mibelixPages.Wiederkehrend:
                    return "Wiederkehrende Zahlungen";
                case mibelixPages.ZahlDateiFreigabe:
                    return "Freigabe von Dateien";
                case mibelixPages.Zahlung:
                    return "Einzelaufträge";
                case mibelixPages.Zahlungsverkehr:
                    return "Zahlungsverkehr";
                case mibelixPages.Zugaenge:
                    return "Zugänge / Medien";
                case mibelixPages.Zusatz:
                    return "Zusätze";
                case mibelixPages.PgVertrNeu:
                    return "Neuer Vertrag";
                case mibelixPages.PgVertrAend:
                    return "Vertrag ändern";
                case mibelixPages.PgUmsaetzeMulti:
                    return "Umsätze mehrerer Konten";
                case mibelixPages.wfrmPageEchtzeit:
                    return "Echtzeitüberweisung";
                default:
                    return "---";
            }
        }

        /// <summary>
        /// Restores a window from the record stored under key. It sets the maximized state first,
        /// then either centers on the owner or applies the saved position and, for resizable
        /// windows, the saved size. A zero width or height means nothing usable was saved and
        /// centers the window.
        /// </summary>
        public static void FormLoadPos(string key, Window win)
        {
            Form frm = mSerialise.CurUser.GetWindow(key);
            double left = frm.Left;
            double top = frm.Top;
            double width = frm.Width;
            double height = frm.Height;
            bool IsMax = frm.IsMaximized;

            if (IsMax)
            {
                win.WindowState = WindowState.Maximized;
            }

            // The virtual screen spans all monitors, so its left or top is negative when a monitor
            // sits left of or above the primary one; the checks below use this whole area.
            double vrwinleft = SystemParameters.VirtualScreenLeft;
            double vrwintop = SystemParameters.VirtualScreenTop;
            double vrwinwidth = SystemParameters.VirtualScreenWidth;
            double vrwinheight = SystemParameters.VirtualScreenHeight;
            double vrwinright = vrwinleft + vrwinwidth;

            if (width == 0 || height == 0)
            {
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                // Rejects saved bounds that would put the window off the virtual screen or make it
                // larger than it. With a virtual screen at 0,0 of 1920 x 1080, left -30 or top -25
                // centers, as do left above 1820, top above 980, width above 1920 or height above
                // 1080. Left 100, top 50 at 800 x 600 is kept.
                if (left < vrwinleft - 20 || top < vrwintop - 20
                    || left > vrwinright - 100 || top > vrwinheight - 100
                    || width > vrwinwidth || height > vrwinheight
                    )
                {
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    win.WindowStartupLocation = WindowStartupLocation.Manual;
                    win.Left = left;
                    win.Top = top;
                    // Windows with ResizeMode.NoResize keep their own size and take only the saved
                    // position.
                    if (win.ResizeMode != ResizeMode.NoResize)
                    {
                        win.Width = width;
                        win.Height = height;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same position check as FormLoadPos but ignores the maximized state and never
        /// applies a size. The saved width and height only tell whether anything was saved and are
        /// not compared with the screen.
        /// </summary>
        public static void FormLoadOnlyPos(string key, Window win)
        {
            Form frm = mSerialise.CurUser.GetWindow(key);
            double left = frm.Left;
            double top = frm.Top;
            double width = frm.Width;
            double height = frm.Height;

            double vrwinleft = SystemParameters.VirtualScreenLeft;
            double vrwintop = SystemParameters.VirtualScreenTop;
            double vrwinwidth = SystemParameters.VirtualScreenWidth;
            double vrwinheight = SystemParameters.VirtualScreenHeight;
            double vrwinright = vrwinleft + vrwinwidth;

            if (width == 0 || height == 0)
            {
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else if (left < vrwinleft - 20 || top < vrwintop - 20
                || left > vrwinright - 100 || top > vrwinheight - 100
                )
            {
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                win.WindowStartupLocation = WindowStartupLocation.Manual;
                win.Left = left;
                win.Top = top;
            }
        }

        /// <summary>
        /// Writes state and bounds into the record for key from mSerialise.CurUser. FormLoadPos and
        /// FormLoadOnlyPos read the same record, so both sides must use the same key.
        /// </summary>
        public static void FormSavePos(string key, Window win)
        {
            Form frm = mSerialise.CurUser.GetWindow(key);

            // The maximized state is stored as a flag next to the bounds, and FormLoadPos applies
            // it before positioning.
            frm.IsMaximized = (win.WindowState == WindowState.Maximized);

            frm.Top = win.Top;
            frm.Left = win.Left;
            frm.Width = win.Width;
            frm.Height = win.Height;
        }


        #endregion

        #region Sonstiges

        public static clsFarben Farben
        {
            // Shared object created during type initialization; every caller gets the same
            // instance.
            get { return mFarben; }
        }

        public static MibelixSerializer Serializer
        {
            // Null when the all-user settings file could not be set up during type initialization.
            get { return mSerialise; }
        }

        /// <summary>
        /// As a static field initializer this runs before the static constructor body, so it holds
        /// the default proxy from before any SetProxy call; SetProxy restores it at each start.
        /// </summary>
        private static readonly System.Net.IWebProxy mSystemProxy = System.Net.WebRequest.DefaultWebProxy;

        /// <summary>
        /// Hands the proxy stored by frmProxy to a new MibelixSocket: address and port become the
        /// proxy of its web requests and downloads (without one, the system's proxy stays), name and
        /// password go to that proxy and to ProxyData, which the socket's posts use. Without a socket
        /// (null: the user's settings were loaded or frmProxy saved) only the web requests' proxy is
        /// set, which the bank connection's PIN/TAN requests use.
        /// </summary>
        public static void SetProxy(Mibelix.Banco.Sockets.MibelixSocket sock)
        {
            // Restoring the system proxy first means every early return below, for a disabled
            // proxy, an empty address or an invalid URI, leaves the system proxy in effect rather
            // than an earlier custom one.
            System.Net.WebRequest.DefaultWebProxy = mSystemProxy;
            if (!Flag.ProxyUseProxy || String.IsNullOrEmpty(Setting.ProxyAdresse)) return;
            int port;
            Int32.TryParse(Setting.ProxyPort, out port);
            Uri adresse;   // eine Adresse, die keine gültige URI ergibt (z.B. "host:8080"), lässt den Proxy des Systems
            if (!Uri.TryCreate("http://" + Setting.ProxyAdresse + ":" + port, UriKind.Absolute, out adresse)) return;
            System.Net.WebProxy proxy = new System.Net.WebProxy(adresse);
            if (Flag.ProxyNeedAuth)
            {
                // The stored password is hex text and is decrypted only when authentication is on.
                // If decryption throws, the exception leaves SetProxy with the system proxy
                // already restored.
                string pwd = Login.clsSubCrypt.DecryptFromHex(Setting.ProxyPassword);
                proxy.Credentials = new System.Net.NetworkCredential(Setting.ProxyUsername, pwd);
                // Only a passed-in socket gets the credentials; with null they go to the web proxy
                // object alone.
                if (sock != null) sock.ProxyData(Setting.ProxyUsername, pwd, "");
            }
            // The new proxy is assigned last, so it takes effect only once every step above has
            // succeeded.
            System.Net.WebRequest.DefaultWebProxy = proxy;
        }

        /// <summary>
        /// Ensures AllUsers.au10 exists in the all-user folder, copying the template from the
        /// fixed-data folder on first run, then creates the serializer. A failed copy shows a
        /// message and returns before the serializer is created, which the constructor then reports
        /// again.
        /// </summary>
        private static void SetAllUserFiles()
        {
            string all_user = mPath.AllUser + "AllUsers.au10";
            if (!File.Exists(all_user))
            {
                try
                {
                    string file = mPath.FixData + "AllUsers.au10";
                    File.Copy(file, all_user);
                }
                catch (Exception e)
                {
                    MessageBox.Show("Einstellungs-Datei für alle Benutzer konnte nicht angelegt werden:\n" +
                                    all_user + "\n" +
                                    "\n" +
                                    "Fehler:" + e.Message);
                    return;
                }
            }

            // The serializer gets the live all-user file and the template path side by side.
            mSerialise = new MibelixSerializer(all_user, mPath.FixData + "AllUsers.au10");
        }

        #endregion

    }
}
