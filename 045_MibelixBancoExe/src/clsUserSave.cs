using System;

using Mibelix.Banco.Grids;

namespace Mibelix.Banco.Exe
{
  /// <summary>
  /// Stores the booking and sending login per order or transaction as tab-separated "key~value"
  /// entries, e.g. "UserBuch~anna\tUserSend~bob\t".
  /// </summary>
  internal static class clsUserSave
  {
    //-----------------------------------------------------------------------------------------------------
    /// <summary>
    /// Query BuchUser and SendUser given by Auftrag or Umsatz
    /// </summary>
    /// <param name="sSignatur">Saved individually for each Auftrag or Umsatz</param>
    /// <param name="UserBuch">Loginname for Buchung</param>
    /// <param name="UserSend">Loginname for sending</param>
    public static void AuftrGetSavedUser(string sSignatur, out string UserBuch, out string UserSend)
    {
      // Both outputs start empty, so a key missing from the signature, or an empty signature,
      // yields "".
      UserSend = "";
      UserBuch = "";

      if (sSignatur != "")
      {
        string[] s = sSignatur.Split('\t');
        string[] t;
        for (int i = 0; i < s.Length; i++)
        {
          t = s[i].Split('~');
          if (t.Length > 0)
          {
            // Unknown keys are ignored. The empty element after the trailing tab matches no case.
            // If a key repeats, the last entry wins.
            switch (t[0])
            {
              case "UserBuch":
                UserBuch = t[1];
                break;
              case "UserSend":
                UserSend = t[1];
                break;
            }
          }
        }
      }
    }

    //-----------------------------------------------------------------------------------------------------
    /// <summary>
    /// Set BuchUser and SendUser for Saving in Auftrag or Umsatz
    /// </summary>
    /// <param name="UserBuch">Loginname for Buchung</param>
    /// <param name="UserSend">Loginname for sending</param>
    /// <param name="SaveBuch">true: set Buchungsuser, false: don´t change given Buchungsuser</param>
    /// <param name="SaveSend">true: set Sendeuser, false: don´t change given Sendeuser</param>
    /// <returns>String for saving in Auftrag or Umsatz</returns>
    public static string AuftrSetSavedUser(string UserBuch, string UserSend, bool SaveBuch, bool SaveSend)
    {
      // Empty names are never written, so reading back gives "" for them. Example: ("a", "b",
      // true, true) gives "UserBuch~a\tUserSend~b\t"; with SaveSend false it gives "UserBuch~a\t".
      string s = "";

      if (SaveBuch)
      {
        if (UserBuch != "")
          s = "UserBuch~" + UserBuch + "\t";
      }
      if (SaveSend)
      {
        if (UserSend != "")
          s += "UserSend~" + UserSend + "\t";
      }
      return s;
    }

  }
}
