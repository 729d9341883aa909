/*
 * Gives the plugin one lazily created settings object built on the .NET application settings base;
 * callers get it through the static Value property, which creates it on first read under a lock.
 */
namespace DFTFilterGUI.Properties
{
    public class Settings : System.Configuration.ApplicationSettingsBase
    {

        #region Singleton reference and constructor

        /// <summary>
        /// Shared instance; null until Value is first read.
        /// </summary>
        private static Settings m_Value;

        private static object m_SyncObject = new object();

        public static Settings Value
        {
            get
            {
                // This is a thread-safe implementation of the singleton pattern.
                // Don't change it unless you know how double checked locking works.
                if (m_Value == null)
                {
                    System.Threading.Monitor.Enter(m_SyncObject);
                    try
                    {
                        // Checked again inside the lock because another thread may have created
                        // the instance while this one waited.
                        if (m_Value == null)
                        {
                            m_Value = new Settings();
                        }
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(m_SyncObject);
                    }

                }

                return m_Value;
            }
        }

        public Settings()
        {
        }

        #endregion // Singleton reference and constructor

    }
}
