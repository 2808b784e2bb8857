/*
 * SOAP client that looks up bank institutes by bank code, name or place and returns their access
 * data for PIN/TAN and key-based HBCI. Both operations pass their three arguments to
 * SoapHttpClientProtocol.Invoke as a literal, wrapped document request and cast the first result.
 * The enum and the two response classes define the XML shape of the request and the replies in the
 * service namespace. The single-result call turns any failure into null, while the multi-result
 * call lets exceptions reach the caller.
 */
using System;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Mibelix.Banco.Hbci.Einr.de.syrinor.services {

    /// <summary>
    /// SOAP-Client des Bankinfo-Dienstes (Bankleitzahl -> Institut, Ort, Zugangsdaten). Die Adresse
    /// steht in den Einstellungen (Properties.Settings), damit sie umgestellt werden kann.
    /// </summary>
    [WebServiceBinding(Name = "BancoBankinfoServiceSoap", Namespace = BancoBankinfoService.NS)]
    [DesignerCategory("code")]
    public class BancoBankinfoService : SoapHttpClientProtocol {

        /// <summary>
        /// Used both as the XML namespace of all types and as the prefix of each SOAP action, such
        /// as NS + "getBankinfo".
        /// </summary>
        public const string NS = "http://services.syrinor.de/";

        /// <summary>
        /// The endpoint is read once per instance, so a changed setting only affects clients
        /// created afterwards.
        /// </summary>
        public BancoBankinfoService() {
            this.Url = global::Mibelix.Banco.Hbci.Einr.Properties.Settings.Default.MibelixNetEinr_de_syrinor_services_BancoBankinfoService;
        }

        [SoapDocumentMethod(NS + "getBankinfo", RequestNamespace = NS, ResponseNamespace = NS, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public BankinfoResponseObject getBankinfo(string key, Searchmode mode, string search) {
            // Dienst nicht erreichbar: null, dann sucht der Aufrufer lokal
            try {
                // Invoke returns the deserialized reply elements, and the single
                // BankinfoResponseObject is the first of them.
                object[] results = this.Invoke("getBankinfo", new object[] { key, mode, search });
                return ((BankinfoResponseObject)(results[0]));
            } catch (Exception) {
                // Also catches a failed cast or a SOAP fault, not only a network error.
                return null;
            }
        }

        [SoapDocumentMethod(NS + "getBankinfoMultiResult", RequestNamespace = NS, ResponseNamespace = NS, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public BankinfoResponseObject[] getBankinfoMultiResult(string key, Searchmode mode, string search) {
            // No try/catch, so transport errors and SOAP faults are thrown to the caller here.
            object[] results = this.Invoke("getBankinfoMultiResult", new object[] { key, mode, search });
            return ((BankinfoResponseObject[])(results[0]));
        }
    }

    /// <summary>
    /// Selects which field the search string is matched against; XmlSerializer sends the member
    /// name as the value.
    /// </summary>
    [XmlType(Namespace = BancoBankinfoService.NS)]
    public enum Searchmode {
        eAllFields,
        eBlz,
        eBezeichnung,
        eOrt,
    }

    /// <summary>
    /// Antwort: ein Institut mit seinen Zugangsdaten
    /// </summary>
    [Serializable]
    [XmlType(Namespace = BancoBankinfoService.NS)]
    public class BankinfoResponseObject {
        /// <summary>
        /// XmlSerializer maps each public property to an element of the same name in the service
        /// namespace.
        /// </summary>
        public string blz { get; set; }
        public string bezeichnung { get; set; }
        public string ort { get; set; }
        public ZugangResponseObject zugang { get; set; }
    }

    /// <summary>
    /// Zugangsdaten eines Instituts für PIN/TAN und HBCI mit Schlüssel
    /// </summary>
    [Serializable]
    [XmlType(Namespace = BancoBankinfoService.NS)]
    public class ZugangResponseObject {
        /// <summary>
        /// Separate endpoint and HBCI version for the PIN/TAN and key-file procedures; the wizard
        /// picks one pair depending on the chosen procedure.
        /// </summary>
        public string url_pintan { get; set; }
        public string hbciversion_pintan { get; set; }
        public string url_hbci { get; set; }
        public string hbciversion_hbci { get; set; }
    }
}
