using System;
using System.Windows;

namespace Mibelix.Banco.Chipcard
{
	/// <summary>
	/// Static holder of the application's error codes and its last error. It turns card status
	/// words and CT-API return values into German text plus a numeric code, and holds the WinSCard
	/// result constants.
	/// </summary>
	public static class MibelixError
	{
		/// <summary>
		/// Last error shared by the whole application. Every check overwrites both fields, so read
		/// them right after the call that set them.
		/// </summary>
		public static string gsErrorText;
		public static int giErrorcode;

		/// <summary>
		/// Codes are grouped by number: 1000s reader and driver, 1500s card, 2000s PIN, 2500s user,
		/// 3000s keys and crypto, 5000s logs and bookings. 9999 is the catch-all used for anything
		/// without a specific code.
		/// </summary>
		public static int CT_EMPTY = 1000;
		public static int CT_NORESET = 1001;		// Reset ohne Erfolg
		public static int CT_BREAK = 1002;			// Keine Karte vorhanden
		public static int CT_NOTIMER = 1003;		// Es wird kein CTTimer unterstützt
		public static int CT_NOTINITIALISED = 1004;	// GK_CT hat keine Terminal gefunden
		public static int CT_COULDNOTCLOSE = 1005;
		public static int CT_NOCT = 1006;			// CTInit wurde noch nicht aufgerufen
		public static int CT_COULDNOTINIT = 1007;
		public static int CT_NOCOMMAND = 1008;		// Versuch des Setzen eines nicht unterstützten Kommandos
		public static int CT_NOTINSTALLED = 1009;	// BanCoAllXini verweist auf einen Stand-alone Terminal treiber
		public static int DLL_CTINIT = 1100;		// Konnte CT_init von ctapi.dll nicht finden
		public static int DLL_CTDATA = 1101;		// Konnte CT_data von ctapi.dll nicht finden
		public static int DLL_CTCLOSE = 1102;		// Konnte CT_close von ctapi.dll nicht finden
		public static int DLL_NODLL = 1103;			// Konnte die Lesegerät Treiber nicht finden

		public static int CID_WRONG_LENGTH = 1500;	// CID hat falsche Länge
		public static int CID_WRONG_CURRENCY = 1501;// Falsche Währung auf der CID geschrieben
		public static int NO_CID = 1502;			// Keine CID gefunden (z.B. Postkarte)
		public static int CARD_EXPIRED = 1503;		// Karte ist nicht mehr gültig
		public static int CARD_NOTHBCI = 1504;		// Keine HBCI Chipkarte
		public static int CARD_CHANGED = 1505;		// Eine andere Chipkarte wurde eingeschoben. Auswertung Fehlercode cicc "62A2".HEX
		public static int CARD_WRONGTYPE = 1506;	// Selektierter Benutzer ist von anderem Typ
		public static int CARD_UNKNOWNTYPE = 1507;	// Unbekannter Kartentyp
		public static int CARD_INUSE = 1508;		// Chipkarte wird bereits in anderem Prozeß verwendet
		public static int CARD_BLOCKED = 2025;		// Reaktion der DSJ Chipkarte, wenn noch benutzt.

		public static int PIN_MISSING = 2000;		// Eine Aktion erfordert die PIN, wurde aber nicht übergeben.
		public static int PIN_WRONGLENGTH = 2001;	// PIN hat falsche Länge
		public static int PIN_FBZ_0 = 2002;			// Lesegerät gesperrt
		public static int PIN_WRONG_0 = 2010;		// PIN-Eingabe Fehlerhaft, Lesegerät gesperrt
		public static int PIN_WRONG_1 = 2011;		// PIN-Eingabe Fehlerhaft, noch 1 Versuch
		public static int PIN_WRONG_2 = 2012;		// PIN-Eingabe Fehlerhaft, noch 2 Versuche
		public static int PIN_NOCHANGE_DDV = 2020;	// PIN-Änderung beim DDV-Verfahren nicht zulässig
		public static int PIN_NOCHANGE = 2021;		// Bei der PIN-Änderung ist ein Fehler aufgetreten.
		public static int PIN_TRANSPORT = 2022;		// Die Transport-PIN ist nach der Änderung aktiv.
		public static int PIN_NUTZUNG = 2023;		// Nutzungsbedingungen nicht erfüllt

		public static int USER_NODATA = 2500;		// Keine Benutzerdaten auf der Chipkarte
		public static int USER_NONUMBER = 2501;		// keine HBCI-Benutzernummer angegeben
		public static int USER_NOTFOUND = 2502;		// HBCI-Benutzernummer nicht gefunden
		public static int USER_MAXUSER = 2503;		// Es ist kein freier Kunde auf der Karte (Karte voll)
		public static int USER_NEXTFREEUSER = 2504;	// Es ist kein freier Kunde auf der Karte mehr frei
		public static int USER_CANNOTDELETECURUSER = 2505;	// Der eingeloggte Kunde kann nicht gelöscht werden.
		public static int USER_NOUSERONCARD = 2506;	// Keine gespeicherten Benutzer

