/*
 * Reorders the columns of a data unit's output signals by a list of moves, each pairing a column
 * with a target position. The moves are kept as column objects in swap while the incoming layout
 * is known, and as index pairs in swapPos after LockDown or loading from XML. BuildOutgoingInfo
 * rebuilds swap from swapPos the first time it runs. Apply replays the moves on each non-null
 * signal's data and on a clone of the incoming info, so the data and the layout stay in step.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Jaltavan.Data;
using Jaltavan.Core;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Data
{
    public class Reorder : CoreUnitFilter
    {
        /// <summary>
        /// Each entry is a column and the position it moves to. It is null until rebuilt from
        /// swapPos.
        /// </summary>
        List<KeyValuePair<ColumnInfo, int>> swap;
        /// <summary>
        /// The same moves as (source index, target index) pairs, filled by LockDown and FromXml.
        /// </summary>
        List<KeyValuePair<int, int>> swapPos = new List<KeyValuePair<int, int>>();

        public Reorder()
        {
            name = "Reorder";
        }

        public override void Apply(DataUnit du)
        {
            if (haserror)
                return;

            FilterInfo inc = IncommingInfo.GClone();

            Jaltavan.Core.Signal[] outBuffer = du.OutputBuffer;

            int nativeId, j;
            foreach (KeyValuePair<ColumnInfo, int> s in swap)
            {
                // The index is looked up in the layout left by earlier moves, since each move
                // shifts column positions.
                nativeId = inc.IndexOf(s.Key);
                for (j = 0; j < outBuffer.Length; j++)
                    if (outBuffer[j] != null)
                        Matrix.MoveCol(outBuffer[j].Data, nativeId, s.Value);
                // The clone moves too, so the next lookup matches the data.
                inc.Move(nativeId, s.Value);
            }

            OutgoingInfo = inc;

        }

        protected override FilterInfo BuildOutgoingInfo(FilterInfo incommingInfo)
        {
            FilterInfo result = incommingInfo.GClone();
            if (swap == null)
            {
                swap = new List<KeyValuePair<ColumnInfo, int>>();
                foreach (KeyValuePair<int, int> sp in swapPos)
                    if (sp.Key >= 0)
                        swap.Add(new KeyValuePair<ColumnInfo, int>(result[sp.Key], sp.Value));
            }

            int nativeId;
            foreach (KeyValuePair<ColumnInfo, int> s in swap)
            {
                nativeId = result.IndexOf(s.Key);
                // A column no longer present gives -1; the error is set and the move is
                // skipped.
                if (nativeId < 0)
                    SetError("Error");
                else
                    result.Move(nativeId, s.Value);
            }
            return result;
        }

        public override void LockDown()
        {
            base.LockDown();
            if (swap != null)
            {
                // Turns the column moves into indexes against the current layout and clears swap,
                // so the next build resolves them against the columns that then arrive.
                swapPos.Clear();
                FilterInfo i = IncommingInfo;
                foreach (KeyValuePair<ColumnInfo, int> s in swap)
                    swapPos.Add(new KeyValuePair<int, int>(i.IndexOf(s.Key), s.Value));
                swap = null;
            }
        }

        public List<KeyValuePair<ColumnInfo, int>> Moves { get { return swap; } }

        public override XmlDocument ToXml()
        {
            XMLProducer doc = new XMLProducer(guid, typeof(Reorder));
            doc.EncloseBaseXML(base.ToXml());

            List<KeyValuePair<int, int>> s = new List<KeyValuePair<int, int>>();
            FilterInfo i = IncommingInfo;
            // With no incoming columns the column keys cannot be resolved, so the stored index
            // pairs are written instead.
            if (swap != null && IncommingInfo.Count > 0)
            {
                foreach (KeyValuePair<ColumnInfo, int> m in swap)
                    s.Add(new KeyValuePair<int, int>(i.IndexOf(m.Key), m.Value));
            }
            else
                s = swapPos;

            foreach (KeyValuePair<int, int> m in s)
                doc.WriteElementStringWithAtrib("Move", m.Key.ToString(), "to", m.Value.ToString());

            return doc.Close();
        }

        public override void FromXml(XmlDocument xml)
        {
            base.FromXml(XMLProducer.ExtractBaseXML(xml));
            XmlNode root = XMLProducer.RootNode(xml);
            swapPos.Clear();
            foreach (XmlNode n in root.SelectNodes("Move"))
                swapPos.Add(new KeyValuePair<int, int>(int.Parse(n.InnerText), int.Parse(n.Attributes["to"].Value)));
            // Clearing swap makes BuildOutgoingInfo rebuild the moves from the loaded indexes.
            swap = null;
        }
    }
}
