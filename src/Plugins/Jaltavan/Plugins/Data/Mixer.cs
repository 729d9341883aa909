/*
 * Merges a data unit's training and validation rows into one matrix, optionally shuffles it with a
 * stored seed, and cuts it again into training and validation sets. ChopMode picks the cut: a
 * fraction of rows for validation, or a fixed row count for training or for validation, capped at
 * the total. BuildOutgoingInfo predicts the row counts that Apply later produces, so the two must
 * change together. ToXml and FromXml persist the mode, seed, split mode, fixed count and fraction
 * under matching element names.
 */
using System;
using System.Xml;
using Jaltavan.Maths;
using Jaltavan.Data;
using Jaltavan.Core;

namespace Jaltavan.Plugins.Data
{
	public class Mixer : CoreUnitFilter
	{
		#region Mixer options

		public enum ChopMode : byte { Percentage, FixedTraining, FixedValidation }

		public enum MixMode : byte { Continuous, Shuffle }

		#endregion

		#region Properties

		/// <summary>
		/// This is the fraction of the combined rows that goes to validation in Percentage mode.
		/// The Fixed modes ignore it and use fixedShare instead.
		/// </summary>
		double divideRatio;
		public double ValidationShare
		{
			get { return divideRatio; }
			set { divideRatio = value; }
		}

		public MixMode Mode
		{
			get { return mode; }
			set { mode = value; }
		}
		MixMode mode;

		public ChopMode SplitMode
		{
			get { return changeMode; }
			set { changeMode = value; }
		}
		ChopMode changeMode;

		public int FixedShare
		{
			get { return fixedShare; }
			set { fixedShare = value; }
		}
		int fixedShare;

		public int Seed
		{
			get { return seed; }
			set { seed = value; }
		}
		/// <summary>
		/// Each instance starts with its own random seed unless one is set or loaded. Because the
		/// seed is saved in ToXml, a reloaded filter shuffles the same way again.
		/// </summary>
		private int seed = new Random().Next();

		#endregion
		
		/// <summary>
		/// This works on a clone, so the incoming info is left unchanged. rows[0] and rows[1] are
		/// summed into one total and then split the same way Apply splits the data.
		/// </summary>
		protected override FilterInfo BuildOutgoingInfo(FilterInfo incommingInfo)
		{
			FilterInfo fo = incommingInfo.GClone();
			int[] rows = fo.Rows;
			int total = rows[0] + rows[1];
			// This uses the same rounding as Percentage mode in Apply. In that mode a total of 10
			// at 0.3 is announced as 7 training and 3 validation rows.
			rows[1] = (int) (total*divideRatio);
			// A fixed count larger than the total is capped. For example, with a total of 10 and a
			// FixedTraining count of 12, validation gets 0 rows and training gets 10.
			if (changeMode == ChopMode.FixedTraining)
				rows[1] = total - (fixedShare >= total ? total : fixedShare);
			else if (changeMode == ChopMode.FixedValidation)
				rows[1] = fixedShare >= total ? total : fixedShare;
			rows[0] = total - rows[1];
			return fo;
		}

		public override void Apply(DataUnit data)
		{
			Signal train_src = data.TrainingSet;
			int trainingCount = (train_src == null) ? 0 : train_src.Rows;
			Signal validation_src = data.ValidationSet;
			int validationCount = (validation_src == null) ? 0 : validation_src.Rows;

			Matrix full;
			// There's no data
			if (trainingCount == 0 && validationCount == 0)
				return;
			else if (trainingCount == 0)
				full = validation_src.Data;
			else if (validationCount == 0)
				full = train_src.Data;
			else
				full = train_src.Data | validation_src.Data;

			// In shuffle mode shuffle the elements
			if (mode == MixMode.Shuffle) {
				// Passing the seed makes the shuffle repeatable, so the same data always splits
				// into the same sets.
				full.Shuffle(true,seed);
			}
			// count number of elements
			validationCount += trainingCount;

			// Count trainingElements properly with respect to the choosen method
			switch (changeMode) {
			case ChopMode.Percentage:
				// The cast truncates, so rounding favours training. For example, 7 rows at 0.25
				// gives 1 validation row and 6 training rows.
				trainingCount = validationCount - (int) (validationCount * divideRatio);
				break;
			case ChopMode.FixedTraining:
				trainingCount = fixedShare >= validationCount ? validationCount : fixedShare;
				break;
			case ChopMode.FixedValidation:
				trainingCount = fixedShare >= validationCount ? 0 : validationCount - fixedShare;
				break;
			}

			// If all is allocated to training
			if (trainingCount == validationCount) {
				data.TrainingSet = new Signal(full);
				data.ValidationSet = null;
				return;
			}
			// If all is allocated to validation
			if(trainingCount == 0)
			{
				data.ValidationSet = new Signal(full);
				// In this case training keeps an empty matrix with the same column count, not
				// null.
				data.TrainingSet = new Signal (new Matrix(0,full.Columns));
				return;
			}
			// Do the actual data allocation
			data.TrainingSet = new Signal(full[0, trainingCount, 0, -1]);
			data.ValidationSet = new Signal(full[trainingCount, -1, 0, -1]);

			// Avoid empty sets.
			if (data.TrainingSet.Rows == 0) data.TrainingSet = null;
			if (data.ValidationSet.Rows == 0) data.ValidationSet = null;
		}

