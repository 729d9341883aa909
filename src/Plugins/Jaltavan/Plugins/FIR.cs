/*
 * Holds the settings of the unit named "FIR Filter": the DigitalFilter whose coefficients Apply
 * convolves with one feature column, that column's index, a selected ColumnInfo and a complex
 * flag.
 */
namespace Jaltavan.Plugins {
	#region Using directives


	using Jaltavan.Core;
	using Jaltavan.Maths;
	using Jaltavan.Maths.Filters;
	using Jaltavan.Data;
	#endregion

	public partial class FIR : CoreUnitFilter {
		#region Enums
		protected enum FilterMode { TimeDomain, FrequencyDomain }
		#endregion

		#region Private and protected variables.
		private bool complex;
		private DigitalFilter df;
		private FilterMode fm;
		private ColumnInfo selected;
		private int selectedFeature;
		#endregion

		public FIR() {
			// Convolving with {0.5, 0.5} makes each output the mean of two neighbouring samples.
			df                         = new DigitalFilter("Filters", "Highpass", new double[]{0.5, 0.5});
			df.Complex                 = false;
		}
		#region Public methods and properties.
		/// <summary>
		/// Access to the complex parameter.
		/// </summary>
		public bool Complex {
			get {
				return(complex);
			}
			// Only the field is stored; df.Complex is not changed.
			set {
				complex    = value;
			}
		}
		#endregion

		#region Properties
		public ColumnInfo Selected {
			get {
 				return selected;
			}
			set {
				selected      = value;
			}
		}
		public override string Name {
			get {
				return ("FIR Filter");
			}
		}
		public DigitalFilter Filter {
			get {
				return df;
			}
			set {
				df = value;
			}
		}
		/// <summary>
		/// Index of the column Apply reads and overwrites in every signal; no range check is done
		/// here.
		/// </summary>
		public int SelectedFeature {
			get {
				return selectedFeature;
			}
			set {
				selectedFeature  = value;
			}
		}
		#endregion
	}
}
