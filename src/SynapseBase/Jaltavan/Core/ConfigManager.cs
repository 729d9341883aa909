using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;
using System.Drawing;

using Jaltavan.GLib;


namespace Jaltavan.Core
{
	/// <summary>Synapse Configurator, holding some simple global setting variables</summary>
	public class ConfigManager
	{
		/// <summary>
		/// Settings live under the app data path in a fixed subfolder, saved as one XML file.
		/// </summary>
		public const string DefaultUserDirName = "Jaltavan Synapse";
		public static event EmptyEventHandler GlobalConfigChanged;
		/// <summary>Constructor. Don't call. Use Init.</summary>
		public ConfigManager(string appDataPath)
		{			
			configPath = appDataPath + "\\Jaltavan\\Synapse";
			synDatPath = configPath;
			confFilePath = configPath + "\\" + filename;

			if (!Directory.Exists(configPath)) {
				if (Directory.Exists(appDataPath + "\\Jaltavan"))
					Directory.CreateDirectory(configPath);
				else {
					Directory.CreateDirectory(appDataPath + "\\Jaltavan");
					Directory.CreateDirectory(configPath);
				}
			}
			XmlDocument doc = new XmlDocument();
			// No resolver, so loading the file never fetches external entities or DTDs.
			doc.XmlResolver = null;

			if(File.Exists(confFilePath)) {
				try {
					doc.Load(confFilePath);
					FromXml(doc);
				}catch {
					// An unreadable file is kept aside as a copy and settings start empty rather
					// than failing startup.
					File.Copy(confFilePath, confFilePath + ".corrupt", true);
				}
			}

			//setting Core-related settings: Core.Keys

			ConfigManager.Keys.SetValues();
		}
		#region static members
		#region Stuff
		/// <summary>
		/// Static store shared by all instances; the constructor only fills it.
		/// </summary>
		static protected Dictionary<string, string> hash = new Dictionary<string, string> ();
		/// <summary>raises the event GlobalConfigChanged</summary>
		public static void OnGlobalConfigChanged()
		{
			if (GlobalConfigChanged != null)
				try { GlobalConfigChanged(); }
				catch { }
		}
		/// <summary>Number of settingkeys</summary>
		public static int Count
		{
			get { return hash.Count; }
		}
		/// <summary>Checks wether a key is known or not</summary>		
		public static bool Contains(string key)
		{
			return hash.ContainsKey(key);
		}
		/// <summary>Deletes a setting</summary>
		/// <param name="key">The setting name</param>
		public static void Remove(string key)
		{
			if(hash.ContainsKey(key)) hash.Remove(key);
		}
		/// <summary>Clears all settings</summary>
		public static void Clear()
		{			
			hash.Clear();
			// Every change rewrites the whole file immediately.
			ToXml().Save(confFilePath);
		}
		#endregion
		#region getter setter for different data types
		/// <summary>Tries to get a string value for a specagem Key from the internal configuration hash</summary>
		/// <param name="key">Settingskey</param>
		public static string GetParam(string key)
		{
			string value; 
			bool cfgparamfound = hash.TryGetValue(key, out value);

			if (!(cfgparamfound))
				return SysConfig.GetParam(key);
			return value;
		}
        /// <summary>Tries to get a string value for a specic Key from the internal configuration hash
		/// and returns the defaultvalue in case it couldnt be found(adding this to the hash)</summary>
		/// <param name="key">Settingskey</param>
        /// <param name="defaultvalue">The default value to return</param>
        public static string GetParam(string key, string defaultvalue)
		{
			string value = GetParam(key);
			// An empty string counts as missing, so the default is written back.
			if (value != null && value != "")
				return value;
			SetParam(key, defaultvalue);
			return defaultvalue;
		}
		public static void SetParam(string key, string value) 
		{
			try
			{
				hash[key] = value;
				// Save failures are only logged; the in-memory value stays set.
				ToXml().Save(confFilePath); 
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex);
			}
		}
		/// <summary>Tries to get a int value for a specific Key from the internal configuration hash
		/// and returns the defaultvalue in case it couldnt be found(adding this to the hash)</summary>
		/// <param name="key">Settingskey</param>
		/// <param name="defaultvalue">The default value to return</param>
		public static int GetParam(string key, int defaultvalue)
		{
			string value = GetParam(key);
			// An unparsable stored value is overwritten with the default.
			if(value != null)
				try {	return int.Parse(value);	} catch {  }
			SetParam(key, defaultvalue);
			return defaultvalue;
		}
		public static void SetParam(string key, int value) { SetParam(key, value.ToString()); }
		/// <summary>Tries to get a bool-true value for a specific Key from the internal configuration hash
		/// and returns the defaultvalue in case it couldnt be found(adding this to the hash)
		/// The setting is true when "true" is cast to type string. If it is not true it is false.</summary>
		/// <param name="key">Settingskey</param>
		/// <param name="defaultvalue">The default value to return</param>
		public static bool GetParam(string key, bool defaultvalue)
		{
			string value = GetParam(key);
			if(value != null)
                try { return bool.Parse(value); }
                catch {  }

			SetParam(key, defaultvalue);
			return defaultvalue;
		}
		public static void SetParam(string key, bool value) { SetParam(key, value.ToString()); }
		public static float GetParam(string key, float defaultvalue)
		{
			string value = GetParam(key);
			if(value != null)
				try {	return float.Parse(value);	} catch {}
			SetParam(key, defaultvalue);
			return defaultvalue;
		}
		public static void SetParam(string key, float value) { SetParam(key, value.ToString()); }

