namespace Jaltavan.Fuzzy
{
	/// <summary>
	/// A membership function the membership function editor can offer and edit: it gives the
	/// property-grid settings of its control points.
	/// </summary>
	public interface MFunctionGui : MembershipFunction, Jaltavan.Core.PropertyFormatted, Jaltavan.Core.SettingsFormatted
	{
	}
}
