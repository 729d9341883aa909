using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jaltavan.Core;

namespace Jaltavan.Settings {
	/// <summary>
	/// Base of all settings: name, category, sort priorities, flags, an edit control and a change
	/// event. Subclasses must supply SelectInList and MetaOverride.
	/// </summary>
	public abstract class Setting : IComparable<Setting> {
		protected string category;
		protected string description;
		protected string name;
		protected bool hasvalue;
		protected Control control;
		private bool readOnly;

		#region Constructor(s)
		/// <summary>
		/// Default constructor
		/// </summary>
		protected Setting():base() {}
		#endregion

		#region Event handling
		/// <summary>Called when the setting's value is changed</summary>
		public event SingleEventHandler<Setting> SettingChanged;
		#endregion

		#region Properties
		/// <summary>Gets/sets the control of the setting</summary>
		public virtual Control Control {
			get { return control; }
			set { control = value; }
		}

		/// <summary>
		/// Both priorities default to 100, and lower values are placed higher, so 50 sorts above a
		/// default and 150 below it.
		/// </summary>
		protected double catprio=100;
		protected double settingprio=100;

		///<summary>
		/// Specify the internal priority order of the setting. Lower value for higher position.
		///</summary>
		public virtual double SettingPriority {
			get { return settingprio; }
			set { settingprio=value; }
		}

		///<summary>
		/// Specify the internal priority order of the setting's category. Lower value for higher position.
		///</summary>
		public virtual double CategoryPriority {
			get { return catprio; }
			set { catprio=value; }
		}

		protected bool enabled=true;

		/// <summary>Gets/sets the enabled state</summary>
		public virtual bool Enabled {
			get { return enabled; }
			set { enabled=value; }
		}

		/// <summary>Gets/sets the read-only state</summary>
		public virtual bool ReadOnly {
			get { return readOnly; }
			set { readOnly=value; }
		}

		/// <summary>Gets/sets the has value state</summary>
		public virtual bool HasValue {
			get { return hasvalue; }
			set { hasvalue=value; }
		}

		/// <summary>Gets/sets the category</summary>
		public virtual string Category {
			get { return category; }
			set { category=value; }
		}

		/// <summary>Gets/sets the description to be displayed in the tooltip</summary>
		public virtual string Description {
			get { return description; }
			set { description=value; }
		}

		/// <summary>Gets/sets the name</summary>
		public virtual string Name {
			get { return name; }
			set { name=value; }
		}

		private object tagObj;
		/// <summary>Gets/sets the tag object</summary>
		public virtual object Tag {
			get { return tagObj; }
			set { tagObj=value; }
		}

		#endregion

		#region Overrides
		/// <summary>Returns the name</summary>
		/// <returns>The name</returns>
		public override string ToString() {
			return Category+" : "+Name;
		}

		/// <summary>Equality check</summary>
		/// <param name="obj">Object to compare to</param>
		/// <returns>True if equal, false otherwise</returns>
		public override bool Equals(object obj) {
			if (obj==null)
				return false;

			// Two settings are equal whenever their hash codes match; nothing else is compared.
			if (GetHashCode()!=obj.GetHashCode())
				return false;

			return true;
		}

		public static bool operator==(Setting e1, Setting e2) {
			// Two null operands are equal. Otherwise Equals is called on a non-null left operand,
			// and a null right operand gives unequal.
			if (ReferenceEquals(e1, null))
				return ReferenceEquals(e2, null);
			return e1.Equals(e2);
		}

		public static bool operator!=(Setting e1, Setting e2) {
			return (!(e1==e2));
		}

		/// <summary>Get the hash code</summary>
		/// <returns>A hash code</returns>
		public override int GetHashCode() {
			Type type=this.GetType();
			// Example: name "Rate" and category "General" hash the string "RateGeneral" followed
			// by the full type name. Changing Name or Category later changes the hash, so a
			// setting kept in a hashed collection must keep them fixed.
			string stringToHash=name+category+type.FullName;
			return stringToHash.GetHashCode();
		}
		#endregion
		#region Method(s)

		/// <summary>Sets the untyped value of the setting</summary>
		/// <returns>The value</returns>
		public virtual void SetObjValue(object value) {}

		/// <summary>Gets the untyped value of the setting</summary>
		/// <returns>The value</returns>
		public virtual object GetObjValue() {
			return null;
		}

