/*
 * Plots every column of a buffered signal against sample index. VsPlot receives and buffers one
 * input, can reverse earlier scaling using info looked up by key in the context's ScaleDepot, and
 * hands the buffer out as a NamedSignal. VSPGui, built on the generic PlotGui, redraws from that
 * buffer when the host reports dirty or a redraw is forced, thinning rows to the flood limit and
 * fitting the Y axis around the data. Edits flow back to the plot through the delegates registered
 * in GetSettings and FillSettings, and ToXml/FromXml persist the same options.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;

using Jaltavan.Core;
using Jaltavan.GLib;
using Jaltavan.GLib.Gui;
using Jaltavan.Maths;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

using NPlot;
using NPlot.Windows;

namespace Jaltavan.Plugins.Plots
{
    /// <summary>
    /// Fills a SettingTable with the input, buffering and flood-limit options shared by any
    /// receiver that meets the three constraints. Each setting starts from the target's current
    /// value, and its delegate assigns the edited value straight back to the same property.
    /// </summary>
    static class BuffSett
    {
        public static void FillSettings<T>( this SettingTable s, T target ) where T : BufferingReceiver, Limitized, SignalReciever
        {
            // Edits only the first port's count and replaces Inputs with a one-element array on
            // change.
            s["General", "Inputs", 10]=new SettingInt( target.Inputs[0], "Number of features", 
                                                    delegate(int n) { target.Inputs=new int[] { n }; } );
            s["Buffering", "Buffer Mode"]=new SettingEnum<BufferingReceiver.BufferStyle>( target.BufferMode, "How to buffer", 
                                                    delegate(BufferingReceiver.BufferStyle m) { target.BufferMode=m; } );
            s["Buffering", "Buffer Length"]=new SettingInt( target.BufferLength, "The number of \"Buffer Units\" to buffer", 
                                                    delegate(int m) { target.BufferLength=m; } );
            s["Buffering", "Track samples"]=new SettingBool( target.TrackSamples, "Keeps track of sample index in case the control system would deal them in an unusual order.",
                                                    delegate(bool m) { target.TrackSamples=m; } );
            s["Buffering", "Set"]=new SettingEnum<Jaltavan.Data.SetType>( target.SelectedSet, "What set to listen to.",
                                                    delegate(Jaltavan.Data.SetType set) { target.SelectedSet=set; } );
            s["View", "Flood Limit"]=new SettingInt( target.Limit, 
                             "Flooding plots can slow things down. With Limit you can deside how many datapoints you wish to plot",
                                                     delegate(int n) { target.Limit=n; } );
        }
    }

	/// <summary>
	/// a base GUI for plots, with standard topbar and such.
	/// </summary>
	public class PlotGui<HOST> : IControl
        where HOST : DirtyBastard, Enforcer
    {	
		protected NPlot.Windows.PlotSurface2D plotSurface;
		protected HOST host;
		protected PlotFrame frame;
        /// <summary>
        /// Cleared by SyncGui just before it calls ReDraw.
        /// </summary>
        private bool force;  // trigged by "legend changed" or something. Host doesn't know. ...
        
		/// <summary>
		/// Builds the NPlot surface inside a PlotFrame that fills this control, with layout
		/// suspended on both while the axes and padding are set. It then subscribes to the frame's
		/// print and legend events and to the host's ForceRedraw, and Dispose undoes all three.
		/// </summary>
		public PlotGui( HOST host )
        {
            this.host=host;
            plotSurface = new NPlot.Windows.PlotSurface2D();
            SuspendLayout();
            ( (System.Windows.Forms.Control) plotSurface ).SuspendLayout();
            frame=new PlotFrame( plotSurface );
            ((System.Windows.Forms.Control) plotSurface).BackColor = System.Drawing.Color.WhiteSmoke;
            Controls.Add(frame);
			frame.Dock= DockStyle.Fill;

			plotSurface.Padding= 5;

			plotSurface.RightMenu=new NPlot.Windows.PlotSurface2D.PlotContextMenu();
			plotSurface.YAxis1= new LinearAxis();
			plotSurface.XAxis1= new LinearAxis();
			plotSurface.XAxis1.TicksAngle= (float) -Math.PI/2;
			((System.Windows.Forms.Control)plotSurface).ResumeLayout(false);
			ResumeLayout(false);

			frame.PrintRequested += new SingleEventHandler<Control>( frame_PrintRequested );
			frame.LegendChanged += new SingleEventHandler<bool>( frame_LegendChanged );
            host.ForceRedraw += Slander;
            Size = new Size( 200, 100 );
		}

		private void frame_LegendChanged(bool p)
		{
			Slander();
		}

		/// <summary>
		/// Only flags the next SyncGui to redraw, so a burst of calls yields a single redraw.
		/// </summary>
		public void Slander()
		{
			force=true;
		}

		private void frame_PrintRequested( Control p )
		{
			// Prints only when the request names this surface; a printing failure is shown in an
			// error box instead of propagating.
			if ( p==plotSurface )
			{
				try
				{
					plotSurface.Print(true);
				}
				catch( Exception e )
				{
					MessageBox.Show("Printing Failed."+Environment.NewLine+ e.Message
							, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}    
			}
		}

		/// <summary>
		/// The flag is reset before ReDraw, so a force that arrives during the redraw still
		/// triggers the next sync.
		/// </summary>
		public override void SyncGui()
		{
			if ( host.Dirty || force )
			{
                force=false;
                ReDraw();
			}
		}

		public bool Legend
		{
			get
			{ 
				return frame.Legend;
			}
			set
			{
				frame.Legend= value;
			}
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				// Delegates compare equal by target and method, so these freshly created delegates
				// detach the handlers added in the constructor.
				frame.PrintRequested -= new SingleEventHandler<Control>( frame_PrintRequested );
				frame.LegendChanged -= new SingleEventHandler<bool>( frame_LegendChanged );
				host.ForceRedraw -= Slander;
			}
			base.Dispose( disposing );
		}
	}

	/// <summary>
	/// GUI for a value/sample plot
	/// </summary>
	public class VSPGui : PlotGui<VsPlot>
	{
        /// <summary>
        /// Legend state applied at the last redraw; ReDraw compares it with Legend so it attaches
        /// or detaches only on a change.
        /// </summary>
        private bool hasLegend;

		protected LinePlot[] plots = new LinePlot[0];
		NPlot.Legend legend;

        /// <summary>
        /// Captured by each ReDraw; the clipboard copy exports this instead of reading the host
        /// again.
        /// </summary>
        NamedSignal buffer;
		public VSPGui( VsPlot host ) : base(host)
		{
			plotSurface.YAxis1.Label="Value";
			plotSurface.XAxis1.Label="Sample";

            plotSurface.CopyDataToClipboardEvent += CopyDataToClipboardListener;

			// Created once and reused, pinned inside the top-left corner; ReDraw attaches it while
			// the legend is on.
			legend= new NPlot.Legend();
			legend.AttachTo( NPlot.PlotSurface2D.XAxisPosition.Top, NPlot.PlotSurface2D.YAxisPosition.Left );
			legend.VerticalEdgePlacement = NPlot.Legend.Placement.Inside;
			legend.HorizontalEdgePlacement = NPlot.Legend.Placement.Inside;
			legend.YOffset= 8;
		}
		
		public override void ReDraw()
		{
            // Reading host.Buffer may rebuild and unscale the host's data. An empty buffer returns
            // early and leaves the previous lines in place.
            NamedSignal nsb = buffer = host.Buffer;
            Matrix data = nsb.Data;
            if ( data.Rows==0 )
                return;

            int limit = host.Limit;
            int delta, newRowLength;
            // delta is the integer ratio of rows to limit. For 2500 rows and limit 1000, delta is
            // 2 and newRowLength is 2000, so Integer.Array gets start 0, step 2 and bound 2000,
            // and only the selected rows are kept.
            if ( data.Rows > limit )
            {
                delta = data.Rows / limit;
                newRowLength = limit * delta>data.Rows ? data.Rows : limit * delta;
                int[] indeces = Integer.Array( 0, delta, newRowLength );
                data = data.GetRows( indeces );
            }

			// Lines are replaced only when the column count differs; otherwise the existing lines
			// get new data and keep their colours.
			if ( data.Columns != plots.Length )
			{
				plotSurface.SuspendLayout();     // Can't modify plot-collectino usper smoothly when visiable
				for( int i=0; i<plots.Length; ++i)
					plotSurface.Remove( plots[i], false );

				plots= new LinePlot[data.Columns];

				for( int i=0; i<plots.Length; ++i)
				{
					plots[i] = new LinePlot();
					plots[i].Color= ColorChain.Nr( i );
					plotSurface.Add( plots[i] );                 
				}
				plotSurface.ResumeLayout(false);
			}

			double min,max;
			data.Bounds( out min, out max );
            string[] names = nsb.ColumnDescriptors;
            // Column descriptors label the lines only when there is exactly one per column;
            // otherwise the labels read Feature 0, Feature 1 and so on.
            bool useNames = names!=null && plots.Length==names.Length;

			for( int i=0; i<plots.Length; ++i)
			{
				plots[i].DataSource= data.MultipleColumns(i,1).data;
                plots[i].Label= useNames ? names[i] : "Feature "+i;
			}

            // A nonzero range pads the axis by 5% on each side, e.g. data from 0 to 10 gives -0.5
            // to 10.5. A flat signal has no range, so both bounds step the IEEE bit pattern by one
            // to the neighbouring doubles around the value; for 0 they become the smallest
            // negative and positive subnormals.
            double range = max-min;
			plotSurface.YAxis1.WorldMin= range!=0 ? min-0.05*range 
                : min==0 ? -BitConverter.Int64BitsToDouble( BitConverter.DoubleToInt64Bits(min)+1 )
                : BitConverter.Int64BitsToDouble( BitConverter.DoubleToInt64Bits(min) + (min<0 ? 1 : -1) );
			plotSurface.YAxis1.WorldMax= range!=0 ? max+0.05*range : BitConverter.Int64BitsToDouble( BitConverter.DoubleToInt64Bits(min) + (min<0 ? -1 : 1) );

			plotSurface.XAxis1.WorldMax= data.Rows-1;

			// An infinite or NaN span clears every line. The emptied array no longer matches the
			// column count, so the next redraw rebuilds the lines.
			if ( double.IsInfinity( plotSurface.YAxis1.WorldMax-plotSurface.YAxis1.WorldMin) 
                || double.IsNaN( plotSurface.YAxis1.WorldMax-plotSurface.YAxis1.WorldMin) )
			{   // Zap the backs side cases
				for( int i=0; i<plots.Length; ++i)
					plotSurface.Remove( plots[i], false );

                plots= new LinePlot[0];
				return;
			}

            // The left operand reads the old flag before the assignment stores the current Legend,
            // so the surface changes only when the setting changed.
            if ( hasLegend!=(hasLegend=Legend) )
                if ( hasLegend )
                {
                    plotSurface.Legend= legend;
                    plotSurface.LegendZOrder=1;
                }
                else
                {
                    plotSurface.Legend=null;
                }

             plotSurface.Invalidate(); 
        }

        private void CopyDataToClipboardListener()
        {
            // Exports the buffer captured by the latest ReDraw as CSV text.
            Clipboard.SetText( Jaltavan.Extras.SimpleCsv.ToCSVString( buffer ) );
        }
        // IControl

        public override Image GetSmallIcon()
        {
            return Properties.Resources.line16;
        }

        public override Image GetMediumIcon()
        {
            return Properties.Resources.line32;
        }

        public override Image GetLargeIcon()
        {
            return Properties.Resources.line64;
        }

    }
	
	
#region VSPlot
	/// <summary>
	/// A single-input receiver that owns the plotted data. Buffer rebuilds lazily after each dirty
	/// notice, and ForceRedraw tells attached GUIs to redraw when a view setting changes without
	/// new data.
	/// </summary>
	public class VsPlot : BufferingReceiver, IPlugin, GuiPlug, NamedItem, UniqueItem, DirtyBastard, DescribedItem, Enforcer, SettingProvider, Limitized
	{
        /// <summary>
        /// Port index that selects which entry of the depot's info array is inverted.
        /// </summary>
        protected int map;
        private Matrix buffer;
        private InvertableColumnOperatorInfo[][] infoArray;
        /// <summary>
        /// True while the cached buffer must be rebuilt on the next Buffer read.
        /// </summary>
        private bool vergin=true;
        private int limit=1000;
        private bool truely;
        private string[] names;
        private string stageID;  // Scaledata key id
        /// <summary>
        /// Raised when the stage key, context or depot entry changes; cleared only after a
        /// successful inversion.
        /// </summary>
        private bool dirtyStage;

		public event EmptyEventHandler ForceRedraw;
		public VsPlot()
		{
			Inputs= new int[] { 1 };
            ContextChanged += AsContextChanged;
		}

        /// <summary>
        /// Registers the stage key with the new context's depot so that InvalidateStage hears later
        /// entry changes, and marks the stage dirty either way.
        /// </summary>
        private void AsContextChanged(Context p)
        {
            if (stageID!=null && p!=null)
            {
                Context.ScaleDepot.Register( stageID, InvalidateStage );
            }
            dirtyStage=true;
        }

        public override void SetSignal(params Signal[] signal)
        {
            base.SetSignal (signal);
            // Names come only from a NamedSignal on the first input; a plain signal keeps the
            // earlier names.
            if( signal[0] is NamedSignal )
            {
                names = ((NamedSignal) signal[0]).ColumnDescriptors;
                truely=false;
            }
        }

        public virtual NamedSignal Buffer
		{ get {
                // Unscaling runs only with a stage key and a non-empty buffer. Errors go to the
                // status bar and leave the buffer as it was read, and the flag is cleared whatever
                // the outcome, so a failure is reported once per dirty cycle.
                if ( vergin )
                {
                    buffer = GetBuffer()[0];
                    if ( stageID!=null && buffer.Rows>0 )
                    {
                        // After a successful inversion the cached info is reused; while the stage
                        // is dirty it is read again on each rebuild.
                        if ( dirtyStage )
                            infoArray = Context.ScaleDepot[stageID];
                        if ( infoArray!=null )
                        {
                            if ( infoArray.Length<=map )
                            {
                                OnErrorDetected( "Stage info", "Info for \"" 
                                                    + stageID + "\" found but entry is amiss: "+map,
                                                     ErrorAlert.DecomposedOperation, 
                                                     ErrorReportStyle.StatusBar );
                            }
                            else if ( infoArray[map].Length!=buffer.Columns )
                            {
                                OnErrorDetected( "Stage info", "Info for \"" 
                                                    + stageID + "\" found but it's not the right size.",
                                                     ErrorAlert.DecomposedOperation, 
                                                     ErrorReportStyle.StatusBar );
                            }
                            else
                            {
                                try
                                {
                                    MatrixOperator.InvertOperation( buffer, infoArray[map] );
                                    dirtyStage=false;
                                }
                                catch
                                {
                                    OnErrorDetected( "Unreliable Data", "Error applying Stage info for  \"" + stageID + "\".",
                                                     ErrorAlert.DecomposedOperation, 
                                                     ErrorReportStyle.StatusBar );
                                }
                            }
                        }
                        else
                        {
                            OnErrorDetected( "No stage info", 
                                            "No info found to match \"" + stageID + "\" in StageData",
                                                     ErrorAlert.DecomposedOperation, 
                                                     ErrorReportStyle.StatusBar );
                        }
                    }
                    vergin=false;
                }
                return new NamedSignal( buffer, names );
			}
		}

		protected override void OnDirty()
		{
			base.OnDirty ();
            vergin=true;
		}
		
		public int PortMap
		{ get
			{ return map;
			}
			set
			{ map= value;
			}
		}

        public string UnStage
        {
            get
            {
                return stageID;
            }
            set
            {
                // The depot registration moves from the old key to the new one only while a
                // context exists; otherwise AsContextChanged registers it later.
                if ( value!=stageID )
                {
                    if ( stageID!=null && Context!=null )
                    {
                        Context.ScaleDepot.Unregister( stageID, InvalidateStage );
                    }
                    stageID=value;
                    if ( stageID!=null && Context!=null )
                    {
                        Context.ScaleDepot.Register( stageID, InvalidateStage );
                    }
                    dirtyStage=true;
                }
            }
        }

	    public void InvalidateStage(string str)
        {
            dirtyStage=true;
        }

        public int Limit
        {
            get
            {
                return limit;
            }
            set
            {
                // Values below 100 throw, so 100 is the smallest accepted limit. The comparison
                // reads the old limit before the new one is stored, so GUIs redraw only on a real
                // change.
                if (value<100)
                    throw new ArgumentOutOfRangeException("limit must be > 100, not " + value);
                if( limit != (limit=value) )
                    OnForceRedraw();
            }
        }

        /// <summary>
        /// Subscriber exceptions are swallowed; any subscribers after a throwing one in the
        /// invocation list are not called.
        /// </summary>
        private void OnForceRedraw()
        {
            if (ForceRedraw!=null)
            {
                try
                {
                    ForceRedraw();
                }
                catch
                {}
            }
        }

        public override void Reset()
        {
            base.Reset();
        }

        #region Component members

        public override int[] Inputs
        {
            get  
            {
                return base.Inputs;
            }
            set
            {
                // Rejects null and arrays of more than one entry; an empty array passes through to
                // the base.
                if ( value==null || value.Length > 1 )
                    throw new ArgumentOutOfRangeException("This is a single port component.");
                base.Inputs = value;
            }
        }

        #endregion

        #region IPlugin members

        public IControl Control
        {
            get
            {
                // Each read creates a new GUI, which subscribes to ForceRedraw.
                return new VSPGui( this );
            }
        }

        public string[] Category
        {
            get
            {
                return new string[] { "Plots", "Basic" };
            }
        }

        public string Name
        {
            get
            {
                return "Value/Sample Plot";
            }
        }

        public Version RequiredVersion
        {
            get
            {
                return new Version( 3, 0 );
            }
        }

        public string Description
        {
            get
            {
                return "The Time vs Sample plot shows signal values on the\nvertical axis and sample number on the horozontal.";
            }
        }

        #endregion

        #region IXmlPersistable Members

        public override System.Xml.XmlDocument ToXml()
        {
            XMLProducer p = new XMLProducer( guid, typeof( VsPlot ) );
            p.EncloseBaseXML( base.ToXml() );
            p.WriteElementString( "Features", Inputs[0].ToString() );
            p.WriteElementString( "FloodLimit", Limit.ToString() );
            if ( UnStage!=null )
                p.WriteElementString( "Unstage", UnStage );
            p.WriteElementString( "PortMap", PortMap );
            return p.Close();
        }

        public override void FromXml(System.Xml.XmlDocument xml)
        {
            // Each element is read in its own try block, so a missing or malformed one leaves only
            // that property unchanged. Limit goes through its setter, so a stored value below 100
            // is dropped, and a missing Unstage element clears the key.
            try
            {
                base.FromXml(XMLProducer.ExtractBaseXML( xml ));
            }
            catch
            {
                Console.WriteLine("Can't load base class XML. Sorry.");
            }
            try
            {
                System.Xml.XmlNode node = XMLProducer.RootNode( xml );
                
                try
                {
                    Inputs = new int[]{ int.Parse( node["Features"].InnerText ) };
                }
                catch
                {}
                try
                {
                    Limit = int.Parse( node.SelectSingleNode("FloodLimit").InnerText );
                }
                catch
                {}
                try
                {
                    XmlNode stagekey = node.SelectSingleNode("Unstage");
                    UnStage = stagekey==null ? null : stagekey.InnerText;
                }
                catch
                {}
                try
                {
                    PortMap = int.Parse( node.SelectSingleNode("PortMap").InnerText );
                }
                catch
                {}
            }
            catch
            {}
        }
        #endregion

        #region SettingsProvider Members

        public SettingTable GetSettings()
        {
            SettingTable result = new SettingTable(); 
            BuffSett.FillSettings( result, this );

            // Needs a non-null Context, whose depot listing supplies the Supplier choices.
            NamedItem[] scaleKeys = NamedGuid.ToNICol( Context.ScaleDepot.List() );

            #region default

            // The first depot entry, the "- None -" entry that the list always starts with, is the
            // default choice when none matches the current key.
            NamedGuid def = (NamedGuid) scaleKeys[0];
            // Picks the entry whose key equals the current stage key.
            foreach( NamedItem item in scaleKeys )
            {
                NamedGuid ng = (NamedGuid) item;
                if ( ng.Data.Key==stageID )
			    {
					def = ng;
					break;
				}
			}

            #endregion

			result["Unscaling", "Supplier"] 
				= new SettingNamedItem( def, scaleKeys, "Retain a meaningful range by reversing any scaling, normalization or the like performed earlier.",
                                        olla );
			result["Unscaling", "Port"]= new SettingInt( PortMap, "Chose port if there is data stored for multiple ports.",
                                                        bolla );

            return result;
        }

        /// <summary>
        /// Negative ports are ignored.
        /// </summary>
        public void bolla(int i)
        {
            if (i>=0)
                PortMap=i;
        }

        /// <summary>
        /// The chosen entry's key becomes the stage key, which moves the depot registration.
        /// </summary>
        public void olla(NamedItem i)
        {
            UnStage = ((NamedGuid) i).Data.Key;
        }


        #endregion

        #region DirtyBastard Member

        /// <summary>
        /// This is the flag that PlotGui.SyncGui polls.
        /// </summary>
        bool DirtyBastard.Dirty
        {
            get
            {
                return base.Dirty;
            }
        }

        #endregion
    }
#endregion
}
