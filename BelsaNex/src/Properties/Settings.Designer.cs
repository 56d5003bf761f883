namespace BelsaNex.Properties {
    
    
    /// <summary>
    ///Represents a strongly typed application settings class.
    ///</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public Settings() {
            this.SettingsLoaded += new System.Configuration.SettingsLoadedEventHandler(this.Settings_SettingsLoaded);
        }
        
        private void Settings_SettingsLoaded(object sender, global::System.Configuration.SettingsLoadedEventArgs e) {
            if (string.IsNullOrEmpty(this.FTPClient_LocalDirectory))
                this.FTPClient_LocalDirectory = global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.Desktop);
        }
        
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FTPClient_ShowAdvanedConnSettings {
            get {
                return ((bool)(this["FTPClient_ShowAdvanedConnSettings"]));
            }
            set {
                this["FTPClient_ShowAdvanedConnSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FTPClient_ShowCommandLog {
            get {
                return ((bool)(this["FTPClient_ShowCommandLog"]));
            }
            set {
                this["FTPClient_ShowCommandLog"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FTPClient_ShowEventLog {
            get {
                return ((bool)(this["FTPClient_ShowEventLog"]));
            }
            set {
                this["FTPClient_ShowEventLog"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FTPClient_LocalDirectory {
            get {
                return ((string)(this["FTPClient_LocalDirectory"]));
            }
            set {
                this["FTPClient_LocalDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300, 303")]
        public global::System.Drawing.Size FTPClient_PanelSettingsSize {
            get {
                return ((global::System.Drawing.Size)(this["FTPClient_PanelSettingsSize"]));
            }
            set {
                this["FTPClient_PanelSettingsSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1015, 200")]
        public global::System.Drawing.Size FTPClient_PanelBottomSize {
            get {
                return ((global::System.Drawing.Size)(this["FTPClient_PanelBottomSize"]));
            }
            set {
                this["FTPClient_PanelBottomSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FormMain_ShowLog {
            get {
                return ((bool)(this["FormMain_ShowLog"]));
            }
            set {
                this["FormMain_ShowLog"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FirmwareUpload_LastDirectory {
            get {
                return ((string)(this["FirmwareUpload_LastDirectory"]));
            }
            set {
                this["FirmwareUpload_LastDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FTPSImplicit")]
        public global::EnterpriseDT.Net.Ftp.FileTransferProtocol FTPClient_FTPProtocol {
            get {
                return ((global::EnterpriseDT.Net.Ftp.FileTransferProtocol)(this["FTPClient_FTPProtocol"]));
            }
            set {
                this["FTPClient_FTPProtocol"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FTPSImplicit")]
        public global::EnterpriseDT.Net.Ftp.FileTransferProtocol FTP_DefaultSecureProtocol {
            get {
                return ((global::EnterpriseDT.Net.Ftp.FileTransferProtocol)(this["FTP_DefaultSecureProtocol"]));
            }
            set {
                this["FTP_DefaultSecureProtocol"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Automatic")]
        public global::EnterpriseDT.Net.Ftp.SecureFTPServerValidationType FTP_DefaultSecureServerValidation {
            get {
                return ((global::EnterpriseDT.Net.Ftp.SecureFTPServerValidationType)(this["FTP_DefaultSecureServerValidation"]));
            }
            set {
                this["FTP_DefaultSecureServerValidation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FTPClient_ValidateServerCertificate {
            get {
                return ((bool)(this["FTPClient_ValidateServerCertificate"]));
            }
            set {
                this["FTPClient_ValidateServerCertificate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FTPClient_IsSecureConnection {
            get {
                return ((bool)(this["FTPClient_IsSecureConnection"]));
            }
            set {
                this["FTPClient_IsSecureConnection"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool Configuration_ShowDeviceList {
            get {
                return ((bool)(this["Configuration_ShowDeviceList"]));
            }
            set {
                this["Configuration_ShowDeviceList"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Warning")]
        public global::EnterpriseDT.Util.Debug.LogLevel FTPClient_LogLevel {
            get {
                return ((global::EnterpriseDT.Util.Debug.LogLevel)(this["FTPClient_LogLevel"]));
            }
            set {
                this["FTPClient_LogLevel"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public uint FirewallSettingsVersion {
            get {
                return ((uint)(this["FirewallSettingsVersion"]));
            }
            set {
                this["FirewallSettingsVersion"] = value;
            }
        }
    }
}