		#region FilterProducer interaface
		public override string Name
		{
			get { return "Mixer"; }
		}
		public override Version RequiredVersion
		{
			get { return new Version(3,0); }
		}
		#endregion

		#region Serialization
		public override XmlDocument ToXml()
		{
			// The element names written here must match the names FromXml looks up.
			XMLProducer xm = new XMLProducer(guid,typeof(Mixer),true);
			xm.EncloseBaseXML(base.ToXml());
			xm.WriteElementString("Mode",mode.ToString());
			xm.WriteElementString("Seed",seed.ToString());
			xm.WriteElementString("SplitMode",SplitMode.ToString());
			xm.WriteElementString("FixedShare",FixedShare.ToString());
			xm.WriteElementString("ValidationShare",divideRatio);
			return xm.Close();
		}

		public override void FromXml(XmlDocument xml)
		{
			// Get BaseXML and process
			try { base.FromXml(XMLProducer.ExtractBaseXML(xml)); }
			catch { OnErrorDetected("XML Error.",
					  "Can't load base class XML. Sorry.",
					  ErrorAlert.Mayor, ErrorReportStyle.Modal); }

			// Mode is reset first, so a missing or unparsable Mode element leaves Continuous in
			// place.
			mode = MixMode.Continuous; // safe mode.
			try
			{
				XmlNode root = XMLProducer.RootNode(xml);

				// Get data specific part.
				try { mode = (MixMode)Enum.Parse(typeof(MixMode), root.SelectSingleNode("Mode").InnerText, true); }
				catch { OnErrorDetected("XML Error","Runs Continuous for safety", ErrorAlert.Mayor, ErrorReportStyle.Default); }

				try
				{
					seed = Int32.Parse(root.SelectSingleNode("Seed").InnerText);
				}
				catch { OnErrorDetected("XML Error",
						"Seed is " + Seed,
						ErrorAlert.Mayor, ErrorReportStyle.Default); }

				try
				{
					XmlNode n;
					// SplitMode and FixedShare are optional. When their elements are absent, the
					// current values stay unchanged.
					if((n = root["SplitMode"])!=null)
						SplitMode = XMLProducer.ParseEnum<ChopMode>(n.InnerText);
				}
				catch { OnErrorDetected("XML Error",
						"SplitMode is " + SplitMode.ToString(),
						ErrorAlert.Mayor, ErrorReportStyle.Default); }
				try
				{
					XmlNode n;
					if ((n = root["FixedShare"]) != null) 
						fixedShare = Int32.Parse(n.InnerText);
				}
				catch { OnErrorDetected("XML Error",
						"SplitMode is " + SplitMode.ToString(),
						ErrorAlert.Mayor, ErrorReportStyle.Default); }

				try
				{
					// The method returns here only when ValidationShare parses. Any earlier
					// failure to get the root node, or a failure here, falls through to the 0.3
					// default below.
					divideRatio = XmlConvert.ToDouble(root.SelectSingleNode("ValidationShare").InnerText);
					return;
				}
				catch { OnErrorDetected("XML Error",
				  "Getting share from config", ErrorAlert.Mayor,
				  ErrorReportStyle.Default); }
			}
			catch
			{
				OnErrorDetected("XML Error",
					"Getting share from config and runs Continuous for safety",
					ErrorAlert.Mayor, ErrorReportStyle.Default);
			}
			divideRatio = 0.3;
		}

		#endregion
	}
}