		/// <summary>Selects an element in the list (or range for NumericalSetting) corresponding to the given index.</summary>
		/// <param name="index">Index</param>
		/// <returns></returns>
		public abstract void SelectInList(int index);

		/// <summary>Override this setting's values with values from the given setting</summary>
		/// <param name="s">The setting to take values from</param>
		/// <returns></returns>
		public abstract void MetaOverride(Setting s);

		/// <summary>Throws the SettingChanged event</summary>
		/// <returns></returns>
		public virtual void OnSettingChanged() {
			// Invoke event
			if (SettingChanged!=null) {
				// Handler exceptions are swallowed. With several subscribers, those after the
				// failing one are not called.
				try {
					SettingChanged(this);
				}
				catch {}
			}
		}
		#endregion
		#region IComparable<Setting> Members

		public int CompareTo(Setting other) {
			// Orders by Name only, using culture-sensitive comparison. A null Name throws.
			return Name.CompareTo(other.Name);
		}

		#endregion
	}

	/// <summary>
	/// Typed setting holding the current and previous value, an optional list of allowed values and
	/// a typed control. Assigning Value never raises ValueChanged; callers invoke OnValueChanged
	/// themselves.
	/// </summary>
	public class Setting<T> : Setting {
		#region Variables
		/// <summary>The setting's value</summary>
		protected T value;
		/// <summary>The setting's old value</summary>
		protected T oldValue;
		/// <summary>The setting's control</summary>
		protected SettingControl<T> customControl;
		/// <summary>For the single value event handler</summary>
		protected SingleEventHandler<T> SimpleEvent;
		#endregion

		#region Constructor(s)
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">The setting's initial value</param>
		/// <param name="description">The setting's description</param>
		/// <param name="eventHandler">Event handler to be called when value changes</param>
		/// <param name="customControl">The setting's control</param>
		public Setting(T value, string description, SomeEventHandler<string, Setting<T>> eventHandler, SettingControl<T> customControl) {
			this.Value=value;
			this.description=description;

			// A setting built without a handler is read-only.
			if (eventHandler!=null)
				ValueChanged+=eventHandler;
			else
				ReadOnly=true;

			this.CustomControl=customControl;
		}


