using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Mibelix.Banco.Scraping.ScrapingService
{
    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "https://controlfile.example")]
    [XmlRootAttribute(Namespace = "https://controlfile.example", IsNullable = false)]
    public partial class Credential : System.Web.Services.Protocols.SoapHeader
    {

        private string keyField;

        private System.Xml.XmlAttribute[] anyAttrField;

        /// <remarks/>
        public string Key
        {
            get
            {
                return this.keyField;
            }
            set
            {
                this.keyField = value;
            }
        }
        
        [XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr
        {
            get
            {
                return this.anyAttrField;
            }
            set
            {
                this.anyAttrField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "https://controlfile.example")]
    public partial class Response
    {

        private int versionField;

        private string minDllVersionField;

        private string controlFileContentField;

        private string extraInformationField;

        private string updateInformationField;

        /// <remarks/>
        public int Version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }
        
        public string MinDllVersion
        {
            get
            {
                return this.minDllVersionField;
            }
            set
            {
                this.minDllVersionField = value;
            }
        }
        
        public string ControlFileContent
        {
            get
            {
                return this.controlFileContentField;
            }
            set
            {
                this.controlFileContentField = value;
            }
        }
        
        public string ExtraInformation
        {
            get
            {
                return this.extraInformationField;
            }
            set
            {
                this.extraInformationField = value;
            }
        }
        
        public string UpdateInformation
        {
            get
            {
                return this.updateInformationField;
            }
            set
            {
                this.updateInformationField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name = "ScrapingControlFileSoap", Namespace = "https://controlfile.example")]
    public partial class ScrapingControlFile : SoapHttpClientProtocol
    {

        private System.Threading.SendOrPostCallback getActualControlFileVersionOperationCompleted;

        private System.Threading.SendOrPostCallback getActualControlFileOperationCompleted;

        private System.Threading.SendOrPostCallback getExtraInformationOperationCompleted;

        private System.Threading.SendOrPostCallback getUpdateInformationOperationCompleted;

        private Credential credentialValueField;

        private System.Threading.SendOrPostCallback setExtraInformationOperationCompleted;

        private System.Threading.SendOrPostCallback setUpdateInformationOperationCompleted;

        private bool useDefaultCredentialsSetExplicitly;

        /// <remarks/>
        public ScrapingControlFile()
        {
            this.Url = "https://controlfile.example/ScreenScrapingControlFile/ScrapingControlFile.asmx";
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
        public Credential CredentialValue
        {
            get
            {
                return this.credentialValueField;
            }
            set
            {
                this.credentialValueField = value;
            }
        }
        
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
        public event getActualControlFileVersionCompletedEventHandler getActualControlFileVersionCompleted;

        /// <remarks/>
        public event getActualControlFileCompletedEventHandler getActualControlFileCompleted;

        /// <remarks/>
        public event getExtraInformationCompletedEventHandler getExtraInformationCompleted;

        /// <remarks/>
        public event getUpdateInformationCompletedEventHandler getUpdateInformationCompleted;

        /// <remarks/>
        public event setExtraInformationCompletedEventHandler setExtraInformationCompleted;

        /// <remarks/>
        public event setUpdateInformationCompletedEventHandler setUpdateInformationCompleted;

        /// <remarks/>
        [SoapDocumentMethodAttribute("https://controlfile.example/getActualControlFileVersion", RequestNamespace = "https://controlfile.example", ResponseNamespace = "https://controlfile.example", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int getActualControlFileVersion(string api_key, ProgramType programType, string subDirectory)
        {
            object[] results = this.Invoke("getActualControlFileVersion", new object[] {
                        api_key,
                        programType,
                        subDirectory});
            return ((int)(results[0]));
        }

        /// <remarks/>
        public void getActualControlFileVersionAsync(string api_key, ProgramType programType, string subDirectory)
        {
            this.getActualControlFileVersionAsync(api_key, programType, subDirectory, null);
        }

        /// <remarks/>
        public void getActualControlFileVersionAsync(string api_key, ProgramType programType, string subDirectory, object userState)
        {
            if ((this.getActualControlFileVersionOperationCompleted == null))
            {
                this.getActualControlFileVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetActualControlFileVersionOperationCompleted);
            }
            this.InvokeAsync("getActualControlFileVersion", new object[] {
                        api_key,
                        programType,
                        subDirectory}, this.getActualControlFileVersionOperationCompleted, userState);
        }

        private void OngetActualControlFileVersionOperationCompleted(object arg)
        {
            if ((this.getActualControlFileVersionCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getActualControlFileVersionCompleted(this, new getActualControlFileVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [SoapDocumentMethodAttribute("https://controlfile.example/getActualControlFile", RequestNamespace = "https://controlfile.example", ResponseNamespace = "https://controlfile.example", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Response getActualControlFile(string api_key, ProgramType programType, string subDirectory)
        {
            object[] results = this.Invoke("getActualControlFile", new object[] {
                        api_key,
                        programType,
                        subDirectory});
            return ((Response)(results[0]));
        }

        /// <remarks/>
        public void getActualControlFileAsync(string api_key, ProgramType programType, string subDirectory)
        {
            this.getActualControlFileAsync(api_key, programType, subDirectory, null);
        }

        /// <remarks/>
        public void getActualControlFileAsync(string api_key, ProgramType programType, string subDirectory, object userState)
        {
            if ((this.getActualControlFileOperationCompleted == null))
            {
                this.getActualControlFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetActualControlFileOperationCompleted);
            }
            this.InvokeAsync("getActualControlFile", new object[] {
                        api_key,
                        programType,
                        subDirectory}, this.getActualControlFileOperationCompleted, userState);
        }

        private void OngetActualControlFileOperationCompleted(object arg)
        {
            if ((this.getActualControlFileCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getActualControlFileCompleted(this, new getActualControlFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [SoapDocumentMethodAttribute("https://controlfile.example/getExtraInformation", RequestNamespace = "https://controlfile.example", ResponseNamespace = "https://controlfile.example", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string getExtraInformation(string api_key, ProgramType programType, string subDirectory)
        {
            object[] results = this.Invoke("getExtraInformation", new object[] {
                        api_key,
                        programType,
                        subDirectory});
            return ((string)(results[0]));
        }

        /// <remarks/>
        public void getExtraInformationAsync(string api_key, ProgramType programType, string subDirectory)
        {
            this.getExtraInformationAsync(api_key, programType, subDirectory, null);
        }

        /// <remarks/>
        public void getExtraInformationAsync(string api_key, ProgramType programType, string subDirectory, object userState)
        {
            if ((this.getExtraInformationOperationCompleted == null))
            {
                this.getExtraInformationOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetExtraInformationOperationCompleted);
            }
            this.InvokeAsync("getExtraInformation", new object[] {
                        api_key,
                        programType,
                        subDirectory}, this.getExtraInformationOperationCompleted, userState);
        }

        private void OngetExtraInformationOperationCompleted(object arg)
        {
            if ((this.getExtraInformationCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getExtraInformationCompleted(this, new getExtraInformationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [SoapDocumentMethodAttribute("https://controlfile.example/getUpdateInformation", RequestNamespace = "https://controlfile.example", ResponseNamespace = "https://controlfile.example", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string getUpdateInformation(string api_key, ProgramType programType, string subDirectory)
        {
            object[] results = this.Invoke("getUpdateInformation", new object[] {
                        api_key,
                        programType,
                        subDirectory});
            return ((string)(results[0]));
        }

        /// <remarks/>
        public void getUpdateInformationAsync(string api_key, ProgramType programType, string subDirectory)
        {
            this.getUpdateInformationAsync(api_key, programType, subDirectory, null);
        }

        /// <remarks/>
        public void getUpdateInformationAsync(string api_key, ProgramType programType, string subDirectory, object userState)
        {
            if ((this.getUpdateInformationOperationCompleted == null))
            {
                this.getUpdateInformationOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUpdateInformationOperationCompleted);
            }
            this.InvokeAsync("getUpdateInformation", new object[] {
                        api_key,
                        programType,
                        subDirectory}, this.getUpdateInformationOperationCompleted, userState);
        }

        private void OngetUpdateInformationOperationCompleted(object arg)
        {
            if ((this.getUpdateInformationCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getUpdateInformationCompleted(this, new getUpdateInformationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("CredentialValue")]
        [SoapDocumentMethodAttribute("https://controlfile.example/setExtraInformation", RequestNamespace = "https://controlfile.example", ResponseNamespace = "https://controlfile.example", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string setExtraInformation(string api_key, ProgramType programType, string content, string subDirectory)
        {
            object[] results = this.Invoke("setExtraInformation", new object[] {
                        api_key,
                        programType,
                        content,
                        subDirectory});
            return ((string)(results[0]));
        }

        /// <remarks/>
        public void setExtraInformationAsync(string api_key, ProgramType programType, string content, string subDirectory)
        {
            this.setExtraInformationAsync(api_key, programType, content, subDirectory, null);
        }

        /// <remarks/>
        public void setExtraInformationAsync(string api_key, ProgramType programType, string content, string subDirectory, object userState)
        {
            if ((this.setExtraInformationOperationCompleted == null))
            {
                this.setExtraInformationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetExtraInformationOperationCompleted);
            }
            this.InvokeAsync("setExtraInformation", new object[] {
                        api_key,
                        programType,
                        content,
                        subDirectory}, this.setExtraInformationOperationCompleted, userState);
        }

        private void OnsetExtraInformationOperationCompleted(object arg)
        {
            if ((this.setExtraInformationCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.setExtraInformationCompleted(this, new setExtraInformationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("CredentialValue")]
        [SoapDocumentMethodAttribute("https://controlfile.example/setUpdateInformation", RequestNamespace = "https://controlfile.example", ResponseNamespace = "https://controlfile.example", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string setUpdateInformation(string api_key, ProgramType programType, string content, string subDirectory)
        {
            object[] results = this.Invoke("setUpdateInformation", new object[] {
                        api_key,
                        programType,
                        content,
                        subDirectory});
            return ((string)(results[0]));
        }

        /// <remarks/>
        public void setUpdateInformationAsync(string api_key, ProgramType programType, string content, string subDirectory)
        {
            this.setUpdateInformationAsync(api_key, programType, content, subDirectory, null);
        }

        /// <remarks/>
        public void setUpdateInformationAsync(string api_key, ProgramType programType, string content, string subDirectory, object userState)
        {
            if ((this.setUpdateInformationOperationCompleted == null))
            {
                this.setUpdateInformationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetUpdateInformationOperationCompleted);
            }
            this.InvokeAsync("setUpdateInformation", new object[] {
                        api_key,
                        programType,
                        content,
                        subDirectory}, this.setUpdateInformationOperationCompleted, userState);
        }

        private void OnsetUpdateInformationOperationCompleted(object arg)
        {
            if ((this.setUpdateInformationCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.setUpdateInformationCompleted(this, new setUpdateInformationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
    public delegate void getActualControlFileVersionCompletedEventHandler(object sender, getActualControlFileVersionCompletedEventArgs e);

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public partial class getActualControlFileVersionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {

        private object[] results;

        internal getActualControlFileVersionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public int Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    } 

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    public delegate void getActualControlFileCompletedEventHandler(object sender, getActualControlFileCompletedEventArgs e);

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public partial class getActualControlFileCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {

        private object[] results;

        internal getActualControlFileCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public Response Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((Response)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    public delegate void getExtraInformationCompletedEventHandler(object sender, getExtraInformationCompletedEventArgs e);

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public partial class getExtraInformationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {

        private object[] results;

        internal getExtraInformationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public string Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    public delegate void getUpdateInformationCompletedEventHandler(object sender, getUpdateInformationCompletedEventArgs e);

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public partial class getUpdateInformationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {

        private object[] results;

        internal getUpdateInformationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public string Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    public delegate void setExtraInformationCompletedEventHandler(object sender, setExtraInformationCompletedEventArgs e);

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public partial class setExtraInformationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {

        private object[] results;

        internal setExtraInformationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public string Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    public delegate void setUpdateInformationCompletedEventHandler(object sender, setUpdateInformationCompletedEventArgs e);

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public partial class setUpdateInformationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {

        private object[] results;

        internal setUpdateInformationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public string Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
