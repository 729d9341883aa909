namespace Jaltavan.Core
{
    /// <summary>
    /// TODO
    /// </summary>
    public interface ErrorReportProvider
    {
    }
}
