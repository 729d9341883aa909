/*
 * Trains a competitive map with the neural gas rule: each row of the map's input buffer, or a
 * random sample of rows, is ranked against the map's units, and every unit's column moves toward
 * that row with a rate that shrinks exponentially with rank. AttachTo must bind a CompetitiveType
 * before Update runs. Settings go to and from XML along with the base Atom data.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.Maths;

namespace Jaltavan.Plugins
{

	public class GasUpdateRule : Atom, UpdateRule, IPlugin
	{
		/// <summary>
		/// One generator shared by all instances, used only when subsampling.
		/// </summary>
		static System.Random rg = new System.Random();

		private double step = 0.1;
		private bool learnon = true;
		private int samples = 100;
		public int Samples {
			get { return samples; }
			set { samples = value;}}

		private bool subsample = false;
		public bool Subsample {
			get { return subsample; }
			set { subsample = value;}}

		private CompetitiveType map;

		public GasUpdateRule() : base() {}

		public void AttachTo(Atom atom)
		{
			// Any other atom leaves the rule unbound.
			if (atom is CompetitiveType)
				this.map = atom as CompetitiveType;
			else
				this.map = null;
		}

		public void Detach() {}

		public bool LearningOn {
			get { return learnon; }
			set { learnon = value; }}

		public object Update(bool update)
		{
			if (!learnon)
				return null;
			Matrix input = this.map.InputBuffer.Data;
			Matrix map = this.map.DataMatrix;
			if (subsample)
			{
				List<int> indexes = new List<int>();
				// Indexes are drawn with replacement, so a row can be picked more than once, and
				// exactly samples rows are used whatever the buffer size.
				for(int i=0;i<samples;i++){ indexes.Add(rg.Next(0, input.Rows)); }
				input = input[true, indexes.ToArray()];
			}
			for (int t = 0; t < input.Rows; t++)
			{
				// order[i] is the unit at rank i, in the order SortUnits returns.
				int[] order = this.map.SortUnits(input[true,t]);
				for (int i = 0; i < order.Length; i++)
				{
					int k = order[i];
					// Rank 0 gets the full step, rank 1 about 0.37 of it, rank 2 about 0.135; with
					// step 0.1, the rank 1 unit moves 3.7% of the way to the row.
					double h = System.Math.Exp(-i);
					double eps = h * step;
					// The input row is transposed to match the map's column for unit k.
					Matrix diff = eps * (input[true, t].Transpose() - map[false, k]);
					// Written back at once, so later rows see the moved units.
					map[false,k] = map[false,k] + diff;
				}
			}
			return null;
		}

		public void Update(object[] updates) {/* Non distributed. NOP */}

		public double Step
		{
			get { return step; }
			set{ step = value; }
		}

		public string Name { get { return "Neural Gas"; } }

		public bool IsCompatible(Atom atom, ControlSystem cs)
		{
			if (atom is CompetitiveType)
				return true;
			return false;
		}

		public System.Version RequiredVersion { get { return new System.Version(2,2); }}

		public override XmlDocument ToXml()
		{
			XMLProducer xp = new XMLProducer(guid, typeof(GasUpdateRule), true);
			xp.WriteElementString("LearningOn", XmlConvert.ToString(learnon));
			xp.WriteElementString("Step", XmlConvert.ToString(step));
			xp.WriteElementString("Subsample", XmlConvert.ToString(subsample));
			xp.WriteElementString("Samples", XmlConvert.ToString(samples));
			xp.EncloseBaseXML(base.ToXml());
			return xp.Close();
		}

		public override void FromXml(XmlDocument xml)
		{
			XmlNode rt = XMLProducer.RootNode(xml);
			try { learnon = XmlConvert.ToBoolean(rt.SelectSingleNode("LearningOn").InnerText);}
			catch{System.Console.Error.WriteLine("Can't find Learning On in XML. using default: " + learnon);}
			try { step = XmlConvert.ToDouble(rt.SelectSingleNode("Step").InnerText);}
			catch{System.Console.Error.WriteLine("Can't find Step in XML. using default: " + step);}
            // If either value is missing, both reset together to false and 100, while the other
            // settings keep their current values.
            try
            {
                subsample = XmlConvert.ToBoolean(rt.SelectSingleNode("Subsample").InnerText);
                samples = XmlConvert.ToInt32(rt.SelectSingleNode("Samples").InnerText);
            }
            catch
            {
                subsample = false;
                samples = 100;
            }
			try{XmlDocument basexml = XMLProducer.ExtractBaseXML(xml);if (basexml != null) base.FromXml(basexml);}
			catch{System.Console.Error.WriteLine("Can't extract Base-XML. Sorry.");}
		}

	}

}
