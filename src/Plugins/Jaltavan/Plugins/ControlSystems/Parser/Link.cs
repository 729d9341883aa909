/*
 * Value type naming a directed connection from a port on one object to a port on another, carrying
 * an optional core link and a z flag derived from it.
 */
using System;
using Jaltavan.Core;

namespace Jaltavan.Plugins.ControlSystems.Parser
{
	public struct Link<FromType,ToType>
		where FromType : class
		where ToType : class
	{
		public readonly End<FromType> From;
		public readonly End<ToType> To;
		bool z;
		Jaltavan.Core.Link link;

		public Link(FromType from, int fromPort, ToType to, int toPort, Jaltavan.Core.Link link)
			: this(new End<FromType>(from, fromPort), new End<ToType>(to, toPort), link)
		{ }

		public Link(End<FromType> from, End<ToType> to, Jaltavan.Core.Link link)
		{
			// Ports must be non-negative and both targets non-null, otherwise ArgumentException is
			// thrown.
			if(from.Port < 0 || to.Port < 0 || from.Target == null || to.Target == null)
				throw new ArgumentException("Nice try! Target musen't be null and Ports can't be negative");
			From = from;
			To = to;
			// Z starts true only when a core link with a non-null Z is given; the setter can
			// change it later.
			z = link != null && link.Z != null;
			this.link = link;
		}

		public bool Z { get { return z; } set { z = value; } }
		public Jaltavan.Core.Link McLink { get { return link; } }

		public static bool operator == (Link<FromType,ToType> a, Link<FromType,ToType> b)
		{
			// Equality and hashing look only at the two ends, so links differing just in Z or
			// McLink compare equal.
			return a.From == b.From && a.To == b.To;
		}
		public static bool operator != (Link<FromType,ToType> a, Link<FromType,ToType> b)
		{
			return a.From != b.From || a.To != b.To;
		}

		public override int GetHashCode ()
		{
			return From.GetHashCode() ^ To.GetHashCode();
		}

		public override bool Equals (object obj)
		{
			if(!(obj is Link<FromType, ToType>))
				return false;
			Link<FromType, ToType> l2 = (Link<FromType, ToType>) obj;
			return this == l2;
		}

		public override string ToString ()
		{
			return From.ToString() + (z ? "-z->" : "-->") + To;
		}
	}
}
