using Jaltavan.Core;
using Jaltavan.Learning;
using System;

namespace Jaltavan.Plugins.ErrorMetrics
{
	/// <summary>
	/// Manhattan distance metric. Not very useful as an error metric, but can possibly be used as a subnet
	/// </summary>
	public class L1Metric : Atom, ErrorMetric
	{
		public L1Metric() : base() 
		{
		}

		public Signal GetError(Signal s1, Signal s2) 
		{
			Signal errorSignal = new Signal(s2.Data - s1.Data);
			// The Abs call makes each element a non-negative distance. For s1 = 5 and s2 = 3 the
			// element is 2.
			errorSignal.Data.Abs();
			return errorSignal;
		}

		public Signal[] GetDeltaError(Signal s1, Signal s2) {
			Signal errorSignal = new Signal( s2.Data - s1.Data );
			errorSignal.Data.Sign();
			
			Signal[] deltaSignal = new Signal[2];
			// This keeps the same sign order as L2Metric and LinearMetric: index 0 is the
			// negated sign(s2 - s1), and index 1 is sign(s2 - s1).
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
                return "Manhattan";
            } 
        }

        public override System.Xml.XmlDocument ToXml() {
            return new XMLProducer( guid, typeof(L1Metric), true ).Close();
        }
    }
}
