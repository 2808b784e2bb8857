using System;
using System.Reflection;

namespace Mibelix.Banco.NetApi
{
    /// <summary>
    /// Entry point of the interface: creates one object per area (Global) and hands them out.
    /// Order of use: SetLicenseKey, User.Login, then Konten, Umsatz and Online.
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
        /// Version of the interface
        /// </summary>
        public string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// Takes the licence key; false (KeyInvalid) when the main program's licence state does not
        /// unlock the interface.
        /// </summary>
        public bool SetLicenseKey(string Key)
        {
            if (clsCheckSum.SetKey(Key))
                return true;
            Global.Error.SetLastError(ErrCodes.KeyInvalid, "");
            return false;
        }

        /// <summary>
        /// Date as HBCI text (yyyyMMdd)
        /// </summary>
        public static string ConvDate2Hbci(DateTime Datum)
        {
            return Mibelix.Banco.Procs.MibelixProcs.ConvDate2Hbci(Datum);
        }
    }
}
