namespace Jaltavan.Core
{
    /// <summary>
    /// TODO
    /// </summary>
    public interface ErrorReportHub
    {
    }
}
