using System.Xml;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Data
{
	/// <summary>
	/// Moving average filter applied to the selected columns.
	/// </summary>
	public class AverageFilter: CoreUnitFilter
	{
		#region Variables
		private ColumnSelection selected = null;
		public ColumnSelection Selected
		{
			get { return selected; }
			set { selected = value; }
		}	
		
		private int window = 5;
		public int Window                          
		{
			get { return window; }
			set { window = value; }
		}
		#endregion

        #region Constructors

		protected int[] selectedIndexArray = new int[]{};

        #endregion

        public override string Name
		{
			get{return "Moving Average";}
		}	

		#region Core Methods Implementation
		protected override FilterInfo BuildOutgoingInfo(FilterInfo incommingInfo)
		{
            FilterInfo outInfo = incommingInfo;

			if (selected == null)
			{				
				// The first time through, the selection is built from the indices loaded by
				// FromXml (empty by default), and its changes are forwarded as filter changes.
				selected = new ColumnSelection(false, outInfo, selectedIndexArray, false); 
				selected.SelectionChanged += new SingleEventHandler<ColumnSelection>(SelectionChangedListener);
			}
			else
			{
				// Re-derives the saved indices from the live selection against the current layout,
				// so ToXml writes what is selected now rather than what was loaded.
				selectedIndexArray = selected.ToIndexArray(outInfo);
			}
			
			// Refreshes the internal index array reference "trueIndices[]" as it is not thread-safe
			// to do this in the apply method.
			selected.FullMatch(outInfo);

			return outInfo;
		}

        /// <summary>
        /// Works on clones only: each non-null signal is copied before smoothing, and null entries
        /// stay null in the output array. Signals with zero rows are passed on as unsmoothed
        /// clones.
        /// </summary>
        public override void Apply(DataUnit du)
        {
			Signal[] sigIn = du.OutputBuffer;
			
			// Create a new array of the same dimensions as the input array 
			Signal[] sigOut = new Signal[sigIn.Length];

			for (int i = 0; i < sigIn.Length; i++)
			{	
				Signal s = sigIn[i];

				if (s == null) continue;

				Signal clonedSignal = s.SClone();

				Matrix data = clonedSignal.Data;

				if (clonedSignal.Data.Rows > 0) 
				{
					Matrix avrg = Stats.MovingAverage(data, window);
					// Restores the unselected columns to their original form (with noise)
					for (int j = 0; j < base.IncommingInfo.Count; j++)
					{
						// Only columns the selection marks as chosen keep the averaged values; for
						// every other column the original column is copied back over the averaged
						// one.
						if (!selected[base.IncommingInfo[j]]) 
						{								  
							avrg[false, new int[]{j}] = data[false, new int[]{j}];
						}
					}

 					clonedSignal.Data = avrg;
				}			
				
				// Changes the clone for a certain channel in the new array.
				// The old Signal is not changed since we only clone it above.
				sigOut[i] = clonedSignal;
			}


			// OutputBuffer must be set after all Apply() calls.
			du.OutputBuffer = sigOut;    
		}
		#endregion

		private void SelectionChangedListener(ColumnSelection s)
		{
			OnFilterChanged();                                   
		}

		#region XML Methods
			
		public override XmlDocument ToXml()
		{
			
			XMLProducer p = new XMLProducer(guid, typeof(AverageFilter), false);
			p.EncloseBaseXML(base.ToXml());
			p.WriteElementString( "Window", XmlConvert.ToString(window) );
			p.WriteElementString( "Selected", Integer.Encode(selectedIndexArray, true) ); 
			return p.Close();
		}

		public override void FromXml(XmlDocument xml)
		{
			try { base.FromXml(XMLProducer.ExtractBaseXML(xml)); }
			catch { OnErrorDetected("XML Error.", "Can't load base class XML. Sorry.", ErrorAlert.Critical, ErrorReportStyle.OnceUntilSuccess); }

			try
			{
				XmlNode node = XMLProducer.RootNode(xml);
				// If Window is missing or not an integer, the outer catch reports it and the
				// current window stays unchanged.
				this.window = int.Parse(node.SelectSingleNode("Window").InnerText);
							
                try
                {
                    // A bad or missing Selected value falls back to an empty index array, so a
                    // later BuildOutgoingInfo starts with nothing selected.
                    selectedIndexArray = Integer.Decode(node.SelectSingleNode("Selected").InnerText);
                }
                catch
                {
                    OnErrorDetected("Loading XML", "Could not properly extract \"Selected\", using default.", ErrorAlert.Critical, ErrorReportStyle.OnceUntilSuccess);
                    selectedIndexArray = new int[] { };
                }
			}
			catch { OnErrorDetected("XML Error.", "Can't parse XML.", ErrorAlert.Critical, ErrorReportStyle.OnceUntilSuccess); }				
		}

		#endregion

	}
}
