using System;
using System.Reflection;

namespace Mibelix.Banco.NetApi
{
    /// <summary>
    /// Einstieg der Schnittstelle: legt je Bereich ein Objekt an (Global) und gibt sie heraus.
    /// Ablauf: SetLicenseKey, User.Login, dann Konten, Umsatz und Online.
    /// </summary>
    public class MibelixApi
    {
        public MibelixApi()
        {
            Global.Error = new clsError();
            Global.User = new clsUser();
            Global.Konten = new clsKonten();
            Global.Umsatz = new clsUmsatz();
            Global.Online = new clsOnline();
        }

        public clsError Error => Global.Error;
        public clsUser User => Global.User;
        public clsKonten Konten => Global.Konten;
        public clsUmsatz Umsatz => Global.Umsatz;
        public clsOnline Online => Global.Online;

        /// <summary>
        /// Version der Schnittstelle
        /// </summary>
        public string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// Übergibt den Lizenzschlüssel; false (KeyInvalid), wenn der Lizenzstand des Hauptprogramms
        /// die Schnittstelle nicht freigibt.
        /// </summary>
        public bool SetLicenseKey(string Key)
        {
            if (clsCheckSum.SetKey(Key))
                return true;
            Global.Error.SetLastError(ErrCodes.KeyInvalid, "");
            return false;
        }

        /// <summary>
        /// Datum als HBCI-Text (JJJJMMTT)
        /// </summary>
        public static string ConvDate2Hbci(DateTime Datum)
        {
            return Mibelix.Banco.Procs.MibelixProcs.ConvDate2Hbci(Datum);
        }
    }
}