		public static double GetParam(string key, double defaultvalue)
		{
			string value = GetParam(key);
			if(value != null)
				try { return System.Xml.XmlConvert.ToDouble(value); } catch {  }
			SetParam(key, defaultvalue);
			return defaultvalue;
		}
		public static void SetParam(string key, double value) { SetParam(key, System.Xml.XmlConvert.ToString(value)); }

		public static Enum GetParam(string key, Enum defaultvalue)
		{
			try {
				string ret;
				if((ret = GetParam(key)) != null)
					return (Enum)System.Enum.Parse(defaultvalue.GetType(), ret, true);
				SetParam(key, defaultvalue);
			}
			catch {  }
			return defaultvalue;
		}
		public static void SetParam(string key, Enum value) { SetParam(key, value.ToString()); }
		
		public static System.Windows.Forms.Keys GetParam(string key, System.Windows.Forms.Keys defaultvalue)
		{
			string value = GetParam(key);
			if (value != null) {
				try {
					// Key names first, then a raw integer, e.g. "131072" reads as Shift.
					return (System.Windows.Forms.Keys)new KeysConverter().ConvertFromInvariantString(value);
				}catch {
					int val;
					if (Int32.TryParse(value, out val))
						return (System.Windows.Forms.Keys)val;
				}
			}
			SetParam(key, defaultvalue);
			return defaultvalue;
		}
		public static void SetParam(string key, System.Windows.Forms.Keys value) {
			try {
				SetParam(key, new KeysConverter().ConvertToInvariantString(value));
			}catch{
				SetParam(key, ((int)value).ToString());
			}
		}

