namespace QRWiz.de.alfcloud.www
{
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9032.0")]
    public delegate void doSynchronizeCompletedEventHandler(object sender, doSynchronizeCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9032.0")]
    public delegate void getDataCompletedEventHandler(object sender, getDataCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9032.0")]
    public delegate void isSynchronizedCompletedEventHandler(object sender, isSynchronizedCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9032.0")]
    public delegate void setDataCompletedEventHandler(object sender, setDataCompletedEventArgs e);
}
