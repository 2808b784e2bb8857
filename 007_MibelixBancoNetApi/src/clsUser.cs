/*
 * Logs one user in and out of the Banco database. Login first checks that the running build
 * appears in the registered versions, then refuses a second login, and then hands over to
 * MibelixLogin.LoginX and turns its result into an ErrCodes value stored through Global.Error. The
 * mbLoggedIn and mLogin fields carry the session from Login to Logout, and Logout also closes the
 * shared database through Global.CloseDB.
 */
using System;
using Mibelix.Banco.Db;
using Mibelix.Banco.Login;
using Mibelix.Banco.Option;
using System.Windows.Forms;
using System.Security;

namespace Mibelix.Banco.NetApi
{
    /// <summary>
    /// Handles logged-in user
    /// </summary>
    public class clsUser
    {
        /// <summary>
        /// Set only by a LoginX that returns OK, and cleared only by a Logout that finishes without
        /// an exception.
        /// </summary>
        private bool mbLoggedIn = false;
        private MibelixLogin mLogin = null;

        /// <summary>
        /// The UserName parameter of Login shadows this field, so logging in does not fill it, and
        /// only Logout writes to it.
        /// </summary>
        public string UserName = "";

        /// <summary>
        /// Logs in user
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="UserName"></param>
        /// <param name="Password"></param>
        /// <returns></returns>
        public bool Login(ref int UserID, ref string UserName, string Password = "")
        {
            try
            {
                if (CheckVersion())
                {
                    if (mbLoggedIn)
                        Global.Error.SetLastError(ErrCodes.AlreadyLoggedIn, "");
                    else
                    {
                        // The instance is kept even when LoginX fails, and the next Login replaces
                        // it. Global.DbPfad is passed by ref, so LoginX can change the database
                        // path shared through Global.
                        mLogin = new MibelixLogin();
                        MibelixLogin.LoginXResult ret =
                            mLogin.LoginX(ref UserID, ref UserName, ref Password, ref Global.DbPfad);

                        switch (ret)
                        {
                            case MibelixLogin.LoginXResult.OK:
                                mbLoggedIn = true;
                                return true;

                            case MibelixLogin.LoginXResult.Abort:
                                Global.Error.SetLastError(ErrCodes.UserAbort, "");
                                break;

                            case MibelixLogin.LoginXResult.PwdFalsch:
                                Global.Error.SetLastError(ErrCodes.InvalidPassword, "");
                                break;

                            case MibelixLogin.LoginXResult.UserNotFound:
                            // Unknown users and invalid users both report UserNotFound, so callers
                            // cannot tell them apart.
                            case MibelixLogin.LoginXResult.UserNotValid:
                                Global.Error.SetLastError(ErrCodes.UserNotFound, "");
                                break;

                            case MibelixLogin.LoginXResult.NoUsers:
                                Global.Error.SetLastError(ErrCodes.NoUsers, "");
                                break;

                            default:
                                Global.Error.SetLastError(ErrCodes.Unspecified, "Login-Fehler: " + ret.ToString());
                                break;
                        }
                    }
                }
                else
                    Global.Error.SetLastError(ErrCodes.VersionInvalid, "");

                return false;
            }
            catch (Exception ex)
            {
                // This path shows the message and falls through to return false without setting an
                // error code itself.
                MessageBox.Show(ex.Message, "User.Login", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return false;
        }

        /// <summary>
        /// Logout user
        /// </summary>
        public void Logout()
        {
            try
            {
                // If Login has never run, mLogin is null here and the call throws. The catch then
                // shows the message, and the fields below keep their values.
                mLogin.Disconnect();
                Global.CloseDB();

                mbLoggedIn = false;
                mLogin = null;
                UserName = "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "User.Logout");
            }
        }

        /// <summary>
        /// Gets a value, indicating, wether a user is logged in
        /// </summary>
        public bool IsLoggedIn
        {
            get { return mbLoggedIn; }
        }

        private bool CheckVersion()
        {
            BralaLia.IsAllowed(BralaLia.mibelixFunctions.mibelixUnknown);
            string vers = BralaLia.GetSetting(BralaLia.mibelixSettings.mibelixBuildDate);
            // Contains is a substring test, so vers is accepted wherever it appears inside
            // RegVers.
            bool ret = clsCheckSum.RegVers.Contains(vers);

            if (!ret)
                MessageBox.Show("Aktuelle Version: " + vers + Environment.NewLine 
                              + "Key-Version: " + clsCheckSum.RegVers, 
                                "Key für diese Version ungültig");
            return ret;
        }

    }
}
