using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Data;

namespace Jaltavan.Plugins.Sink
{
	/// <summary>
	/// <para>
	/// This is a generic sink which receives 1 signal and writes it to disk in some way. It should be the upstream parent  
	/// of all other sinks as it does some useful things to its input.
	/// </para>
	/// <para>It can do some neat things to its input signal.
	/// Firstly, it can undo stagedata transformations. If inputted data has 
	/// he same ID as some data in the stagedata, and you have given this
	/// sink model the appropriate id tag to identify it, the sink will unstage the data before emitting it.
	/// This keeps the data consistent and its easy to use.
	/// </para>
	/// <para>
	/// It can also extract the signal you're interested in - all other sinks are formated to deal with exactly as many Matrices as the number
	/// of columnsets are assumed, eg a datasink is only expected to deal with 2 matrices if there are 2 columnsets, so this sink extracts the
	/// matrix of interest from the input array and presents this matrix only to the lower sink written to format and disk.
	/// </para>
	/// </summary>
	public class Sink : Jaltavan.Plugins.BufferingReceiver, IPlugin
	{
		InvertableColumnOperatorInfo[][] infoArray;
		
		protected int map = 0;
		SetType targetSetType;
		
		string stageID = null;
		bool dirtyStage = false;

		public Signal[] GetUnstagedSignalBuffer()
		{
			Signal[] outputSignals = GetSignalBuffer();
			Unstage(Signal.ToMatrixArray(outputSignals));
			return outputSignals;
		}

		public Matrix[] GetUnStagedBuffer()
		{
			Matrix[] ms = new Matrix[1];
			ms[0] = Unstage(GetBuffer())[0];
			return ms;

		}

		/// <summary>
		/// Reverses the staged scaling on the first matrix only, in place, and returns the same
		/// array. Stage info is fetched from ScaleDepot only when marked dirty, so an unchanged
		/// stage is not looked up again on every write.
		/// </summary>
		Matrix[] Unstage(Matrix[] ms)
		{
			Matrix m = ms[0];
			if(stageID != null)
			{
				// dirtyStage is cleared only after a successful inversion, so any failure makes
				// the next call fetch the info again.
				if(dirtyStage)
					infoArray = Context.ScaleDepot[stageID];
				// Each check only reports a warning and passes the matrix on unchanged, so a bad
				// stage never stops the write.
				if(infoArray == null)
					OnErrorDetected("No stage info", "No info found to match \"" + stageID + "\" in StageData", ErrorAlert.Warning, ErrorReportStyle.Conspicuous);
				else if(infoArray.Length <= map)
					OnErrorDetected("Stage info", "Info for \"" +
									stageID + "\" found but entry is amiss: " + map,
									ErrorAlert.Warning,
									ErrorReportStyle.Conspicuous);
				else if(infoArray[map].Length != m.Columns)
					OnErrorDetected("Stage info", "Info for \"" +
									stageID + "\" found but it's not the right size.",
									ErrorAlert.Warning,
									ErrorReportStyle.Conspicuous);
				else
				{
					try
					{
						MatrixOperator.InvertOperation(m, infoArray[map]);
						dirtyStage = false;
					}
					catch
					{
						OnErrorDetected("Unreliable Data", "Error applying Stage info for  \"" +
										stageID + "\".",
										ErrorAlert.Warning,
										ErrorReportStyle.Conspicuous);
					}
				}
			}
			return ms;
		}
		
		bool unStage = false;
		bool automatic = false;
		OutputFormat format;

		public int PortMap
		{
			get { return map; }
			set { map = value; }
		}

		public string StageID
		{
			get { return stageID; }
			set
			{
				// Moves the change subscription from the old ID to the new one, so InvalidateStage
				// is called only for the current ID. A changed ID always forces a reload and turns
				// unstaging on.
				if(value != stageID)
				{
					if(stageID != null)
						Context.ScaleDepot.Unregister(stageID, new SingleEventHandler<string>(InvalidateStage));
					stageID = value;
					if(stageID != null)
						Context.ScaleDepot.Register(stageID, new SingleEventHandler<string>(InvalidateStage));
					dirtyStage = true;
					UnStage = true;
				}
				
			}
		}

		/// <summary>
		/// Called by ScaleDepot when stage data for the registered ID changes. It only marks the
		/// cached info stale; it is reloaded on the next Unstage.
		/// </summary>
		public void InvalidateStage(string str)
		{
			dirtyStage = true;
		}

		
		public bool UnStage
		{
			get { return unStage; }
			set
			{
				unStage = value;
			}
		}
		
		public string[] ColumnNames
		{
			get
			{
				if(base.ColumnNames != null)
					return base.ColumnNames[0];
				else
					return null;
			}
			set
			{
				base.ColumnNames = new string[][] {value};
			}
		}
	
		public Version RequiredVersion
		{
			get { return new Version(3, 0); }
		}
	
		public string Name
		{
			get { return "Sink"; }
		}

		protected SetType TargetSet
		{
			get { return targetSetType; }
			set { targetSetType = value; }
		}

		/// <summary>
		/// returns the buffer as a set.
		/// </summary>
		protected Signal[] GetBufferAsSet()
		{
			// When a target set is chosen, the signal is placed in that set's slot of an array
			// with a slot for each set, and the other slots stay null. When the target is
			// Unknown, the buffer is passed through as it is.
			Signal[] signals = unStage ? GetUnstagedSignalBuffer() : GetSignalBuffer();

			if(targetSetType != SetType.Unknown)
			{
				Signal[] outputSignals = new Signal[3];
				outputSignals[(int)targetSetType] = signals[0];
				return outputSignals;
			}
			else
				return signals;
		}

