namespace Jaltavan.Synapse
{
	/// <summary>
	/// What a mouse drag does on a canvas: move and select components, edit them, draw links
	/// between ports, or zoom.
	/// </summary>
	public enum MouseModes
	{
		MoveSelect,
		Edit,
		Link,
		Zoom
	}
}
