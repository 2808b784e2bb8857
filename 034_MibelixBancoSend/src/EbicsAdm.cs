namespace Mibelix.Banco.Send
{
    /// <summary>
    /// Vorgang der EBICS-Verwaltung für MibelixSend.EbicsAdmin. clsEbics.EbicsAdmin behandelt die
    /// Grundnamen; die anderen Namen der Aufrufer (Menüs in Kontenverwaltung, Zugänge,
    /// Konto bearbeiten) stehen für denselben Vorgang.
    /// </summary>
    public enum EbicsAdm
    {
        BankKeys,
        ChangePIN,
        Einrichtung,
        GetKeyAndSync,
        HTD,
        PrintIni,
        Protokoll,
        Sync,
        UkaReq,

        #region andere Namen
        PubKey = BankKeys,         // "ebics-keys"
        keys_show = BankKeys,      // "bankkeys"
        PinAendern = ChangePIN,
        Initialize = Einrichtung,  // neues EBICS-Konto
        MediumNew = Einrichtung,   // neues EBICS-Medium
        fUpdate = GetKeyAndSync,   // "ebics-keysync"
        Synchronize = GetKeyAndSync,
        ShowProt = Protokoll,      // "ebics-prot"
        System = Sync,             // "ebics-sync"
        Aktualisieren = Sync,
        getLetter = Sync           // "sync" / "param" bei EBICS-Zugang
        #endregion
    }
}
