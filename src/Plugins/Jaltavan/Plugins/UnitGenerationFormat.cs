/*
 * Generates a synthetic data unit of random or zero-filled values and splits it into training and
 * validation signals. Settings come from FromXml, which raises NewDataPending once loading ends,
 * and FillData later builds the matrices from those settings and clears the pending flag. In plain
 * mode every column is filled the same way. In custom mode GetMatrix builds one column per
 * FeatureCapsule, each with its own random mode and range. With UseSeed on, the same settings
 * always give the same values, because every matrix is seeded from Seed plus a fixed offset.
 */
namespace Jaltavan.Plugins
{
	using System;
	using System.Xml;
	using System.Collections.Generic;
	using Jaltavan.Maths;
	using Jaltavan.Core;
	using Jaltavan.Data;

	public class UnitGenerationFormat : Atom, InputFormat
	{
		#region Fields -------------------------------------------------------

		/// <summary>
		/// datapending is set by OnDataPending and cleared by FillData, so it is true only between
		/// a load and the next fill.
		/// </summary>
		private bool active = true, datapending = false;
		protected int rows = 100, cols = 3;
		/// <summary>
		/// The product with rows is truncated: rows = 10 with 0.15 gives 1.5, so 1 validation row
		/// and 9 training rows.
		/// </summary>
		protected double valperc = 0.15; //percentage of data to be used as Val
		/// <summary>
		/// custom switches generation to featureCapsules, and zeroAll skips every Randomize call so
		/// the matrices keep their initial contents.
		/// </summary>
		protected bool custom = false, useSeed = true, zeroAll = false;
		protected Random rg = new Random();
		protected int seed;
		/// <summary>
		/// Filled only by FromXml when custom is true, indexed by column position.
		/// </summary>
		protected FeatureCapsule[] featureCapsules;

		#endregion


		#region constructor -------------------------------------------------------

		public UnitGenerationFormat()
			: base()
		{
			base.IDTag = "Noise";
			// The starting seed is drawn from rg, so each new instance has its own seed until
			// FromXml or the Seed setter replaces it.
			seed = rg.Next(3141561);
		}

		#endregion


		#region properties -------------------------------------------------------

		public bool Autoload
		{ get { return true; } set { ;} }

		public bool DataPending
		{ get { return this.datapending; } }

		public void FillData(DataUnit d)
		{
			Signal[] fill = new Signal[3];

			// With the defaults, 100 rows and 0.15 give 15 validation rows and 85 training rows.
			int valrows = (int)(valperc * (double)this.rows);
			int trainrows = this.rows - valrows;

			if (!this.custom)
			{
				Matrix train = new Matrix(trainrows, this.cols);
				if (!zeroAll)
				{
					if (!useSeed)
					{
						train.Randomize();
					}
					else
					{
						train.Randomize(seed);
					}
				}

				Matrix val = new Matrix(valrows, this.cols);
				if (!zeroAll)
				{
					if (useSeed)
					{
						// A stream of its own, so the rows are not the first training rows again.
						val.Randomize(seed + 1);
					}
					else
					{
						val.Randomize();
					}
				}

				List<string> names = new List<string>();
				for (int i = 0; i < this.cols; )
				{
					// i is incremented inside the call, so cols = 3 gives SFeature0, SFeature1 and
					// SFeature2.
					names.Add("SFeature" + i++);
				}

				fill[0] = new NamedSignal(train, names.ToArray());
				fill[1] = new NamedSignal(val, names.ToArray());
			}
			else
			{
				// In this branch the column count comes from featureCapsules, and cols is not
				// used.
				Matrix m;
				if (zeroAll)
				{
					m = new Matrix(this.rows, this.cols);
				}
				else
				{
					m = GetMatrix(this.rows);
				}

				// One matrix is cut into two, so the validation block takes the rows straight
				// after the training block: rows 0 to 84 and 85 to 99 for 100 rows.
				Matrix train = m[0, trainrows, 0, m.Columns];
				Matrix val = m[trainrows, valrows, 0, m.Columns];

				List<string> colnames = new List<string>();
				// Names follow capsule order, which is the column order GetMatrix produces.
				foreach (FeatureCapsule fc in this.featureCapsules)
				{
					colnames.Add(fc.Name);
				}

				fill[0] = new NamedSignal(train, colnames.ToArray());
				fill[1] = new NamedSignal(val, colnames.ToArray());
			}

			// The third slot of fill is not assigned here.
			d.InputBuffer = fill;
			this.datapending = false;
		} // end fill


