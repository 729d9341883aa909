/*
 * Base class for filters that act on rows chosen by index, holding one int array per set type.
 * Each subclass supplies Apply and sets deployType in its constructor, so ToXml records the
 * concrete type. Each non-null array is written as an "Indexs" element carrying a SetType
 * attribute. FromXml finds each array again by selecting on that attribute.
 */
#region using

using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;

#endregion

namespace Jaltavan.Plugins.VisualizerFilters
{
    public abstract class IndexedRowFilter : CoreUnitFilter, VisualizerFilter
    {
        protected int[][] Idxs = new int[3][];
        object myCreator;
        /// <summary>
        /// Each subclass constructor must assign this field. ToXml passes it to XMLProducer as the
        /// type to record.
        /// </summary>
        protected Type deployType;

        protected IndexedRowFilter(object creator)
        {
            myCreator = creator;
        }

        /// <summary>
        /// The indexer is virtual, so a subclass can change how the arrays are read or stored.
        /// </summary>
        public virtual int[] this[SetType set]
        {
            get { return Idxs[(int)set]; }
            set { Idxs[(int)set] = value; }
        }

        #region XML methods
        public object Creator
        {
            get
            {
                return myCreator;
            }
        }

        public override XmlDocument ToXml()
        {
            XMLProducer producer = new XMLProducer(guid, deployType, false);
            producer.EncloseBaseXML(base.ToXml());

            for (int i = 0; i < 3; ++i)
            {
                if (Idxs[i] != null)
                {
                    // The array is written as text through Integer.Encode, and the set name goes
                    // into the SetType attribute.
                    producer.WriteElementStringWithAtrib(
                        "Indexs",
                        Integer.Encode(Idxs[i], false),
                        "SetType",
                        ((SetType)i).ToString());
                }
            }
            return producer.Close();
        }
        #endregion

        public override void FromXml(XmlDocument xml)
        {
            try
            {
                base.FromXml(XMLProducer.ExtractBaseXML(xml));
            }
            catch
            {
                Console.WriteLine("Can't load base class XML. Sorry.");
            }
            // The arrays are reset before parsing. Sets absent from the XML end up null, and Apply
            // then skips them.
            Idxs = new int[3][];

            try
            {
                XmlNode file = XMLProducer.RootNode(xml);
                XmlNode setpoint;
                for (int i = 0; i < 3; ++i)
                {
                    // For a set named S, the query is Indexs[@SetType="S"].
                    setpoint = file.SelectSingleNode("Indexs[@SetType=\"" + ((SetType)i).ToString() + "\"]");
                    if (setpoint != null)
                        try
                        {
                            // The parsed array is written straight into its slot, and the return
                            // value of TryParse is ignored.
                            Integer.TryParse(setpoint.InnerText, out Idxs[i]);
                        }
                        catch { }
                }
            }
            catch { }
        }
    }
}
