namespace Jaltavan.Core
{
    /// <summary>
    /// Handles a change of the error list of an <see cref="ErrorHandler"/>. The arguments are null
    /// when the list was cleared.
    /// </summary>
    public delegate void ErrorListChangedEventHandler(object sender, ErrorListChangedEventArgs e);
}
