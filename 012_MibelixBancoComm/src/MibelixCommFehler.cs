using System;

namespace Mibelix.Banco.Comm
{
   /// <summary>
   /// Undefined is 0, so a default-initialized result is neither Success nor Error until set
   /// explicitly.
   /// </summary>
   public enum mibelixCommResult
   {
      Undefined = 0,
      Success   = 1,
      Error     = 2,
      RetOK     = Success,
      OK        = Success,
      mibelixOk = Success,
   }

  /// <summary>
  /// Members after AICHK take consecutive values, so inserting or reordering shifts every later
  /// identifier's number.
  /// </summary>
  public enum mibelixCommKennungen
  {
      AICHK = 0,  // Checkvon User Kundennummer und Password nach einer Verschlüsselung mit     symmetrischen Schlüssel
      AIDAT,      // eigentliche Datenübertragung ()
      AIDSG,      // DSG
      AIERR,
      AIGET,      // ListOfDownload(kundeNr , CommModus.CheckNew)
      AILIZ,      // liznr und cpuid zur Freischaltung der Software und Info ob ein Update zur
                  // Verfügung steht
      AINEW,      // Kundendaten an alfaBank
      AIOLD,      // User mit alter Registriernummer vorhanden
      AIPAY,      // Check auf Bezahlung
      AIPDT,
      AIPIC,      // aktuelles Banklogo
      AIRMG,
      AISTP,      // Übertragungsstop
      AIUSR,      // KundenLogin
      AIWPK,      // WerkPaket

      AKCHK,      // Checkvon User Kundennummer und Password nach einer Verschlüsselung mit     symmetrischen Schlüssel
      AKDAT,      // eigentliche Datenübertragung ()
      AKPDT,
      AKPIC,
      AKSPT,      // Übertragungsstop
   }
  /// <summary>
  /// Only None is pinned to 0; the other modes number by position, so the order must stay fixed if
  /// the numbers cross the wire.
  /// </summary>
  public  enum mibelixCommModus
   {
      None = 0,
      SendUserData,  // ‡bergebenen User an Bank schicken [ user ]
      GetNew,       // nach neuen Updateinfos anfragen [ Dateityp ]
      GetFile,   // Datei von Bank holen [ Dateityp , Typ , Version ]
      GetDate,     // zurzeit Version verwenden [ Dateityp, Typ ]
      CheckUser,     // User in Bank prfen [  user ]
      Pay,           // Bezahlung prfen [ ]
      CheckNew,      // Picture und UpdateListe ermitteln
      ChangeUser,    // Alter Benutzer vorhanden
      PayData ,      // testweise Userdaten übertragen
      RegData ,      // Date rfr Kundenregistrierung holen
      WPK ,          // WerkPaket holen, gibt es ein neues WPK [WPK_Name,WPK_Version]
      NewWPK ,       // neues WPK [WPK_Name,WPK_Version, WPK_Msg]
      TGA ,          // testweise Userdaten übertragen
      FGA,           // fertige Registrierung übertragen
      GetAllWPK,
      SendLog,
      PWD,           // Kundenpaswoert beantragen
      Support,
      DSG,
      Message,
      SysInfo,
      SendPWD = PWD,
      mibelixModusCheck = CheckNew,       // clsFreischalt: auf neue Nachrichten prüfen
      mibelixModusSendCheck = Pay,        // clsFreischalt: Bezahlung/Freischaltung prüfen
      mibelixModusSend = PayData,         // clsFreischalt: danach die Daten übertragen
      WPKNEU = NewWPK,
      nurPruefen = DSG,                   // TorreDor: Datenschutz-Zustimmung (Send(mibelixCommDSG))
   }
   /// <summary>
   /// Values are explicit and not contiguous; EbicsModul is negative and NewInstall sits between
   /// Blocked and RegBasis by value, not by position.
   /// </summary>
   public enum mibelixCommState
   {
      NotStarted = 0,
      TestStarted = 1,
      TestOver= 2,
      Payed = 3,
      Blocked = 4,

      RegBasis = 10,
      RegEasy  = 15,
      RegSpezial = 20,
      RegProfi = 30,
      RegBusiness = 35,
      EbicsModul = -1,
      NewInstall = 5,

      // Namen anderer Programmteile (clsFreischalt, Seiten des Assistenten) für dieselben Zustände
      LiveVer0 = NotStarted,          // noch kein Zustand geladen
      Test = TestStarted,             // Testphase läuft
      Semester = RegBasis,            // ab der kleinsten freigeschalteten Version
      Basis = RegBasis,
      RegSilber = RegBasis,           // kleinste als Test angebotene Version
      Lizenz = RegBasis,              // vollständig freigeschaltet
      AGBOk = RegBasis,               // Kunde mit angenommenen AGB (freigeschaltet)
      RegPlus = RegBasis,             // Stand wird an den Server gemeldet
      RegNetto = RegBasis,            // Lizenz-Hinweise zu Arbeitsplätzen
      RegZahl = RegBasis,             // darunter: noch nicht bezahlt/freigeschaltet
      SingleUser = RegSpezial,        // Ausland, Konten und Benutzer: ab Spezial (Global.FunctionText)
      Standard = RegSpezial,
      Premium = RegProfi,
      SingleUserPremium = RegProfi,
      RegProfessional = RegProfi,
      SingleUserPlus = RegBusiness,
      RegPremium = RegBusiness,       // höchste Version
      RegEtbicsOld = RegBusiness,     // Test dieser Version schließt das EBICS-Modul ein

      // Zustände, die es hier sonst nicht gibt (der Server liefert sie nicht)
      UserBasic = 6,                  // Benutzer ohne Konten-Grundfunktionen
      Kostenlos = 9,                  // kostenlose Version, unter der Basis-Version
      Removed = -2,                   // Test-Version entfernt
      UpdateVersion = 7,              // Update-Lizenz (clsFreischalt), vom Server nicht geliefert

      // weitere Namen aus dem Hauptprogramm für dieselben Zustände
      Begin = NotStarted,             // Anfangszustand: Assistent statt Lizenzanzeige
      TestBasis = TestStarted,        // Test läuft (TestVer = Basis)
      mibelixWorkState = TestStarted, // noch nicht freigeschaltet: Test läuft
      mibelixExpiredState = TestOver, // Test abgelaufen
      Blockiert = Blocked,
      Gesperrt = Blocked,
      Seriennummer = RegBasis,        // ab hier freigeschaltet (kein Freischalt-Link)
      syBasis = RegBasis,
      acsDialogInit = RegBasis,       // Basis-Version mit Basiskonto

      // Namen ohne Zustand beim Server (nie gesetzt): LoadUserSaveFlags liest die Flags
      // (4-Augen) daher immer aus der Datenbank, SetRowAutoHeight nimmt die Standardhöhe
      OnlineReq = 100,
      IniReqTAN = 101,
      CHBCI_DIALOG_INIT = 102,
      ALFHBCI_DIALOG_INIT = 103,
      NETHBCI_DIALOG_INIT = 104,
   }
   /// <summary>
   /// Success is 10 and distinct from NoError at 0, so callers testing for success must say which
   /// of the two they mean.
   /// </summary>
   public enum mibelixCommFehler
   {
      NoError   = 0,
      NoConnection = 1,
      Other     = 2,
      NoBankLicence = 3,
      NotRegistered = 4,
      KundeNotFound = 5,
      KundeExists    = 6,
      NotPayed = 7,
      Disconnect = 8,
      Success = 10,
      KundeOldVersion = 20,
      AktieNichtGefunden = 30,
      Critical = 999,
      KundeNichtFreigeschaltet = 9041,
   }
}
