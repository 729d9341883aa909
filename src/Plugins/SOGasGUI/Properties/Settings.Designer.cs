namespace SOGasGUI.Properties {
    
    
    public class Settings : global::System.Configuration.ApplicationSettingsBase {
        static object m_SyncObject = new object();
        static Settings m_Value = null;

        public static Settings Value { 
            get {
                if ((m_Value == null)) {
                    global::System.Threading.Monitor.Enter(m_SyncObject);
                    if ((m_Value == null)) {
                        try {
                            m_Value = new Settings();
                        }
                        finally {
                            global::System.Threading.Monitor.Exit(m_SyncObject);
                        }
                    }
                    else {
                        global::System.Threading.Monitor.Exit(m_SyncObject);
                    }
                }
                return m_Value;
            }
        }
    }
}
