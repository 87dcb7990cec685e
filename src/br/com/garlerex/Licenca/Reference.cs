namespace Garlerex.br.com.garlerex.Licenca
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void GetLicencasMenuFlexCompletedEventHandler(object sender, GetLicencasMenuFlexCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void GetLicencasNFeLibraryCompletedEventHandler(object sender, GetLicencasNFeLibraryCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void GetValidadeLicencaCompletedEventHandler(object sender, GetValidadeLicencaCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void GetValidadeLicencaLibrariesCompletedEventHandler(object sender, GetValidadeLicencaLibrariesCompletedEventArgs e);
}
