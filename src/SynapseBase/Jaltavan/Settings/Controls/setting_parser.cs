namespace Jaltavan.Settings.Controls {
	/// <summary>
	/// A method which tries to parse a text and returns whether it was successful.
	/// </summary>
	public delegate bool Parser<T>(string text, out T result);
}
