using Jaltavan.Core;
using Jaltavan.Learning;
using System;

namespace Jaltavan.Plugins.ErrorM
{
	/// <summary>
	/// Linear (or absolute) ErrorMetric
	/// </summary>
	public class LinearMetric : Atom, ErrorMetric
	{
		public LinearMetric() : base()
		{
		}
		public Signal GetError(Signal s1, Signal s2) {
			// The absolute difference: for s1 = 3 and s2 = 5 the element is 2, and with the
			// operands swapped it is 2 too.
			Signal errorSignal = new Signal( s2.Data - s1.Data );
			errorSignal.Data.Abs();
			return errorSignal;
		}
	
		public Signal[] GetDeltaError(Signal s1, Signal s2) {
			Signal errorSignal = new Signal( s2.Data - s1.Data );
			errorSignal.Data.Sign();
			
			Signal[] deltaSignal = new Signal[2];
			// Index 0 gets the negated sign of s2 - s1 and index 1 the sign. For s1 = 3 and
			// s2 = 5 that is -1 and 1. Equal inputs give the sign of zero.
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
                return "Linear";
            } 
        }

        public override System.Xml.XmlDocument ToXml() {
            return new XMLProducer( guid, typeof(LinearMetric), true ).Close();
        }
    }
}
