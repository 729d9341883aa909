/*
 * Keeps property values in a hashtable keyed by property name. The indexer and the get/set hooks
 * share this table, so values set in code show up in the browser and edits made there are stored
 * back.
 */
using System.Collections;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.ComponentModel.Design;

namespace Jaltavan.Settings {
	/// <summary>
	/// Provides a hashtable of properties and values.
	/// </summary>
	public class PropertyTable : PropertyBag {
		
		private Hashtable propValues;
		
		public PropertyTable() : base() {
			this.propValues = new Hashtable();
		}
		public object this[string key] {
			get { return this.propValues[key]; }
			set { this.propValues[key] = value; }
		}
		
		internal override void OnGetValue(PropertySpecEventArgs e) {
			// A name that was never set reads as null.
			e.Value = this.propValues[e.Property.Name];
			base.OnGetValue(e);
		}
		
		internal override void OnSetValue(PropertySpecEventArgs e) {
			this.propValues[e.Property.Name] = e.Value;
			base.OnSetValue(e);
		}	
	}	
}
