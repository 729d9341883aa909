using System;

namespace Jaltavan.Core
{
    /// <summary>
    /// This class represents the argument that will be used to call 
    /// the report messages event within the current library
    /// </summary>
    public class ReportErrorEventArgs : EventArgs
    {
        private string desc; // Description of the reported error
        private ErrorAlert al;// Alert indicating the severity of the error
        /// <summary>
        /// Neither constructor sets this; it stays null until Origin is assigned.
        /// </summary>
        private string origin; // Where the error was reported
        private string ert; // Type of error
        /// <summary>
        /// Null in the first constructor; ErrorHandler fills it from the sender if it is still
        /// unset.
        /// </summary>
        private UniqueItem component; // which UniqueItem caused the error..
        private ErrorReportStyle ers;
        private DateTime timestamp; 

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="errortype"></param>
        /// <param name="description"></param>
        /// <param name="alertLevel"></param>
        /// <param name="reportStyle"></param>
        public ReportErrorEventArgs(string errortype,  string description,  ErrorAlert alertLevel, ErrorReportStyle reportStyle)
        {
            desc = description;
            al = alertLevel;
            ert = errortype;
            ers = reportStyle;
            // Local time taken when the report is built, not when it is handled or logged.
            timestamp = DateTime.Now;
        }

        /// <summary>
        /// A report of the given level, shown in the error list.
        /// </summary>
        public ReportErrorEventArgs(string errortype, string description, ErrorAlert alertLevel)
            : this(errortype, description, alertLevel, ErrorReportStyle.Message)
        {
        }

        /// <summary>
        /// A notice: a message the user is shown in the error list.
        /// </summary>
        public ReportErrorEventArgs(string errortype, string description)
            : this(errortype, description, ErrorAlert.Notice, ErrorReportStyle.Message)
        {
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="source"></param>
        /// <param name="errortype"></param>
        /// <param name="description"></param>
        /// <param name="alertLevel"></param>
        /// <param name="reportStyle"></param>
        public ReportErrorEventArgs(UniqueItem source, string errortype, string description, ErrorAlert alertLevel, ErrorReportStyle reportStyle )
        {
            component = source;
            desc = description;
            al = alertLevel;
            ert = errortype;
            ers = reportStyle;
            timestamp = DateTime.Now;
        }

        /// <summary>
        /// Gets the error description
        /// </summary>
        public string Description
        {
            get
            {
                return desc;
            }
        }

        /// <summary>
        /// Gets the alert level for this error
        /// </summary>
        public ErrorAlert AlertLevel
        {
            get
            {
                return al;
            }
        }

        /// <summary>
        /// Gets the error type
        /// </summary>
        public string ErrorType
        {
            get
            {
                return ert;
            }
            
        }

        /// <summary>
        /// Gets/Sets the report style
        /// </summary>
        public ErrorReportStyle ReportStyle
        {
            get
            {
                return ers;
            }
            set
            {
                ers = value;
            }
        }

        /// <summary>
        /// Gets/Sets the error caller
        /// </summary>
        public string Origin
        {
            get
            {
                return origin;
            }
            set
            {
                origin = value;
            }
        }

        /// <summary>
        /// Gets/Sets the object caused error
        /// </summary>
        public UniqueItem Reference
        {
            get
            {
                return component;
            }
            set
            {
                component = value;
            }
        }

        /// <summary>
        /// Gets the timestap for the message
        /// </summary>
        public DateTime TimeStamp
        {
            get
            {
                return timestamp;
            }
        }

        /// <summary>
        /// Overriden to string method that provideds a printable version of the current event
        /// arguments
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
           // Tab-separated line used by the log file; a null origin prints as empty, and so does a
           // missing component.
           return this.timestamp + "\t" + this.ers + "\t" + this.al + "\t" + this.ert + "\t" + this.desc + "\t"
               + this.origin + "\t" + ((this.component == null)? "": this.component.GUID);
        }
    }


}
