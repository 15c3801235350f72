namespace BRAVEBEX.Maps.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.4.0.0")]
    [global::System.Configuration.SettingsProviderAttribute(typeof(global::System.Configuration.LocalFileSettingsProvider))]
    public sealed partial class MapsSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static MapsSettings defaultInstance = ((MapsSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new MapsSettings())));
        
        public static MapsSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastBasemapName {
            get {
                return ((string)(this["LastBasemapName"]));
            }
            set {
                this["LastBasemapName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastMapPosition {
            get {
                return ((string)(this["LastMapPosition"]));
            }
            set {
                this["LastMapPosition"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomDEM {
            get {
                return ((string)(this["CustomDEM"]));
            }
            set {
                this["CustomDEM"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontShowCustomDEMWarning {
            get {
                return ((bool)(this["DontShowCustomDEMWarning"]));
            }
            set {
                this["DontShowCustomDEMWarning"] = value;
            }
        }
    }
}
