using System.Collections.Generic;
using Jaltavan.Core;
using Jaltavan.Settings.Controls;


namespace Jaltavan.Settings.Common {
	/// <summary>
	/// Integer setting: an IntTextBox for free entry, or a combo over a list of allowed values.
	/// Handler rules match SettingString: no handler means read-only, except for the
	/// SingleEventHandler constructors.
	/// </summary>
	public class SettingInt : Setting<int> {
		private static StringConverter<int> intstr=
			delegate(int v) {
				// Combo text is the plain decimal form, so 42 gives "42".
				return ""+v; 
			};
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="description">Description</param>
		/// <param name="eventHandler">Event handler to be called when data changes.</param>
		public SettingInt(int value, string description, SomeEventHandler<string, Setting<int>> eventHandler)
			: base(value, description, eventHandler, new IntTextBox()) {}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="description">Description</param>
		/// <param name="eventHandler">Event handler to be called when data changes.</param>
		/// <param name="tag">A tag to be passed to the event handler</param>
		public SettingInt(int value, string description, object tag, SomeEventHandler<string, Setting<int>> eventHandler)
			: base(value, description, eventHandler, new IntTextBox()) {
			// Tag is set after the base constructor, so handlers read it back through Tag.
			Tag=tag;
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="description">Description</param>
		/// <param name="eventHandler">Event handler to be called when data changes.</param>
		public SettingInt(int value, string description, SingleEventHandler<int> eventHandler):
			base(value, description, eventHandler, new IntTextBox()) {}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="list">List of possible values</param>
		/// <param name="description">Description</param>
		/// <param name="eventHandler">Event handler to be called when data changes.</param>
		public SettingInt(int value, IEnumerable<int> list, string description, SomeEventHandler<string, Setting<int>> eventHandler):
			base(value, list, description, eventHandler, new StringListCombo<int>(intstr)) {}

		/// <summary>
		/// Constructor 
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="list">List of possible values</param>
		/// <param name="description">Description</param>
		/// <param name="eventHandler">Event handler to be called when data changes.</param>
		public SettingInt(int value, IEnumerable<int> list, string description, SingleEventHandler<int> eventHandler):
			base(value, list, description, eventHandler, new StringListCombo<int>(intstr)) {}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="description">Description</param>
		public SettingInt(int value, string description):
			base(value, description, new IntTextBox()) { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="list">List of possible values</param>
		/// <param name="description">Description</param>
		public SettingInt(int value, IEnumerable<int> list, string description):
			base(value, list, description, new StringListCombo<int>(intstr)) { }
	}

	/// <summary>
	/// min and max go only to the BoundIntTextBox. Value itself is not checked, so the initial
	/// value and anything passed to SetObjValue are stored as given: SettingBoundInt(12, 0, 10,
	/// ...) holds Value 12. There is no list variant and no constructor without a handler.
	/// </summary>
	public class SettingBoundInt : Setting<int> {
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="min">Min value</param>
		/// <param name="max">Max value</param>
		/// <param name="description">Description</param>
		/// <param name="eventHandler">Event handler to be called when data changes.</param>
		public SettingBoundInt(int value, int min, int max, string description, SomeEventHandler<string, Setting<int>> eventHandler)
			: base(value, description, eventHandler, new BoundIntTextBox(min,max)) {}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="min">Min value</param>
		/// <param name="max">Max value</param>
		/// <param name="description">Description</param>
		/// <param name="eventHandler">Event handler to be called when data changes.</param>
		/// <param name="tag">A tag to be passed to the event handler</param>
		public SettingBoundInt(int value, int min, int max, string description, object tag, SomeEventHandler<string, Setting<int>> eventHandler)
			: base(value, description, eventHandler, new BoundIntTextBox(min, max)) {
			Tag=tag;
		}

		/// <summary>
		/// Constructor: the handler gets the new value and the tag.
		/// </summary>
		public SettingBoundInt(int value, int min, int max, string description, object tag, SomeEventHandler<int, object> eventHandler)
			: this(value, min, max, description, tag, delegate(string n, Setting<int> s) { eventHandler(s.Value, s.Tag); }) {}
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="min">Min value</param>
		/// <param name="max">Max value</param>
		/// <param name="description">Description</param>
		/// <param name="eventHandler">Event handler to be called when data changes.</param>
		public SettingBoundInt(int value, int min, int max, string description, SingleEventHandler<int> eventHandler):
			base(value, description, eventHandler, new BoundIntTextBox(min,max)) {}
	}
}
