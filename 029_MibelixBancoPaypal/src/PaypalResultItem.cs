using System;

namespace Mibelix.Banco.Paypal
{
    /// <summary>
    /// eine einzelner Umsatz von PayPal 
    /// </summary>
    public class PaypalResultItem
    {
        /// <summary>
        /// Brutto Bertrag als string ... wichtig (HBCI schreibt dann ",00" anstatt "+,")
        /// muss deshalb String im Format 1,02 bzw 1,--- sein
        /// </summary>
        public string Betrag { get; internal set; }

        /// <summary>
        /// Gross, fee and net amounts all pass through FixBetrag, so they use a comma as the
        /// decimal separator and carry no thousands separator. Transaction items built by
        /// GetPaypalResult hold empty strings instead of null for missing fields. Error items from
        /// a failed response set only the three error fields and leave amounts, dates, IDs and
        /// names null. Callers should check ErrorCode or Response before reading the amounts.
        /// BuchungsDatum has the form yyyyMMdd and BuchungsZeit the form HHmmss, both taken from
        /// the timestamp as sent without conversion to local time. PaypalTimestamp keeps the raw
        /// text, which also serves as the end bound when paging backwards.
        /// </summary>
        public string NettoBetrag { get; internal set; }
        /// <summary>
        /// Gebuehrentz
        /// </summary>
        public string Gebuehr { get; internal set; }

        /// <summary>
        /// WKZ
        /// </summary>
        public string Waehrung { get; internal set; }

        /// <summary>
        /// Datum im HBCI-Format "yyyyMMdd"
        /// </summary>
        public string BuchungsDatum { get; internal set; }

        /// <summary>
        /// Datum im HBCI-Format "HHmmss"
        /// </summary>
        public string BuchungsZeit { get; internal set; }

        /// <summary>
        /// "Name"
        /// </summary>
        public string Name { get; internal set; }
        /// <summary>
        /// Mail des Transaktionspartners 
        /// </summary>
        public string Email { get; internal set; }

        /// <summary>
        /// Transaktions-ID
        /// </summary>
        public string BuchungsId { get; internal set; }

        /// <summary>
        /// Typ der Transaktion 
        /// </summary>
        public string Typ { get; internal set; }
        /// <summary>
        /// Status der Transaktion (z.B. "Beendet") *** "Completed"
        /// </summary>
        public string Status { get; internal set; }

        /// <summary>
        /// Code bei ggf auftretenden Fehlern 
        /// </summary>
        public string ErrorCode { get; internal set; }

        /// <summary>
        ///  ShortMessage bedi ggf Fehler 
        /// </summary>
        public string ErrorShortMessage { get; internal set; }
        /// <summary>
        /// LongMessage bei ggf Fehler 
        /// </summary>
        public string ErrorLongMessage { get; internal set; }

        /// <summary>
        /// Der Zeitstempel im Paypal-Format (z.B. 2016-11-04T23:24:59Z) 
        /// </summary>
        public string PaypalTimestamp { get; internal set; }

        /// <summary>
        /// interne Verwendung  
        /// der Zeitstempel ... interen Verwendung --> Arryliste ALLER Ums sortieren damit Datum aaufsteigend ist
        /// </summary>
        internal DateTime Date { get; set; }

        /// <summary>
        /// weitere Details des Umsatzes 
        /// </summary>
        public PayPalResultDetails Details { get; set; }

        /// <summary>
        /// Konstruktor 
        /// </summary>
        public PaypalResultItem()
        {
            // Details is never null after construction, so GetTransactionDetails can write Subject
            // and Note without a check. Only those two are set by the wrapper, and only when
            // Details is switched on. Date is internal and serves only to sort the merged list in
            // ascending order. For an item without a timestamp it is MinValue, so such items end
            // up first.
            Details = new PayPalResultDetails();
        }
    }

    /// <summary>
    /// weitere Details eines PayPal Umsatzes 
    /// </summary>
    public class PayPalResultDetails
    {
        /// <summary>
        /// Name des Geschäftes 
        /// </summary>
        public string ReceiverBusiness { get; internal set; }

