/*
 * Bundles one kind of structural change with the groups or links it touched; either array may be
 * null when the change carries no such items. The constructors only decide which arrays are
 * filled, and ToString reports the counts of whichever are present.
 */
namespace Jaltavan.Core
{
	public class ChangeInfo
	{
		private Structure.Change change;
		private Group[] groups;
		private GLink[] links;

		public ChangeInfo(Structure.Change change, Group[] groups, GLink[] links)
		{
			this.change = change;
			this.groups = groups;
			this.links = links;
		}

		public ChangeInfo(Structure.Change change, params Group[] groups) : this(change, groups, null)
		{
		}

		public ChangeInfo(Structure.Change change, params GLink[] links) : this(change, null, links)
		{
		}

		/// <summary>
		/// The casts pick the three-argument constructor; they also give callers passing only a
		/// change an exact match, instead of two competing params overloads.
		/// </summary>
		public ChangeInfo(Structure.Change change)
			: this(change, (Group[])null, (GLink[])null)
		{
		}

		public Structure.Change Change
		{
			get { return this.change;}
		}

		public Group[] Groups
		{
			get { return this.groups;}
		}

		public GLink[] Links
		{
			get{ return this.links;}
		}

		public override string ToString()
		{
			// Reports only the arrays that are set, e.g. 3 groups and 2 links give "<change> (3
			// groups & 2 links)".
			if(this.groups != null && this.links != null)
			{
				return this.change + " (" + this.groups.Length + " groups & " + this.links.Length + " links)";
			}
			else if(this.groups == null && this.links == null)
			{
				return this.change.ToString();
			}
			else if(this.groups != null)
			{
				return this.change + " (" + this.groups.Length + " groups)";
			}
			return this.change + " (" + this.links.Length + " links)";
		}
		
	}
}
