/*
 * Holds the signed-in user's identity and two flags as static state, and uses them to decide
 * whether that user may send an order under the four-eyes rule.
 */
using Mibelix.Banco.Exe;

namespace Mibelix.Banco.Send
{
    internal static class UserSave
    {
        public static int UserId;
        public static string Name;

        public static bool SaveSend;
        public static bool Is4AugenPrinzip;

        /// <summary>
        /// When Is4AugenPrinzip is set, an order is refused if its Signatur resolves to a saved
        /// user Name equal to UserSave.Name (exact, case-sensitive match), with a message box when
        /// ShowMsg is true. A cleared flag, an empty signature or no name found all allow sending.
        /// </summary>
        public static bool CanSendAuftrag(Db.RecordSet rs, bool ShowMsg = false)
        {
            if (Is4AugenPrinzip)
            {                          
                
                    string name;
                    string mail;
                        string sig = rs.GetValue("Signatur");
                        Log.Add("Is4Augen: CheckCanSend  SaveSend = " + SaveSend.ToString());
                        if (!string.IsNullOrEmpty(sig))
                        {
                            clsUserSave.AuftrGetSavedUser(sig, out name, out mail);
                            if (!string.IsNullOrEmpty(name))
                            {
                                if (name == UserSave.Name)
                                {
                                    Log.Add("Is4Augen: CheckCanSend: Buch = Send: " + name);
                                    if (ShowMsg)
                                    {
                                        System.Windows.MessageBox.Show("Dieser Auftrag wurde von " + name + " angelegt und darf von diesem nicht gesendet werden.", "4 Augen Prinzip aktiviert");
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
