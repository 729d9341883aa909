using System;

namespace Jaltavan.Ctrl.Generic
{
    /// <summary>
    /// The exception that is thrown when something uber-bad happens in the ControSystem,
    /// like object disposed or such. If this one is thrown, you better reboot.
    /// </summary>
    public class ControlSystemRuntimeException : ApplicationException
    {
        /// <summary>
        /// Null-status constructor leaves this at the default value of Status.
        /// </summary>
        public readonly Status Status;

        public ControlSystemRuntimeException()
            : base()
        {
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ControlSystemRuntimeException(string message, Status s)
            :base(message)
        {
            Status = s;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ControlSystemRuntimeException(string message, Exception inner, Status s)
            :base(message,inner)
        {
            Status = s;
        }

    }
}
