/*
 * Builds one input for a target unit by concatenating the signals of all member units, set by set,
 * and records the row count of each part. FillData first recalculates members when the format is
 * pending, then checks that every member is valid and has the same channel count. It then joins,
 * for each set, the matrices of those members that have data. Validate applies the same checks
 * without building anything.
 */
using System;
using System.Collections.Generic;

using Jaltavan.Core;
using Jaltavan.Maths;

namespace Jaltavan.Data
{
    public class UnitAgregateFormat : MultiUnitInputFormat, Validatable
    {
        /// <summary>
        /// One row-count array for each set index 0 to 2, refilled by each FillData; an entry is
        /// null when no member supplied that set.
        /// </summary>
        private int[][] breakPoints = new int[3][];
        public int[][] BreakPoints
        {
            get
            {
                return breakPoints;
            }
        }

        public override void FillData(DataUnit d)
        {
            if (DataPending)
            {
                ReCalcUnits();
            }

            // make Lists
            List<Matrix>[] lists = new List<Matrix>[3];
            int i;
            // One list per set, indexed by the integer value of SetType.
            for (i = 0; i < 3; i++)
            {
                lists[i] = new List<Matrix>(Count);
            }
            // now fill the lists.
            int columns = -1;
            // Stays -1 until the first member fixes the channel count that every later member must
            // match.
            Signal sig;
            int j;
            foreach (var unit in this)
            {
                if (!unit.Validate())
                {
                    throw new InvalidOperationException("Unit not valid. unit: " + unit.Name);
                }
                if (columns == -1)
                {
                    columns = unit.Channels;
                }
                else if (columns != unit.Channels)
                {
                    throw new InvalidOperationException("Unit not valid (number of features). unit: " + unit.Name);
                }
                for (j = 0; j < 3; j++)
                {
                    if ((sig = unit[(SetType)j]) != null)
                    {
                        // A member whose signal is missing or has zero columns adds nothing to
                        // that set.
                        if (sig.Columns > 0)
                            lists[j].Add(sig.Data);
                    }
                }
            }
            // concat the lists
            Signal[] inputBuffer = new Signal[3];
            int k;
            for (j = 0; j < 3; j++)
            {
                if (lists[j].Count > 0)
                {
                    // Example: members giving 100 and 40 rows for a set yield breakpoints {100,
                    // 40}, in member order.
                    breakPoints[j] = new int[lists[j].Count];
                    for (k = 0; k < breakPoints[j].Length; k++)
                    {
                        breakPoints[j][k] = lists[j][k].Rows;
                    }
                    // Feature names are taken from the first member only.
                    inputBuffer[j] = new NamedSignal(Matrix.Concat(false, lists[j].ToArray()), this[0].Info.GetNames());
                }
                else
                {
                    breakPoints[j] = null;
                }
            }
            // Set the new data
            d.InputBuffer = inputBuffer;
            // Cleared only after the buffer is assigned; an exception above leaves the format
            // pending.
            DataPending = false;
        }
        #region Validatable Members

        public virtual bool Validate()
        {
            // An empty collection is invalid; otherwise every member must validate and match the
            // first member's channel count.
            if (Count == 0)
            {
                return false;
            }
            if (!this[0].Validate())
            {
                return false;
            }
            int columns = this[0].Channels;
            for (int i = 1; i < Count; i++)
            {
                if (!this[i].Validate() || this[i].Channels != columns)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
    }
}
