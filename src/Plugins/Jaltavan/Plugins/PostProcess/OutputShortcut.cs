/*
 * Holds an output's on flag, name, port count and sorted port entries.
 */
namespace Jaltavan.Plugins.PostProcess {
	using System.Collections.Generic;

	internal class OutputShortcut {
		public bool On;
		public string Name;
		public int PortCount;
		public SortedList<int, KeyValuePair<string,int>> Ports;
	}

}
