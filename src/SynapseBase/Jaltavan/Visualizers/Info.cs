/*
 * Identifies a data set by its set type and number. Name is for display only and is ignored by
 * equality, hashing and ordering. Void, with number -1, marks no set.
 */
using System;
using Jaltavan.Data;

namespace Jaltavan.Visualizers
{
	/// A type for identifying a particular data set
	public struct Info : IEquatable<Info>, IComparable<Info>
	{
		public string Name;
		public SetType Set;
		public int Nr;

		public Info(SetType set, int nr, string name)
		{
			this.Set  = set;
			this.Nr   = nr;
			this.Name = name;
		}

		public static readonly Info Void = new Info(SetType.None, -1, "None");

		public override string ToString()
		{
			return Name;
		}

		public bool Equals(Info other)
		{
			return (this == other);
		}

		public override bool Equals(object obj)
		{
			return (obj is Info) && (this == (Info) obj);
		}

		public override int GetHashCode()
		{
			// Uses only Set and Nr, so it agrees with the equality operator.
			return ((int) Set * 397) ^ Nr;
		}
		
		public static bool operator ==(Info a, Info b)
		{
			return (a.Set == b.Set) && (a.Nr == b.Nr);
		}
		
		public static bool operator !=(Info a, Info b)
		{
			return !(a == b);
		}

		public int CompareTo(Info other)
		{
			// Orders by set type first, then by number within the same set.
			if (Set != other.Set)
				return (int) Set - (int) other.Set;

			return Nr - other.Nr;
		}
	}
}
