/*
 * Buffers two input signals and turns them into a pair of named matrices for an X/Y plot,
 * optionally reversing earlier scaling on each axis with operator info fetched from the context's
 * ScaleDepot. The Buffer getter rebuilds its cached matrices only after OnDirty has flagged them
 * stale. SetStage and the depot callbacks set dirtyStage so that the next rebuild fetches the
 * scale info again. Display setters either mark the base component dirty or raise ForceRedraw.
 * ToXml/FromXml persist the same options, and GetSettings and XYSettings expose them for editing.
 */
using System;
using System.Xml;

using NPlot;
using NPlot.Windows;
using System.Collections.Generic;

using Jaltavan.Core;
using Jaltavan.GLib.Gui;
using Jaltavan.Maths;

using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.Plots
{
	public delegate Matrix[] DataRetreiver();

	public enum LineType
	{
		Scatter,
		Line,
		ScatterLine
	};

	/// <summary>
	/// Exposes a read-only dirty flag; XYplot implements it explicitly by forwarding to the base
	/// Dirty.
	/// </summary>
	public interface DirtyBastard
	{

		bool Dirty { get; }
	}

	public class XYplot : BufferingReceiver, IPlugin, GuiPlug, NamedItem, UniqueItem, HasPortDependences, DirtyBastard, DescribedItem, Enforcer, SettingProvider, Limitized
	{

		/// <summary>
		/// Backing delegate for ForceRedraw; the add and remove accessors are synchronized on the
		/// instance, so concurrent subscribe and unsubscribe calls do not lose handlers.
		/// </summary>
		private EmptyEventHandler forceRedraw;
		/// <override />
		public event EmptyEventHandler ForceRedraw
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				forceRedraw += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				forceRedraw -= value;
			}
		}

		/// <summary>
		/// Operator arrays from the ScaleDepot, one per stored port: the outer index is chosen by
		/// mapX/mapY, and the inner length must equal the column count of the matching buffer
		/// matrix.
		/// </summary>
		private InvertableColumnOperatorInfo[][] infoArrayX, infoArrayY;
		protected int mapX, mapY;
		/// <summary>
		/// Cached matrices built by Buffer: index 0 holds port 1 and index 1 holds port 2.
		/// </summary>
		private Matrix[] buffer;
		private string[] names0;
		private string[] names1;
		/// <override />
		public override void SetSignal(params Signal[] signal)
		{
			// Indexes signal[1] unconditionally, so callers must pass two signals; column names
			// are kept so Buffer can label its output.
			base.SetSignal(signal);
			if (signal[0] is NamedSignal)
			{
				names0 = ((NamedSignal)signal[0]).ColumnDescriptors;
				orphan = false;
			}
			if (signal[1] is NamedSignal)
			{
				names1 = ((NamedSignal)signal[1]).ColumnDescriptors;
			}
		}

		private string stageX;
		private string stageY;
		/// <summary>
		/// True when the next rebuild must look up infoArrayX/infoArrayY in the ScaleDepot again
		/// instead of reusing the last lookup.
		/// </summary>
		private bool dirtyStage;
		/// <summary>
		/// True when the cached buffer is stale; it starts true so the first read of Buffer builds
		/// it.
		/// </summary>
		private bool vergin = true;
		private bool orphan = true;

		public XYplot()
		{
			// Two ports of one feature each; the context subscription moves the stage
			// registrations whenever the component is given a new context.
			Inputs = new int[] { 1, 1 };
			base.ContextChanged += new SingleEventHandler<Context>(AsContextChanged);
		}

		private void AsContextChanged(Context p)
		{
			// Passing the current value means nothing is unregistered, but the handler is
			// registered with the new context and dirtyStage is set.
			SetStage(ref stageX, stageX, InvalidateStageX);
			SetStage(ref stageY, stageY, InvalidateStageY);
		}

		private bool swapXY = false;
		/// <summary>
		/// Marks the signals are to be pre-proccsed
		/// </summary>
		/// <remarks>
		/// This a hack to swap X,Y location 0: normal 1: swap.
		/// </remarks>
		public bool SwapXY
		{
			get
			{
				return swapXY;
			}
			set
			{
				// The left operand is read before the assignment runs, so the test is true only on
				// a real change: swapXY false and value true gives false != true, which marks the
				// component dirty.
				if (swapXY != (swapXY = value))
				{
					base.Dirty = true;
				}
			}
		}
		/// <summary>
		/// Raw Drawn data (after UnStaging)
		/// </summary>
		/// <remarks>
		/// Allows insight of what is being represented.
		/// </remarks>
		public virtual NamedSignal[] Buffer
		{
			get
			{
				// If vergin pre-render plot data and cache it.
				if (vergin)
				{
					// Rebuild path: the base buffer is read, converted to matrices, and then each
					// axis that has a stage key is unstaged, each with its own error checks.
					Signal[] b = GetSignalBuffer();
					// In the unlikely event that the names are different between rinses we default to the ones from the last scan (not sure this is always true).
					if (b[0] is NamedSignal)
					{
						names0 = ((NamedSignal)b[0]).ColumnDescriptors;
					}
					if (b[1] is NamedSignal)
					{
						names1 = ((NamedSignal)b[1]).ColumnDescriptors;
					}
					buffer = Signal.ToMatrixArray(b);
					// Unstaging is skipped when either port has no rows; the raw matrices are
					// cached and dirtyStage is left as it was.
					if (buffer.Length == 2 && buffer[0].Rows > 0 && buffer[1].Rows > 0)
					{
						bool hasXerr = false;
						if (stageX != null)
						{
							if (dirtyStage)
							{ // name/guid - possibility of looping... nah, probably not.
								// The depot is queried only when dirtyStage is set; otherwise the
								// array fetched by an earlier rebuild is reused.
								infoArrayX = base.Context.ScaleDepot[stageX];
							}
							// Starts true and is cleared only after a successful inversion, so any
							// failed check below leaves dirtyStage set for a retry.
							hasXerr = true; // gonna have to set this to false at the end.
							if (infoArrayX != null)
							{
								// What group is this think suppose to be...
								if (infoArrayX.Length <= mapX)
								{
									// Example: mapX = 2 with an infoArrayX of length 2 has no such
									// entry, so it is reported and the data stays scaled.
									OnErrorDetected("Stage info", "Info for \"" + stageX + "\" found but entry is amiss: " + mapX, ErrorAlert.Info, ErrorReportStyle.Software);
								}
								else if (infoArrayX[mapX].Length != buffer[0].Columns)
								{
									// One operator per column is required, so a 3-column X matrix
									// needs infoArrayX[mapX] of length 3.
									OnErrorDetected("Stage info", "Info for \"" + stageX + "\" found but it's not the right size.", ErrorAlert.Info, ErrorReportStyle.Software);
								}
								else
								{
									try
									{
										MatrixOperator.InvertOperation(buffer[0], infoArrayX[mapX]);
										hasXerr = false;
									}
									catch
									{
										OnErrorDetected("Unreliable Data", "Error applying Stage info for  \"" + stageX + "\".", ErrorAlert.Info, ErrorReportStyle.Software);
									}
								}
							}
							else
							{
								OnErrorDetected("No stage info", "No info found to match \"" + stageX + "\" in StageData", ErrorAlert.Info, ErrorReportStyle.Software);
							}
						}

						bool hasYerr = false;
						if (stageY != null)
						{
							if (dirtyStage)
							{ // name/guid - possibility of looping... nah, probably not.
								infoArrayY = base.Context.ScaleDepot[stageY];
							}

							hasYerr = true; // gonna have to set this to false at the end.
							if (infoArrayY != null)
							{
								// What group is this think suppose to be...
								if (infoArrayY.Length <= mapY)
								{
									OnErrorDetected("Stage info", "Info for \"" + stageY + "\" found but entry is amiss: " + mapY, ErrorAlert.Info, ErrorReportStyle.Software);
								}
								else if (infoArrayY[mapY].Length != buffer[1].Columns)
								{
									OnErrorDetected("Stage info", "Info for \"" + stageY + "\" found but it's not the right size.", ErrorAlert.Info, ErrorReportStyle.Software);
								}
								else
								{
									try
									{
										MatrixOperator.InvertOperation(buffer[1], infoArrayY[mapY]);
										hasYerr = false;
									}
									catch
									{
										OnErrorDetected("Unreliable Data", "Error applying Stage info for  \"" + stageY + "\".", ErrorAlert.Info, ErrorReportStyle.Software);
									}
								}
							}
							else
							{
								OnErrorDetected("No stage info", "No info found to match \"" + stageY + "\" in StageData", ErrorAlert.Info, ErrorReportStyle.Software);
							}
						}

						// dirtyStage is cleared only when every axis with a stage key was unstaged
						// successfully; axes without a key count as successful.
						if (hasXerr || hasYerr)
						{
							// if either fails then invalidation sould still take place.
							dirtyStage = true;
						}
						else
						{
							dirtyStage = false;
						}
					}
					// Cleared even when unstaging failed, so the errors above are not reported
					// again until OnDirty marks the buffer stale.
					vergin = false;
				}
				// If not vergin just return the last scans data...
				return new NamedSignal[] { new NamedSignal(buffer[0], names0), new NamedSignal(buffer[1], names1) };
			}
		}

		/// <summary>
		/// X Axis supplier
		/// </summary>
		/// <remarks>
		/// <para>
		/// The component can "unstage" units such that scaling, centralizing, normalization and similar is reversed
		/// and the range displayed becomes what it was before transformation. Set which the transformation
		/// incident to the X axis by setting <c>UnStageX = "e.unit.group 'scale'"</c>.
		/// </para>
		/// <seealso cref="SwapXY"/>
		/// </remarks>
		public string UnStageX
		{
			get
			{
				return stageX;
			}
			set
			{
				SetStage(ref stageX, value, InvalidateStageX);
			}
		}
		/// <summary>
		/// Y Axis supplier
		/// </summary>
		/// <remarks>
		/// <para>
		/// The component can "unstage" units such that scaling, centralizing, normalization and similar is reversed
		/// and the range displayed becomes what it was before transformation. Set which the transformation
		/// incident to the Y axis by setting <c>UnStageY = "e.unit.group 'scale'"</c>.
		/// </para>
		/// <seealso cref="SwapXY"/>
		/// </remarks>
		public string UnStageY
		{
			get
			{
				return stageY;
			}
			set
			{
				SetStage(ref stageY, value, InvalidateStageY);
			}
		}


		private void SetStage(ref string stage, string value, SingleEventHandler<string> hand)
		{
			// When the key changes, the handler is removed from the old key; it is then registered
			// under the current key even if unchanged. A null key registers nothing, and without a
			// Context neither step happens.
			if (value != stage)
			{
				if (stage != null && Context != null)
				{
					base.Context.ScaleDepot.Unregister(stage, hand);
				}
				stage = value;
			}
			if (stage != null && Context != null)
			{
				base.Context.ScaleDepot.Register(stage, hand);
			}
			// Set in every case, so the next rebuild fetches fresh operator info.
			dirtyStage = true;
		}

		private void InvalidateStageX(string str)
		{
			// Called by the ScaleDepot when the supplier's data changes; the argument is ignored.
			// Only dirtyStage is set, so the cached buffer is not rebuilt until OnDirty.
			dirtyStage = true;
		}

		private void InvalidateStageY(string str)
		{
			dirtyStage = true;
		}
		/// <summary>
		/// X Port impersonation
		/// </summary>
		public int PortMapX
		{
			get
			{
				return mapX;
			}
			set
			{
				// Not validated here; an index past the depot entry is reported by Buffer. The
				// component is not marked dirty, so the change takes effect at the next rebuild.
				mapX = value;
			}
		}
		/// <summary>
		/// Y Port impersonation
		/// </summary>
		public int PortMapY
		{
			get
			{
				return mapY;
			}
			set
			{
				mapY = value;
			}
		}
		/// <summary>
		/// Defaults to 1000; the setter rejects values under 100 and raises ForceRedraw on a change
		/// instead of marking the data dirty.
		/// </summary>
		int limit = 1000;
		public int Limit
		{
			get
			{
				return limit;
			}
			set
			{
				if (value < 100)
				{
					throw new ArgumentOutOfRangeException("limit must be > 100, not " + value);
				}
				if (limit != (limit = value))
				{
					OnForceRedraw();
				}
			}
		}

		#region trigger methods
		private void OnForceRedraw()
		{
			if (forceRedraw != null)
			{
				// Exceptions from subscribers are swallowed so that the Limit setter never fails
				// because of a handler; a throwing handler still stops the later handlers in the
				// invocation list.
				try
				{
					forceRedraw();
				}
				catch
				{
				}
			}
		}

		#endregion

		protected override void OnDirty()
		{
			base.OnDirty();
			// Marks the cached buffer stale so the next Buffer read takes the rebuild path.
			vergin = true;
		}

		/// <summary>
		/// A change to the line or marker settings below marks the base dirty, which leads to a
		/// rebuild through OnDirty.
		/// </summary>
		LineType lineType = LineType.Line;
		public LineType LineType
		{
			get
			{
				return lineType;
			}
			set
			{
				if (lineType != (lineType = value))
				{
					base.Dirty = true;
				}
			}
		}

		Marker.MarkerType markerType = Marker.MarkerType.FilledCircle;
		public Marker.MarkerType MarkerType
		{
			get
			{
				return markerType;
			}
			set
			{
				if (markerType != (markerType = value))
				{
					base.Dirty = true;
				}
			}
		}

		int markerSize = 3;
		public int MarkerSize
		{
			get
			{
				return markerSize;
			}
			set
			{
				if (markerSize != (markerSize = value))
				{
					base.Dirty = true;
				}
			}
		}

		public override void Reset()
		{
			base.Reset();
		}
		// hack... I'm a lazy bastard...
		public override int[] Inputs
		{
			get { return base.Inputs; }
			set
			{
				// Both ports always end up with equal counts. Examples: {4} gives {4,4}; {4,6}
				// with base {4,4} keeps the changed side, {6,6}; {5,6} with base {4,4} gives
				// {5,5}.
				if (value == null || value.Length < 1 || value.Length > 2)
				{
					throw new ArgumentOutOfRangeException("This is a two port component.");
				}
				if (value.Length == 1)
				{
					value = new int[] { value[0], value[0] };
				}
				if (value[0] != value[1])
				{
					if (value[0] != base.Inputs[0])
					{
						base.Inputs = new int[] { value[0], value[0] };
					}
					else
					{
						base.Inputs = new int[] { value[1], value[1] };
					}
				}
				else base.Inputs = value;
			}
		}

		#region IPlugin Members
		/// <summary>
		/// Gui Speciffic method. Use this to create a scatter-plot gui.
		/// </summary>
		public IControl Control
		{
			get
			{
				// A new GUI object is created on each read.
				return new XYGui(this);
			}
		}

		public string[] Category
		{
			get
			{
				return new string[] { "Plots" };
			}
		}

		public String Name
		{
			get
			{
				return "Scatter Plot";
			}
		}

		public Version RequiredVersion
		{
			get
			{
				return new Version(3, 0);
			}
		}
		#endregion

		#region Settings
		public SettingsFormatted SettingsObject
		{
			get
			{
				return new XYSettings(this);
			}
		}
		#endregion
		public PortDependences PortDependences
		{
			get
			{
				return PortDependences.OneXone;
			}
		}

		#region File IO Members
		public override XmlDocument ToXml()
		{
			// The UnStage elements are written only when set; on load, a missing element sets the
			// stage back to null.
			XMLProducer res = new XMLProducer(guid, typeof(XYplot));
			res.EncloseBaseXML(base.ToXml());
			res.WriteElementString("Features", Integer.Encode(false, Inputs));
			res.WriteElementString("FloodLimit", Limit.ToString());
			res.WriteElementString("SwapXY", swapXY.ToString());
			res.WriteElementString("LineType", LineType.ToString());
			res.WriteElementString("MarkerType", MarkerType.ToString());
			res.WriteElementString("MarkerSize", MarkerSize.ToString());
			if (UnStageX != null)
			{
				res.WriteElementString("UnstageX", UnStageX);
			}
			if (UnStageY != null)
			{
				res.WriteElementString("UnstageY", UnStageY);
			}
			res.WriteElementString("PortMapX", PortMapX.ToString());
			res.WriteElementString("PortMapY", PortMapY.ToString());
			return res.Close();
		}

		public override void FromXml(XmlDocument xml)
		{
			// Each field is parsed in its own try block, so a missing or malformed element leaves
			// only that property unchanged.
			try
			{
				base.FromXml(XMLProducer.ExtractBaseXML(xml));
			}
			catch
			{
				Console.WriteLine("Can't load base class XML. Sorry.");
			}
			try
			{
				XmlNode self = XMLProducer.RootNode(xml);
				try
				{
					// Values are assigned through the setters, so their checks apply: a FloodLimit
					// under 100 is dropped, and UnStage values register with the depot.
					Inputs = Integer.Decode(self["Features"].InnerText);
				}
				catch { }
				try
				{
					Limit = Int32.Parse(self.SelectSingleNode("FloodLimit").InnerText);
				}
				catch { }
				try
				{
					SwapXY = Boolean.Parse(self.SelectSingleNode("SwapXY").InnerText);
				}
				catch { }
				try
				{
					LineType = XMLProducer.ParseEnum<LineType>(self.SelectSingleNode("LineType").InnerText);
				}
				catch { }
				try
				{
					MarkerType = XMLProducer.ParseEnum<Marker.MarkerType>(self.SelectSingleNode("MarkerType").InnerText);
				}
				catch { }
				try
				{
					MarkerSize = Int32.Parse(self.SelectSingleNode("MarkerSize").InnerText);
				}
				catch { }
				XmlNode tmp;
				try
				{
					tmp = self.SelectSingleNode("UnstageX");
					UnStageX = tmp == null ? null : tmp.InnerText;
				}
				catch { }
				try
				{
					tmp = self.SelectSingleNode("UnstageY");
					UnStageY = tmp == null ? null : tmp.InnerText;
				}
				catch { }
				try
				{
					PortMapX = Int32.Parse(self.SelectSingleNode("PortMapX").InnerText);
				}
				catch { }
				try
				{
					PortMapY = Int32.Parse(self.SelectSingleNode("PortMapY").InnerText);
				}
				catch { }
			}
			catch { } // Discussable solution.
		}
		#endregion

		public SettingTable GetSettings()
		{
			// FillSettings fills the table first, and the entries below then replace or add the
			// hand-written view and unscaling settings.
			SettingTable t = new SettingTable();
			t.FillSettings<XYplot>(this);
			t["View", "Swap XY"] = new SettingBool(SwapXY, "Swaps the port-axis maping. By default Port1 maps to X and Port2 to Y.", b => SwapXY = b);
			t["View", "LineType"] = new SettingEnum<LineType>(LineType, "What kind of line to use", lt => LineType = lt);
			// Marker choices are offered only for line types that draw points.
			if (LineType == LineType.Scatter || LineType == LineType.ScatterLine)
			{
				t["View", "Marker"] = new SettingEnum<Marker.MarkerType>(MarkerType, "How to represent points.", mt => MarkerType = mt);
				t["View", "Marker Size"] = new SettingInt(MarkerSize, "Size of the marker.", ms => MarkerSize = ms);
			}

			NamedItem[] ni = NamedGuid.ToNICol(base.Context.ScaleDepot.List());

			// The first supplier is preselected unless an entry's key equals the current stage;
			// for example, a null stageX usually leaves the first entry shown.
			NamedGuid nx = (NamedGuid)ni[0];
			NamedGuid ny = (NamedGuid)ni[0];

			foreach (NamedGuid ng in ni)
			{
				if (ng.Data.Key == stageX)
				{
					nx = ng;
				}

				if (ng.Data.Key == stageY)
				{
					ny = ng;
				}
			}
			
			t["Unscaling", "Supplier (X)"] = new SettingNamedItem(nx, ni, "Retain a meaningful range by reversing any scaling, normalization or the like performed earlier.", n => UnStageX = ((NamedGuid)n).Data.Key);
			t["Unscaling", "Port (X)"] = new SettingInt(PortMapX, "Chose port if there is data stored for multiple ports.", i => PortMapX = i);
			t["Unscaling", "Supplier (Y)"] = new SettingNamedItem(ny, ni, "Retain a meaningful range by reversing any scaling, normalization or the like performed earlier.", n => UnStageY = ((NamedGuid)n).Data.Key);
			t["Unscaling", "Port (Y)"] = new SettingInt(PortMapY, "Chose port if there is data stored for multiple ports.", i => PortMapY = i);

			return t;
		}

		/// <summary>
		/// Explicit implementation that forwards to the base Dirty.
		/// </summary>
		bool DirtyBastard.Dirty { get { return Dirty; } }



		public string Description
		{
			get
			{
				return "The Scatter plot displays bivariate data with one signal on each axis.";
			}
		}
	}

	/// <summary>
	/// Property-grid adapter: GetSettings builds the entries, and Update applies an edited entry
	/// back to the host, chosen by its label.
	/// </summary>
	public class XYSettings : SettingsFormatted
	{
		private XYplot host;
		public XYSettings(XYplot host)
		{
			this.host = host;
		}
		#region Settings implementation
		public SettingsTable GetSettings()
		{
			SettingsTable sgs = new SettingsTable();
			sgs["Atom"] = new FusingPropertySetting(host.Name, "Type of component", "General");
			// Shown as a single number because both ports are kept equal; Update writes it to both
			// ports.
			sgs["Inputs"] = new FusingPropertySetting(host.Inputs[0], "Number of features", "General", new System.EventHandler(this.Update), true);
			sgs["Swap XY"] = new FusingPropertySetting(host.SwapXY, "Swaps the portmaping. By default Port1 maps to X and Port2 to Y.", "Display", new System.EventHandler(this.Update), true);
			sgs["LineType"] = new FusingPropertySetting(host.LineType, "What kind of line to use","Display", new System.EventHandler(this.Update), true);
			if (host.LineType == LineType.Scatter || host.LineType == LineType.ScatterLine)
			{
				sgs["Marker"] = new FusingPropertySetting(host.MarkerType, "How to represent points in a scatter plot.", "Display", new System.EventHandler(this.Update), true);
				sgs["Marker Size"] = new FusingPropertySetting(host.MarkerSize, "Size of the marker.", "Display", new System.EventHandler(this.Update), true);
			}
			sgs["Buffer Mode"] = new FusingPropertySetting(host.BufferMode, "what kind of buffer", "Buffering", new System.EventHandler(this.Update), true);
			sgs["Buffer Length"] = new FusingPropertySetting(host.BufferLength, "The number of \"Buffer Units\" to buffer", "Buffering", new System.EventHandler(this.Update), true);

			return sgs;
		}

		public void Update(object sender, System.EventArgs args)
		{
			// The args are cast to PropertyValueChangedEventArgs and each value to the type its
			// label implies, so any other event type throws.
			System.Windows.Forms.PropertyValueChangedEventArgs pvce = (System.Windows.Forms.PropertyValueChangedEventArgs)args;
			switch (pvce.ChangedItem.Label)
			{
				case "Inputs":
					// Both ports get the same value, so the host's Inputs setter takes the
					// equal-count branch.
					host.Inputs = new int[] { (int)pvce.ChangedItem.Value, (int)pvce.ChangedItem.Value };
					break;
				case "Swap XY":
					host.SwapXY = (bool)pvce.ChangedItem.Value;
					break;
				case "LineType":
					host.LineType = (LineType)pvce.ChangedItem.Value;
					break;
				case "Marker":
					host.MarkerType = (Marker.MarkerType)pvce.ChangedItem.Value;
					break;
				case "Marker Size":
					host.MarkerSize = (int)pvce.ChangedItem.Value;
					break;

				case "Buffer Mode":
					host.BufferMode = (BufferingReceiver.BufferStyle)pvce.ChangedItem.Value;
					break;
				case "Buffer Length":
					host.BufferLength = (int)pvce.ChangedItem.Value;
					break;
				case "Unstage X":
					host.UnStageX = ((KeyValuePair<string, string>)pvce.ChangedItem.Value).Key;
					break;
				case "Unstage Y":
					host.UnStageY = ((KeyValuePair<string, string>)pvce.ChangedItem.Value).Key;
					break;
				case "Port X":
					host.PortMapX = (int)pvce.ChangedItem.Value;
					break;
				case "Port Y":
					host.PortMapY = (int)pvce.ChangedItem.Value;
					break;
			}
		}
		#endregion

		public static ENM ToEnum<ENM>(System.Windows.Forms.PropertyValueChangedEventArgs e)
		{
			// Expects the changed value to be a string; Enum.Parse throws for a name that is not
			// defined in ENM.
			return (ENM)Enum.Parse(typeof(ENM), (string)e.ChangedItem.Value);
		}
	}

	/// <summary>
	/// Lets a component ask its view to redraw without marking its data dirty.
	/// </summary>
	public interface Enforcer
	{
		event EmptyEventHandler ForceRedraw;
	}

	/// <summary>
	/// Exposes the point limit that XYplot checks and persists as FloodLimit.
	/// </summary>
	interface Limitized
	{
		int Limit { get; set; }
	}
}
