namespace Jaltavan.Core
{
    /// <summary>
    /// Handles an event passed on from a sub component.
    /// </summary>
    public delegate void ComponentEventHandler(object sender, ComponentEventArgs e);
}