		/// <summary>
		/// Builds an mrows-high matrix with one column per capsule, generated in the capsule's mode
		/// and brought to its Min and Max.
		/// </summary>
		private Matrix GetMatrix(int mrows)
		{
			List<Matrix> mts = new List<Matrix>();
			// times starts at 1, so the capsules use seed+1, seed+2 and so on, each drawing a
			// separate stream.
			int times = 1;

			foreach (FeatureCapsule fc in this.featureCapsules)
			{
				Matrix m = new Matrix(mrows, 1);
				// A zero-mode column is added as newly created, with no Randomize and no scaling.
				if (fc.RandomMode != RandomMode.zero)
				{
					if (fc.RandomMode == RandomMode.flat_distribution)
					{
						if (useSeed)
						{
							m.Randomize(seed + times);
						}
						else
						{
							m.Randomize();
						}
						// The ScaleInfo relates the column's own minimum and maximum to the
						// capsule's Min and Max, and its inverse is applied in place to m.
						ScaleInfo si = new ScaleInfo(m.Min(), m.Max(), fc.Min, fc.Max);
						MatrixOperator.InvertOperation(m, new ScaleInfo[] { si.Inverse });
					}

					if (fc.RandomMode == RandomMode.gauss)
					{
						// Gauss mode replaces m with five random columns, which Sum(false) reduces
						// before the same scaling.
						m = new Matrix(mrows, 5);
						if (useSeed)
						{
							m.Randomize(seed + times);
						}
						else
						{
							m.Randomize();
						}
						m = m.Sum(false);
						ScaleInfo si = new ScaleInfo(m.Min(), m.Max(), fc.Min, fc.Max);
						MatrixOperator.InvertOperation(m, new ScaleInfo[] { si.Inverse });
					}
				}

				mts.Add(m);

				times++;
			} // end foreach

			// FillData slices this result with m.Columns and names it from the capsules, so the
			// column order must match.
			return Matrix.Concat(true, mts.ToArray());
		} // end GetMatrix

		#endregion

		#region Data Pending event -------------------------------------------------------

		public event SingleEventHandler<InputFormat> NewDataPending;

		/// <summary>
		/// Tells the Batcher that new data is available.
		/// </summary>
		protected void OnDataPending()
		{
			// The flag is set before listeners run, so a handler sees DataPending as true. Any
			// exception a handler throws is swallowed.
			this.datapending = true;
			try
			{
				if (NewDataPending != null)
				{
					NewDataPending(this);

				}
			}
			catch { }
		} // end OnDataPending

		#endregion


		#region public methods -------------------------------------------------------

		public bool Active
		{
			set
			{
				this.active = value;
			}
			get
			{
				return this.active;
			}
		} // end Active

		public IEnumerable<DataUnit> Dependencies
		{
			get
			{
				return null;
			}
		} // end Dependencies

		public string Description
		{
			get
			{
				return "Generates a new DataUnit according to user specification.";
			}
		} // end Description

		public string Name
		{
			get
			{
				return "Unit Generation";
			}
		} // end Name

		public bool UseSeed
		{
			get
			{
				return useSeed;
			}
			set { this.useSeed = value; }
		} // end UseSeed

		public int Seed
		{
			get
			{
				return seed;
			}
			set { this.seed = value; }
		} // end Seed

