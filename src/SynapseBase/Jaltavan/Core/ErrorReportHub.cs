namespace Jaltavan.Core
{
    /// <summary>
    /// An item that collects the error reports of other items and passes them on.
    /// </summary>
    public interface ErrorReportHub
    {
        void OnErrorDetected(object sender, ReportErrorEventArgs arg);
    }
}