        /// <summary>
        /// Mail des Geschäftes 
        /// </summary>
        public string ReceiverMail { get; internal set; }

        /// <summary>
        /// PayPal-Id des Geschäftes 
        /// </summary>
        public string ReceiverID { get; internal set; }

        /// <summary>
        /// Zahlers PayPal Id
        /// </summary>
        public string PayerID { get; internal set; }

        /// <summary>
        /// Zahlers Status 
        /// </summary>
        public string PayerStatus { get; internal set; }

        /// <summary>
        /// Zahlers Ländercode  
        /// </summary>
        public string Countrycode { get; internal set; }

        /// <summary>
        /// ShipToName 
        /// </summary>
        public string ShipToName { get; internal set; }

        /// <summary>
        /// ShipToStreet 
        /// </summary>
        public string ShipToStreet { get; internal set; }

        /// <summary>
        /// ShipToCity 
        /// </summary>
        public string ShipToCity { get; internal set; }

        /// <summary>
        /// ShipToCountryCode 
        /// </summary>
        public string ShipToCountryCode { get; internal set; }

        /// <summary>
        /// ShipToName 
        /// </summary>
        public string ShipToCountryName { get; internal set; }

        /// <summary>
        /// ShipToCountryPhone 
        /// </summary>
        public string ShipToCountryPhone { get; internal set; }

        /// <summary>
        /// ShipToPLZ 
        /// </summary>
        public string ShipToPLZ { get; internal set; }

        /// <summary>
        /// AdressOwner 
        /// </summary>
        public string AdressOwner { get; internal set; }

        /// <summary>
        /// AdressStatus 
        /// </summary>
        public string AdressStatus { get; internal set; }

        /// <summary>
        /// Like every detail field it has an internal setter, so only this assembly can fill it.
        /// </summary>
        public string Custom { get; internal set; }

        /// <summary>
        /// TaxAmount 
        /// </summary>
        public string Mwst { get; internal set; }

        /// <summary>
        /// ShippingAmount 
        /// </summary>
        public string ShipAmount { get; internal set; }

        /// <summary>
        /// InsuranceAmount
        /// </summary>
        public string InsuranceAmount { get; internal set; }

        /// <summary>
        /// Subject - Buchungstext  
        /// ggf. / muss ersetzt werden .. ist (noch) nicht. gut lesbarner Umsatz sieht dann ungefähr so aus: 
        /// L_TIMESTAMP2016-11-04T22:59:59Z
        /// L_TIMEZONEEurope/Berlin
        /// L_TYPEPayment
        /// L_TRANSACTIONIDxxxxxxxx
        /// L_STATUSCanceled_Reversal
        /// L_AMT2x,00
        /// L_CURRENCYCODEEUR
        /// L_FEEAMT0,--
        /// L_NETAMT2x,00
        /// </summary>
        public string Subject { get; internal set; }

        /// <summary>
        /// CorrelationID 
        /// </summary>
        public string CorrelationID { get; internal set; }

        /// <summary>
        /// ACK
        /// </summary>
        public string ACK { get; internal set; }

        /// <summary>
        /// TransactionType 
        /// </summary>
        public string TransactionType { get; internal set; }
        /// <summary>
        /// PaymentType 
        /// </summary>
        public string PaymentType { get; internal set; }

        /// <summary>
        /// Ordertime 
        /// </summary>
        public string Ordertime { get; internal set; }

        /// <summary>
        /// Steuer 
        /// </summary>
        public string Steuer { get; internal set; }

        /// <summary>
        /// PendingReason 
        /// </summary>
        public string PendingReason { get; internal set; }

        /// <summary>
        /// ShippingMethod 
        /// </summary>
        public string ShippingMethod { get; internal set; }

        /// <summary>
        /// ProtectionEligibility 
        /// </summary>
        public string ProjectionElegibility { get; internal set; }

        /// <summary>
        /// Note --> 18-06-06 - Pizzeria 
        /// Im Gegensatz zum subject muss hier nicht per /replace gearbeitet werden (Pp hat Let\'ct Bretzel )
        /// </summary>
        public string Note { get; internal set; }
    }
}
