/*
 * Runs competitive learning on an attached CompetitiveType map. Each Update call takes the map's
 * input rows, optionally resampled at random, finds the winning unit for each row with
 * GetBestUnit, and moves only that unit's weight vector toward the row by the Step fraction.
 * AttachTo must run before Update so the map is set. ToXml and FromXml round-trip the four
 * settings along with the base state.
 */
using System;
using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Learning;

namespace Jaltavan.Plugins {
	public class CompetitiveUpdate : Atom, UpdateRule, IPlugin {
		private double				step		= 0.1;
		private bool				learnon		= true;
		private int					samples = 100;
		private CompetitiveType		map;
		/// <summary>
		/// A single static generator is shared by all instances for subsampling.
		/// </summary>
		private static Random		rg = new Random();
		bool						subsample;

		public int Samples {
			get { return samples; }
			set { samples = value; }
		}

		public bool Subsample {
			get { return subsample; }
			set { subsample = value; }
		}

		public CompetitiveUpdate() {
		}

		public void AttachTo(Atom atom) {
			if(atom is CompetitiveType) map = atom as CompetitiveType;
			else map = null;
		}

		public void Detach() {
		}

		public bool LearningOn {
			get { return learnon; }
			set { learnon = value; }
		}

		public virtual object Update(bool update) {
			
			// With learning off the weights stay untouched; the method returns null either way.
			if(learnon == false) return null;

			Matrix inpbuf = map.InputBuffer.Data;
			Matrix weight = (map as SignalCapacitor).DataMatrix;

			if(subsample) {
				System.Collections.Generic.List<int> vals = new System.Collections.Generic.List<int>();
				// Draws with replacement, so rows can repeat and Samples rows are taken whatever
				// the input size, e.g. 100 picks from 10 rows.
				for(int i = 0; i < samples; i++) vals.Add(rg.Next(0, inpbuf.Rows));
				inpbuf = inpbuf[true, vals.ToArray()];
			}

			for(int s = 0; s < inpbuf.Rows; s++) { // for each sample

				int win = map.GetBestUnit(inpbuf[true, s]);
				double h = step;

				Matrix wdiff;
				
				// With Step 0.1, an input of 1.0 and a weight of 0.0, wdiff is 0.1.
				wdiff = h * (inpbuf[true,s].Transpose() - weight[false,win]);

				// Written back at once, so later samples in this pass see the moved weights.
				weight[false, win] = weight[false, win] + wdiff;
			}

			return null;
		}

		public void Update(object[] updates) {
		}

		public double Step {
			get { return step; }
			set { step = value; }
		}

		public string Name {
			get { return "Competitive"; }
		}

		public bool IsCompatible(Atom atom, ControlSystem cs) {
			if(atom is CompetitiveType) return true;
			return false;
		}

		public new System.Version RequiredVersion {
			get { return new System.Version(2,2); }
		}


		// serialization methods

		public override System.Xml.XmlDocument ToXml() {
			XMLProducer base_xml = new XMLProducer(guid, typeof(CompetitiveUpdate), true);

			base_xml.WriteElementString("LearningOn",	System.Xml.XmlConvert.ToString(learnon));
			base_xml.WriteElementString("Step",			System.Xml.XmlConvert.ToString(step));
			base_xml.WriteElementString("Subsample",	System.Xml.XmlConvert.ToString(subsample));
			base_xml.WriteElementString("Samples",		System.Xml.XmlConvert.ToString(samples));

			// The base state is nested so FromXml can recover it with ExtractBaseXML.
			base_xml.EncloseBaseXML(base.ToXml());

			return base_xml.Close();
		}

		public override void FromXml(System.Xml.XmlDocument xml) {
			System.Xml.XmlNode xml_node = XMLProducer.RootNode(xml);

			try { learnon = System.Xml.XmlConvert.ToBoolean(xml_node.SelectSingleNode("LearningOn").InnerText); }
			catch { Console.Error.WriteLine("Can't find Learning On in XML. using default: " + learnon); }

			try { step = System.Xml.XmlConvert.ToDouble(xml_node.SelectSingleNode("Step").InnerText); }
			catch { Console.Error.WriteLine("Can't find Step in XML. using default: " + step); }

			// Read together: if either element is missing, both reset to false and 100.
			try {
				subsample = System.Xml.XmlConvert.ToBoolean(xml_node.SelectSingleNode("Subsample").InnerText);
				samples = System.Xml.XmlConvert.ToInt32(xml_node.SelectSingleNode("Samples").InnerText);
			}
			catch {
				subsample = false;
				samples = 100;
			}
			try {
				System.Xml.XmlDocument base_xml = XMLProducer.ExtractBaseXML(xml);
				if(base_xml != null) base.FromXml(base_xml);
			}
			catch { Console.Error.WriteLine("Can't extract Base-XML. Sorry."); }
		}
	}
}
