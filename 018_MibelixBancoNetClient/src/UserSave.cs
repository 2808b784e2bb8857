/*
 * Holds the logged-in user's identity and settings in static fields shared across the client. It
 * applies a four-eyes check that stops the user who created an order from also sending it.
 */
using System.Windows;

using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Exe;

namespace Mibelix.Banco.NetClient
{
    public static class UserSave
    {
        public static int UserId = 0;
        public static string Name;
        public static bool SaveSend = false;
        public static bool Is4AugenPrinzip = false;


        /// <summary>
        /// Returns false only when Is4AugenPrinzip is set, the record's Signatur field is
        /// non-empty, AuftrGetSavedUser resolves it to a non-empty name, and that name equals Name;
        /// with ShowMsg a message box explains the refusal. Every other case returns true,
        /// including when the flag is off.
        /// </summary>
        public static bool CanSendAuftrag(RecordSet rs, bool ShowMsg = false)
        {
            if (Is4AugenPrinzip)
            {
                string name;
                string signature;
                string sig = rs.GetValue("Signatur");
                Log.Add("Is4Augen: CheckCanSend  SaveSend = " + SaveSend.ToString());

                if (!string.IsNullOrEmpty(sig))
                {
                    clsUserSave.AuftrGetSavedUser(sig, out name, out signature);

                    if (!string.IsNullOrEmpty(name))
                    {
                        if (name == Name)
                        {
                            Log.Add("Is4Augen: CheckCanSend: Buch = Send: " + name);
                            if (ShowMsg)
                            {
                                MessageBox.Show("Dieser Auftrag wurde von " + name + " angelegt und darf von diesem nicht gesendet werden.", "4 Augen Prinzip aktiviert");
                            }
                            return false;
                        }
                    }
                }
            }
            return true;
        }
    }
}