		public static int USER_CANCEL = 2510;		// Aktion (z.B. Benutzerauswahl) von Benutzer abgebrochen
				
		public static int KEY_NOPK_DDV = 3000;		// Public key DDV (should not be used)
		public static int KEY_WRONGTYPE = 3001;		// Falscher Schlüsseltyp Anforderung
		public static int KEY_NOLOG = 3002;			// Eintrag im Schlüssellog nicht gefunden
		public static int KEY_AUTHENTICATE = 3003;	// Konnte privaten Schlüssel nicht authentifizieren
		public static int KEY_COULDNOTSELECT = 3004;// Konnte privaten Schlüssel nicht selektieren
		public static int KEY_DECRYPTERROR = 3005;	// Konnte den Schlüssel nicht dechiffrieren
		public static int KEY_FILEREADERROR = 3006;	// Konnte Schlüssel-Datei nicht lesen (EF_IPF)
		public static int KEY_LOCATION = 3007;		// Konnte Speicherplatz nicht finden
		public static int KEY_COULDNOTREAD = 3008;	// Konnte Schlüssel nicht vollständig lesen
		public static int KEY_INACTIVE = 3009;		// Schlüssel ist inaktiv
		public static int KEY_NOCHANGEDDV = 3010;	// Schlüssel kann bei DDV nicht geändert werden
		public static int KEY_LOGUPDATEERROR = 3011;// Schlüssel-Log nicht updatebar
		public static int KEY_UPDATEERROR = 3012;	// Schlüssel-File nicht updatebar
		public static int KEY_UPDATEUSERERROR = 3013;// Anzahl der Benutzer nicht änderbar
		public static int KEY_MAXSEQUENCE = 3014;	// Max. Sequence-Nummer erreicht

		public static int CERT_NOTFORDDV = 3040;	// Zertifikat kann nicht bei DDV geholt werden
		public static int CERT_CANNOTSELECT = 3041;	// Kann Zertifikat nicht selektieren
		public static int CERT_CANNOTREAD = 3042;	// Kann Zertifikat nicht lesen

		public static int MAC_ERROR = 3100;			// Konnte MAC nicht berechnen
		public static int HASH_ERROR = 3101;		// Konnte den Hashwert nicht aktualisieren

		public static int SEQ_COULDNOTREAD = 3200;	// Konnte Sequenzwert nicht lesen
		public static int SEQ_COULDNOTUPDATE = 3201;// Konnte Sequenzwert nicht updaten

		public static int RANDOMNUMBER = 3300;		// Konnte Zufallszahl nicht generiern
		public static int RANDOMNUMBER_CODE = 3301;	// Konnte Zufallszahl nicht verschlüsseln

		public static int GK_LOGRECORDNOTFOUND = 5000;	// keine Logs im Ladevorgang gefunden.
		public static int GK_BOOKINGRECORDNOTFOUND = 5001;	// Buchungsvorgang nicht gefunden.

		public static int CT_ALLGEMEINFEHLER = 9999;	// Allgemeinfehler Kartenterminal 

		/// <summary>
		/// Return values of the CT-API calls. RetrieveCTAPIErrorText shows the member name itself
		/// as text, underscores included.
		/// </summary>
		public enum eCTAPIErrors
		{
			OK = 0,
			Ungültiger_Parameter_oder_Wert = -1,
			CT_Fehler = -8,
			Nicht_behebbarer_Übertragungsfehler = -10,
			Speicherzuordnungsfehler_im_HTSI = -11,
			Funktionsabbruch_durch_Host_Betriebssystem = -127,
			Host_Transport_Service_Interface_Fehler = -128,
			Unbekannter_Rückgabewert = -130
		}

