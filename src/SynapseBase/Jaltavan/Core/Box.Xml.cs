using System;
using System.Xml;

namespace Jaltavan.Core
{
    /// <summary>
    /// Saving and loading of a box: its component with the forward rule, propagator and back rule.
    /// </summary>
    public partial class Box
    {
        public virtual XmlDocument ToXml()
        {
            XMLProducer p = new XMLProducer(comp != null ? this.GUID : null, typeof(Box), false);
            p.EnclosePlugin(compRule, "ForwardUpdate");
            p.EnclosePlugin(prop, "Propagator");
            p.EnclosePlugin(propRule, "BackUpdate");
            p.EnclosePlugin(comp, "Component");
            return p.Close();
        }

        /// <summary>
        /// Loads the component first, so the rules and the propagator are attached to it. A part
        /// that can not be loaded keeps the one the box had.
        /// </summary>
        public virtual void FromXml(XmlDocument xml)
        {
            XmlNode root = XMLProducer.RootNode(xml);
            Atom c = XMLProducer.GetLoadedPlugin<Atom>(root.SelectSingleNode("Component"));
            if (c == null)
                throw new InvalidOperationException("A box can not live empty.");
            comp = c;
            Learning.UpdateRule fu = XMLProducer.GetLoadedPlugin<Learning.UpdateRule>(root.SelectSingleNode("ForwardUpdate"));
            if (fu != null)
                ForwardUpdate = fu;
            Learning.Propagator pr = XMLProducer.GetLoadedPlugin<Learning.Propagator>(root.SelectSingleNode("Propagator"));
            if (pr != null)
                Propagator = pr;
            Learning.UpdateRule bu = XMLProducer.GetLoadedPlugin<Learning.UpdateRule>(root.SelectSingleNode("BackUpdate"));
            if (bu != null)
                BackUpdate = bu;
        }
    }
}
