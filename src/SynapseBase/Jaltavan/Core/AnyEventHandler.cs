namespace Jaltavan.Core
{
    /// <summary>
    /// Handles an event whose arguments are a list of any objects.
    /// </summary>
    public delegate void AnyEventHandler(object sender, AnyEventArgs e);
}
