using System;

namespace Jaltavan.Synapse
{
	/// <summary>
	/// What was right-clicked on a canvas.
	/// </summary>
	public enum ClickContext
	{
		Component,
		Desk,
		/// <summary>The canvas's empty area: the desk.</summary>
		WorkArea = Desk
	}

	/// <summary>
	/// The context menu entries that are enabled; one bit each, combined with |.
	/// </summary>
	[Flags]
	public enum ContextItems
	{
		None = 0,
		Cut = 1,
		Copy = 2,
		Paste = 4,
		Delete = 8,
		SelectAll = 16,
		Group = 32,
		Ungroup = 64,
		Link = 128
	}
}
