/*
 * Describes a selection that holds either groups or links, never both, since each constructor
 * fills one array and leaves the other null.
 */
namespace Jaltavan.Core
{
	//***************************
	// Data classes for sending info about structural changes 
	// to other components
	//***************************
		
	public class StructureSelection
	{
		private GLink[] links = null;
		private Group[] groups = null;

		/// <summary>
		/// Empty is a link selection with zero links, so IsGroupSelection is false and Count is 0.
		/// </summary>
		public static readonly StructureSelection Empty = new StructureSelection(new GLink[] {});

		public StructureSelection(params GLink[] links)
		{
			this.links = links;
		}

		public StructureSelection(params Group[] groups)
		{
			this.groups = groups;
		}

		public Group[] Groups
		{
			get { return this.groups; }
		}

		public GLink[] GLinks
		{
			get { return this.links; }
		}

		public int Count
		{
			get
			{
				// A non-null group array wins, and the link array is read otherwise; the same rule
				// drives ToString and IsEmpty.
				return this.groups != null ? this.groups.Length : this.links.Length;
			
			}
		}

		public bool IsGroupSelection
		{
			get { return this.groups != null; }
		}

		public override string ToString()
		{
			return this.groups == null ? this.links.Length + " links" : this.groups.Length + " groups"
				;
		}

		public bool IsEmpty
		{
			get
			{
				return this.IsGroupSelection ? this.Groups.Length == 0 : this.GLinks.Length == 0;
			}
		}
		
	}
}
