/*
 * Lazily creates a single Settings instance that every caller shares through the Value property,
 * building it under a lock on first access.
 */
namespace Jaltavan.Plugins.GridVisualizer.Properties {
    
    
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {

        static object m_SyncObject = new object();
        static Settings m_Value;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public static Settings Value
        {
          get
          {
            if ((m_Value == null))
            {
              global::System.Threading.Monitor.Enter(m_SyncObject);
              try
              {
                // Checked again under the lock because another thread may have created the
                // instance while this one waited; without this, two instances could be built.
                if ((m_Value == null))
                {
                  m_Value = new Settings();
                }
              }
              finally
              {
                global::System.Threading.Monitor.Exit(m_SyncObject);
              }
            }
            return m_Value;
          }
        }
    }
}