		public override void FromXml(XmlDocument doc)
		{
			try
			{
				XmlNode el = XMLProducer.RootNode(doc);

				// get the XML-data of this class, fill values
				rows = XmlConvert.ToInt32(el.SelectSingleNode("Rows").InnerText);
				cols = XmlConvert.ToInt32(el.SelectSingleNode("Columns").InnerText);
				valperc = XmlConvert.ToDouble(el.SelectSingleNode("Validation").InnerText);
				custom = XmlConvert.ToBoolean(el.SelectSingleNode("Custom").InnerText);
				zeroAll = XmlConvert.ToBoolean(el.SelectSingleNode("ZeroAll").InnerText);
				
				
				// A document without UseSeed or Seed still loads. It falls back to unseeded
				// generation with a fresh seed and reports this silently.
				try
				{
					useSeed = XmlConvert.ToBoolean(el.SelectSingleNode("UseSeed").InnerText);
					seed = XmlConvert.ToInt32(el.SelectSingleNode("Seed").InnerText);
				}
				catch
				{
					OnErrorDetected("Antiquated XML", "Setting default values", ErrorAlert.Silent, ErrorReportStyle.Hidden);
					this.useSeed = false;
					this.seed = rg.Next(3141561);
				}

				if (custom)
				{
					XmlNode fs = el.SelectSingleNode("Features");
					// num sets the array size, and each Feature is placed by its index attribute,
					// so child order does not matter. An index outside 0..num-1 throws into the
					// outer catch.
					int num = XmlConvert.ToInt32(fs.Attributes.GetNamedItem("num").Value);
					featureCapsules = new FeatureCapsule[num];

					foreach (XmlNode f in fs.ChildNodes)
					{
						int index = XmlConvert.ToInt32(f.Attributes["index"].Value);
						string name = f.Attributes["name"].Value;
						double min = XmlConvert.ToDouble(f.Attributes["min"].Value);
						double max = XmlConvert.ToDouble(f.Attributes["max"].Value);
						RandomMode mode = (RandomMode)Enum.Parse(typeof(RandomMode), f.Attributes["mode"].Value, true);
						featureCapsules[index] = new FeatureCapsule();
						featureCapsules[index].Name = name;
						featureCapsules[index].Min = min;
						featureCapsules[index].Max = max;
						featureCapsules[index].RandomMode = mode;
					}
				}
			}
			catch (Exception ex)
			{
				OnErrorDetected("XML Error", "Could not load UnitGenartionXml: " + ex.Message, ErrorAlert.Critical, ErrorReportStyle.Hidden);
				Console.WriteLine("XML Parse Error for " + base.GetType().FullName + " "+ ex.ToString());
			}

			// This runs even after a load error, so listeners are notified in every case.
			this.OnDataPending();
		} // end FromXml

		public override XmlDocument ToXml()
		{
			// These element and attribute names are the ones FromXml reads, so its output loads
			// back.
			XMLProducer writer = new XMLProducer(guid, typeof(UnitGenerationFormat), true);

			writer.WriteElementString("Rows", rows);
			writer.WriteElementString("Columns", cols);
			writer.WriteElementString("Validation", valperc);
			writer.WriteElementString("Custom", XmlConvert.ToString(this.custom));
			writer.WriteElementString("ZeroAll", XmlConvert.ToString(this.zeroAll));
			writer.WriteElementString("UseSeed", XmlConvert.ToString(this.useSeed));
			writer.WriteElementString("Seed", XmlConvert.ToString(this.seed));

			if (this.custom)
			{
				writer.WriteStartElement("Features");
				writer.WriteAttributeString("num", XmlConvert.ToString(this.featureCapsules.Length));
				for (int i = 0; i < featureCapsules.Length; i++)
				{
					FeatureCapsule fc = featureCapsules[i];
					writer.WriteStartElement("Feature");
					// The index written is the array position, which FromXml uses to restore each
					// capsule's slot.
					writer.WriteAttributeString("index", XmlConvert.ToString(i));
					writer.WriteAttributeString("name", fc.Name);
					writer.WriteAttributeString("min", XmlConvert.ToString(fc.Min));
					writer.WriteAttributeString("max", XmlConvert.ToString(fc.Max));
					writer.WriteAttributeString("mode", fc.RandomMode.ToString());
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			return writer.Close();
		} // end ToXml


		#endregion

		#region IPlugin Members

		public Version RequiredVersion
		{
			get { return new Version(3, 1); }
		}

		#endregion
	}

	/// <summary>
	/// Holds one custom column's name, value range and random mode. It is read by GetMatrix and
	/// FillData and serialized by ToXml.
	/// </summary>
	public class FeatureCapsule
	{
		private string name;
		private double max, min;
		private RandomMode randomMode;
		private bool zeroAll;

		#region fat

		public bool ZeroAll
		{
			get { return this.zeroAll; }
			set { this.zeroAll = value; }
		} // end ZeroAll

		public RandomMode RandomMode
		{
			get { return this.randomMode; }
			set { this.randomMode = value; }
		} // end RandomMode

		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		} // end Name

		public double Max
		{
			get { return this.max; }
			set { this.max = value; }
		} // end Max

		public double Min
		{
			get { return this.min; }
			set { this.min = value; }
		} // end Min

		#endregion
	}

	public enum RandomMode
	{
		gauss, flat_distribution, zero
	}
}