		#region GetSet Colors
		/// <summary>Tries to get a Color value for a specific Key from the internal configuration hash
		/// and returns the defaultvalue in case it couldnt be found(adding this to the hash)</summary>
		/// <param name="key">Settingskey</param>
		/// <param name="defaultvalue">The default value to return</param>
		public static Color GetParam(string key, Color defaultvalue)
		{
			string value = GetParam(key);
			
			if (value != null) {
				try {
					// Tries hex, then a color name; failures in the converter fallback propagate.
					return ColorMap.FromHex(value);
				}catch {
					try {
						return Color.FromName(value);
					}catch {
						return (Color) new ColorConverter().ConvertFromInvariantString(value);
					}
				}
			}
				SetParam(key, defaultvalue);
				return defaultvalue;
		}
		/// <summary>Sets a value (named Key) for theinternal configuration hash.</summary>
		/// <param name="key">Settingskey</param>
		/// <param name="value">The default value to return</param>
		public static void SetParam(string key, Color value) { SetParam(key, ColorMap.ToHex(value)); }
		#endregion
		#region GetSetColorMaps
		public static ColorMap GetParam(string key, ColorMap defaultvalue)
		{
			string value = GetParam(key);
			if(value != null)
				return new ColorMap(value);
			else {
				if( defaultvalue != null)
					SetParam(key, defaultvalue.ToString());
				else
					Remove(key);
				return defaultvalue;
			}
		}
		public static void SetParam(string key, ColorMap value) { SetParam(key, value.ToString()); }
		#endregion
		/// <summary>Gets the value for the key through the getter above that takes a T (an enum
		/// through the one for Enum)</summary>
		/// <param name="key">Settingskey</param>
		/// <param name="defaultvalue">The default value to return</param>
		public static T GetParam<T>(string key, T defaultvalue)
		{
			Type t = typeof(T).IsEnum ? typeof(Enum) : typeof(T);
			System.Reflection.MethodInfo m = typeof(ConfigManager).GetMethod("GetParam", new Type[] { typeof(string), t });
			return (T)m.Invoke(null, new object[] { key, defaultvalue });
		}
		#endregion
		#region xml management
		/// <summary>parses 'doc' and restores the config-hash</summary>
		protected static void FromXml(XmlDocument doc)
		{
			try
			{
				// Reads the children of the last node, which is the settings root.
				foreach (XmlNode n in doc.LastChild)				
					hash[n.Name] = n.InnerText;				
			
			}catch(Exception e) {
				Console.WriteLine(e);
			}
		}
		
		/// <summary>returns the internal hash in XML-Format</summary>		
		protected static XmlDocument ToXml()
		{
			XMLProducer xwriter = new XMLProducer("Synapse Configuration", typeof(ConfigManager), false);
			XmlDataDocument doc = new XmlDataDocument();

			foreach (string n in hash.Keys)
			{
				xwriter.WriteStartElement(n);
				xwriter.WriteCData(hash[n]);
				xwriter.WriteEndElement();
			}
			try
			{
				return xwriter.Close();
			}catch(Exception) {
				// Element names come from the keys, so a key that isn't a valid XML name fails the
				// whole save.
				throw new ArgumentException("Invalid setting name. Must be XML compatible");
			}
			
		}
		#endregion

		protected static string filename = "Synapse.config";
		protected static string confFilePath = "";

		protected static string configPath;
		protected static string synDatPath;

		public static void WriteSynapseLocation(string location)
		{
			StreamWriter sw = File.CreateText(synDatPath + @"\Synapse.location");
			sw.WriteLine(location);
			sw.Close();
		}
		#endregion
		#region subclasses
		#region keys
		/// <summary>Key-Settings for the modifier keys to work with Core-library gui-elements</summary>
		public static class Keys
		{
			private static System.Windows.Forms.Keys modeSwitch = System.Windows.Forms.Keys.Space;
			private static System.Windows.Forms.Keys clone = System.Windows.Forms.Keys.Control;
			private static System.Windows.Forms.Keys strait = System.Windows.Forms.Keys.Shift;
			private static System.Windows.Forms.Keys dropClone = System.Windows.Forms.Keys.Alt;
			private static System.Windows.Forms.Keys incrementalSelect = System.Windows.Forms.Keys.Shift;
			private static System.Windows.Forms.Keys decrementalSelect = System.Windows.Forms.Keys.Alt;
			private static System.Windows.Forms.Keys toggleSelect = System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.Alt;
			private static System.Windows.Forms.Keys concentric = System.Windows.Forms.Keys.Control;
			private static System.Windows.Forms.Keys conform = System.Windows.Forms.Keys.Shift;

