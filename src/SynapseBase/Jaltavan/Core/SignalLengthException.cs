/*
 * Exception type deriving from ApplicationException whose three constructors pass their arguments
 * straight to the base class.
 */
using System;

namespace Jaltavan.Core
{
    public class SignalLengthException : ApplicationException
    {
        public SignalLengthException()
            : base()
        {
        }
        public SignalLengthException(string message)
            : base(message)
        {
        }
        public SignalLengthException(string message, Exception inner)
            : base(message, inner)
        {
        }        
    }
}
