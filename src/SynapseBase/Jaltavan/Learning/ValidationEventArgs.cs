/*
 * Carries a message, an Atom array and three integers as read-only public fields, which the
 * parameterless constructor leaves at their defaults.
 */
using Jaltavan.Core;

namespace Jaltavan.Learning
{
	public class ValidationEventArgs
	{
		public readonly string msg;
		public readonly Atom[] atoms;
		public readonly int port;
		public readonly int feat;
		public readonly int featExp;

		public ValidationEventArgs()
		{
		}
	}
}
