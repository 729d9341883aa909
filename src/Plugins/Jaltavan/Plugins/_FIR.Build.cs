namespace Jaltavan.Plugins {
	#region Using directives


	using Jaltavan.Core;
	using Jaltavan.Maths;
	using Jaltavan.Maths.Filters;
	using Jaltavan.Data;

	#endregion

	public partial class FIR : CoreUnitFilter {
		/// <summary>
		/// The data description is passed on as a clone of the input, since filtering changes
		/// values in one column but not the layout.
		/// </summary>
		protected override FilterInfo BuildOutgoingInfo(FilterInfo incommingInfo) {
			FilterInfo returnvalue    = incommingInfo.GClone();
			//  We do not change anything since we just keep it all the same.
			return(returnvalue);
		}
	}
}
