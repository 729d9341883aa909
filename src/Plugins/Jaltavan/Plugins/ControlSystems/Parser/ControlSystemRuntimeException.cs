/*
 * Exception carrying a Status value with its message; the parameterless constructor leaves Status
 * at its default.
 */
using System;

namespace Jaltavan.Plugins.ControlSystems.Parser
{
	public class ControlSystemRuntimeException : ApplicationException
	{
		public readonly Status Status;
		public ControlSystemRuntimeException() {
		}
		public ControlSystemRuntimeException(string message, Status s) : base(message) {
			this.Status = s;
		}
		public ControlSystemRuntimeException(string message, Exception inner, Status s) : base(message, inner) {
			this.Status = s;
		}
	}
}
