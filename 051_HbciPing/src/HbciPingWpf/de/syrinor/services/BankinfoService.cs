namespace HbciPingWpf.de.syrinor.services {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void getBankinfoCompletedEventHandler(object sender, getBankinfoCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void getBankinfoMultiResultCompletedEventHandler(object sender, getBankinfoMultiResultCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void GetZugangsdatenCompletedEventHandler(object sender, GetZugangsdatenCompletedEventArgs e);
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    public enum Searchmode {
        
        /// <remarks/>
        eAllFields,
        
        /// <remarks/>
        eBlz,
        
        /// <remarks/>
        eBezeichnung,
        
        /// <remarks/>
        eOrt,
    }
}
