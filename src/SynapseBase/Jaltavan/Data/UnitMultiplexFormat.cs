/*
 * Multi-unit format whose FillData only recalculates pending member units in dependency order and
 * clears the pending flag, without writing to the target unit.
 */
using Jaltavan.Core;

namespace Jaltavan.Data
{
    public class UnitMultiplexFormat : MultiUnitInputFormat
    {
        public int GetCurrent(SetType set)
        {
            return 0;
        }

        public void SetCurrent(SetType set, int index)
        {
        }

        public override void FillData(DataUnit d)
        {
            if (DataPending)
            {
                ReCalcUnits();
            }
            DataPending = false;
        }
    }
}
