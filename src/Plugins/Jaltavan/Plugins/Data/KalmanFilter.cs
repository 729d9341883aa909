using Jaltavan.Data;
using Jaltavan.Core;
using System.Xml;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Data
{
	public class KalmanFilter : CoreUnitFilter
    {
		ColumnSelection selected;
	    public ColumnSelection Selected { get { return selected; } set { selected = value; } }

		double gain = 0.8;
		public double Gain { get { return gain; } set { gain = value; } }

		double percentVar = 0.05;
		public double PercentVar { get { return percentVar; } set { percentVar = value; } }

		protected int [] selectedIndexArray = new int[0];

		public override string Name 	{ get {	return "Kalman Filter"; } }
		
		protected override FilterInfo BuildOutgoingInfo( FilterInfo incommingInfo )
		{
			// Define outgoing info as the same as incomming and build the selectable column selection.
			FilterInfo outGoingInfo = incommingInfo;

			// On first use the selection is built from the saved index array, so indices loaded by
			// FromXml take effect here; later passes refresh the array from the live selection.
			if(selected==null)
			{
				// first time. Initiate to default indices, and select columns; with no saved
				// indices every column is selected.
				selected = selectedIndexArray.Length == 0 ? new ColumnSelection( true ) : new ColumnSelection( true, outGoingInfo, selectedIndexArray, true );

				// we're interested in changes in the selection criteria
				selected.SelectionChanged += new SingleEventHandler<ColumnSelection>(this.SelectionChangedListener);
			}
			else
			{
				// normal operation, update index array for next time.
				selectedIndexArray = selected.ToIndexArray( outGoingInfo );
			}
			// column selection convert quetly to int[] in case FilterInfo changes and delivers more/less columns on second pass.
			selected.FullMatch( outGoingInfo );
		
			return outGoingInfo;
		}

		public override void Apply( DataUnit du )
		{
			// make a clone of the incomming buffer to leave it be.
			Signal[] incommingBuffer = du.OutputBuffer;
			Signal[] outgoingBuffer = new Signal[ incommingBuffer.Length ];

			// for every possible "Signal"
            for (int i = 0; i < incommingBuffer.Length; i++)
            {
                // A null slot stays null in the outgoing buffer, keeping positions aligned with
                // the incoming one.
                if (incommingBuffer[i] != null)
                {
                    // " SClone" can be used instead of "Clone" to clone a Signal
                    // it will both clone the signal object and the matrix inside. (unlike Clone)
                    Signal sig = incommingBuffer[i].SClone();

                    // output is originally the same as input
                    Matrix m = sig.Data;

                    // An empty matrix skips filtering; the signal is still cloned and passed on
                    // unchanged.
                    if (sig.Data.Rows > 0)
                    {
                        Matrix mm = Stats.KalmanFilter(m, gain, percentVar);

                        for (int j = 0; j < IncommingInfo.Count; ++j)
                        {
                            // Runs Stats.KalmanFilter over every column first, then copies the
                            // original column j back wherever the selection excludes it, so only
                            // selected columns come out smoothed.
                            if (selected[IncommingInfo[j]] == false)
                                mm[false, new int[] { j }] = m[false, new int[] { j }];
                        }

                        sig.Data = mm;
                    }

                    // let rest of framework know about the output
                    outgoingBuffer[i] = sig;
                }
            }


            // let plugin framework know we are ready with the transformations.
			du.OutputBuffer = outgoingBuffer;
		}

		/// <summary>
		/// Any selection change marks the filter as changed so the framework can rerun it.
		/// </summary>
		private void SelectionChangedListener(ColumnSelection s)
		{
			OnFilterChanged();
		}


		public override XmlDocument ToXml()
		{
			XMLProducer writer = new XMLProducer(guid, typeof(KalmanFilter), false);
			writer.EncloseBaseXML(base.ToXml());
			writer.WriteElementString("Gain", XmlConvert.ToString(this.gain));
			writer.WriteElementString("PV", XmlConvert.ToString(this.percentVar));
			// The index array is saved rather than the selection itself, so it is only as current
			// as the last BuildOutgoingInfo pass.
			writer.WriteElementString("Selected", Integer.Encode(this.selectedIndexArray, true));
			return writer.Close();
		}

		public override void FromXml(XmlDocument xml)
		{
			// if we fail to extract base class xml we report and go on.
			try
			{
				base.FromXml(XMLProducer.ExtractBaseXML(xml));
			}
			catch
			{
				OnErrorDetected("XML Error.", "Can't load base class XML. Sorry.", ErrorAlert.warning, ErrorReportStyle.regular);
			}

			// load local variables from xml, if we fail at any point use default values.
			try
			{
				XmlNode root = XMLProducer.RootNode(xml);
				gain = XmlConvert.ToDouble(root.SelectSingleNode("Gain").InnerText);
				percentVar = XmlConvert.ToDouble( root.SelectSingleNode("PV").InnerText);
				// A bad "Selected" value falls back to the default of every column without
				// discarding gain and variance already read.
				try
				{
					selectedIndexArray = Integer.Decode(root.SelectSingleNode("Selected").InnerText);
				}
				catch
				{
					OnErrorDetected("Loading XML", "Could not properly extract \"Selected\", using default.", ErrorAlert.warning, ErrorReportStyle.regular);
					selectedIndexArray = new int[0];
				}
			}
			catch
			{
				OnErrorDetected("XML Error.", "Can't parse XML.", ErrorAlert.warning, ErrorReportStyle.regular);
			}
		}


	}
}
