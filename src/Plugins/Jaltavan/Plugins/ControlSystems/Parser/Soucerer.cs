/*
 * Stands in for a signal-emitting atom, handing out only the window of rows of each signal chosen
 * by SetActiveRange.
 */
using System;
using Jaltavan.Core;
using Jaltavan.Data;
using Signal=Jaltavan.Core.Signal;

namespace Jaltavan.Plugins.ControlSystems.Parser
{
	public class Soucerer : Atom, SourceEmulator
	{
		SignalEmitter src;
		Atom a;
		Signal[] output;
		public Atom Source
		{
			get { return a; }
			set { a = value; src = (SignalEmitter)(object)a; }
		}

		public void SetActiveRange(SetType set, int index, int count)
		{
			Signal[] allInput = src.GetSignal();
			output = new Signal[allInput.Length];
			for(int i = 0; i < allInput.Length; i++)
			{
				// Whole-range requests and single-row signals are cloned whole. Other signals are
				// sliced by row: with Rows 100, index 20 and count 30, it passes 20, 30 and the
				// full column span to the Data indexer.
				if(index == 0 && count == allInput[i].Rows 
					|| allInput[i].Rows == 1)
					output[i] = allInput[i].SClone();
				else
				{
					if( index+count > allInput[i].Rows)
						throw new ArgumentOutOfRangeException("index + count");
					output[i] = allInput[i].ShallowClone();
					output[i].Data = allInput[i].Data[index, count, 0, allInput[i].Columns];
				}
			}
		}

		public int StepToNextEpoch(SetType set)
		{
			return GetEpochLength(set);
		}

		public int GetEpochLength(SetType set)
		{
			Signal[] allInput = src.GetSignal();
			if(allInput == null || allInput.Length == 0)
				return 0;
			// Epoch length is the row count of the first signal, or 0 when there are none.
			return allInput[0].Rows;
		}

		public Signal[] GetSignal()
		{	 return output; }

		public int[] Outputs
		{
			get { return src.Outputs; }
			set { }
		}
	}
}