		/// <summary>
		/// Member values must equal the int codes above, because WriteErrorText looks them up by
		/// number. The member names are the text the user sees, so renaming a member changes the
		/// message.
		/// </summary>
		public enum eVersionErrors
		{
			No_Error = 0,
			GetKey_aufgerufen_vor_Kartenleser_Initialisierung = 1004,
			Konnte_Kartenleser_nicht_schliessen = 1005,
			Es_wurde_keine_Kartenleser_gefunden = 1006,
			Konnte_Kartenleser_nicht_initialisieren = 1007,
			Kein_Standard_Treiber_in_BanCoAllXini_definiertX_Kartenleser_noch_nicht_installiert = 1009,
			Konnte_CT_init_von_ctapi_nicht_einbinden = 1100,
			Konnte_CT_data_von_ctapi_nicht_einbinden = 1101,
			Konnte_CT_close_von_ctapi_nicht_einbinden = 1102,
			Konnte_die_Kartenlesertreiber_nicht_finden = 1103,
			Die_CID_hat_die_falsche_Länge_für_diese_Software_Version = 1500,
			Die_Karte_ist_mit_der_falschen_Währung_beschrieben = 1501,
			Konnte_Chipkarten_Information_CID_nicht_lesen = 1502,
			Das_Gültikeitsdatum_der_Karte_ist_abgelaufen = 1503,
			Karte_im_Lesegerät_ist_keine_HBCI_Chipkarte = 1504,
			Sie_haben_die_falsche_Chipkarte_eingelegt = 1505,
			Eine_PIN_ist_hier_erforderlich = 2000,
			Die_PIN_hat_eine_falsche_Länge = 2001,
			DDV_Verfahren_unterstützt_keine_PIN_Änderungen = 2020,
			Konnte_die_PIN_nicht_ändernX_Die_alte_PIN_ist_weiterhin_gültig = 2021,
			PIN_ist_noch_Transport_PIN_und_muss_erst_geändert_werden = 2022,
			Nutzungsbedingungen_nicht_erfüllt = 2023,
			Konnte_Benutzerdaten_nicht_lesen = 2500,
			Benutzer_Nummer_fehlt = 2501,
			Angegebener_Benutzer_existiert_nicht = 2502,
			Karte_ist_vollX_Es_kann_kein_neuer_Kunde_angelegt_werden = 2503,
			Konnte_freien_Speicher_für_Benutzer_nicht_finden = 2504,
			Der_eingeloggte_Benutzer_kann_nicht_gelöscht_werden = 2505,
			Keine_gespeicherten_BenutzerX_Bitte_beschreiben_Sie_Ihre_Chipkarte = 2506,
			Öffentliche_Schlüssel_für_DDV_angefordert = 3000,
			Falscher_Schlüsseltyp_von_der_Funktion_angefordert = 3001,
			Konnte_Schlüssel_Information_nicht_finden = 3002,
			Konnte_Schlüssel_nicht_authentifizieren = 3003,
			Konnte_Schlüssel_nicht_selektieren = 3004,
			Konnte_Schlüssel_nicht_dechiffrieren = 3005,
			Konnte_EF_IPF_nicht_selektieren = 3006,
			Konnte_Schlüsselstelle_nicht_finden = 3007,
			Konnte_selektierten_Schlüssel_nicht_lesen = 3008,
			Schlüssel_ist_inaktiv = 3009,
			Schlüsseländerungen_bei_DDV_Verfahren_sind_nicht_möglich = 3010,
			Konnte_Schlüssellog_nicht_aktualisieren = 3011,
			Konnte_Schlüssel_nicht_aktualisieren = 3012,
			Konnte_Benutzerzahl_nicht_aktualisieren = 3013,
			Die_Signatur_ID_hat_den_maximalen_Wert_erreichtX_Sie_müssen_eine_neue_Chipkarte_beantragen = 3014,
			Zertifikat_für_DDV_Karten_nicht_möglich = 3040,
			Konnte_Zertifikat_nicht_finden = 3041,
			Konnte_Zertifikat_nicht_lesen = 3042,
			Konnte_Hashwert_an_die_Chipkarte_nicht_übergeben = 3101,
			Konnte_CBC_MAC_nicht_berechnen = 3100,
			Konnte_die_Sequenznummer_nicht_lesen = 3200,
			Konnte_Sequenzzähler_nicht_inkrementieren = 3201,
			Konnte_Zufahlszahl_nicht_generieren = 3300,
			Konnte_Zufahlszahl_nicht_chiffrieren = 3301,
			Konnte_den_angegebenen_Ladevorgang_nicht_finden = 5000,
			Konnte_den_angegebenen_Buchungsvorgang_nicht_finden = 5001
		}


		public const uint ERROR_BROKEN_PIPE = 0x0000006D;

