/*
 * Pairs a Guid with a display name in an immutable value type that offers equality, hashing, two
 * comparers and a fixed XML text form. Tag-to-tag == needs both ID and Name to match, a comparison
 * with a string checks only Name, and Equals with a boxed Guid checks only ID. The hash uses ID
 * alone, so tags equal under == always hash alike. ToXMLString and ParseMLString share the same
 * head, mid and tail markup, so text written by one can be read by the other.
 */
#region # USING DIRECTIVES
using System;
using System.Xml;
using System.Collections.Generic;
#endregion


namespace Jaltavan.Core
{

	/// <summary>
	/// Identifies a label by their ID. Once an IDTag has been created it's ID can never be changed.
	/// IDTags are suitable as keys for Dictionary<,> collections due to the immutable key properties.
	/// </summary>
	internal struct IDTag
	{
		#region # IDTag COMPARERS

		/// <summary>
		/// Orders by Guid.CompareTo alone; names play no part.
		/// </summary>
		public class CompareById : IComparer<IDTag>
		{
			public int Compare(IDTag x, IDTag y)
			{
				return x.ID.CompareTo(y.ID);
			}
		}

		/// <summary>
		/// Orders by string.CompareTo on Name, which is culture-sensitive; IDs play no part.
		/// </summary>
		public class CompareByString : IComparer<IDTag>
		{
			public int Compare(IDTag x, IDTag y)
			{
				return x.Name.CompareTo(y.Name);
			}
		}


		#endregion

		#region # XML STUFF

		/// <summary>
		/// The parser locates the parts by these exact texts and lengths (13, 11 and 13
		/// characters), so any change here must suit both ToXMLString and ParseMLString.
		/// </summary>
		private const string head = "<IDTag><Name>";
		private const string mid = "</Name><ID>";
		private const string tail = "</ID></IDTag>";

		#endregion

		public readonly Guid ID;
		public readonly string Name;

		#region # CTOR'S

		public IDTag(IDTag tag, string newName) : this(tag.ID, newName) { }
		/// <summary>
		/// The copy gets a fresh Guid, so it keeps the name but fails == against the source.
		/// </summary>
		public IDTag(IDTag tag) : this(Guid.NewGuid(), tag.Name) { }
		/// <summary>
		/// XmlConvert.ToGuid throws FormatException when the text is not a Guid.
		/// </summary>
		public IDTag(string guid, string name) : this(XmlConvert.ToGuid(guid), name) { }
		public IDTag(Guid id, string name)
		{
			ID = id;
			Name = name;
		}

		#endregion

		#region # OPERATOR AND PRIMITIVE METHODS


		/// <summary>
		/// Both fields must match, and != is the exact negation of this test.
		/// </summary>
		public static bool operator ==(IDTag a, IDTag b) { return a.ID == b.ID && a.Name == b.Name; }
		public static bool operator !=(IDTag a, IDTag b) { return a.ID != b.ID || a.Name != b.Name; }

		public static bool operator ==(string str, IDTag tag) { return str == tag.Name; }
		public static bool operator !=(string str, IDTag tag) { return str != tag.Name; }

		public static bool operator ==(IDTag tag, string str) { return str == tag.Name; }
		public static bool operator !=(IDTag tag, string str) { return str != tag.Name; }

		public override bool Equals(object obj)
		{
			if (obj is IDTag) return (IDTag)obj == this;
			else if (obj is string) return (string)obj == Name;
			else if (obj is Guid) return (Guid)obj == ID;
			else return false;
		}
		/// <summary>
		/// Hashing by ID alone keeps equal tags in one bucket; tags that share an ID but differ in
		/// name collide and still compare unequal.
		/// </summary>
		public override int GetHashCode() { return ID.GetHashCode(); }

		public override string ToString() { return Name + " {" + ID.ToString() + "}"; }
		public string IDToString() { return ID.ToString(); }
		public string ToXMLString()
		{
			// EncodeName escapes characters that are not allowed in XML names (a space becomes
			// _x0020_), so a name cannot break the markup.
			return head + XmlConvert.EncodeName( Name ) + mid + ID.ToString() + tail; 
		}

		/// <summary>
		/// Reads none of this instance's fields and returns a new tag. For
		/// "&lt;IDTag&gt;&lt;Name&gt;a&lt;/Name&gt;&lt;ID&gt;g&lt;/ID&gt;&lt;/IDTag&gt;", mid is
		/// found at 14, so the name is Substring(13, 1) = "a".
		/// </summary>
		public IDTag ParseMLString(string xml)
		{
			if (!xml.StartsWith(head) ||
				!xml.EndsWith(tail)) throw new ArgumentException("XML must be on the form: <IDTag><Name>name</Name><ID>guid</ID></IDTag>");
			
			int index = xml.IndexOf(mid);
			string n = XmlConvert.DecodeName(xml.Substring(head.Length, index - head.Length));
			index += mid.Length;

			// The Guid text runs from the end of mid up to the start of tail.
			Guid g = XmlConvert.ToGuid(xml.Substring(index, xml.Length - tail.Length - index));

			return new IDTag( g, n );
		}

		#endregion
	}
}
