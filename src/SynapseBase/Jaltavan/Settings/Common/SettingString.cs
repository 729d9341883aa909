using System.Collections.Generic;
using Jaltavan.Core;
using Jaltavan.Settings.Controls;

namespace Jaltavan.Settings.Common {
	/// <summary>Setting string</summary>
	public class SettingString : Setting<string> {
		/// <summary>
		/// Free text uses a StringTextBox; with a list, a combo shows each string as is through
		/// this identity converter. Constructors without a handler give a read-only setting, except
		/// the SingleEventHandler ones, which stay editable even with a null handler. A
		/// SingleEventHandler receives only the new value, while a SomeEventHandler gets the
		/// setting's name and the setting itself. Each constructor builds its own control, so no
		/// two settings share one.
		/// </summary>
		private static StringConverter<string> idstr=
			delegate(string v) {
				return v; 
			};
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="description">Description</param>
		/// <param name="eventHandler">Event handler to be called when data changes.</param>
		public SettingString(string value, string description, SingleEventHandler<string> eventHandler)
			: base(value, description, eventHandler, new StringTextBox()) {}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="description">Description</param>
		/// <param name="eventHandler">Event handler to be called when data changes.</param>
		public SettingString(string value, string description, SomeEventHandler<string, Setting<string>> eventHandler)
			: base(value, description, eventHandler, new StringTextBox()) {}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="description">Description</param>
		/// <param name="eventHandler">Event handler to be called when data changes.</param>
		/// <param name="tag">A tag to be passed to the event handler</param>
		public SettingString(string value, string description, object tag, SomeEventHandler<string, Setting<string>> eventHandler)
			: base(value, description, eventHandler, new StringTextBox()) {
			// The tag is set after the base constructor, and handlers can read it back through
			// Tag.
			Tag=tag;
		}

		/// <summary>
		/// Constructor: the handler gets the new value and the tag.
		/// </summary>
		public SettingString(string value, string description, object tag, SomeEventHandler<string, object> eventHandler)
			: this(value, description, tag, delegate(string n, Setting<string> s) { eventHandler(s.Value, s.Tag); }) {}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="description">Description</param>
		public SettingString(string value, string description)
			: base(value, description, new StringTextBox()) {}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="list">List of possible values</param>
		/// <param name="description">Description</param>
		/// <param name="eventHandler">Event handler to be called when data changes.</param>
		public SettingString(string value, IEnumerable<string> list, string description, SomeEventHandler<string, Setting<string>> eventHandler)
			: base(value, list, description, eventHandler, new StringListCombo<string>(idstr)) {}

		/// <summary>
		/// Constructor 
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="list">List of possible values</param>
		/// <param name="description">Description</param>
		/// <param name="eventHandler">Event handler to be called when data changes.</param>
		public SettingString(string value, IEnumerable<string> list, string description, SingleEventHandler<string> eventHandler)
			: base(value, list, description, eventHandler, new StringListCombo<string>(idstr)) {}


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">Initial value</param>
		/// <param name="list">List of possible values</param>
		/// <param name="description">Description</param>
		public SettingString(string value, IEnumerable<string> list, string description)
			: base(value, list, description, new StringListCombo<string>(idstr)) {}
	}
}