		/// <summary>
		/// WinSCard result values. They are uint because the failure codes have the top bit set and
		/// do not fit in int.
		/// </summary>
		public const uint SCARD_S_SUCCESS = 0x00000000; // No error was encountered.
		public const uint SCARD_F_INTERNAL_ERROR = 0x80100001;
		// An internal consistency check failed.
		public const uint SCARD_E_CANCELLED = 0x80100002;
		// The action was cancelled by an SCardCancel request.
		public const uint SCARD_E_INVALID_HANDLE = 0x80100003;
		// The supplied handle was invalid.
		public const uint SCARD_E_INVALID_PARAMETER = 0x80100004;
		// One or more of the supplied parameters could
		// not be properly interpreted.
		public const uint SCARD_E_INVALID_TARGET = 0x80100005;
		// Registry startup information is missing or invalid.
		public const uint SCARD_E_NO_MEMORY = 0x80100006;
		// Not enough memory available to complete this
		// command.
		public const uint SCARD_F_WAITED_TOO_LONG = 0x80100007;
		// An internal consistency timer has expired.
		public const uint SCARD_E_INSUFFICIENT_BUFFER = 0x80100008;
		// The data buffer to receive returned data is too
		// small for the returned data.
		public const uint SCARD_E_UNKNOWN_READER = 0x80100009;
		// The specified reader name is not recognized
		public const uint SCARD_E_TIMEOUT = 0x8010000A;
		// The user-specified timeout value has expired.
		public const uint SCARD_E_SHARING_VIOLATION = 0x8010000B;
		// The smart card cannot be accessed because of other
		// outstanding connections.
		public const uint SCARD_E_NO_SMARTCARD = 0x8010000C;
		// The operation requires a Smart Card, but no Smart
		// Card is currently in the device.
		public const uint SCARD_E_UNKNOWN_CARD = 0x8010000D;
		// The specified smart card name is not recognized.
		public const uint SCARD_E_CANT_DISPOSE = 0x8010000E;
		// The system could not dispose of the media in the
		// requested manner.
		public const uint SCARD_E_PROTO_MISMATCH = 0x8010000F;
		// The requested protocols are incompatible with the
		// protocol currently in use with the smart card.
		public const uint SCARD_E_NOT_READY = 0x80100010;
		// The reader or smart card is not ready to accept
		// commands.
		public const uint SCARD_E_INVALID_VALUE = 0x80100011;
		// One or more of the supplied parameters values could
		// not be properly interpreted.
		public const uint SCARD_E_SYSTEM_CANCELLED = 0x80100012;
		// The action was cancelled by the system, presumably
		// to log off or shut down.
		public const uint SCARD_F_COMM_ERROR = 0x80100013;
		// An internal communications error has been detected.
		public const uint SCARD_F_UNKNOWN_ERROR = 0x80100014;
		// An internal error has been detected, but the source
		// is unknown.
		public const uint SCARD_E_INVALID_ATR = 0x80100015;
		// An ATR string obtained from the registry is not a
		// valid ATR string.
		public const uint SCARD_E_NOT_TRANSACTED = 0x80100016;
		// An attempt was made to end a non-existent
		// transaction.
		public const uint SCARD_E_READER_UNAVAILABLE = 0x80100017;
		// The specified reader is not currently available for
		// use.
		public const uint SCARD_P_SHUTDOWN = 0x80100018;
		// The operation has been aborted to allow the server
		// application to exit.
		public const uint SCARD_E_PCI_TOO_SMALL = 0x80100019;
		// The PCI Receive buffer was too small.
		public const uint SCARD_E_READER_UNSUPPORTED = 0x8010001A;
		// The reader driver does not meet minimal requirements
		// for support.
		public const uint SCARD_E_DUPLICATE_READER = 0x8010001B;
		// The reader driver did not produce a unique reader
		// name.
		public const uint SCARD_E_CARD_UNSUPPORTED = 0x8010001C;
		// The smart card does not meet minimal requirements
		// for support.
		public const uint SCARD_E_NO_SERVICE = 0x8010001D;
		// The Smart card resource manager is not running.
		public const uint SCARD_E_SERVICE_STOPPED = 0x8010001E;
		// The Smart card resource manager has shut down.
		public const uint SCARD_E_UNEXPECTED = 0x8010001F;
		// An unexpected card error has occurred.
		public const uint SCARD_E_ICC_INSTALLATION = 0x80100020;
		// No Primary Provider can be found for the smart card.
		public const uint SCARD_E_ICC_CREATEORDER = 0x80100021;
		// The requested order of object creation is not
		// supported.
		public const uint SCARD_E_UNSUPPORTED_FEATURE = 0x80100022;
		// This smart card does not support the requested
		// feature.
		public const uint SCARD_E_DIR_NOT_FOUND = 0x80100023;
		// The identified directory does not exist in the smart
		// card.
		public const uint SCARD_E_FILE_NOT_FOUND = 0x80100024;
		// The identified file does not exist in the smart card.
		public const uint SCARD_E_NO_DIR = 0x80100025;
		// The supplied path does not represent a smart card
		// directory.
		public const uint SCARD_E_NO_FILE = 0x80100026;
		// The supplied path does not represent a smart card
		// file.
		public const uint SCARD_E_NO_ACCESS = 0x80100027;
		// Access is denied to this file.
		public const uint SCARD_E_WRITE_TOO_MANY = 0x80100028;
		// An attempt was made to write more data than would
		// fit in the target object.
		public const uint SCARD_E_BAD_SEEK = 0x80100029;
		// An error occurred in setting the smart card file
		// object pointer.
		public const uint SCARD_E_INVALID_CHV = 0x8010002A;
		// The supplied PIN is incorrect.
		public const uint SCARD_E_UNKNOWN_RES_MNG = 0x8010002B;
		// An unrecognized error code was returned from a
		// layered component.
		public const uint SCARD_E_NO_SUCH_CERTIFICATE = 0x8010002C;
		// The requested certificate does not exist.
		public const uint SCARD_E_CERTIFICATE_UNAVAILABLE = 0x8010002D;
		// The requested certificate could not be obtained.
		public const uint SCARD_E_NO_READERS_AVAILABLE = 0x8010002E;
		// Cannot find a smart card reader.
		public const uint SCARD_E_COMM_DATA_LOST = 0x8010002F;
		// A communications error with the smart card has been
		// detected.  Retry the operation.
		public const uint SCARD_E_NO_KEY_CONTAINER = 0x80100030;
		// The requested key container does not exist on the
		// smart card.
		public const uint SCARD_E_SERVER_TOO_BUSY = 0x80100031;
		// The Smart Card Resource Manager is too busy to
		// complete this operation.
		public const uint SCARD_E_PIN_CACHE_EXPIRED = 0x80100032;
		// The PIN cache has expired
		public const uint SCARD_E_NO_PIN_CACHE = 0x80100033;
		// There is no PIN cache
		public const uint SCARD_E_READ_ONLY_CARD = 0x80100034;
		// The card is read only

