namespace HbciPingWpf.de.syrinor.services {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    // One proxy for both programs: bank-info service, Searchmode and results from 022.
    using Mibelix.Banco.Hbci.Einr.de.syrinor.services;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void getBankinfoCompletedEventHandler(object sender, getBankinfoCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void getBankinfoMultiResultCompletedEventHandler(object sender, getBankinfoMultiResultCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void GetZugangsdatenCompletedEventHandler(object sender, GetZugangsdatenCompletedEventArgs e);
}
