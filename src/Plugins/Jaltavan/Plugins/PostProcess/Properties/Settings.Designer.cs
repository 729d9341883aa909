namespace Jaltavan.Plugins.PostProcess.Properties {

	using System;
	using System.Diagnostics;
	using System.Configuration;

	internal sealed class Settings : ApplicationSettingsBase {

		private static Settings m_Value;
		private static Object m_SyncObject = new Object();

		[DebuggerNonUserCode]
		public static Settings Value {
			get {
				if ( m_Value == null ) {
					System.Threading.Monitor.Enter( m_SyncObject );
					try {
						if ( m_Value == null ) {
							m_Value = new Settings();
						}
					}
					finally {
						System.Threading.Monitor.Exit( m_SyncObject );
					}
				}
				return m_Value;
			}
		}
	}
}
