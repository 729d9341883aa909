using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Data {
	/// <summary>
	/// A clustering unit filter that works with a SOM.
	/// </summary>
	public class SOMClusterFilterGUI : SOMClusterFilter, GUnitFilter, IconProvider, SettingProvider {
		
		public SOMClusterFilterGUI() {}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="SOMClusterFilterGUI"/> class.
		/// </summary>
		/// <param name="weights">Weights of a previously trained SOM.</param>
		/// <param name="clusters">List of fixed clusters.</param>
		/// <param name="scaling">Scaling information for each unit in a data row.</param>
		public SOMClusterFilterGUI(Matrix weights, Matrix clusters, ScaleInfo[] scaling) 
			: base(weights, clusters, scaling) {}

		/// <summary>
		/// Custom category for the clustering unit.
		/// </summary>
		public string Category {
			get {
				// The category is a fixed string, so every instance reports "Hidden" whatever its
				// weights or clusters.
				return "Hidden";
			}
		}
		/// <summary>
		/// Each icon size maps to its own plug-in resource, and the getter reads that resource
		/// property on every call.
		/// </summary>
		public System.Drawing.Image GetSmallIcon() {
			return Jaltavan.Plugins.Properties.Resources.somclust16;
		}
		public System.Drawing.Image GetMediumIcon() {
			return Jaltavan.Plugins.Properties.Resources.somclust32;
		}
		public System.Drawing.Image GetLargeIcon() {
			return Jaltavan.Plugins.Properties.Resources.somclust64;
		}

		/// <summary>
		/// Gets the settings for the unit filter.
		/// </summary>
		/// <returns>A settings table object.</returns>
		public SettingTable GetSettings() {
			SettingTable t = new SettingTable();
			// The setting starts from the filter's current Count, filed under group "Clustering"
			// with key "Clusters"; each call builds a new table holding the Count at that moment.
			t["Clustering", "Clusters"] = new SettingInt(Count, "Number of clusters");
			return t;
		}
	}
}
