/*
 * Overwrites chosen rows of each set with stored values. For each set type it keeps a sorted list
 * that maps a row number to a matrix. Apply writes each matrix into its row, reporting
 * out-of-range rows and failed writes without stopping. ToXml emits one "Mod" element per row,
 * with "row" and "set" attributes. FromXml rebuilds the lists from those elements, creating a
 * set's list when its first row is read.
 */
#region using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;
#endregion

namespace Jaltavan.Plugins.VisualizerFilters
{
    public class ModRowFilter : CoreUnitFilter, VisualizerFilter
    {
        /// <summary>
        /// A slot is null when its set has no changes. Keys are row numbers, so each row appears at
        /// most once per set, and rows are visited in ascending order.
        /// </summary>
        SortedList<int, Matrix>[] mods = new SortedList<int, Matrix>[3];
        object myCreator;

        public ModRowFilter() : this(null) { }

        public ModRowFilter(object creator)
        {
            myCreator = creator;
        }

        public object Creator
        {
            get { return myCreator; }
        }

        public SortedList<int, Matrix> this[SetType set]
        {
            get { return mods[(int)set]; }
            set { mods[(int)set] = value; }
        }

        #region FilterPlugin

        public override void Apply(DataUnit du)
        {
            for (int setIndex = 0; setIndex < mods.Length; ++setIndex)
            {
                SetType set = (SetType)setIndex;
                Signal sig = du[set];
                // Sets missing from the unit are skipped, as are sets with no list.
                if (sig != null && mods[setIndex] != null)
                {
                    Matrix mat = sig.Data;
                    // The row count is read once. With 5 rows, keys 0 to 4 are written, while key
                    // 7 raises the one-time "Row to modify not found" error.
                    int length = mat.Rows;
                    foreach (KeyValuePair<int, Matrix> mod in mods[setIndex])
                    {
                        if (mod.Key < length)
                        {
                            // A failed write is caught per row, so the remaining rows of the set
                            // are still applied.
                            try
                            {
                                mat[mod.Key, 1, 0, -1] = mod.Value;
                            }
                            catch (Exception)
                            {
                                SetError("Could not modify row " + mod.Key + " of set " + set);
                            }
                        }
                        else
                        {
                            OnErrorDetected("Filter Error", "Row to modify not found.",
                                ErrorAlert.Error, ErrorReportStyle.OneTime);
                        }
                    }
                }
            }
        }


        #endregion

        #region XML methods

        public override XmlDocument ToXml()
        {
            XMLProducer producer = new XMLProducer(guid, typeof(ModRowFilter), false);
            producer.EncloseBaseXML(base.ToXml());

            for (int i = 0; i < 3; ++i)
            {
                // An empty list writes nothing, so it comes back as null after a round trip.
                if (mods[i] != null && mods[i].Count > 0)
                {
                    foreach (KeyValuePair<int, Matrix> pair in mods[i])
                    {
                        producer.WriteElementMatrix(
                            "Mod", pair.Value,
                            "row", pair.Key.ToString(),
                            "set", ((SetType)i).ToString());
                    }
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

            // The lists are reset, so only sets that appear in the XML get a list.
            mods = new SortedList<int, Matrix>[3];
            try
            {
                XmlNodeList mod = XMLProducer.RootNode(xml).SelectNodes("Mod");
                int set;
                foreach (XmlNode m in mod)
                {
                    
                    try
                    {
                        // A missing "set" attribute, or one that is not a SetType name, throws
                        // into the catch below. Only that element is skipped.
                        set = (int)(SetType)Enum.Parse(typeof(SetType), m.Attributes.GetNamedItem("set").Value);
                        if (mods[set] == null)
                            mods[set] = new SortedList<int, Matrix>();
                       // The row is assigned through the indexer instead of Add, so a repeated row
                       // for the same set keeps the last value read.
                       mods[set][int.Parse(m.Attributes.GetNamedItem("row").Value)] = XMLProducer.ParseMatrix(m);
                    }
                    catch
                    {
                        OnErrorDetected("XML error.", "Can't parse data about row to modify",
                            ErrorAlert.Error, ErrorReportStyle.OneTime);
                    }
                }
            }
            catch
            {
                // This is reached when getting the root node or selecting the "Mod" elements
                // throws.
                OnErrorDetected("XML error.", "Can't find root node.",
                            ErrorAlert.Error, ErrorReportStyle.OneTime);
            }
        }
        #endregion
    }
}
