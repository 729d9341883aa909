namespace Jaltavan.Synapse
{
	/// <summary>
	/// Where pasted components are placed: at the mouse pointer, beside the originals, or first
	/// shown as a preview frame that the user places.
	/// </summary>
	public enum PasteStyle
	{
		AtCursor,
		Relative,
		Preview
	}
}
