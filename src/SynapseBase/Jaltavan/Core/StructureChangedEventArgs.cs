/*
 * Carries the list of ChangeInfo records raised by one structure change, with indexed access, a
 * count and a test for particular change kinds.
 */
using System.Text;


namespace Jaltavan.Core
{
	public class StructureChangedEventArgs
	{
		private ChangeInfo[] chi;

		public StructureChangedEventArgs(params ChangeInfo[] info)
		{
			this.chi = info;
		}

		public ChangeInfo[] Info
		{
			get { return this.chi;}
		}

		public int Count
		{
			get { return this.chi.Length;}
		}

		/// <summary>
		/// True as soon as any held record's Change equals any given kind; an empty list or no
		/// kinds gives false.
		/// </summary>
		public bool Contains(params Structure.Change[] change)
		{
			foreach (ChangeInfo c in chi)
			{
				for (int i = 0; i < change.Length; i++)
				{
					if(c.Change == change[i])
					{
						return true;
					}
				}
			}
				
			return false;
		}

		public ChangeInfo this[int i]
		{
			get { return this.chi[i]; }
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// The counter moves inside the loop so a newline goes between entries but never after
			// the last.
			for (int i = 0; i < this.chi.Length; )
			{
				sb.Append(this.chi[i]);
				if (++i < this.chi.Length)
					sb.Append('\n');
			}
			return sb.ToString();
		}
		
	}
}
