using System;
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Hbci;

namespace Mibelix.Banco.Crypt
{
	/// <summary>
	/// Sicherheitsmedium Chipkarte: Anmeldung an der Karte im Kartenleser (PIN) und INI-Brief mit
	/// den Schlüsseln der Karte. Fehler stehen in MibelixError (Kartenleser und Karte).
	/// </summary>
	public class MibelixCryptCardBase
	{
		private MibelixUser mUser;
		private MibelixCardReader mReader;
		private LormeZo mChipcard;
		private SecMedium mSec;
		private bool mLogin = false;

		public MibelixCryptCardBase(MibelixUser user, MibelixCardReader reader, LormeZo chipcard, SecMedium secMedium)
		{
			mUser = user;
			mReader = reader;
			mChipcard = chipcard;
			mSec = secMedium;
		}

		public int Errorcode { get { return MibelixError.giErrorcode; } }
		public string ErrorAsString { get { return MibelixError.gsErrorText; } }

		/// <summary>Name des Kartenlesers des Benutzers.</summary>
		public string CardReader { get { return mUser.Kartenleser; } }

		/// <summary>
		/// Verbindet mit dem Kartenleser und prüft die PIN (User.MediumPIN; leer: Eingabe am
		/// Leser). bPruefeKarte: auch prüfen, ob die Karte ein Verfahren der Version kennt.
		/// </summary>
		public bool Login(bool bPruefeKarte)
		{
			MibelixError.ResetLastError();
			Global.WriteLog("Chip", "Login", mUser.Benutzerkennung);
			mLogin = mReader.Connect(mUser.MediumPIN ?? "");
			if (mLogin && bPruefeKarte)
			{
				int cv = (int)mChipcard.GetCardVersion();
				if (cv == (int)eSecError.Read || cv == (int)eSecError.Formatversion)
				{
					mReader.Disconnect();
					mLogin = false;
				}
			}
			if (!mLogin) Global.WriteLog("Chip", "Login", MibelixError.gsErrorText);
			return mLogin;
		}

		/// <summary>INI-Brief mit den öffentlichen Schlüsseln der Karte; nur nach Login.</summary>
		public bool IniBrief()
		{
			if (!mLogin)
			{
				MibelixError.giErrorcode = MibelixError.CT_NOCT;
				MibelixError.gsErrorText = "Keine Verbindung zur Chipkarte";
				return false;
			}
			string text = clsIniBrief.Erzeuge(mUser, mSec);
			if (text == null)
			{
				MibelixError.giErrorcode = MibelixError.KEY_COULDNOTREAD;
				MibelixError.gsErrorText = "Konnte die Schlüssel der Chipkarte nicht lesen";
				return false;
			}
			return clsIniBrief.Ausgeben(text, System.IO.Path.Combine(Global.gsPathAppData, "INI-Brief_" + mUser.Benutzerkennung + ".txt"));
		}
	}
}
