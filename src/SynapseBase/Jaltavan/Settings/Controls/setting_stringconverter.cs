using System;

namespace Jaltavan.Settings.Controls {
	/// <summary>
	/// A String converter for the T type
	/// </summary>
	public delegate string StringConverter<T>(T value);
}
