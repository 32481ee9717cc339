/*
 * Supplies the two stored configuration values this program reads: a connection string that
 * EntitySnapshot.Save opens for each snapshot, and a watch list string that Program.Main splits
 * into entity ids and page URLs. Both values are read through the ApplicationSettingsBase indexer
 * by key.
 */
namespace ReputationMinder.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the single shared instance so its indexer can be used from several
        /// threads; the callers shown build their own Settings objects instead.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// User scope lets this value be changed through the setter; the default applies when no
        /// stored value exists.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=localhost\\dev2012;Initial Catalog=MindYourManners;Integrated Secu" +
            "rity=True")]
        public string ConnectionManager {
            get {
                // The indexer returns object, so the cast assumes the stored value is a string.
                return ((string)(this["ConnectionManager"]));
            }
            set {
                this["ConnectionManager"] = value;
            }
        }
        
        /// <summary>
        /// Application scope makes this read-only at run time, which is why it has no setter.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"1000001|http://stackoverflow.com/users/1000001/sample-user-one?tab=reputation&sort=time;1000002|http://stackoverflow.com/users/1000002/sample-user-two?tab=reputation&sort=time;1000003|http://stackoverflow.com/users/1000003/sample-user-three?tab=reputation&sort=time;1000004|http://stackoverflow.com/users/1000004/sample-user-four?tab=reputation&sort=time")]
        public string WatchList {
            get {
                return ((string)(this["WatchList"]));
            }
        }
    }
}
