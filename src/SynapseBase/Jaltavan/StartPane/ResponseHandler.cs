namespace Jaltavan.StartPane
{
	/// <summary>
	/// Raised by the start box; a handler may change close to keep the start page open or to
	/// close it.
	/// </summary>
	public delegate void ResponseHandler<T>(T sender, ref bool close);
}
