/*
 * Equalizes the histogram of one selected feature in each active output channel of a data unit.
 * Each such channel's signal is replaced by a shallow clone whose Data is the result of
 * MatrixHistogram.Equalize. The feature, bin count, fixed-size flag and channel flags live in
 * fields that Apply reads and that ToXml and FromXml save and restore. Outgoing info is passed
 * through unchanged.
 */
using System;
using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Data;
using System.Xml;

namespace Jaltavan.Plugins.Data
{
	/// <summary />
	public class EqualizeFilter : CoreUnitFilter
	{
		private int feature;
		private int bins = 255;
		private bool preserve = true; 
		/// <summary>
		/// One flag per output-buffer index; the constructor turns on only index 0.
		/// </summary>
		private bool[] chanactive = new bool[3];
		public bool[] ChanActive  {
			get { return chanactive; }
			set { chanactive = value; }
		}

		/// <summary />
		public EqualizeFilter()
		{
			chanactive[0] = true;
		}

		/// <summary />
		public int SelectedFeature
		{
			get { return feature; }
			set 
			{
				feature = value; 
				if(feature < 0)
					feature = 0; 
				// Clamps to the last incoming feature index, so with 4 features a value of 9
				// becomes 3.
				if(feature > this.IncommingInfo.Count -1)
					feature = this.IncommingInfo.Count-1;
				
			}
		}

		/// <summary />
		public bool FixedSize
		{
			get { return preserve; }
			set { preserve = value; }
		}

		/// <summary />
		public int Bins 
		{
			get { return bins; }
			set { bins = value; }
		}

		/// <summary />
		public override void Apply(DataUnit du)
		{
			Signal[] t = du.OutputBuffer;
			for(int i = 0; i < t.Length; i++)
			{
				if(chanactive[i])
				{
					Signal s = t[i];
					if(s != null)
					{
						if(Validate(s))
						{
							try 
							{
								// Equalizing a clone leaves the original signal in the buffer if
								// Equalize throws.
								Signal _out = s.ShallowClone();
								_out.Data = MatrixHistogram.Equalize(_out.Data, feature, bins, preserve);
								t[i] = _out;
								// A success clears any error left by an earlier channel or call.
								SetError("");
							}
							catch(Exception ex) 
							{
								// The channel keeps its unequalized signal and the loop goes on to
								// the next channel.
								SetError(ex.Message);
							}
						}
					}
				}
			}
		}

		/// <summary />
		protected override FilterInfo BuildOutgoingInfo(FilterInfo incommingInfo)
		{
			return incommingInfo;
		}

		/// <summary />
		protected override bool Validate(Signal s)
		{
			return base.Validate (s);
		}

		///<summary />
		public override string Name
		{
			get { return "Equalizer";}
		}

		/// <summary />
		public Version RequiredVersion
		{
			get { return new Version("2.3"); }
		}

		/// <summary />
		public override XmlDocument ToXml()
		{
			XMLProducer Xml = new XMLProducer(guid, typeof(EqualizeFilter), true);
			Xml.EncloseBaseXML(base.ToXml());
			Xml.WriteElementString("Fixedsize", XmlConvert.ToString(preserve));
			Xml.WriteElementString("Feature", XmlConvert.ToString(feature));
			Xml.WriteElementString("Bins", XmlConvert.ToString(bins));	
			// Only channels 0 and 1 are saved, as Training and Validation.
			Xml.WriteElementString("Training", chanactive[0].ToString());
			Xml.WriteElementString("Validation", chanactive[1].ToString());
			return Xml.Close();
		}

		/// <summary />
		public override void FromXml(XmlDocument xml)
		{
			try
			{
				XmlNode rootNode = XMLProducer.RootNode(xml);
				
				// Each block fails on its own, so a bad section is reported silently and loading
				// still reaches the later blocks.
				try
				{
					base.FromXml(XMLProducer.ExtractBaseXML(xml));
				}
				catch 
				{
					this.OnErrorDetected("XML Error.", "Can't load base class XML. Sorry.",
						ErrorAlert.CriticalError, ErrorReportStyle.Silent);
				}

				try
				{
					preserve = XmlConvert.ToBoolean(rootNode.SelectSingleNode("Fixedsize").InnerText);
					feature = Int32.Parse(rootNode.SelectSingleNode("Feature").InnerText);
					// ToInt16 makes any bin count outside the Int16 range a parse failure.
					bins = XmlConvert.ToInt16(rootNode.SelectSingleNode("Bins").InnerText);
				}
				catch
				{
					this.OnErrorDetected("XML Error.", "Can't parse XML.",
						ErrorAlert.CriticalError, ErrorReportStyle.Silent);
				}	
				try
				{
					chanactive[0] = bool.Parse(rootNode.SelectSingleNode("Training").InnerText);
					chanactive[1] = bool.Parse(rootNode.SelectSingleNode("Validation").InnerText);
				}
				catch
				{
					// Missing or invalid channel elements turn both channels on.
					chanactive[0]  = true;
					chanactive[1]  = true;
				}
			}
			catch{}
		}  
	}
}
