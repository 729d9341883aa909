/*
 * Serializes the plugin by wrapping the base class XML in its own envelope, and restores it by
 * extracting that inner part again; a null document is ignored.
 */
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Plugins.ControlSystems.Parser;

namespace Jaltavan.Plugins.ControlSystems
{
  public class StaticXProp : StaticXProp<TopCap,TopChop> {
    public override XmlDocument ToXml() {
      XMLProducer p = new XMLProducer(guid, typeof(StaticXProp), true);

      p.EncloseBaseXML(base.ToXml());

      return p.Close();    
    }

    public override void FromXml(XmlDocument xml) {
      if (xml == null) return;

      base.FromXml(XMLProducer.ExtractBaseXML(xml));
    }
  }
}
