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
		#endregion

		#region Properties
		#endregion
	}
}
