/*
 * Exposes the tunable parameters of a shared SomSettingsGui object as a SettingTable, grouped into
 * Training, Clustering and Visualization sections. Each entry is built from the current property
 * value, and its callback writes the edited value straight back to the same object, so the table
 * and the object stay in step without any copying. GetSettings rebuilds the table on every call,
 * which lets the colormap entries appear or disappear depending on the Show flags at that moment.
 * Toggling a Show flag also sets Reboot on the shared object.
 */
using Jaltavan.Settings.Common;
using Jaltavan.Settings;
using Jaltavan.Core;
using Jaltavan.GLib;

namespace Jaltavan.Visualizers
{
	class SettingCaplsule : SettingProvider
	{
		/// <summary>
		/// Overwritten with a fresh table on each GetSettings call and returned to the caller.
		/// </summary>
		SettingTable settings;
		/// <summary>
		/// The settings object that every callback reads from and writes to.
		/// </summary>
		SomSettingsGui sos;
		public SettingCaplsule(ref SomSettingsGui sos)
		{
			this.sos = sos; 
		}

		/// <summary>
		/// The table's contents depend on the state of sos at call time, so it has to be called
		/// again after a Show flag changes for the conditional colormap entries to match.
		/// </summary>
		public SettingTable GetSettings()
		{
			settings = new SettingTable();
			settings["Training", "Duration"] =
				new SettingInt(
				sos.Tmax, "Number of samples shown to the SOM. The samples are picked at random.",
				delegate(string n, Setting<int> s)
				{
					sos.Tmax = s.Value;
				}
				);
			settings["Training", "Initial LR"] =
				new SettingDouble(
				sos.Ei, "Initial Learning Rate. The learning rate regulates in how large steps the SOM adapts.",
				delegate(string n, Setting<double> s)
				{
					sos.Ei = s.Value;
				}
				);
			settings["Training", "Final LR"] =
			new SettingDouble(
			sos.Ef, "Final Learning Rate. The learning rate regulates in how large steps the SOM adapts.",
			delegate(string n, Setting<double> s)
			{
				sos.Ef = s.Value;
			}
			);
			settings["Training", "Initial Sigma"] =
			new SettingDouble(
			sos.Isf, "Initial Sigma. The sigma parameter adjusts the distance at which a node affects other nodes.",
			delegate(string n, Setting<double> s)
			{
				sos.Isf = s.Value;
			}
			);
			settings["Training", "Final Sigma"] =
			new SettingDouble(
			sos.Fsf, "Final Sigma. The sigma parameter adjusts the distance at which a node affects other nodes.",
			delegate(string n, Setting<double> s)
			{
				sos.Fsf = s.Value;
			}
			);


			// Keys are looked up by their exact text, so trailing spaces are part of the name.
			settings["Clustering", "Force Manual "] =
				new SettingBool(
				sos.GManual, "Dont search for optimal numer of clusters.",
				delegate(bool b)
				{
					sos.GManual = b;
				});

			settings["Clustering", "Duration "] =
				new SettingInt(
				sos.GTMax, "Number of samples shown to the Neural Gas. The samples (SOM nodes) are picked at random.",

				delegate(string n, Setting<int> s)
				{
					sos.GTMax = s.Value;
				}
			);
			settings["Clustering", "Initial LR "] =
				new SettingDouble(
				sos.Gei, "Initial Learning Rate. The learning rate regulates in how large steps the Neural Gas adapts.",
				delegate(string n, Setting<double> s)
				{
					sos.Gei = s.Value;
				}
				);
			settings["Clustering", "Final LR "] =
			new SettingDouble(
			sos.Gef, "Final Learning Rate. The learning rate regulates in how large steps the Neural Gas adapts.",
			delegate(string n, Setting<double> s)
			{
				sos.Gef = s.Value;
			}
			);
			settings["Clustering", "Initial Sigma "] =
			new SettingDouble(
			sos.Gli, "Initial Sigma. The sigma parameter adjusts the distance at which a node affects other nodes.",
			delegate(string n, Setting<double> s)
			{
				sos.Gli = s.Value;
			}
			);
			settings["Clustering", "Final Sigma "] =
			new SettingDouble(
			sos.Glf, "Final Sigma. The sigma parameter adjusts the distance at which a node affects other nodes.",
			delegate(string n, Setting<double> s)
			{
				sos.Glf = s.Value;
			}
			);

			// VISUAL

			settings["Visualization", "Maplet Width"] =
			new SettingInt(
			sos.MapletWidth, "Maplet width in pixels, min 100 px max 1000 px. Height is adjusted automatically",
			delegate(int w)
			{
				// Clamps to the range 100 to 1000 in two steps: 50 becomes 100, 1500 becomes 1000,
				// and 500 is kept as it is.
				sos.MapletWidth = w < 100 ? 100 : w; 
				sos.MapletWidth = sos.MapletWidth > 1000 ? 1000 : sos.MapletWidth;
			}
			);

			settings["Visualization", "Maplet Limit"] =
			new SettingInt(
			sos.ComponentLimit, "Maximum number of maplets to show.",
			delegate(int n)
			{
				sos.ComponentLimit = n;
			}
			);

			// Changing this flag also marks Reboot, because the colormap entries below are only
			// added when the flag is true at build time.
			settings["Visualization", "Show Components"] =
			new SettingBool(
			sos.ShowComponents, "Gets or sets if the component maplets should be shown",
			delegate(bool val)
			{
				sos.ShowComponents = val;
				sos.Reboot = true;
			}
			);
			// The colormap and reverse entries for component planes are only listed while
			// components are shown.
			if (sos.ShowComponents)
			{
			settings["Visualization", "Component Colormap"] =
				new SettingNamedItem(
				sos.MainColormap, ColorMap.ColorMapList, "The color map is used to color the component planes.",
				delegate(string n, Setting<NamedItem> s)
				{
						sos.MainColormap = (ColorMap)s.Value;
				}
				);
			// The three Reverse keys in the Visualization section differ only by their trailing
			// spaces, which keeps them as separate entries instead of overwriting one another.
			settings["Visualization", "   Reverse"] =
			new SettingBool(
			sos.InvertMC, "Reverse main colormap.",
			delegate(bool b)
			{
					sos.InvertMC = b;
			}
			);
			}

			settings["Visualization", "Show U-Matrix"] =
				new SettingBool(
				sos.ShowUmatrix, "Gets or sets if the U-Matrix (distance matrix) maplet should be shown",
				delegate(bool val)
				{
					sos.ShowUmatrix = val;
					sos.Reboot = true;
				}
				);
			if (sos.ShowUmatrix)
			{
				settings["Visualization", "Umatrix Colormap"] =
					new SettingNamedItem(
					sos.UColormap, ColorMap.ColorMapList, "The color map is used to color the U-Matrix maplet.",
					delegate(string n, Setting<NamedItem> s)
					{
						sos.UColormap = (ColorMap)s.Value;
					}
					);
				settings["Visualization", "   Reverse "] =
				new SettingBool(
				sos.InvertUC, "Reverse umatrix colormap.",
				delegate(bool b)
				{
					sos.InvertUC = b;
				}
				);
			}
			settings["Visualization", "Show Clusters"] =
				new SettingBool(
				sos.ShowClusters, "Gets or sets if the cluster maplet should be shown",
				delegate(bool val)
				{
					sos.ShowClusters = val;
					sos.Reboot = true;
				}
				);
			if (sos.ShowClusters)
			{
				settings["Visualization", "Cluster Colormap"] =
					new SettingNamedItem(
					sos.ClusterColormap, ColorMap.ColorMapList, "The  color map is used to color the cluster plane.",
					delegate(string n, Setting<NamedItem> s)
					{
						sos.ClusterColormap = (ColorMap)s.Value;
					}
					);
				settings["Visualization", "   Reverse  "] =
				new SettingBool(
				sos.InvertCC, "Reverse cluster colormap.",
				delegate(bool b)
				{
					sos.InvertCC = b;
				}
				);
			}
			
			return settings;
		}
	}
}
