/*
 * Crops each selected output signal of a data unit to a number of rows, taken from the start, from
 * the end, or after a seeded shuffle. Apply visits the two output buffer slots that the Set flags
 * switch on. For each, it runs Validate, which may clamp Percent, then stores a shallow clone
 * holding the cropped data. ToXml and FromXml save and restore the settings, reading the later
 * fields in their own try block.
 */
using System;

using Jaltavan.Maths;
using Jaltavan.Core;
using Jaltavan.Data;

namespace Jaltavan.Plugins.Data
{
	public class CropFilter: Jaltavan.Data.CoreUnitFilter
	{
		private CropStyle style = CropStyle.Percentage;
		private int        seed;
		private CropMode   mode = CropMode.Random;
		private int        numSamples = 1;
		/// <summary>
		/// Index 0 is written as the Training element and index 1 as Validation; Apply reads both,
		/// so the array needs at least two entries.
		/// </summary>
		private bool[] set = new bool[2] {true, true};

		private double percent = 100.0;

		private System.Random rg = new Random();

		public CropFilter() {
			// A stored seed makes Random mode shuffle with the same value on every Apply call
			// until Seed is changed.
			seed = rg.Next(314161);
		}
		
		public CropStyle Style {
			get {
				return style;
			}
			set {
				style = value;
			}
		}
		
		public int NumSamples {
			get {
				return numSamples;
			}
			set {
				numSamples = value;
			}
		}

		public bool[] Set {
			get {
				return set;
			}
			set {
				set = value;
			}		}
		
		public double Percent {
			get {
				return percent;
			}
			set {
				percent = value;
			}
		}
		
		public int Seed {
			get {
				return seed;
			}
			set {
				seed = value;
			}
		}
		
		public CropMode Mode {
			get {
				return mode;
			}
			set {
				mode = value;
			}
		}
		
		
		/// <summary>
		/// Inherited from UnitFilter
		/// </summary>
		public override void Apply(DataUnit du) {
			// Basic checks
			if (du == null) {
				SetError("System Error: Data Unit to filter is null");
				return;
			}
			Signal [] outs = du.OutputBuffer;
			
			bool ok;
			// Only the first two output buffer entries are ever visited.
			for (int i=0; i<2; i++) {
				Signal s = outs[i]; 
				if (s!=null && set[i]) {
					try {
						// Validate
						ok = Validate(s);
						if (!ok) {
							// A failed validation ends the loop, so slot 1 is skipped whenever
							// slot 0 fails.
							break;
						}
						
						// With Percentage style, Percent 25 on 10 rows gives (int)(0.01 * 25 * 10)
						// = 2 rows; Sample style uses NumSamples directly.
						Signal newSignal = s.ShallowClone();
						
						// Get Parameters
						int n = style == CropStyle.Sample ? numSamples : (int) (0.01 * percent * s.Data.Rows);
					
						// Perform Crop
						switch (mode) {
							case CropMode.Start: 
								newSignal.Data = s.Data[0, n, 0, s.Data.Columns];
								break;
							
							case CropMode.End: 
								// The indexer reads as start row, row count, start column, column
								// count, so 10 rows with n = 2 start at row 8.
								newSignal.Data = s.Data[s.Data.Rows-n, n, 0, s.Data.Columns];
								break;
							
							case CropMode.Random:
								// The shuffle is called on the source data, not on the clone,
								// before the first n rows are taken.
								s.Data.Shuffle(true, seed);
								newSignal.Data = s.Data[0, n, 0, s.Data.Columns];
								break;
						}
				
						outs[i] = newSignal;
						SetError("");
					} catch (Exception ex) {
						SetError(ex.Message);
						break;
					}
				}
			}
		}


		protected override bool Validate(Signal s)
		{
			if (!base.Validate(s)) {
				return false;
			}
			
			// One row as a fraction: with 4 rows this is 0.25, so Percent below 25 is raised to
			// 25.
			float minPercent = 1.0f / s.Rows;

			// Validate
			if (percent > 100) {
				SetError("Percent must be 100 at most. Value has been changed");
				// The corrected value only takes effect on the next Apply, because returning false
				// stops this one.
				percent = 100;
				return false;
			}
			if (percent < minPercent * 100) {
				SetError("Percent must be gratert");
				percent = minPercent * 100;
				return false;			
			}

			return true;
		}


		public override string Name {
			get {
				return "Crop";
			}
		}
		
		
		public System.Version RequiredVersion
		{
			get {
				return new Version(2,3);
			}
		}
		


		public override System.Xml.XmlDocument ToXml()
		{
			System.Type t = typeof(CropFilter);
			Jaltavan.Core.XMLProducer XML = new XMLProducer(this.guid, t, true);
			
			XML.EncloseBaseXML(base.ToXml());
			XML.WriteElementString("Mode", mode.ToString());
			XML.WriteElementString("Percent", percent);
			XML.WriteElementString("NumSamples", System.Xml.XmlConvert.ToString(numSamples));
			XML.WriteElementString("Style", style.ToString());
			XML.WriteElementString("Training", set[0].ToString());
			XML.WriteElementString("Validation", set[1].ToString());
			XML.WriteElementString("Seed", (double) seed);

			return XML.Close();
		}
		
		
		public override void FromXml(System.Xml.XmlDocument xml)
		{
			try 
			{
				base.FromXml(XMLProducer.ExtractBaseXML(xml));  // Hand it over to the base class
			}
			catch 
			{
				// A base class failure is reported, but this filter's own settings are still read
				// below.
				this.OnErrorDetected("XML Error.", "Can't load base class XML. Sorry.",Jaltavan.Core.ErrorAlert.Error, Jaltavan.Core.ErrorReportStyle.UserUnfriendly);
			}
			
			try 
			{
				// Extract the actual data from the file
				System.Xml.XmlNode root = XMLProducer.RootNode(xml);

				// Load the specific value
				mode = (CropMode) Enum.Parse(typeof(CropMode), root.SelectSingleNode("Mode").InnerText, true);
				percent = System.Xml.XmlConvert.ToDouble(root.SelectSingleNode("Percent").InnerText);
				
				// These fields are read in order; a failure keeps the current values of every
				// field not yet read.
				try{
					
					style = (CropStyle) System.Enum.Parse(typeof(CropStyle), root.SelectSingleNode("Style").InnerText, true);
					numSamples = System.Xml.XmlConvert.ToInt32(root.SelectSingleNode("NumSamples").InnerText);
					
					set[0] = bool.Parse(root.SelectSingleNode("Training").InnerText);
					set[1] = bool.Parse(root.SelectSingleNode("Validation").InnerText);
					seed = System.Xml.XmlConvert.ToInt32(root.SelectSingleNode("Seed").InnerText);
				}
				catch
				{
					this.OnErrorDetected("Antiquated XML.", "Setting default values.", Jaltavan.Core.ErrorAlert.Warning, Jaltavan.Core.ErrorReportStyle.UserUnfriendly);
				}
			}
			catch 
			{
				this.OnErrorDetected("XML Error.", "Can't parse XML.", Jaltavan.Core.ErrorAlert.Error, Jaltavan.Core.ErrorReportStyle.UserUnfriendly);
			}
		}
	}
	
	
	public enum CropMode {
		Start=0,
		End,
		Random
	}
	
	
	/// <summary>
	/// Percentage sizes the crop from Percent and Sample from NumSamples.
	/// </summary>
	public enum CropStyle {
		Percentage=0,
		Sample
	}
	
}
