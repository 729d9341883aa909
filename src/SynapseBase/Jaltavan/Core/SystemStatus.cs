/*
 * Holds one process-wide reference to the main MDI form, null until assigned.
 */
using System.Windows.Forms;

namespace Jaltavan.Core {
	public class SystemStatus {
		
		public static Form MainMDI = null;

	}
	
}
