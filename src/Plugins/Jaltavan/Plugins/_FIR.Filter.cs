namespace Jaltavan.Plugins {
	#region Using directives


	using Jaltavan.Core;
	using Jaltavan.Maths.Filters;
	using Jaltavan.Data;

	#endregion

	/// <summary>
	/// The FIR inherits the filter class.
	/// </summary>
	public partial class FIR : CoreUnitFilter {
		/// <summary>
		/// Reacts on the event that a new feature has been selected.
		/// </summary>
		/// <param name="s"></param>
		private void SelectionChangedListener(ColumnSelection s) {
			// A new feature choice is passed on as a filter change, so the base class learns that
			// the output must be worked out again.
			base.OnFilterChanged();
		}
	}
}
