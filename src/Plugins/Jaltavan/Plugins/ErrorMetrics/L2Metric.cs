/*
 * Computes an error signal from the difference s2 - s1 of two signals and returns one delta per
 * input, for use as a pluggable error metric. It reports its name and a required version of 1.1,
 * and serializes itself to XML from its guid and type.
 */
using Jaltavan.Core;
using Jaltavan.Learning;
using System;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.ErrorMetrics
{
	/// <summary>
	/// Euclidean distance metric
	/// </summary>
	public class L2Metric : Atom, ErrorMetric
	{
		public L2Metric() : base()
		{
		}

		public Signal GetError(Signal s1, Signal s2) 
		{
			Signal errorSignal = new Signal(s2.Data - s1.Data);
			Matrix tmp = errorSignal.Data;
			tmp.Pointprod(errorSignal.Data).DivideBy(2);

			return errorSignal;
		}

		/// <summary>
		/// Unlike the sign-based metrics, the deltas are the raw difference: for s1 = 3 and s2 = 5,
		/// index 0 gets -2 and index 1 gets 2.
		/// </summary>
		public Signal[] GetDeltaError(Signal s1, Signal s2) {
			Signal errorSignal = new Signal( s2.Data - s1.Data );
			Signal[] deltaSignal = new Signal[2];
			deltaSignal[0] = -errorSignal;
			deltaSignal[1] = errorSignal;

			return deltaSignal;
		}

        //IPlugin interface, returns required Jaltavan OS SDK version
        public Version RequiredVersion
        {
            get { return new Version(1,1); }
        }

        //NamedItem interface, returns the plugin name
        public String Name { 
            get { 
                return "Euclidian";
            } 
        }

        public override System.Xml.XmlDocument ToXml() {
            return new XMLProducer( guid, typeof(L2Metric), true ).Close();
        }
	}
}
