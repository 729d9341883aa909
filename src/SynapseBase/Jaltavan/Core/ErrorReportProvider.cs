namespace Jaltavan.Core
{
    /// <summary>
    /// An item that reports errors, warnings and messages.
    /// </summary>
    public interface ErrorReportProvider
    {
        event ReportErrorEventHandler ErrorDetected;
    }
}
