namespace Mibelix.Banco.NetApi
{
    /// <summary>
    /// Last error of the interface: code and text (with its addition)
    /// </summary>
    public class clsError
    {
        private string mZusatz = "";

        public ErrCodes Code { get; private set; } = ErrCodes.NoError;

        internal void SetLastError(ErrCodes code, string Zusatz)
        {
            Code = code;
            mZusatz = Zusatz ?? "";
        }

        public string Text
        {
            get
            {
                string text;
                switch (Code)
                {
                    case ErrCodes.NoError: text = "Kein Fehler"; break;
                    case ErrCodes.NotLoggedIn: text = "Nicht eingeloggt"; break;
                    case ErrCodes.UserAbort: text = "Benutzer hat Vorgang abgebrochen"; break;
                    case ErrCodes.AlreadyLoggedIn: text = "Es ist bereits ein Benutzer eingeloggt"; break;
                    case ErrCodes.UserNotFound: text = "Benutzer nicht gefunden"; break;
                    case ErrCodes.InvalidPassword: text = "Passwort ungültig"; break;
                    case ErrCodes.OpenDatabase: text = "Fehler beim Öffnen der Datenbank"; break;
                    case ErrCodes.NoRights: text = "Benutzer hat keine Rechte für diese Funktion"; break;
                    case ErrCodes.FunctionInvalid: text = "Funktion ungültig"; break;
                    case ErrCodes.KeyInvalid: text = "Die vorhandene Registrierung ist für diese Funktion nicht gültig"; break;
                    case ErrCodes.VersionInvalid: text = "Die aktuelle Version ist nicht für die vorhandene Registrierung gültig. Prüfen Sie gegebenenfalls auf Updates."; break;
                    case ErrCodes.NoUsers: text = "In der Datenbank sind keine Benutzer vorhanden"; break;
                    default: text = "Unspezifizierter Fehler"; break;
                }
                return mZusatz == "" ? text : text + ": " + mZusatz;
            }
        }
    }
}
