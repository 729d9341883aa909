/*
 * Event data for ErrorListChanged: the reports that triggered the change plus a reference to the
 * handler's full event list, which later changes affect.
 */
using System;
using System.Collections.Generic;


namespace Jaltavan.Core
{
    public class ErrorListChangedEventArgs : EventArgs
    {
        private ReportErrorEventArgs[] errorlist;
        private List<ReportErrorEventArgs> elog;

        /// <summary>
        /// With params, a single report becomes a one-element ErrorList.
        /// </summary>
        public ErrorListChangedEventArgs(List<ReportErrorEventArgs> elog, params ReportErrorEventArgs[] args)
        {
            errorlist = args;
            this.elog = elog;
        }

        public ReportErrorEventArgs[] ErrorList
        {
            get { return errorlist; }
        }

        public List<ReportErrorEventArgs> EventLog
        {
            get { return elog; }
        }
    }

  
}
