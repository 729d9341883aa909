using System.Windows.Forms;

namespace Jaltavan.Core
{
    /// <summary>
    /// Standardized eventhandler for reporting to output
    /// </summary>
    /// <param name="errortype">human readable classification of error</param>
    /// <param name="description">user readable description of exactly what the problem is and what user should do to correct this</param>
    public delegate void ErrorReporter(string errortype, string description, ErrorAlert alertLevel, ErrorReportStyle reportStyle);    
}
