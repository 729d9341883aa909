/*
 * Groups an ordered array of CoreUnitFilter objects so they act as one filter. Apply, AttachTo and
 * Detach forward the call to each member in array order. BuildOutgoingInfo chains the members'
 * Info so that each filter's Info becomes the next filter's input. ToXml stores each member under
 * Filters with its array position, and FromXml puts the members back at those positions.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Jaltavan.Core;

namespace Jaltavan.Data
{
    public class FilterFrame : CoreUnitFilter
    {
        /// <summary>
        /// Members in run order. The Stack setter rejects null or empty arrays, but the
        /// parameterless constructor and FromXml assign this field directly, so it can still be
        /// null.
        /// </summary>
        protected CoreUnitFilter[] stack;

        public FilterFrame()
        { 
        }

        /// <summary>
        /// Copies the collection into a new array, so later changes to the collection do not alter
        /// the frame.
        /// </summary>
        public FilterFrame(ICollection<CoreUnitFilter> stack)
        {
            CoreUnitFilter[] s = new CoreUnitFilter[stack.Count];
            stack.CopyTo(s, 0);
            Stack = s;
        }

        /// <summary>
        /// Keeps the caller's array itself, so changes made to that array afterward show up in the
        /// frame.
        /// </summary>
        public FilterFrame(CoreUnitFilter[] stack)
        {
            Stack = stack;
        }

        public int Size
        {
            get { return stack == null ? 0 : stack.Length; }
        }

        public CoreUnitFilter[] Stack
        {
            get { return stack; }
            set 
            {
                if (value == null || value.Length == 0)
                    throw new ArgumentException("Stack cannot be null or empty. " + (value == null ? "Stack was null" : "Stack was empty"));
                stack = value; 
            }
        }

        public override string Name
        {
            get { return "FilterFrame with " + Size + " filters"; }
        }

        /// <summary>
        /// Running this method causes the stack of filters to be run. This could cause some heavy calculations
        /// so make sure you only do this when needed.
        /// </summary>
        public override void Apply(DataUnit du)
        {
            foreach (CoreUnitFilter f in stack)
                f.Apply(du);
        }

        /// <summary>
        /// With three filters A, B and C, A.Info gets incommingInfo, B.Info gets A.Info, C.Info
        /// gets B.Info, and C.Info is returned.
        /// </summary>
        protected override FilterInfo BuildOutgoingInfo(FilterInfo incommingInfo)
        {
            stack[0].Info = incommingInfo;
            for (int i = 1; i < stack.Length; i++)
                stack[i].Info = stack[i - 1].Info;
            return stack[stack.Length - 1].Info;
        }

        public override void AttachTo(DataUnit unit)
        {
            foreach (CoreUnitFilter f in stack)
                f.AttachTo(unit);
        }

        public override void Detach()
        {
            foreach (CoreUnitFilter f in stack)
                f.Detach();
        }

        #region IXMLHandling Members

        public override XmlDocument ToXml()
        {
            XMLProducer xmlp = new XMLProducer(guid, typeof(FilterFrame), false);
            xmlp.EncloseBaseXML(base.ToXml());

            xmlp.WriteStartElement("Filters");
            if (stack != null)
                for (int i = 0; i < stack.Length; i++)
                    xmlp.EnclosePlugin(stack[i], "Filter", "pos", "" + i);
            xmlp.WriteEndElement();

            return xmlp.Close();
        }

        public override void FromXml(XmlDocument xml)
        {
            base.FromXml(XMLProducer.ExtractBaseXML(xml));

            // Now load your own XML
            XmlNode x = XMLProducer.RootNode(xml);
            XmlNodeList xx = x.SelectNodes("./Filters/Filter");

            // Each Filter node's pos must lie in 0..count-1, as ToXml writes it.
            stack = new CoreUnitFilter[xx.Count];
            foreach (XmlNode xxx in xx)
                stack[int.Parse(xxx.Attributes.GetNamedItem("pos").Value)] =
                    XMLProducer.GetLoadedPlugin<CoreUnitFilter>(xxx, Context, OnErrorDetected);
        }

        #endregion
    }
}