		public const uint SCARD_W_UNSUPPORTED_CARD = 0x80100065;
		// The reader cannot communicate with the card, due to
		// ATR string configuration conflicts.
		public const uint SCARD_W_UNRESPONSIVE_CARD = 0x80100066;
		// The smart card is not responding to a reset.
		public const uint SCARD_W_UNPOWERED_CARD = 0x80100067;
		// Power has been removed from the smart card, so that
		// further communication is not possible.
		public const uint SCARD_W_RESET_CARD = 0x80100068;
		// The smart card has been reset, so any shared state
		// information is invalid.
		public const uint SCARD_W_REMOVED_CARD = 0x80100069;
		// The smart card has been removed, so that further
		// communication is not possible.
		public const uint SCARD_W_SECURITY_VIOLATION = 0x8010006A;
		// Access was denied because of a security violation.
		public const uint SCARD_W_WRONG_CHV = 0x8010006B;
		// The card cannot be accessed because the wrong PIN
		// was presented.
		public const uint SCARD_W_CHV_BLOCKED = 0x8010006C;
		// The card cannot be accessed because the maximum
		// number of PIN entry attempts has been reached.
		public const uint SCARD_W_EOF = 0x8010006D;
		// The end of the smart card file has been reached.
		public const uint SCARD_W_CANCELLED_BY_USER = 0x8010006E;
		// The action was cancelled by the user.
		public const uint SCARD_W_CARD_NOT_AUTHENTICATED = 0x8010006F;
		// No PIN was presented to the smart card.

		public const uint SCARD_W_CACHE_ITEM_NOT_FOUND = 0x80100070;
		public const uint SCARD_W_CACHE_ITEM_STALE = 0x80100071;
		public const uint SCARD_W_CACHE_ITEM_TOO_BIG = 0x80100072;


		//**********************************************************
		// Function : CheckReturnCode
		// Purpose  : Überprüft den Returncode der letzten Aktion auf die Chipkarte und setzt bei
		//				Auftreten, die entsprechenden Fehlerwerte im TError-Record
		// Setzen der Fehlerwerte: errorcode
		//                         errortext
		//                         result
		//

		public static bool CheckReturnCode()
		{
			// Reads the status word of the shared MibelixCommand.mibelixApdu rather than a
			// parameter, so it must run after the command whose result it checks.
			ushort rc;
			bool bRet = false;

			// SW1 is the high byte, so SW1 0x63 and SW2 0xC2 give 0x63C2.
			rc = (ushort)(MibelixCommand.mibelixApdu.SW1 * 256 + MibelixCommand.mibelixApdu.SW2);

			switch (rc)
			{
				case 0x9000: // korrekte Verarbeitung
					giErrorcode = CARD_WRONGTYPE;
					gsErrorText = "Falscher Kartentyp";
					bRet = true;
					break;
				case 0x9001: // korrekte Verarbeitung
					giErrorcode = 0;
					gsErrorText = "";
					break;
				case 0x6200:
					giErrorcode = CT_EMPTY;
					gsErrorText = "Keine Karte im Lesegerät";
					bRet = true;
					break;
				case 0x6201:
					giErrorcode = CT_ALLGEMEINFEHLER;
					gsErrorText = "Karte schon in Benutzung";
					bRet = true;
					break;
				case 0x6400:
					giErrorcode = CT_ALLGEMEINFEHLER;
					gsErrorText = "Reset ohne Erfolg";
					bRet = true;
					break;
				case 0x6401:
					giErrorcode = CT_ALLGEMEINFEHLER;
					gsErrorText = "Prozess abgebrochen";
					bRet = true;
					break;
				case 0x6900:
					giErrorcode = CT_ALLGEMEINFEHLER;
					gsErrorText = "Timer-Kommando nicht unterstützt";
					bRet = true;
					break;
				default:
					giErrorcode = CT_ALLGEMEINFEHLER;
					gsErrorText = "Unbekannter Kartentyp";
					bRet = true;
					break;
			}

			// Returns the inverse of bRet, so true means no error branch was taken.
			if (bRet)
				return false;
			else
				return true;
		}


