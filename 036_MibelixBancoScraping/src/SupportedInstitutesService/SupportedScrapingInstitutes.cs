using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Mibelix.Banco.Scraping.SupportedInstitutesService
{
    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://institutes.example/")]
    [XmlIncludeAttribute(typeof(ScrapingInstitutV2))]
    public partial class ScrapingInstitut
    {

        private string bLZField;

        private string banknameField;

        private string gVsField;

        private string kommentarField;

        private string bankIconField;

        private string bezeichnungBenutzernameField;

        private string bezeichnungKontoField;

        private string bezeichnungFeld1Field;

        private string bezeichnungFeld2Field;

        /// <remarks/>
        public string BLZ
        {
            get
            {
                return this.bLZField;
            }
            set
            {
                this.bLZField = value;
            }
        }

        /// <remarks/>
        public string Bankname
        {
            get
            {
                return this.banknameField;
            }
            set
            {
                this.banknameField = value;
            }
        }

        /// <remarks/>
        public string GVs
        {
            get
            {
                return this.gVsField;
            }
            set
            {
                this.gVsField = value;
            }
        }

        /// <remarks/>
        public string Kommentar
        {
            get
            {
                return this.kommentarField;
            }
            set
            {
                this.kommentarField = value;
            }
        }

        /// <remarks/>
        public string BankIcon
        {
            get
            {
                return this.bankIconField;
            }
            set
            {
                this.bankIconField = value;
            }
        }

        /// <remarks/>
        public string BezeichnungBenutzername
        {
            get
            {
                return this.bezeichnungBenutzernameField;
            }
            set
            {
                this.bezeichnungBenutzernameField = value;
            }
        }

        /// <remarks/>
        public string BezeichnungKonto
        {
            get
            {
                return this.bezeichnungKontoField;
            }
            set
            {
                this.bezeichnungKontoField = value;
            }
        }

        /// <remarks/>
        public string BezeichnungFeld1
        {
            get
            {
                return this.bezeichnungFeld1Field;
            }
            set
            {
                this.bezeichnungFeld1Field = value;
            }
        }

        /// <remarks/>
        public string BezeichnungFeld2
        {
            get
            {
                return this.bezeichnungFeld2Field;
            }
            set
            {
                this.bezeichnungFeld2Field = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://institutes.example/")]
    public partial class ScrapingInstitutV2 : ScrapingInstitut
    {

        private string minVersionField;

        private string extraDataField;

        /// <remarks/>
        public string MinVersion
        {
            get
            {
                return this.minVersionField;
            }
            set
            {
                this.minVersionField = value;
            }
        }

        /// <remarks/>
        public string ExtraData
        {
            get
            {
                return this.extraDataField;
            }
            set
            {
                this.extraDataField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name = "SupportedScrapingInstitutesSoap", Namespace = "http://institutes.example/")]
    public partial class SupportedScrapingInstitutes : SoapHttpClientProtocol
    {

        private System.Threading.SendOrPostCallback getSupportedScrapingInstitutsOperationCompleted;

        private System.Threading.SendOrPostCallback getSupportedScrapingInstitutsV2OperationCompleted;

        private bool useDefaultCredentialsSetExplicitly;

        /// <remarks/>
        public SupportedScrapingInstitutes()
        {
            this.Url = "https://institutes.example/banco_scraping_institutes/SupportedScrapingInstitutes.asmx";
            if ((this.IsLocalFileSystemWebService(this.Url) == true))
            {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else
            {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }

        /// <remarks/>
        public new string Url
        {
            get
            {
                return base.Url;
            }
            set
            {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true)
                            && (this.useDefaultCredentialsSetExplicitly == false))
                            && (this.IsLocalFileSystemWebService(value) == false)))
                {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }

        /// <remarks/>
        public new bool UseDefaultCredentials
        {
            get
            {
                return base.UseDefaultCredentials;
            }
            set
            {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }

        /// <remarks/>
        public event getSupportedScrapingInstitutsCompletedEventHandler getSupportedScrapingInstitutsCompleted;

        /// <remarks/>
        public event getSupportedScrapingInstitutsV2CompletedEventHandler getSupportedScrapingInstitutsV2Completed;

        /// <remarks/>
        [SoapDocumentMethodAttribute("http://institutes.example/getSupportedScrapingInstituts", RequestNamespace = "http://institutes.example/", ResponseNamespace = "http://institutes.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ScrapingInstitut[] getSupportedScrapingInstituts(string api_key)
        {
            object[] results = this.Invoke("getSupportedScrapingInstituts", new object[] {
                        api_key});
            return ((ScrapingInstitut[])(results[0]));
        }

        /// <remarks/>
        public void getSupportedScrapingInstitutsAsync(string api_key)
        {
            this.getSupportedScrapingInstitutsAsync(api_key, null);
        }

        /// <remarks/>
        public void getSupportedScrapingInstitutsAsync(string api_key, object userState)
        {
            if ((this.getSupportedScrapingInstitutsOperationCompleted == null))
            {
                this.getSupportedScrapingInstitutsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSupportedScrapingInstitutsOperationCompleted);
            }
            this.InvokeAsync("getSupportedScrapingInstituts", new object[] {
                        api_key}, this.getSupportedScrapingInstitutsOperationCompleted, userState);
        }

        private void OngetSupportedScrapingInstitutsOperationCompleted(object arg)
        {
            if ((this.getSupportedScrapingInstitutsCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getSupportedScrapingInstitutsCompleted(this, new getSupportedScrapingInstitutsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [SoapDocumentMethodAttribute("http://institutes.example/getSupportedScrapingInstitutsV2", RequestNamespace = "http://institutes.example/", ResponseNamespace = "http://institutes.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ScrapingInstitutV2[] getSupportedScrapingInstitutsV2(string api_key)
        {
            object[] results = this.Invoke("getSupportedScrapingInstitutsV2", new object[] {
                        api_key});
            return ((ScrapingInstitutV2[])(results[0]));
        }

        /// <remarks/>
        public void getSupportedScrapingInstitutsV2Async(string api_key)
        {
            this.getSupportedScrapingInstitutsV2Async(api_key, null);
        }

        /// <remarks/>
        public void getSupportedScrapingInstitutsV2Async(string api_key, object userState)
        {
            if ((this.getSupportedScrapingInstitutsV2OperationCompleted == null))
            {
                this.getSupportedScrapingInstitutsV2OperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSupportedScrapingInstitutsV2OperationCompleted);
            }
            this.InvokeAsync("getSupportedScrapingInstitutsV2", new object[] {
                        api_key}, this.getSupportedScrapingInstitutsV2OperationCompleted, userState);
        }

        private void OngetSupportedScrapingInstitutsV2OperationCompleted(object arg)
        {
            if ((this.getSupportedScrapingInstitutsV2Completed != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getSupportedScrapingInstitutsV2Completed(this, new getSupportedScrapingInstitutsV2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        public new void CancelAsync(object userState)
        {
            base.CancelAsync(userState);
        }

        private bool IsLocalFileSystemWebService(string url)
        {
            if (((url == null)
                        || (url == string.Empty)))
            {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024)
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0)))
            {
                return true;
            }
            return false;
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    public delegate void getSupportedScrapingInstitutsCompletedEventHandler(object sender, getSupportedScrapingInstitutsCompletedEventArgs e);

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public partial class getSupportedScrapingInstitutsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {

        private object[] results;

        internal getSupportedScrapingInstitutsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public ScrapingInstitut[] Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((ScrapingInstitut[])(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    public delegate void getSupportedScrapingInstitutsV2CompletedEventHandler(object sender, getSupportedScrapingInstitutsV2CompletedEventArgs e);

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public partial class getSupportedScrapingInstitutsV2CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {

        private object[] results;

        internal getSupportedScrapingInstitutsV2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public ScrapingInstitutV2[] Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((ScrapingInstitutV2[])(this.results[0]));
            }
        }
    }
}
