/*
 * Pairs a pass-through propagator with Limiter, states its required version and serialises only
 * its guid and type.
 */
using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.Maths;

namespace Jaltavan.Plugins {
    public class LimiterPropagator : PassThroughPropagator<Limiter>, IPlugin, NamedItem {
        public System.Version RequiredVersion {
            get {
                return new System.Version(2, 0);
            }
        }
		
		/// <summary>
		/// No settings are written, only the guid and type.
		/// </summary>
		public override XmlDocument ToXml() {		
			XMLProducer xp = new XMLProducer(guid, typeof(LimiterPropagator), true);

            return xp.Close();
		}
    }
}
