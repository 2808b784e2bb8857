namespace QRWiz.Properties {

    /// <summary>
    /// Address of the pairing service; can be changed in MIBELIXBanCo10.exe.config (applicationSettings).
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.alfcloud.example/appsynch/service.asmx")]
        public string QRWiz_de_alfcloud_www_AppSynchService {
            get {
                return ((string)(this["QRWiz_de_alfcloud_www_AppSynchService"]));
            }
        }
    }
}
