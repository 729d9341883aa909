/*
 * Hands out one shared Settings instance, created on the first read of Value under a lock so that
 * concurrent first reads build only one.
 */
namespace CropFilterGUI.Properties
{
    public class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings m_Value;
        private static object m_SyncObject = new object();
        public static Settings Value
        {
            [System.Diagnostics.DebuggerHidden()]
            get
            {
                // An unlocked check lets every read after creation skip the lock.
                if (m_Value == null)
                {
                    System.Threading.Monitor.Enter(m_SyncObject);
                    // Rechecked under the lock because another thread may have built the instance
                    // while this one waited.
                    if (m_Value == null)
                    {
                        try
                        {
                            m_Value = new Settings();
                        }
                        finally
                        {
                            System.Threading.Monitor.Exit(m_SyncObject);
                        }
                    }
                    else
                    {
                        // Releases the lock on the path where no instance was built.
                        System.Threading.Monitor.Exit(m_SyncObject);
                    }
                }
                return m_Value;
            }
        }
    }
}