		/// <summary>
		/// The base handling runs first so the buffer is current before the automatic write. Write
		/// failures are reported as warnings and never thrown from here.
		/// </summary>
		protected override void OnDirty()
		{
			base.OnDirty();
			if(automatic)
			{
				try
				{
					if(!format.Write(GetBufferAsSet()))
						OnErrorDetected("Write Error.", "Automatic write failed. " + format.LastError, ErrorAlert.Warning, ErrorReportStyle.Conspicuous);
				}
				catch(Exception e)
				{
					OnErrorDetected("Write Error.", "Automatic write failed: " + e.ToString(), ErrorAlert.Warning, ErrorReportStyle.Conspicuous);
				}
			}
		}

		public override int[] Inputs
		{
			get { return base.Inputs; }
			// Keeps the format's feature count in step with the inputs. This applies only when a
			// format is already set.
			set
			{
				base.Inputs = value;
				if(format != null)
					((FeatureCountCraver)format).FeatureCount = base.Inputs;
			}
		}

		public bool Automatic
		{
			get { return automatic; }
			set
			{
				automatic = value;
			}
		}

		public OutputFormat Format
		{
			get { return format; }
			set
			{
				// The format takes this sink's IDTag so that both carry the same tag.
				if(value != null)
					((Atom)value).IDTag = this.IDTag;
				format = value;
				if(format != null)
					((FeatureCountCraver)format).FeatureCount = Inputs;
			}
		}
		
		public Sink()
		{
			// Prefers the "Syst" format and falls back to the library default. Inputs are set
			// after the format so the format receives the feature count.
			OutputFormat formatInstance = SysLib.OutputFormatLib.GetInstance("Syst");
			if(formatInstance == null)
				formatInstance = SysLib.OutputFormatLib.GetDefault();
			if(formatInstance != null)
				Format = formatInstance;

			Inputs = new int[] {1};
		}
		
		/// <summary>
		/// Writes the buffer to disk immediately.
		/// </summary>
		public void WriteNow()
		{
			try
			{
				if(!format.Write(GetBufferAsSet()))
					OnErrorDetected("Write Error.", "Explicit write failed. " + format.LastError, ErrorAlert.Warning, ErrorReportStyle.Conspicuous);
			}
			catch(Exception e)
			{
				OnErrorDetected("Write Error.", "Explicit write failed: " + e.ToString(), ErrorAlert.Warning, ErrorReportStyle.Conspicuous);
			}
		}
		
		public override XmlDocument ToXml()
		{
			XMLProducer xmlOut = new XMLProducer(guid, typeof(Sink), true);
			
			xmlOut.EncloseBaseXML(base.ToXml());
			xmlOut.WriteElementString("TargetSet", targetSetType.ToString());
			// The Unstage element is written only when unstaging is on and a stage ID is set. FromXml
			// uses its presence to turn unstaging back on.
			if(UnStage && stageID != null)
				xmlOut.WriteElementString("Unstage", stageID.ToString());
	
			xmlOut.WriteElementString("PortMap", PortMap.ToString());
			xmlOut.WriteElementString("Automatic", this.Automatic.ToString());
			xmlOut.EnclosePlugin(this.Format, "Format");
			
			return xmlOut.Close();
		}
		
		public override void FromXml(XmlDocument xml)
		{
			// Each setting is loaded in its own try block, so one bad or missing element does not
			// stop the rest from loading.
			try
			{
				base.FromXml(XMLProducer.ExtractBaseXML(xml));
			}
			catch(Exception e)
			{
				OnErrorDetected("XML Error.", "Can't load base class XML. Sorry." + e.ToString(), ErrorAlert.Warning, ErrorReportStyle.Conspicuous);
			}
			try
			{
				XmlNode root = XMLProducer.RootNode(xml);
				
				XmlNode node;
			
				try
				{
					// If the element is missing or cannot be parsed, the target set stays Unknown.
					targetSetType = SetType.Unknown;
					node = root.SelectSingleNode("TargetSet");
					if(node != null)
						targetSetType = XMLProducer.ParseEnum<SetType>(node.InnerText, true);
				}
				catch(Exception e)
				{
					OnErrorDetected("XML Error.", "Can't locate TargetSet in the XML." + e.ToString());
				}
						
				try
				{
					node = root.SelectSingleNode("Unstage");
					// Goes through the StageID setter so the change subscription follows the loaded ID.
					StageID = (node == null) ? null : node.InnerText;
					UnStage = (node != null);
				}
				catch(Exception e)
				{
					OnErrorDetected("XML Error.", "Can't load unscaling information from XML." + e.ToString(), ErrorAlert.Warning, ErrorReportStyle.Conspicuous);
				}		
				
				try
				{
					PortMap = Int32.Parse(root.SelectSingleNode("PortMap").InnerText);
				}
				catch(Exception e)
				{
					// A missing or invalid port map falls back to entry 0.
					PortMap = 0;
					OnErrorDetected("XML Error.", "Can't load port map from XML. Using '0'." + e.ToString(), ErrorAlert.Warning, ErrorReportStyle.Conspicuous);
					
				}	
				
				try
				{
					Automatic = Boolean.Parse(root.SelectSingleNode("Automatic").InnerText);
				}
				catch(Exception e)
				{
					Automatic = false;
					OnErrorDetected("XML Error.", "Can't load 'Automatic' from XML. Using 'false'." + e.ToString(), ErrorAlert.Warning, ErrorReportStyle.Conspicuous);
					
				}
				
				try
				{
					Format = XMLProducer.GetLoadedPlugin<OutputFormat>(root.SelectSingleNode("Format"));
				}
				catch(Exception e)
				{
					OnErrorDetected("XML Error.", "Can't load 'Format' from XML." + e.ToString(), ErrorAlert.Failed);
					
				}
			
			}		
			catch{}
		}
	}
}
