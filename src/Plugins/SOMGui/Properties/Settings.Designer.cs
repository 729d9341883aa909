using System.Configuration;

namespace SOMGui.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
    public class Settings : global::System.Configuration.ApplicationSettingsBase {
        private static object m_SyncObject = new object();
        
        private static Settings m_Value;
        
        public static Settings Value {
            get {
                if ((Settings.m_Value == null)) {
                    System.Threading.Monitor.Enter(Settings.m_SyncObject);
                    if ((Settings.m_Value == null)) {
                        try {
                            Settings.m_Value = new Settings();
                        }
                        finally {
                            System.Threading.Monitor.Exit(Settings.m_SyncObject);
                        }
                    }
                    else {
                        System.Threading.Monitor.Exit(Settings.m_SyncObject);
                    }
                }
                return Settings.m_Value;
            }
        }
    }
}
