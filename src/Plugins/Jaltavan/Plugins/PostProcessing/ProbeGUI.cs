/*
 * Drives the probe panel: Reload validates the probe, fills the source and probe combos, builds an
 * input editor for the chosen source's features and an output box sized from one probe call, then
 * plots the result. Reload must build the input table before the output table, because GetData
 * reads the input editor to make that first call. Editing an input sets Dirty, and a 250 ms timer
 * then re-probes once and appends the new result to the plot history in signals. The history is
 * cleared on reload, on Clear and on a change of plotted feature.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NPlot.Windows;
using NPlot;
using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.GLib;
using Matrix = Jaltavan.Maths.Matrix;

namespace Jaltavan.Plugins.PostProcessing
{
	///<summary> ProbeGUI provides the GUI for the probe plugin. It recieves the probe on startup and uses it for retreiving and passing data. It then constructs a gui based on this information.
	///Handles user input and interacts with the datasources and components.</summary>

	public partial class ProbeGUI : UserControl, Activatable<object>
	{
		protected string source = "";
		protected string probe = "";

		/// <summary>
		/// The probe object supplies features, limits, defaults, component lists and results, and
		/// receives error reports.
		/// </summary>
		private ProbeBase dad;

		//Used for the single-evaluation mode:
		DataTable inputBasic, outputBasic;
		InputBoxWorld bw;
		private System.Windows.Forms.Timer timer;
		/// <summary>
		/// Set by input edits and cleared by the timer, so several edits within one 250 ms tick
		/// cause a single probe call.
		/// </summary>
		internal bool Dirty;
		OutputBoxWorld obw;
		int numrefresh;

		/// <summary>
		/// The dropdown entries are built from these three strings and parsed back by
		/// GetFilteredSignal, so both methods must use the same values.
		/// </summary>
		private string prefix = "  ";
		private string allstring = "All";
		private string portstring = "Port ";
		/// <summary>
		/// One filtered result per probe call; PlotChange stacks them row-wise, so every entry must
		/// have the same ports and column counts.
		/// </summary>
		List<Signal[]> signals = new List<Signal[]>();

		///<summary> Constructs the gui passing it the probe for it to call for probing. </summary>
		public ProbeGUI( ProbeBase dad )
		{
			InitializeComponent();
			this.dad = dad;
			timer = new System.Windows.Forms.Timer();
			timer.Interval = 250;
			timer.Tick += timer_Tick;
			timer.Start();
		}

		/// <summary>
		/// A Windows Forms timer ticks on the UI thread, so RefreshData can update controls
		/// directly.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e)
		{
			if( Dirty )
			{
				RefreshData();
			}
			Dirty = false;
		}

		private void RefreshData()
		{
			string[] names = dad.InputFeatures;
			NamedSignal data = GetData( names );
			Signal[] result = dad.Probe( Source, Probe, data );
			AssignToOutput( result, obw );
			numrefresh++;
		}


		/// <summary>Handler for the reload button</summary>
		private void refreshButton_Click( object sender, EventArgs e )
		{
			
			Reload();
		}

		internal void Reload()
		{
			if( !CheckForErrors() )
				return;

			if( !FillCombos() )
				return;

			// The probe is set up for the current source and probe pair before its InputFeatures
			// are read below.
			dad.InitSystem( Source, Probe );
			signals.Clear();
			singlePlot.Clear();
			singlePlot.Refresh();

			// The limit comes from configuration and defaults to 100 features.
			if( dad.InputFeatures.Length > ConfigManager.GetParam( "Probe_MaxInFeatures", 100 ) )
			{
				dad.OnErrorDetected( "Probe", "Too many input features. Select different source.", ErrorAlert.Error, ErrorReportStyle.None );
				return;
			}

			CreateInputTable();
			CreateOutputTable();

			// CreateOutputTable disables mainSplit when a port has too many outputs; in that case
			// the panel stays off.
			if (!mainSplit.Enabled)
				return;

			DisplayResults();
		}

		private void DisplayResults()
		{
			mainSplit.Enabled = true;
		}


		/// <summary>
		/// Probes once with the current inputs and uses each port's column count to size the output
		/// box, checking the limit before anything is built.
		/// </summary>
		private void CreateOutputTable()
		{
			string[] names = dad.InputFeatures;
			Signal[] result = dad.Probe( Source, Probe, GetData( names ) );

			obw = new OutputBoxWorld();
			int[] numcols = new int[result.Length];
			for( int i = 0; i < result.Length; i++ )
			{
				numcols[i] = result[i].Columns;
				if( result[i].Columns > ConfigManager.GetParam( "Probe_MaxOutFeatures", 100 ) )
				{
					dad.OnErrorDetected( "Probe", "Too many output features. Select different probe.", ErrorAlert.Error, ErrorReportStyle.None );

					mainSplit.Enabled = false;
					return;
				}
			}
			mainSplit.Enabled = true;
			obw.CreateOutputs( Probe, numcols );

			// Replaces the previous output box.
			outputSplit.Panel1.Controls.Clear();
			outputSplit.Panel1.Controls.Add( obw );
			obw.Dock = DockStyle.Fill;
			
			InitDropDown( result );

			AssignToOutput( result, obw );
		}



		/// <summary>
		/// For two ports with features a, b and c, the entries are "All", "Port 0", "  a", "  b",
		/// "Port 1", "  c". The old selection is kept if it still exists; otherwise "All" is
		/// selected.
		/// </summary>
		private void InitDropDown(Signal[] result)
		{
			string oldsel = singlePlotFeatureSelect.Text;

			singlePlotFeatureSelect.Items.Clear();
			singlePlotFeatureSelect.Items.Add( allstring );
			for( int p = 0; p < result.Length; p++ )
			{
				string[] names = dad.GetOutputFeatures( Probe, p );
				singlePlotFeatureSelect.Items.Add( portstring + p );
				for( int i = 0; i < result[p].Columns; i++ )
				{
					singlePlotFeatureSelect.Items.Add( prefix + names[i] );
				}
			}
			if( singlePlotFeatureSelect.Items.Contains( oldsel ) )
			{
				singlePlotFeatureSelect.Text = oldsel;
			}

			else
			{
				singlePlotFeatureSelect.Text = (string)singlePlotFeatureSelect.Items[0];
			}
		}


		/// <summary>
		/// "Port 1" returns only result[1], and a port number that fails to parse gives port 0. An
		/// indented name is trimmed and matched across ports in order, and the first match returns
		/// that single column. Any other text returns all ports.
		/// </summary>
		private Signal[] GetFilteredSignal( Signal[] result, string filter )
		{
			if( filter == allstring )
			{
				return result;
			}
			else if( filter.StartsWith( portstring ) )
			{
				string filtered = filter.Remove( 0, portstring.Length );
				int port = 0;
				int.TryParse( filtered, out port );
				return new Signal[] { result[port] };
			}
			else
			{
				for( int p = 0; p < result.Length; p++ )
				{
					string[] names = dad.GetOutputFeatures( Probe, p );
					Signal sig = result[p];
					for( int i = 0; i < names.Length; i++ )
					{
						if( filter.Trim() == names[i] )
						{
							Matrix single = sig.Data[false, new int[] { i }];
							return new Signal[] { new NamedSignal( single, new string[] { names[i] } ) };
						}
					}
				}
				//Not found
				return result;
			}
		}


		/// <summary>
		/// Writes row 0 of each port into the output box, named by the probe's output features, and
		/// then extends the plot.
		/// </summary>
		private void AssignToOutput(Signal[] result, OutputBoxWorld obw)
		{
			for( int p = 0; p < result.Length; p++ )
			{
				string[] names = dad.GetOutputFeatures( Probe, p );
				
				for( int i = 0; i < result[p].Columns; i++ )
				{
					obw.SetValue( result[p].Data[0, i], names[i], p, i );
				}
			}

			//Single plot
			PlotChange(result);
		}

		/// <summary>
		/// For each port, the port's matrices from every stored result are stacked row-wise, so
		/// each column becomes a series over refreshes. After three refreshes of a two-column port
		/// the matrix is 3×2, drawn as two lines of three points. The colour depends on the column
		/// index, so a feature keeps its colour between redraws.
		/// </summary>
		private void PlotChange(Signal[] result)
		{
			result = GetFilteredSignal( result, singlePlotFeatureSelect.Text );
			signals.Add( result );
			singlePlot.Clear();
			for( int p = 0; p < result.Length; p++ )
			{
				
				List<Matrix> all2 = new List<Matrix>();
				for(int j = 0; j < signals.Count; j++)
				{
					all2.Add(signals[j][p].Data);
				}
				Matrix selectedMatrix = Matrix.Concat(false, all2.ToArray());
				for( int i = 0; i < selectedMatrix.Columns; i++ )
				{
					LinePlot xy = new LinePlot();
					xy.Color = ColorChain.Nr( i );
					Matrix oneFeatureMatrix = selectedMatrix[false, new int[] { i }];
					xy.DataSource = oneFeatureMatrix.data;
					singlePlot.Add( xy );
				}
			}
			singlePlot.Refresh();
		}


		/// <summary>
		/// Builds a 1×n matrix from the editor's current value for each named feature. bw must
		/// already exist.
		/// </summary>
		NamedSignal GetData(params string[] fnames)
		{
			Matrix m = new Matrix( 1, fnames.Length );
			for( int i = 0; i < fnames.Length; i++ )
			{
				m[0, i] = bw[fnames[i]];
			}
			return new NamedSignal( m, fnames );
		}


		/// <summary>
		/// The editor is rebuilt only when the source or feature list changes. Defaults are
		/// assigned by column index, so they must follow the order of names.
		/// </summary>
		private void CreateInputTable()
		{
			string[] names = dad.InputFeatures;
			//Don't recreate inputdialog if reusable
			if( bw != null && bw.Uses( Source, names ) )
				return;


			bw = new InputBoxWorld( names, dad.GetFeatureLimits( Source ) );
			bw.Datasource = Source;
			mainSplit.Panel1.Controls.Clear();
			mainSplit.Panel1.Controls.Add( bw );
			bw.Dock = DockStyle.Fill;
			Matrix defaults = ((Signal)dad.GetDefaultValues( Source )).Data;

			for( int i = 0; i < defaults.Columns; i++ )
			{
				bw[names[i]] = defaults[0, i];
			}
			// The handler is attached only to a newly created editor, so a reused editor is not
			// subscribed twice.
			bw.ValueChanged += bw_ValueChanged;
		}

		private void bw_ValueChanged( string sender, double e )
		{
			Dirty = true;
		}

		///<summary>
		///Property to get the selected source from the source combo
		///</summary>
		public string Source
		{
			get
			{
				return source;
			}
		}

		///<summary>
		///Property to get the selected probe from the probe combo
		///</summary>
		public string Probe
		{
			get
			{
				return probe;
			}
		}

		private bool CheckForErrors()
		{
			return dad.Validate();
		}

		/// <summary>
		/// An exception from the probe returns false with no report, while a null or empty list
		/// reports an error. Previous selections are kept when still listed. The source and probe
		/// fields, which Source and Probe return, are updated here.
		/// </summary>
		private bool FillCombos()
		{
			string[] sources = null;
			string[] probes = null;
			try
			{
				sources = dad.GetSortedSourceStrings();
				probes = dad.GetSortedComponentStrings();
			}
			catch
			{
				return false;
			}

			ReportErrorEventArgs er1 = new ReportErrorEventArgs( "Probe", "No sources found", ErrorAlert.Error, ErrorReportStyle.None );
			ReportErrorEventArgs er2 = new ReportErrorEventArgs( "Probe", "No components found", ErrorAlert.Error, ErrorReportStyle.None );

			if( sources == null )
			{
				dad.OnErrorDetected( er1 );
				return false;
			}
			if( sources.Length < 1 )
			{
				dad.OnErrorDetected( er1 );
				return false;
			}

			if( probes == null )
			{
				dad.OnErrorDetected( er2 );
				return false;
			}
			if( probes.Length < 1 )
			{
				dad.OnErrorDetected( er2 );
				return false;
			}


			string tmpSource = sourceCombo.Text;
			string tmpProbe = probeAtCombo.Text;

			sourceCombo.Items.Clear();
			probeAtCombo.Items.Clear();

			sourceCombo.Items.AddRange( sources );
			if( sourceCombo.Items.Contains( tmpSource ) )
			{
				sourceCombo.Text = tmpSource;
			}
			else
			{
				sourceCombo.Text = sources[0];
			}
			probeAtCombo.Items.AddRange( probes );
			if( probeAtCombo.Items.Contains( tmpProbe ) )
			{
				probeAtCombo.Text = tmpProbe;
			}
			else
			{
				probeAtCombo.Text = probes[0];
			}


			source = sourceCombo.Text;
			probe = probeAtCombo.Text;

			return true;
		}

		private void clearBtn_Click(object sender, EventArgs e)
		{
			signals.Clear();
			singlePlot.Clear();
			singlePlot.Refresh();
		}

		/// <summary>
		/// A new filter changes the shape of the stored results, so the history is discarded before
		/// mixed shapes can be stacked.
		/// </summary>
		private void singlePlotFeatureSelect_SelectedIndexChanged(object sender, EventArgs e)
		{
			clearBtn_Click( sender, e );
		}

		private void resetOverride_Click(object sender, EventArgs e)
		{
			// Replaces the override map with an empty one.
			dad.overrideData = new Dictionary<string, NamedSignal>();
		}



		#region Activatable<object> Members

		/// <summary>
		/// The panel is disabled when validation fails.
		/// </summary>
		public void Activate(object activator)
		{
			bool ok = dad.Validate();
			if( !ok )
			{
				mainSplit.Enabled = false;
				return;
			}
			// The panel stays off while the output table was refused, as Reload left it.
			mainSplit.Enabled = outputSplit.Panel1.Controls.Contains( obw );
		}

		#endregion

		/// <summary>
		/// Showing the control revalidates it and, when the probe is marked dirty, rebuilds
		/// everything through Reload.
		/// </summary>
		protected override void OnVisibleChanged( EventArgs e )
		{
			if( Visible )
			{
				Activate( null );
				if( dad.dirty )
				{
					Reload();
				}
			}
			base.OnVisibleChanged( e );
		}
	}
}