		public static void RetrieveCTAPIErrorText(int rc)
		{
			// Values not defined in eCTAPIErrors give a null text. The code is set to 9999 for
			// every rc, including 0.
			gsErrorText = Enum.GetName(typeof(MibelixError.eCTAPIErrors), rc);
			giErrorcode = MibelixError.CT_ALLGEMEINFEHLER;
		}
		/// <summary>
		/// Clears with an empty string, whereas a successful CheckResponse writes " ".
		/// </summary>
		public static void ResetLastError() { giErrorcode = 0; gsErrorText = ""; }
		public static void WriteErrorText(int code)
		{
			// For a code with no enum member, Enum.GetName returns null and Replace throws. The
			// catch swallows the exception and gsErrorText stays null. giErrorcode is never
			// changed here.
			try
			{
				// Enum names double as message text: '_' becomes a space and 'X' becomes a full
				// stop. For example, 1009 gives "Kein Standard Treiber in BanCoAll.ini definiert.
				// Kartenleser noch nicht installiert". Every uppercase X is replaced, so member
				// names may use X only for that purpose.
				gsErrorText = Enum.GetName(typeof(MibelixError.eVersionErrors), code);
				gsErrorText = gsErrorText.Replace("_", " ");
				gsErrorText = gsErrorText.Replace("X", ".");
			}
			catch
			{
			}
		}

		public static int GetErrorCode() { return giErrorcode; }
		public static string GetErrortext() { return gsErrorText; }

		/// <summary>
		/// Overwrites gsErrorText with the text for giErrorcode. Codes without an eVersionErrors
		/// member, such as 9999 or 1000, yield null, and the earlier text is lost.
		/// </summary>
		public static string GetErrorFromCode()
		{ WriteErrorText(giErrorcode); return gsErrorText; }
		 

		//**********************************************************
		// Function : CheckResponse
		// Purpose  : Überprüft das übergebene Ergebnis der Chipkarte und setzt bei
		//				Auftreten, die entsprechenden Fehlerwerte im TError-Record
		// Setzen der Fehlerwerte: errorcode
		//                         errortext
		//                         result
		//

