using System;

namespace Jaltavan.Core
{
	/// <summary>
	/// A socket of an atom to which a link is attached
	/// </summary>
	public struct End<TARGET>
	{
		/// <summary>
		/// The atom that this end is attached to
		/// </summary>
		public readonly TARGET Target;
		/// <summary>
		/// The port that this end is physically attached to
		/// </summary>
		public readonly Int32 Port;

		/// <summary>
		/// Constructs an end
		/// </summary>
		/// <param name="target">Atom to witch link is attached</param>
		/// <param name="port">Port of target being linked</param>
		public End(TARGET target, Int32 port)
		{
			// When TARGET is a value type this test never fires. Only reference targets can be
			// rejected as null.
			if(target==null) throw new ArgumentNullException("Target cannot be null.");
			this.Target=target;
			this.Port=port;
		}

		/// <summary>
		/// Force defining an equality operator
		/// </summary>
		/// <param name="a">end to compare to end b</param>
		/// <param name="b">end to compare to end a</param>
		/// <returns>True if the two ends are the same, same atom and same port</returns>
		public static bool operator==(End<TARGET> a, End<TARGET> b)
		{
			// Ends are equal only when both the port and the target match. The port is compared
			// first, so the target's Equals is reached only when the ports agree.
			if(a.Port==b.Port)
			{
				return a.Target.Equals(b.Target);
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Define inequality operator
		/// </summary>
		/// <param name="a">end to test against end b</param>
		/// <param name="b">end to against end a</param>
		/// <returns>True if any bit of the Target or Port are not equal.</returns>
		public static bool operator!=(End<TARGET> a, End<TARGET> b)
		{
			if(a.Port==b.Port)
			{
				return !a.Target.Equals(b.Target);
			}
			else
			{
				return true;
			}
		}

		public override Int32 GetHashCode()
		{
			// Equal ends always give equal hashes, because this hash uses the same two fields as
			// the equality test.
			return Target.GetHashCode()+Port;
		}

		public override Boolean Equals(Object obj)
		{
			// Delegates to ==, so Equals and == always agree.
			return (obj is End<TARGET>)?(this==(End<TARGET>)obj):false;
		}

		public override String ToString()
		{
			return "{"+Target+": "+Port+"}";
		}
	}
}
