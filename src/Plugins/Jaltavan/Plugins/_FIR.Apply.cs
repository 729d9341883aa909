namespace Jaltavan.Plugins {
	#region Using directives

	using System;

	using Jaltavan.Core;
	using Jaltavan.Maths;
	using Jaltavan.Maths.Filters;
	using Jaltavan.Data;

	#endregion

	public partial class FIR : CoreUnitFilter {
		/// <summary>
		/// Applies the FIR filter to the selected feature of all signals.
		/// </summary>
		/// <param name="du"></param>
		public override void Apply(DataUnit du) {
			//  Extract the output buffer (containing all three signals)
			Signal[] signals = du.OutputBuffer;
			//  ...and figure out how many rows we have
			int[] rows       = new int[3];
			// Rows stay zero for a missing set, so that set adds nothing to the total and is
			// skipped when copying.
			for (int i = 0; i < signals.Length; i++) {
				if (signals[i] != null)
					rows[i]    = signals[i].Data.Rows;
			}
			// All three sets are joined into one sequence, so the filter runs across set
			// boundaries as if the data were continuous.
			int rowsTotal    = rows[0] + rows[1] + rows[2];

			//  Create the transition vector.
			double[] temp    = new double[rowsTotal];
			//  Training only
			if (rows[0] > 0)
				Array.Copy(signals[0].Data[false, selectedFeature].Data, temp, rows[0]);
			//  Testing only
			if (rows[1] > 0)
				Array.Copy(signals[1].Data[false, selectedFeature].Data, 0, temp, rows[0], rows[1]);
			//  Validation only
			if (rows[2] > 0)
				Array.Copy(signals[2].Data[false, selectedFeature].Data, 0, temp, rows[0] + rows[1], rows[2]);
			double[] filtered;
			Matrix filteredSignal;
			if (rowsTotal > 0) {
				// Convolution returns more samples than it gets, so the result is cut back to the
				// input length and maps onto the rows one to one.
				filtered       = FilterSystemBase.Convolute(temp, df.FilterData);
				filtered       = FilterSystemBase.Wkeep(filtered, temp.Length);
				filteredSignal = new Matrix(rowsTotal, 1, filtered, false);
			}
			else {
				// With no rows at all, the error is set and the output buffer is left untouched.
				this.Errors    = "Too few samples. At least 2^level samples needed.";
				return;
			}
			//  Training, testing and validation
			for (int i = 0; i < 3; i++) {
				if ((signals[i] != null) && (signals[i].Rows > 0)) {
					Matrix data = signals[i].Data;
					data[false, selectedFeature] = filteredSignal[true, i == 0 
						? Integer.Array(rows[i]) : Integer.Array(i == 2 ? rows[0] + rows[1] : rows[0], rows[i])];
					signals[i].Data = data;
				}
			}
			// The modified signals are written back to the unit.
			du.OutputBuffer = signals;
		}
	}
}