		public static bool CheckResponse(MIBELIXResponse mibelixApdu)
		{
			ushort rc;
			bool bRet = false;


			// A null response is written to the log and returns true. giErrorcode and gsErrorText
			// are left untouched, so they still hold the previous result.
			if (mibelixApdu == null)
			{
				Global.WriteLog("CheckResponse", "Response", "Null", true);
				return (true);
			}

			// Same packing as in CheckReturnCode: 0x90 and 0x00 give 0x9000.
			rc = (ushort)(mibelixApdu.SW1 * 256 + mibelixApdu.SW2);
			gsErrorText = rc.ToString();
			// Every case below starts from this code. A case that sets only the text keeps
			// giErrorcode 9999 (CT_ALLGEMEINFEHLER). For example, 0x6A82 reports "Datei nicht
			// gefunden" with code 9999.
			giErrorcode = CT_ALLGEMEINFEHLER;

			switch (rc)
			{
				case 0x6200:
					giErrorcode = CT_EMPTY;
					gsErrorText = "Keine Karte im Lesegerät";
					bRet = true;
					break;
				case 0x6281:
					gsErrorText = "CK - Part of returned data may be corrupt";
					bRet = true;
					break;
				case 0x6282:
					gsErrorText = "CK - end of file/record reached (bad command)";
					bRet = true;
					break;
				case 0x6283:
					gsErrorText = "Selektierte Datei ist gesperrt";
					bRet = true;
					break;
				case 0x6284:
					gsErrorText = "CK - Bad file control information format";
					bRet = true;
					break;
				case 0x6300:
					gsErrorText = "CK - Keine Information gegeben";
					bRet = true;
					break;
				// The low nibble of SW2 is the number of tries left, for example 0x63C3 means 3.
				// The text spells out that count.
				case 0x63C5:
					giErrorcode = PIN_WRONG_2;
					gsErrorText = "Falsche PIN, Verifikation ist fehlgeschlagen - Noch 5 Versuche";
					bRet = true;
					break;
				case 0x63C4:
					giErrorcode = PIN_WRONG_2;
					gsErrorText = "Falsche PIN, Verifikation ist fehlgeschlagen - Noch 4 Versuche";
					bRet = true;
					break;
				case 0x63C3:
					giErrorcode = PIN_WRONG_2;
					gsErrorText = "Falsche PIN, Verifikation ist fehlgeschlagen - Noch 3 Versuche";
					bRet = true;
					break;
				case 0x63C2:
					giErrorcode = PIN_WRONG_2;
					gsErrorText = "Falsche PIN, Verifikation ist fehlgeschlagen - Noch 2 Versuche";
					bRet = true;
					break;
				case 0x63C1:
					giErrorcode = PIN_WRONG_1;
					gsErrorText = "Falsche PIN, Verifikation ist fehlgeschlagen - Noch 1 Versuch";
					bRet = true;
					break;
				case 0x63C0:
					giErrorcode = PIN_WRONG_0;
					gsErrorText = "Falsche PIN, Chipkarte ist gesperrt";
					bRet = true;
					break;
				case 0x63FE:
					giErrorcode = PIN_WRONG_0;
					gsErrorText = "Falsche PIN, Verifikation ist fehlgeschlagen - Noch 254 Versuche";
					bRet = true;
					break;
				case 0x63FD:
					giErrorcode = PIN_WRONG_0;
					gsErrorText = "Falsche PIN, Verifikation ist fehlgeschlagen - Noch 253 Versuche";
					bRet = true;
					break;
				case 0x63FC:
					giErrorcode = PIN_WRONG_0;
					gsErrorText = "Falsche PIN, Verifikation ist fehlgeschlagen - Noch 252 Versuche";
					bRet = true;
					break;
				case 0x63FB:
					giErrorcode = PIN_WRONG_0;
					gsErrorText = "Falsche PIN, Verifikation ist fehlgeschlagen - Noch 251 Versuche";
					bRet = true;
					break;
				case 0x63FA:
					giErrorcode = PIN_WRONG_0;
					gsErrorText = "Falsche PIN, Verifikation ist fehlgeschlagen - Noch 250 Versuche";
					bRet = true;
					break;
				case 0x6381:
					gsErrorText = "CK - File filled up with last write";
					bRet = true;
					break;
				case 0x6400: // Card not found
					// While a PIN is being verified (Global.gbVerifyPIN), the same status is
					// reported as a PIN timeout instead of a missing card.
					if (Global.gbVerifyPIN)
						gsErrorText = "CK - PIN Timeout";
					else
						gsErrorText = "Keine Karte in Terminal";
					bRet = true;
					break;
				case 0x6401:
					gsErrorText = "CK - PIN-Eingabe vom Benutzer abgebrochen";
					bRet = true;
					break;
				case 0x6402:
					gsErrorText = "CK - Die eingegebenen PINs sind nicht identisch";
					bRet = true;
					break;
				case 0x6403:
					gsErrorText = "CK - Die eingegebene PIN ist zu Kurz bzw. zu Lang";
					bRet = true;
					break;
				case 0x6500:
					gsErrorText = "CK - Keine Information gegeben";
					bRet = true;
					break;
				case 0x6581:
					gsErrorText = "CK - Speicherfehler in der Chipkarte";
					bRet = true;
					break;
				case 0x65AB:
					gsErrorText = "CK - WTX Fehler, Speicher verändert";
					bRet = true;
					break;
				case 0x6700:
					gsErrorText = "CK - Falsche Länge der Kommandodaten";
					bRet = true;
					break;
				case 0x6781:
					gsErrorText = "CK - Antwortdaten zu lang";
					bRet = true;
					break;
				case 0x6800:
					gsErrorText = "CK - Keine Information gegeben";
					bRet = true;
					break;
				case 0x6881:
					gsErrorText = "CK - Logical channel not supported";
					bRet = true;
					break;
				case 0x6882:
					gsErrorText = "CK - Secure messaging not supported";
					bRet = true;
					break;
				case 0x6900:
					gsErrorText = "CK - Kommando nicht erlaubt";
					bRet = true;
					break;
				case 0x6981:
					gsErrorText = "CK - Kommando nicht kompatibel mit Filestruktur";
					bRet = true;
					break;
				case 0x6982:
					gsErrorText = "CK - AC von typ PWD für Read Record und das angegebe EF nicht erfüllt";
					bRet = true;
					break;
				case 0x6983:
					giErrorcode = PIN_FBZ_0;
					gsErrorText = "Chipkarte durch 3-malige PIN-Fehleingabe gesperrt.";
					bRet = true;
					break;
				case 0x6984:
					gsErrorText = "Selektierte Datei ist gesperrt";
					bRet = true;
					break;
				case 0x6985:
					giErrorcode = PIN_NUTZUNG;
					gsErrorText = "CK - Nutzungsbedingungen nicht erfüllt. ";
					// The second part is a hint for the user. It is joined with CRLF so it shows
					// on separate lines.
					gsErrorText += "\r\nBei Ihrem Kartenleser darf die PIN nur über die Leser-Tastatur eingegeben werden.\r\nBitte prüfen Sie, ob Sie die PIN ggf. gespeichert haben";
					bRet = true;
					break;
				case 0x6986:
					gsErrorText = "CK - Kommando nicht erlaubt (kein aktuelles EF)";
					bRet = true;
					break;
				case 0x6987:
					gsErrorText = "CK - Byte-Länge des Chiffrats kein Vielfaches von 8 oder falsches Padding";
					bRet = true;
					break;
				case 0x6988:
					gsErrorText = "CK - MAC falsch";
					bRet = true;
					break;
				case 0x6A00:
					gsErrorText = "CK - Falsche Parameter P1, P2";
					bRet = true;
					break;
				case 0x6A80:
					gsErrorText = "CK - Falsche Parameter in Datenfeld";
					bRet = true;
					break;
				case 0x6A81:
					gsErrorText = "CK - Funktion nicht unterstützt";
					bRet = true;
					break;
				case 0x6A82:
					gsErrorText = "CK - Datei nicht gefunden";
					bRet = true;
					break;
				case 0x6A83:
					gsErrorText = "CK - Record nicht gefunden";
					bRet = true;
					break;
				case 0x6A84:
					gsErrorText = "CK - Nicht genügend Speicher";
					bRet = true;
					break;
				case 0x6A85:
					gsErrorText = "CK - Lc passt mit TLV Struktur nicht";
					bRet = true;
					break;
				case 0x6A86:
					gsErrorText = "CK - Parameter P1-P2 falsch";
					bRet = true;
					break;
				case 0x6A87:
					gsErrorText = "CK - Lc passt zu P1, P2 nicht";
					bRet = true;
					break;
				case 0x6A88:
					gsErrorText = "CK - Angegebenes Paßwort nicht gefunden";
					bRet = true;
					break;
				case 0x6B00:
					gsErrorText = "CK - CLA wird nicht unterstützt";
					bRet = true;
					break;
				case 0x6D00:
					gsErrorText = "CK - Instruction code falsch";
					bRet = true;
					break;
				case 0x6E00:
					gsErrorText = "CK - CLA nicht unterstützt";
					bRet = true;
					break;
				case 0x6F00:
					gsErrorText = "CK - Kommando konnte nicht zu Chipkarte übertragen werden, Sende der Antwort Kartenterminal(sad=1)";
					bRet = true;
					break;
				case 0x6F01:
					// 0x6F01 is the one 6Fxx status mapped to USER_CANCEL, so callers can tell a
					// user cancel from other failures by code.
					giErrorcode = USER_CANCEL;
					gsErrorText = "Benutzer Abruch";
					bRet = true;
					break;
				case 0x6F81:
					gsErrorText = "CK - ungültige Zieladress";
					bRet = true;
					break;
				case 0x6F82:
					gsErrorText = "CK - ungültige Quelladress";
					bRet = true;
					break;
				case 0x9000: // OK
					// Success leaves a single space here, not the empty string that ResetLastError
					// writes. A check for an empty text does not match it.
					gsErrorText = " ";
					giErrorcode = 0;
					break;
				case 0x9001: // OK simuliertes Kommando
					gsErrorText = " ";
					giErrorcode = 0;
					break;
				default:
					gsErrorText = "CK - Unbekannter Fehlercode: " + rc.ToString();
					// Status words without their own case land here and fail. The nested switch on
					// SW1 only refines the text, and for 64A1, 64A2 and other 69xx values also the
					// code. Listed cases take precedence, so 0x6281 never reaches the 0x62 branch.
					bRet = true;
					switch (mibelixApdu.SW1)
					{
						// 61xx means more response bytes are waiting. This is the one nested
						// branch that clears bRet again, so CheckResponse returns true. SW2 is the
						// byte count in hex: SW1 0x61 and SW2 0x1A give "CK - 1A response bytes
						// still available". The {0:X} has no effect because the argument is
						// already a string.
						case 0x61:
							gsErrorText = String.Format("CK - {0:X} response bytes still available", mibelixApdu.SW2.ToString("X2"));
							bRet = false;
							break;
						case 0x62:
							gsErrorText = "CK - State unchanged: " + rc.ToString();
							break;
						case 0x64:
							// Only SW2 0xA1 and 0xA2 are handled. Any other 64xx not listed above
							// keeps the "Unbekannter Fehlercode" text and code 9999.
							switch (mibelixApdu.SW2)
							{
								case 0xA1:
									giErrorcode = CT_EMPTY;
									gsErrorText = "Keine Karte in Terminal: " + rc.ToString();
									break;
								case 0xA2:
									giErrorcode = CARD_CHANGED;
									gsErrorText = "CK - Chipkarte geändert: " + rc.ToString();
									break;
							}
							break;
						case 0x65:
							gsErrorText = "CK - State changed: " + rc.ToString();
							break;
						case 0x66:
							gsErrorText = "CK - Sicherheitsfehler: " + rc.ToString();
							break;
						case 0x69:
							// Any 69xx not matched above (other than 6900 and 6981 to 6988) is
							// reported as an empty reader with CT_EMPTY.
							giErrorcode = CT_EMPTY;
							gsErrorText = "Keine Karte in Terminal: " + rc.ToString();
							break;
						case 0x6A:
							gsErrorText = "CK - Wrong parameters: " + rc.ToString();
							break;
						case 0x6C:
							// SW2 carries the length the card expects, printed as two hex digits.
							// For example, SW2 0x08 gives "Correct length is 08".
							gsErrorText = String.Format("CK - Wrong length. Correct length is {0:X}", mibelixApdu.SW2.ToString("X2"));
							break;
						default:
							break;
					}
					break;
			}


			// The result is the inverse of bRet, so true means the status counted as success, for
			// example 0x9000, 0x9001 or any 61xx.
			if (bRet)
				return false;
			else
				return true;
		}
	}
}
