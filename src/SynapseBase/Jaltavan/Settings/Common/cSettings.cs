/*
 * Concrete setting kinds for the settings UI. Each passes its value, description, optional change
 * handler and an editor control to the Setting<T> base. Enum and bool settings also fill the
 * inherited list with every allowed value.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Design;

using Jaltavan.Core;
using Jaltavan.Settings.Controls;


namespace Jaltavan.Settings.Common
{
	/// <summary>
	/// A genric class for settings with a limited set of options.
	/// </summary>
	public class SettingEnum<T> : Setting<T> {

		/// <summary>
		/// Unlike the other constructors, this one checks the enum inline instead of calling Init,
		/// with the same effect.
		/// </summary>
		public SettingEnum(T value, string description, SomeEventHandler<String, Setting<T>> eventHandler) 
			:base(value,description,eventHandler,new StringListCombo<T>(delegate(T v) {
															   // The editor turns each option into text with
															   // ToString, and null becomes null rather than an
															   // empty string.
															   return v != null ? v.ToString() : null; }))
		{
			if (typeof(T).IsEnum) {
				Array tpl = Enum.GetValues(typeof(T));
				// Enum.GetValues returns an array of the enum's own type, so this cast holds
				// whenever T is an enum.
				list = (T[])tpl;
			} else
				throw new TypeLoadException("Setting must be enum.");
		}

		public SettingEnum(T value, string description, SingleEventHandler<T> eventHandler) 
			:base(value,description,eventHandler,new StringListCombo<T>(delegate(T v) {
			return v != null ? v.ToString() : null; } )) {
			Init();
		}
		
		private void Init() {
			// The check runs after the base constructor has already built the editor, so a
			// non-enum T fails only at this point.
			if (typeof(T).IsEnum) {
				Array tpl = Enum.GetValues(typeof(T));
				list = (T[])tpl;
			} else
				throw new TypeLoadException("Setting must be enum.");
		}
		
		
		public SettingEnum(T value, string description) : base(value,description,new StringListCombo<T>(delegate(T v) {
			return v != null ? v.ToString() : null; })
		) {
			Init();
		}
		
		private static string SerializeValue(T v) {
			return v != null ? v.ToString() : null;
		}
	}
	
	/// <summary>
	/// Represents a boolean setting. 
	/// </summary>
	public class SettingBool : Setting<bool> {
					
		public SettingBool(bool value, string description, SomeEventHandler<String, Setting<bool>> eventHandler) 
			:base(value,description,eventHandler,new StringListCombo<bool>(delegate(bool v) {
															   return v ? "True" : "False"; })) {
			Init();
		}
		
		private void Init() {
			// The options appear in this order, with True before False.
			bool[] tpl = {true,false};
			list = tpl;
		}
		
		public SettingBool(bool value, string description, SingleEventHandler<bool> eventHandler) 
			:base(value,description,eventHandler,new StringListCombo<bool>(delegate(bool v) {
															   return v ? "True" : "False"; })) {
			Init();
		}
		
		public SettingBool(bool value, string description)
			:base(value,description,new StringListCombo<bool>(delegate(bool v) {
																return v ? "True" : "False"; })) {
			Init();
		}
		
		
		
		
	}
	
	/// <summary>
	/// Represents a button setting.
	/// </summary>
	public class SettingButton : Setting<string> {

		public SettingButton(string value, string description, SomeEventHandler<String, Setting<string>> eventHandler)
			:base(value,description,eventHandler,new SetttingsButton()) {
		}		
	}
	
	public class SettingPath : Setting<String> {
		
		public SettingPath(string path, string description, SingleEventHandler<String> eventHandler)
			: base(path, description, eventHandler, new PathBrowser()) {
		}
	}
	
	public class SettingTextWithButton : Setting<String> {
		/// <summary>
		/// The callback is only stored here. It is supplied by the caller, unlike in
		/// SettingPathNew.
		/// </summary>
		private SettingButtonPressed buttonPressed;
		
		public SettingButtonPressed ButtonPressed {
			get { return buttonPressed; }
			set { buttonPressed = value; }
		}
		
		public SettingTextWithButton(string value, string description,
		                             SingleEventHandler<String> eventHandler,SettingButtonPressed buttonPressed) 
			: base(value, description, eventHandler, new TextBoxWithbutton(value,null)) {
			this.buttonPressed = buttonPressed;
		}
	}
	
	
	public class SettingPathNew : Setting<String> {
		
		private SettingButtonPressed buttonPressed;
		
		public SettingButtonPressed ButtonPressed {
			get { return buttonPressed; }
			set { buttonPressed = value; }
		}
		
		public SettingPathNew(string value, string description,
		                             SingleEventHandler<String> eventHandler) 
			: base(value, description, eventHandler, new TextBoxWithbutton(value,null)) {
			// Connects the button to the folder picker below, so the field's text is replaced with
			// the chosen folder.
			buttonPressed = new SettingButtonPressed(this.AsBClick);
		}
		
		/// <summary>
		/// Takes the current text and returns the new one. If the dialog is cancelled, the input
		/// comes back unchanged.
		/// </summary>
		public string AsBClick(string s) {
			
			FolderBrowserDialog fd = new FolderBrowserDialog();
			// Browsing starts at the computer root, and the user may create a new folder.
			fd.RootFolder = Environment.SpecialFolder.MyComputer;
			fd.ShowNewFolderButton = true;
			
            if ( fd.ShowDialog() == DialogResult.OK )
            {
				return fd.SelectedPath;
            }			
			return s;
		}

	}	
	

	
	
}
