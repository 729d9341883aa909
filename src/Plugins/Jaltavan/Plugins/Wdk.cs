/*
 * Weight-decay update rule that attaches to a signal capacitor and shrinks its data matrix. Update
 * derives a decay matrix from the host's current weights and subtracts it at once, or returns it
 * so that the array overload can apply it later. The coefficients C and Fraction round-trip
 * through ToXml and FromXml.
 */
using System;
using System.Xml;

using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Learning;

/*********************
 * Weight Decay plugin
 * 
 * Cannot attach to SignalGenerators, only Capacitors.
 * Cannot attach to Propagators.
 * 
 *********************/

namespace Jaltavan.Plugins {	
	public class Wdk : Atom, UpdateRule, Compatiblesque, CompatibleTwo<Atom, ControlSystem>, Attachable<Atom>, IPlugin, NamedItem {
		protected SignalCapacitor host;
		
		// IPlugin NamedItem methods 
		public string Name { get { return "Weight decay"; }}
		
		// Learning.CompatibleTwo
		public bool IsCompatible(Atom cand1, ControlSystem cand2) {
			// The control system argument plays no part; only the atom's type decides.
			return cand1 is SignalCapacitor && !(cand1 is Propagator);	
		}

		// Core.Attachable methods 
		public void AttachTo(Atom host) { this.host = host as SignalCapacitor;  }
		public void Detach() { host = null; }
		
		// Core.IPlugin
		public Version RequiredVersion { get { return new Version(1, 3); } }
		
		private bool learningOn = true;

		public bool LearningOn {
			get { return learningOn; }
			set { learningOn = value; }
		}		

		/*********************** learning **********************************/		
		private double c = 2.0d;
		private double µ = 1E-4d;

		public object Update(bool update) {			
			// The host is null when detached, or when AttachTo's as-cast received an atom that is
			// not a SignalCapacitor.
			if(host == null) return null;
			Matrix w = host.DataMatrix;
			Matrix block, update_matrix;

			block = w.MClone().Pointprod(w);			
			// Read entrywise, the decay is µ·w³/(w²+c²); for w = 1, c = 2, µ = 1E-4 this gives
			// 1E-4·1/5 = 2E-5.
			update_matrix = block.DivideBy(block + c * c).Product(µ).Pointprod(w);
			
			if(update) host.DataMatrix -= update_matrix;
			return update_matrix;
		}	
		
		public void Update(object[] updates) {
			if(host == null) return;
			// Only the last element is applied; earlier entries are ignored.
			if (updates.Length > 0 && updates[updates.Length - 1] != null) 
				host.DataMatrix -= (Matrix)updates[updates.Length - 1];
		}
		
		public double C {
			get { return c; }
			set { c = value; }
		}

		public double Fraction {
			get { return µ; }
			set { µ = value; }
		}
		
		/// <see cref="Jaltavan.Core.Atom.ToXml"/>
		public override XmlDocument ToXml() {
			XMLProducer makexml = new XMLProducer(guid, typeof(Wdk), true);	
			makexml.EncloseBaseXML(base.ToXml());

			// The element names written here must match those read back in FromXml.
			makexml.WriteElementString("C", C);
			makexml.WriteElementString("Fract", Fraction);
			
			return makexml.Close();
		}
		
		/// <see cref="Jaltavan.Core.Atom.FromXml"/>
		public override void FromXml(XmlDocument xml) {
			// Parse failures are swallowed, so C or Fraction keep their earlier values.
			try {base.FromXml(XMLProducer.ExtractBaseXML(xml));} catch {}
			try {
				XmlNode root = XMLProducer.RootNode(xml);
				C = double.Parse(root["C"].InnerText);
				Fraction = double.Parse(root["Fract"].InnerText);
			} catch{}
		}
	}
}
