/*
 * Describes a column by an editable name and type plus a fixed Guid Id. Equality, hashing,
 * ordering and the operators use only the Id, so two columns with the same name and type still
 * differ unless they share an Id.
 */
using System;

namespace Jaltavan.Data {
	public struct ColumnInfo:IComparable<ColumnInfo> {
		public const string DefaultName = "Column ";

		public string Name;
		public DataType Type;
		public readonly Guid Id;

		public ColumnInfo(string name):this(name, DataType.Other,  Guid.NewGuid()) {}
		public ColumnInfo(string name, DataType type) : this(name, type, Guid.NewGuid()) { }
		internal ColumnInfo(string n, DataType t, Guid id) {
			Name = n;
			Type = t;
			Id = id;
		}
		 /// <summary>
		 /// The copy keeps name and type but gets a new Guid, so it does not compare equal to its
		 /// source.
		 /// </summary>
		 internal ColumnInfo(ColumnInfo nfo): this(nfo.Name, nfo.Type, Guid.NewGuid()){}

		public override bool Equals(object obj) {
			if(!(obj is ColumnInfo))
				return false;
			return this == (ColumnInfo)obj;
		}
		
		public static bool operator == (ColumnInfo a, ColumnInfo b) {
			return a.Id == b.Id;
		}
		public static bool operator !=(ColumnInfo a, ColumnInfo b) {
			return a.Id != b.Id;
		}

		public override int GetHashCode() {
			// Uses the Guid's first four bytes as an int, so equal Ids always hash alike, which
			// matches ==.
			return BitConverter.ToInt32(Id.ToByteArray(),0);
		}

		public int CompareTo(ColumnInfo other) {
			return this.Id.CompareTo(other.Id);
		}

		public override string ToString() {
			return this.Name;
		}
	}
}
