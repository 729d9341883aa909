namespace Jaltavan.Core
{
	/// <summary>
	/// Why a solution raised SolutionChanged.
	/// </summary>
	public enum SolutionChangedReason
	{
		Undefined,
		WorkAreaAdded,
		WorkAreaRemoved,
		ResourceAdded,
		ResourceRemoved,
		SolutionClosed,
		SolutionLoaded
	}
}
