/*
 * Control contract whose single operation is Cycle.
 */
using System.Windows.Forms;

namespace Jaltavan.Settings {
	public interface CyclableControl {
		void Cycle();		
	}
}
