/*
 * Collects error reports from UniqueItem senders, keeps a de-duplicated set of NewMessage reports
 * plus a running event list, notifies listeners through ErrorListChanged and passes every accepted
 * report to a log serializer. HandleReceivedError is the entry point. The constructor registers
 * this handler on the serializer as its MessHandler, so the two objects reference each other.
 */
using System.Collections.Generic;

namespace Jaltavan.Core
{
    public class ErrorHandler
    {
        /// <summary>
        /// Raised when the error list changes.
        /// <see cref="ErrorListChangedEventArgs"/>
        /// </summary>
        public event ErrorListChangedEventHandler ErrorListChanged;

        /// <summary>
        /// Keyed by the source GUID, error type, description and alert level concatenated. Only
        /// NewMessage reports land here, so an identical report from the same item is stored once.
        /// GetErrorList reads this map.
        /// </summary>
        protected Dictionary<string, ReportErrorEventArgs> messages = new Dictionary<string, ReportErrorEventArgs>();
        
        /// <summary>
        /// Accepted reports in arrival order: NewMessage (first time only), Message and Log.
        /// Listeners get this same list as EventLog.
        /// </summary>
        protected List<ReportErrorEventArgs> eventlist = new List<ReportErrorEventArgs>();

        /// <summary>
        /// Holds the serializer object
        /// </summary>
        protected LogSerializer ser;
    
       /// <summary>
        /// Default constuctor: Wire the given log serializer
        /// </summary>
        public ErrorHandler(LogSerializer ser)
        {
            ser.MessHandler = this;

            this.ser = ser;
           
        }

        /// <summary>
        /// This handles the method report okay
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public virtual void HandleReceivedError(object sender, ReportErrorEventArgs args)
        {
            // A null argument is a reset request: messages is emptied and listeners receive null
            // instead of event args.
            if (args == null)
            {
                Clear();
                OnErrorListChanged(null);
                return;
            }
            // Reports from senders that are not UniqueItem are dropped, including from the log
            // file.
            if (!(sender is UniqueItem))
                return;

            // Make sure that the reference to the source object exists.
            if (args.Reference == null)
                args.Reference = (UniqueItem)sender;

            // Extract the unique thing..
            UniqueItem source = args.Reference;

            // Example: an item reports type "X", description "d", level Warning twice as
            // NewMessage; the first call stores and notifies, the second finds the key and adds
            // nothing but is still logged below.
            if (args.ReportStyle == ErrorReportStyle.NewMessage)
            {
                if (!messages.ContainsKey(source.GUID+args.ErrorType+args.Description+args.AlertLevel))
                {
                    messages[source.GUID + args.ErrorType + args.Description + args.AlertLevel] = args;
                    eventlist.Add(args);
                    OnErrorListChanged(args);
                    
                }
            }
            else if (args.ReportStyle == ErrorReportStyle.Message)
            {
                eventlist.Add(args);
                OnErrorListChanged(args);

            }
            else if (args.ReportStyle == ErrorReportStyle.Log)
            {
                // Log-style reports are kept in the list without raising an event.
                eventlist.Add(args);
            }
            
            // Runs for every style, including repeated NewMessage reports.
            if (ser.Active)
                ser.WriteLog(args);
        }

        /// <summary>
        /// Only messages is emptied; eventlist keeps its history, while Nuke empties both.
        /// </summary>
        public virtual void Clear()
        {
            messages.Clear();
            OnErrorListChanged(null);
        }

        public virtual void Nuke()
        {
            messages.Clear();
            eventlist.Clear();
            OnErrorListChanged(null);

        }

        protected virtual void OnErrorListChanged()
        {
            if (ErrorListChanged != null)
                ErrorListChanged(this, new ErrorListChangedEventArgs(eventlist, GetErrorList()));
        }

        /// <param name="error"></param>
        protected virtual void OnErrorListChanged(ReportErrorEventArgs error)
        {
            // Handlers must accept null event args, which mark a cleared list.
            if (ErrorListChanged != null)
                if (error == null)
                {
                    ErrorListChanged(this, null);
                }
                else
                {
                    ErrorListChanged(this, new ErrorListChangedEventArgs(eventlist, error));
                }
        }


        /// <returns></returns>
        public ReportErrorEventArgs[] GetErrorList()
        {
            ReportErrorEventArgs[] list = new ReportErrorEventArgs[messages.Keys.Count];
            int xxx = 0;
            foreach (string key in messages.Keys)
            {
                list[xxx++] = messages[key];
            }
            return list;
        }
    }

   
}
