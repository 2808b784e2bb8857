using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace QRWiz.de.alfcloud.www
{
    /// <summary>
    /// SOAP client of the pairing service (cloud) of the MIBELIX-BanCo app: reports whether the app
    /// has taken the installation GUID shown as QR code. The address is a setting
    /// (QRWiz.Properties.Settings), so it can be changed.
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
