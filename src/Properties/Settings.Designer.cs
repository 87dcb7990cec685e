namespace Garlerex.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.3.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://satnfe.sef.sc.gov.br/ws/distribuicao/nfedownloadV2.asmx")]
        public string Garlerex_br_gov_sc_sef_satnfe_Nfe_Download_v2_0 {
            get {
                return ((string)(this["Garlerex_br_gov_sc_sef_satnfe_Nfe_Download_v2_0"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://nfe.prefeitura.sp.gov.br/ws/lotenfe.asmx")]
        public string Garlerex_br_gov_sp_prefeitura_nfe_LoteNFe {
            get {
                return ((string)(this["Garlerex_br_gov_sp_prefeitura_nfe_LoteNFe"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://dfe-servico.svrs.rs.gov.br/ws/ccgConsGTIN/ccgConsGTIN.asmx")]
        public string Garlerex_br_gov_rs_svrs_dfe_servico_ccgConsGTIN {
            get {
                return ((string)(this["Garlerex_br_gov_rs_svrs_dfe_servico_ccgConsGTIN"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.garlerex.example/WS/ControleLicencasWS.wso")]
        public string Garlerex_br_com_garlerex_Licenca_ControleLicencasWS {
            get {
                return ((string)(this["Garlerex_br_com_garlerex_Licenca_ControleLicencasWS"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://ws.pbh.gov.br")]
        public string Garlerex_WSSaoPedroSP_NfseWSService {
            get {
                return ((string)(this["Garlerex_WSSaoPedroSP_NfseWSService"]));
            }
        }
    }
}
