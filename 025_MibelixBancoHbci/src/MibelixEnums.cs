namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// HBCI-Status des Benutzers.
    /// </summary>
    public enum MibelixHbciStatus
    {
        /// <summary>
        /// The first member has the value 0, so it is the default of an unset field of this type.
        /// </summary>
        Disconnect,
        Connect,
        Unsent,
        Sent,
        Error,
        Warning,
        Success,
        // Namen anderer Versionen der aufrufenden Teile: gleiche Stufe, Aborted liegt unter allen.
        Aborted = -1,
        FailedNotSent = Unsent,
        Failed = Error,
        Fehler = Error,
        eError = Error,
        PreparingFinished = Warning,
        NOK_DlgEnd = Warning,
        OrderOKWithData = Success,
        eDialogFinished = Success
    }


    /// <summary>
    /// Auftragstyp.
    /// </summary>
    public enum MibelixAuftragsTyp
    {
        Abruf,
        Anonym,
        DialogEnde,
        DialogInit,
        IPStatus,
        SPA,
        Transaktion,
        // Aufträge mit TAN/Signatur: andere Schreibweise von Transaktion
        Signiert = Transaktion
    }

    /// <summary>
    /// Dialogtypen.
    /// </summary>
    public enum MibelixDialogTyp
    {
        /// <summary>
        /// None, with the value 0, is the default of an unset dialog type field.
        /// </summary>
        None,
        Anonym,
        BankKeys,
        BankKeysLength,
        Parameter,
        Protokoll,
        SchluesselSperren,
        Standard,
        Sync,
        SendKeys,
        TAN,
        TanMediumBez,
    }
}
