using System.Collections.Generic;
using Jaltavan.Settings.Controls;
using Jaltavan.Core;

namespace Jaltavan.Settings.Common {
	/// <summary>Setting double</summary>
	public class SettingDouble : Setting<double> {
		/// <summary>
		/// Double setting: a DoubleTextBox for free entry, or a combo over allowed values. Handler
		/// and read-only rules match SettingString.
		/// </summary>
		private static StringConverter<double> doublestr=
			delegate(double v) {
				// String concatenation formats with the current culture, so 0.5 appears as "0,5"
				// under a culture with a comma decimal separator. The combo shows these strings,
				// so the same list reads differently across cultures.
				return ""+v; 
			};
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="description">Description</param>
		/// <param name="eventHandler">Event handler to be called when data changes.</param>
		public SettingDouble(double value, string description, SomeEventHandler<string, Setting<double>> eventHandler)
			: base(value, description, eventHandler, new DoubleTextBox()) {}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="description">Description</param>
		/// <param name="eventHandler">Event handler to be called when data changes.</param>
		public SettingDouble(double value, string description, SingleEventHandler<double> eventHandler):
			base(value, description, eventHandler, new DoubleTextBox()) {}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="list">List of possible values</param>
		/// <param name="description">Description</param>
		/// <param name="eventHandler">Event handler to be called when data changes.</param>
		public SettingDouble(double value, IEnumerable<double> list, string description, SomeEventHandler<string, Setting<double>> eventHandler):
			base(value, list, description, eventHandler, new StringListCombo<double>(doublestr)) {}

		/// <summary>
		/// Constructor 
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="list">List of possible values</param>
		/// <param name="description">Description</param>
		/// <param name="eventHandler">Event handler to be called when data changes.</param>
		public SettingDouble(double value, IEnumerable<double> list, string description, SingleEventHandler<double> eventHandler):
			base(value, list, description, eventHandler, new StringListCombo<double>(doublestr)) {}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="description">Description</param>
		public SettingDouble(double value, string description):
			base(value, description, new DoubleTextBox()) { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="list">List of possible values</param>
		/// <param name="description">Description</param>
		public SettingDouble(double value, IEnumerable<double> list, string description):
			base(value, list, description, new StringListCombo<double>(doublestr)) { }
	}
}
