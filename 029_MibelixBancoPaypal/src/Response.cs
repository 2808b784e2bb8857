namespace Mibelix.Banco.Paypal
{
    /// <summary>
    /// Quittung (ACK) einer Paypal-Antwort; wird per Enum.Parse aus dem ACK-Wert gelesen
    /// </summary>
    public enum Response
    {
        Success,
        SuccessWithWarning,
        Failure,
        /// <summary>
        /// wird vom Aufrufer (NetClient clsPayPal) abgefragt, kommt als ACK nicht vor
        /// </summary>
        WarningWithSuccess
    }
}
