/*
 * Appends a stored block of rows to each of the three sets of a data unit. One matrix is kept per
 * set type, indexed by casting SetType to int. Apply joins that matrix to the set's existing data,
 * or builds the set from it when the set is absent. ToXml writes each matrix that has data under
 * an element named after its set. FromXml restores the base class state first, then reads those
 * elements back.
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
    public class AddRowFilter : CoreUnitFilter, VisualizerFilter
    {
        /// <summary>
        /// There is one slot for each SetType value from 0 to 2. Apply and ToXml skip any slot
        /// whose data member is null.
        /// </summary>
        Matrix[] myNew = new Matrix[3];
        object myCreator;

        public AddRowFilter() { }

        public AddRowFilter(object creator)
        {
            myCreator = creator;
        }

        public Matrix this[SetType set]
        {
            get { return myNew[(int)set]; }
            set { myNew[(int)set] = value; }
        }

        #region FilterPlugin

        public override void Apply(DataUnit du)
        {
            for (int i = 0; i < 3; ++i)
            {
                if (myNew[i].data != null)
                {
                    // The column count is checked against du.Channels before the set is tested for
                    // null. A mismatched matrix is therefore reported even when the set is missing
                    // and would otherwise be created from it.
                    if (du.Channels != myNew[i].Columns)
                        SetError("Invalid feature count.");
                    else if (du[(SetType)i] == null)
                        du[(SetType)i] = new Signal(myNew[i].MClone());
                    else if (du[(SetType)i].Columns == myNew[i].Columns)
                    {
                        // Matrix.Concat receives the existing data first and the stored matrix
                        // second. The result replaces the set's data.
                        du[(SetType)i].Data = Matrix.Concat(false, du[(SetType)i].Data, myNew[i]);
                    }
                    else
                        SetError("Invalid feature count.");
                }
            }
        }

        public object Creator
        {
            get { return myCreator; }
        }

        public override XmlDocument ToXml()
        {
            XMLProducer producer = new XMLProducer(guid, typeof(AddRowFilter), true);
            producer.EncloseBaseXML(base.ToXml());
            for (int i = 0; i < 3; ++i)
            {
                if (myNew[i].data != null)
                {
                    producer.WriteElementMatrix("New_" + ((SetType)i).ToString(), myNew[i]);
                }
            }
            return producer.Close();
        }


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
            // Every slot is reset before parsing. A set that is missing from the XML, or fails to
            // parse, does not keep a matrix from an earlier load.
            myNew = new Matrix[3];

            try
            {
                XmlNode file = XMLProducer.RootNode(xml);
                XmlNode setpoint;
                for (int i = 0; i < 3; ++i)
                {
                    // The element name is "New_" followed by the set's name, which matches what
                    // ToXml writes.
                    setpoint = file.SelectSingleNode("New_" + ((SetType)i).ToString());
                    if (setpoint != null)
                        try
                        {
                            myNew[i] = XMLProducer.ParseMatrix(setpoint);
                        }
                        catch { }
                }
            }
            catch { }
        }
        #endregion
    }
}
