using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using Jaltavan.Settings.Controls;
using Jaltavan.Settings;
using Jaltavan.Core;

namespace Jaltavan.Settings.Common {
	public class SettingNamedItem : Setting<Core.NamedItem> {
		/// <summary>
		/// Shared by all instances: the combo shows each item's Name, and shows a null item as
		/// null.
		/// </summary>
		static private StringConverter<Core.NamedItem> nameconv=
			delegate(Core.NamedItem v) {
				if (v!=null)
					return v.Name;
				return null;
			};

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">The initial value</param>
		/// <param name="list">List of values</param>
		/// <param name="description">Description</param>
		/// <param name="eventHandler">Event handler to be called when the data changes.</param>
		public SettingNamedItem(Core.NamedItem value, IEnumerable<Core.NamedItem> list, string description, SomeEventHandler<string, Setting<Core.NamedItem>> eventHandler)
			: base(value, list, description, eventHandler, new StringListCombo<Core.NamedItem>(nameconv)) {}

		/// <summary>
		/// Constructor - SingleEventHandler variant.
		/// </summary>
		/// <param name="value">The initial value</param>
		/// <param name="list">List of values</param>
		/// <param name="description">Description</param>
		/// <param name="eventHandler">Event handler to be called when the data changes.</param>
		public SettingNamedItem(Core.NamedItem value, IEnumerable<Core.NamedItem> list, string description, SingleEventHandler<Core.NamedItem> eventHandler)
			: base(value, list, description, eventHandler, new StringListCombo<Core.NamedItem>(nameconv)) {}
	}

	/// <summary>
	/// Offers the runtime types of the given items. A chosen Type is turned back into an instance
	/// through the library before the handler sees it.
	/// </summary>
	public class SettingTypeLib<T> : Setting<Type> where T : Core.NamedItem {
		private Core.BasicLibrary<T> library;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">The initial value</param>
		/// <param name="list">List of values</param>
		/// <param name="description">Description</param>
		/// <param name="library">Library of items</param>
		/// <param name="eventHandler">Event handler to be called when the data changes.</param>
		public SettingTypeLib(T value, IEnumerable<T> list, string description, Core.BasicLibrary<T> library, Core.SingleEventHandler<T> eventHandler) {
			// value must not be null, since its runtime type is the initial choice.
			this.Value=value.GetType();
			this.Description=description;

			List<Type> items=new List<Type>();
			// The list is read once here, so later changes are not seen. Two items of the same
			// type give two equal entries.
			List<T> lisclone=new List<T>(list);
			foreach (T item in lisclone) {
				items.Add(item.GetType());
			}
			this.List=items;
			this.library=library;

			this.CustomControl=new StringListCombo<Type>(
				delegate(Type t) {
					return library.GetName(t);
				});
			this.ValueChanged+=Update;
			Changed+=eventHandler;
		}

		void Update(string name, Setting<Type> setting) {
			if (Changed!=null) {
				try {
					// GetInstance is called on every change. If it or the handler throws, the
					// exception is swallowed.
					Changed(library.GetInstance(setting.Value));
				}
				catch { }
			}
		}

		private event Core.SingleEventHandler<T> Changed;
	}

}