			static internal void SetValues()
			{
				modeSwitch = GetParam("Synapse_Keys_ModeSwitch",modeSwitch);
				clone = GetParam("Synapse_Keys_Clone",clone);
				strait = GetParam("Synapse_Keys_Strait",strait);
				dropClone = GetParam("Synapse_Keys_DropClone",dropClone);

				incrementalSelect = GetParam("ModifierKeyIncrementalSelect", incrementalSelect);
				decrementalSelect = GetParam("ModifierKeyDecrementalSelect", decrementalSelect);
				// If the user doesn't have the Keys.toggleSelect setting in the config file we set it from the others.
				if (Contains("Synapse_Keys_ToggleSelect"))
					toggleSelect = GetParam("Synapse_Keys_ToggleSelect", toggleSelect);
				else
					toggleSelect = incrementalSelect | decrementalSelect;

				concentric = GetParam("Synapse_Keys_Concentric",concentric);
				conform = GetParam("Synapse_Keys_Conform", conform);
			}

			/// <summary>Synplug Plugin Modechange-KeyModifier</summary>
			public static System.Windows.Forms.Keys ModeSwitch		{ get { return modeSwitch; } }
			/// <summary>Synplug Plugin Clone-KeyModifier</summary>
			public static System.Windows.Forms.Keys Clone			{ get { return clone; }  }
			/// <summary>Synplug Plugin Strait-KeyModifier</summary>
			public static System.Windows.Forms.Keys Strait			{ get { return strait; }  }
			/// <summary>Synplug Plugin DropClone-KeyModifier</summary>
			public static System.Windows.Forms.Keys DropClone		{ get { return dropClone; }  }
			/// <summary>DataTable toggle of active rows.</summary>
			public static System.Windows.Forms.Keys IncrementalSelect		{ get { return incrementalSelect; }  }
			public static System.Windows.Forms.Keys DecrementalSelect		{ get { return decrementalSelect; }  }
			public static System.Windows.Forms.Keys ToggleSelect				{ get { return toggleSelect; }  }
			/// <summary>Graph initiation of concentric zooming.</summary>
			public static System.Windows.Forms.Keys Concentric		{ get { return concentric; }  }
			/// <summary>Graph initiation of conformal zooming.</summary>
			public static System.Windows.Forms.Keys Conform			{ get { return conform; }  }
		}
		#endregion
		#region mouse controls
		/// <summary>Key-Settings for mouse buttons to work with Synapse Gui stuff</summary>
		public static class Mouse
		{
			private static MouseButtons standardButton = MouseButtons.Left;
			private static MouseButtons cTXButton = MouseButtons.Right;
			private static MouseButtons panButton = MouseButtons.Middle;
		
			static internal void SetValues()
			{
				standardButton = (MouseButtons)GetParam("Synapse_Mouse_StandardButton",(Enum)standardButton);
				cTXButton = (MouseButtons)GetParam("Synapse_Mouse_ContextButton",(Enum)cTXButton);
				panButton = (MouseButtons)GetParam("Synapse_Mouse_PanButton",(Enum)panButton);
			}
			
			/// <summary>standard button(e.g. for picture dragging in SynBox or mouse dragging in SynList. default is the left one)</summary>
			public static MouseButtons Standard	{ get { return standardButton; } }
			public static MouseButtons Context	{ get { return cTXButton; } }
			public static MouseButtons Pan	{ get { return panButton; } }
		}
		#endregion
		#endregion
	}

	/// <summary>
	/// Reads the two selection keys from config, writing Shift and Alt as defaults when absent.
	/// </summary>
	public class GuiInteractionKeys
	{
		public Keys IncrementalSelect;
		public Keys DecrementalSelect;
		public GuiInteractionKeys()
		{
			IncrementalSelect = Keys.Shift;
			IncrementalSelect = ConfigManager.GetParam("ModifierKeyIncrementalSelect", IncrementalSelect);

			DecrementalSelect = Keys.Alt;
			DecrementalSelect = ConfigManager.GetParam("ModifierKeyDecrementalSelect", DecrementalSelect);
		}
	}
}
