using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace QRWiz.de.alfcloud.www
{
    /// <summary>
    /// SOAP-Client des Kopplungsdienstes (Cloud) der MIBELIX-BanCo App: meldet, ob die App die per
    /// QR-Code gezeigte Installations-GUID übernommen hat. Die Adresse steht in den Einstellungen
    /// (QRWiz.Properties.Settings), damit sie umgestellt werden kann.
    /// </summary>
    [WebServiceBinding(Name = "AppSynchServiceSoap", Namespace = AppSynchService.NS)]
    [DesignerCategory("code")]
    public class AppSynchService : SoapHttpClientProtocol
    {
        public const string NS = "http://tempuri.org/";

        public AppSynchService()
        {
            this.Url = global::QRWiz.Properties.Settings.Default.QRWiz_de_alfcloud_www_AppSynchService;
        }

        [SoapDocumentMethod(NS + "isSynchronized", RequestNamespace = NS, ResponseNamespace = NS, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool isSynchronized(string guid)
        {
            object[] results = this.Invoke("isSynchronized", new object[] { guid });
            return (bool)results[0];
        }
    }
}
