namespace Jaltavan.Core
{
    /// <summary>
    /// Handles an error, warning or message reported by a component.
    /// </summary>
    public delegate void ReportErrorEventHandler(object sender, ReportErrorEventArgs e);
}
