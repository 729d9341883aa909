/////////////////////////////////////////////////////////////////////////////
// This class can be inherited from and used for the creation of a
// customized log system.

namespace Jaltavan.Core
{
	public abstract class LogSerializer
	{
		
		private ErrorHandler		messHandler;      // Subscriber
		private bool				active	=	true;		// If set, handling is performed

		// Function that is called when a message is logged.
		public abstract void WriteLog( ReportErrorEventArgs log);

		/// <summary>
		/// Starts true, so a new serializer is active until switched off; this class never checks
		/// it itself.
		/// </summary>
		public bool Active
		{
			get { return active; }
			set { active = value; }
		}
		/// <summary>
		/// Stays null until assigned.
		/// </summary>
		public ErrorHandler MessHandler
		{
			get { return messHandler; }
			set { messHandler = value; }
		}
        

	}
}