		/// <summary>
		/// Constructor - ValueChanged is used with one parameter
		/// </summary>
		/// <param name="value">The setting's initial value</param>
		/// <param name="description">The setting's description</param>
		/// <param name="eventHandler">Event handler to be called when value changes</param>
		/// <param name="customControl">The setting's control</param>
		public Setting(T value, string description, SingleEventHandler<T> eventHandler, SettingControl<T> customControl):this(value, description, (SomeEventHandler<string, Setting<T>>)null, customControl) {
			// The chained constructor set ReadOnly because it got no handler, so it is cleared
			// again here, even when eventHandler is null. SimpleEh forwards only the new value.
			ValueChanged+=SimpleEh;
			SimpleEvent+=eventHandler;
			ReadOnly=false;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">The setting's initial value</param>
		/// <param name="list">The list of available values within the setting</param>
		/// <param name="description">The setting's description</param>
		/// <param name="eventHandler">Event handler to be called when value changes</param>
		/// <param name="customControl">The setting's control</param>
		public Setting(T value, IEnumerable<T> list, string description, SomeEventHandler<string, Setting<T>> eventHandler, SettingControl<T> customControl) {
			this.Value=value;
			this.description=description;

			if (eventHandler!=null)
				ValueChanged+=eventHandler;
			else
				ReadOnly=true;

			this.list=list;

			this.CustomControl=customControl;
		}


		/// <summary>
		/// Constructor - SingleEventHandler variant.
		/// </summary>
		/// <param name="value">The setting's initial value</param>
		/// <param name="list">The list of available values within the setting</param>
		/// <param name="description">The setting's description</param>
		/// <param name="eventHandler">Event handler to be called when value changes</param>
		/// <param name="customControl">The setting's control</param>
		public Setting(T value, IEnumerable<T> list, string description, SingleEventHandler<T> eventHandler, SettingControl<T> customControl):this(value, list, description, (SomeEventHandler<string, Setting<T>>)null, customControl) {
			ValueChanged+=SimpleEh;
			SimpleEvent+=eventHandler;
			ReadOnly=false;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">The setting's initial value</param>
		/// <param name="description">The setting's description</param>
		/// <param name="customControl">The setting's control</param>
		public Setting(T value, string description, SettingControl<T> customControl)
			:this(value, description, (SomeEventHandler<string, Setting<T>>)null, customControl) {
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">The setting's initial value</param>
		/// <param name="list">The list of available values within the setting</param>
		/// <param name="description">The setting's description</param>
		/// <param name="customControl">The setting's control</param>
		public Setting(T value, IEnumerable<T> list, string description, SettingControl<T> customControl)
			:this(value, list, description, (SomeEventHandler<string, Setting<T>>)null, customControl) {
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public Setting() {}
		#endregion

		#region Event handling
		/// <summary>After the value has changed this entry is called</summary>
		public event SomeEventHandler<string, Setting<T>> ValueChanged;

		/// <summary>
		/// Throws the ValueChanged event system with the correct parameters
		/// </summary>
		public void OnValueChanged() {
			// Same swallowing rule as OnSettingChanged: subscribers after a failing one are
			// skipped.
			if (ValueChanged!=null) {
				try {
					ValueChanged(Name, this);
				}
				catch {

				}
			}
		}
		#endregion

		#region Properties
		///<summary>
		/// Sets the value to the list element at the given index
		///</summary>
		public override void SelectInList(int index) {
			if (list!=null) {
				// The list is copied on each call so it can be indexed. An index outside 0 to
				// Count-1 throws ArgumentOutOfRangeException, and with no list nothing happens.
				List<T> tolist=new List<T>(list);
				Value=tolist[index];
			}
		}

		/// <summary>Gets/sets the current value, sets hasvalue to true</summary>
		public virtual T Value {
			get { return value; }
			set {
				// While the stored value is null, old and new both take the incoming value. A
				// non-nullable value type is never null, so its first assignment keeps default(T)
				// as OldValue: SettingInt(5) starts with Value 5 and OldValue 0.
				if (this.value==null)
					this.oldValue=this.value=value;
				else {
					this.oldValue=this.value;
					this.value=value;
				}
				// Any assignment, null included, marks the setting as having a value.
				hasvalue=true;
			}
		}

		protected virtual void SimpleEh(string name, Setting<T> value) {
			// Invoke event
			if (SimpleEvent!=null) {
				try {
					SimpleEvent(value.Value);
				}
				catch {}
			}
		}

		/// <summary>Gets/sets the previous value</summary>
		public virtual T OldValue {
			get { return oldValue; }
			set { oldValue=value; }
		}

		public override void MetaOverride(Setting s) {

		}

		/// <summary>Gets/sets the setting control</summary>
		public virtual SettingControl<T> CustomControl {
			get { return customControl; }
			set {
				customControl=value;
				// The base Control is null when the custom control is not a Windows Forms Control.
				base.Control=customControl as Control;
			}
		}

		/// <summary>Gets/sets the allowed value list</summary>
		public virtual IEnumerable<T> List {
			get { return list; }
			set { this.list=value; }
		}

		protected IEnumerable<T> list;
		#endregion

		#region Overrides
		/// <summary>Get the string representation</summary>
		/// <returns>A string</returns>
		public override string ToString() {
			if (value!=null)
				return value.ToString();
			else
				return "";
		}

		/// <summary>Get the hash code</summary>
		/// <returns>A hash code</returns>
		public override int GetHashCode() {
			Type type=this.GetType();
			// The control type is part of the hash, so GetHashCode, Equals and == throw while
			// customControl is null, as after the parameterless constructor.
			string stringToHash=name+category+type.FullName+customControl.GetType().FullName;
			return stringToHash.GetHashCode();
		}

		/// <summary>Gets the untyped value of the setting</summary>
		/// <returns>The value</returns>
		public override object GetObjValue() {
			// Null until a value has been assigned. Every constructor except the parameterless one
			// assigns one.
			if (!hasvalue)
				return null;

			return Value;
		}

		/// <summary>Sets the untyped value of the setting</summary>
		/// <returns>The value</returns>
		public override void SetObjValue(object value) {
			try {
				// A value of the wrong type, or null for a value type, makes the cast throw. That
				// exception is caught and Value stays unchanged.
				Value=(T)value;
			}
			catch {}
		}
		#endregion

	}
}
