namespace Jaltavan.Settings.Controls {
	/// <summary>
	/// Used by SettingControls to call their corresponding Settings when a setting value has changed. Also,
	/// in some controls, to retrieve the current string value and such.
	/// </summary>
	public delegate void SettingCallBackEventHandler<T>(Setting<T> setting);
}
