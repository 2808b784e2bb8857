namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Typ der Zeilen in der Tabelle "Daten", die frmRechteOptionen schreibt:
    /// x4Augen hält die Benutzer-Protokollierung ("UserBuch\tUserSend"), x4AugenPrinzip den
    /// Schalter des Vier-Augen-Prinzips ("AKTIVIERT" oder verschlüsselt "KEIN4AUGEN").
    /// User.cs liest dieselben Zeilen (UserOption und Is4Augen), die Werte müssen gleich sein.
    /// </summary>
    public enum enmDatenTyp
    {
        x4Augen = (int)bralaLiaenTyp.UserOption,
        x4AugenPrinzip = (int)bralaLiaenTyp.Is4Augen,
    }
}
