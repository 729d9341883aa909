namespace Jaltavan.Plugins.SOMaster
{
	/// <summary>
	/// A selected hex of the map as the draw area keeps it over rebuilds of the board: its row,
	/// its column and the state it had when it was selected.
	/// </summary>
	internal struct HexRef
	{
		public int Row;
		public int Column;
		public Hexagonal.HexState State;
	}
}
