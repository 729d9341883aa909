using System;
using Jaltavan.Data;

namespace Jaltavan.Ctrl
{
	/// <summary>
	/// Turns any source into a SourceEmulator
	/// </summary>
	/// <remarks>Signals from the source are copied.</remarks>
	public class Soucerer : Core.Atom, SourceEmulator, Core.Source, Core.SignalEmitter
	{
		Core.SignalEmitter src;
		Core.Atom a;
		Core.Signal[] output;

		/// <summary>
		/// The source from where signals are read, also the source for all interface methods
		/// </summary>
		public Jaltavan.Core.Atom Source
		{
			set
			{
				// a is assigned before the cast. A non-emitter atom leaves a set, src unchanged,
				// and throws InvalidCastException.
				src = (Core.SignalEmitter)(a = value);
			}
			get
			{
				return a;
			}
		}

		/// <summary>
		/// Convert the Source into a SourceEmulator
		/// </summary>
		/// <param name="set">Defintion of training, test or validation set</param>
		/// <param name="index">multiple episodes starting point</param>
		/// <param name="count">multiple episodes length of episode</param>
		public void SetActiveRange(SetType set, int index, int count)
		{
			Core.Signal[] tmp = src.GetSignal();
			output = new Core.Signal[tmp.Length];

			for (int n = 0; n < tmp.Length; n++)
			{
				// When the range covers every row, the whole signal is cloned.
				if(index == 0 && count == tmp[n].Rows)
				{
					output[n] = tmp[n].SClone();
				} else {
					// Otherwise only the data is replaced with the slice Data[index, count, 0,
					// Columns], and the remaining signal fields come from the source.
					output[n] = tmp[n].ShallowClone();
					output[n].Data = tmp[n].Data[index, count, 0, tmp[n].Columns];
				}
			}
		}

		/// <summary>
		/// Set the pointer to the begining of the next epoch
		/// </summary>
		/// <param name="set">Defintion of training, test or validation set</param>
		/// <returns>the length of the epoch</returns>
		public int StepToNextEpoch(SetType set)
		{
			// Nothing is advanced. This returns the source's full row count, not the active range.
			return GetEpochLength(set);
		}

		/// <summary>
		/// Returns the epoch length of the current epoch.
		/// </summary>
		/// <param name="set">The Set for which the information is returned.</param>
		/// <returns>Length of the set.</returns>
		public int GetEpochLength(SetType set)
		{
			Core.Signal[] tmp = src.GetSignal();
			if (tmp == null || tmp.Length == 0)
			{
				return 0;
			}
			else
			{
				return tmp[0].Rows;
			}
		}

		/// <summary>
		/// Gets the signals
		/// </summary>
		public Core.Signal[] GetSignal()
		{
			return output;
		}

		/// <summary>
		/// Obtains the outputs from the source
		/// </summary>
		public int[] Outputs
		{
			get
			{
				return src.Outputs;
			}
			set
			{
				// Data exists in source
			}
		}
	}
}
