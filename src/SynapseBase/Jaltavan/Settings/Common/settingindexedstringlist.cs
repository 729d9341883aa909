using Jaltavan.Core;
using Jaltavan.Settings.Controls;

namespace Jaltavan.Settings.Common {
	/// <summary>
	/// Setting holding an int index into a string list.
	/// </summary>
	public class SettingIndexedStringList
		: Setting<int>
	{
		#region Class variables
		#endregion

		#region Class methods
		/// <summary>
		/// The value is an index into names; the list holds the indexes 0 to names.Length-1 and
		/// the combo shows the name at each index.
		/// </summary>
		public SettingIndexedStringList(int value, string[] names, string description, SingleEventHandler<int> eventHandler)
			: base(value, Indexes(names.Length), description, eventHandler, new StringListCombo<int>(delegate(int i) { return names[i]; })) {}

		private static int[] Indexes(int count) {
			int[] ret=new int[count];
			for (int i=0; i<count; i++) ret[i]=i;
			return ret;
		}
		#endregion

		#region Properties
		#endregion
	}
}
