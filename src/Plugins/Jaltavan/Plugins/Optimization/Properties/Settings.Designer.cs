namespace Jaltavan.Plugins.Optimization.Properties {
    
    
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings m_Value = null;
        private static object m_SyncObject = new object();
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public static Settings Value {
            get {
                if ((m_Value == null)) {
                    System.Threading.Monitor.Enter(m_SyncObject);
                    if ((m_Value == null)) {
                        try {
                            m_Value = new Settings();
                        }
                        finally {
                            System.Threading.Monitor.Exit(m_SyncObject);
                        }
                    }
                    else {
                        System.Threading.Monitor.Exit(m_SyncObject);
                    }
                }
                return m_Value;
            }
        }
    }
}
