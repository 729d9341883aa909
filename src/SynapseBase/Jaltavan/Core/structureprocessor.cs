/*
 * Static queries over a Structure's wiring. Plug boxes are gathered from the lowest level of each
 * of the Structure's Groups and matched against a Type. Connections are tested by scanning the
 * GLinks of the target's or source's own Structure. The Type-based IsConnected and LeadsTo
 * overloads first run Search, then test each match with the plug-box overloads.
 */
using System;
using System.Collections.Generic;
using Jaltavan.Learning;

namespace Jaltavan.Core
{
	/// <summary>
	/// This class is used to recursively search in a Synapse structure for occurences of a certain Type.
	/// Can be used to look for, for example, specific GLayers in a Structure.
	/// </summary>
	public class StructureProcessor
	{		
		
		public static GPlugBox[] Search(Structure s, Type t){
			return Search(s, t, false);
		}


		/// <summary>
		/// A plug box matches when its component's type implements an interface with t's full name,
		/// equals t exactly, or reports t from GetBaseType, so a subclass of t matches only through
		/// one of these. Each box is added once even if several tests pass. With invert, membership
		/// is toggled per box, so matches drop out and non-matches are added.
		/// </summary>
		public static GPlugBox[] Search(Structure s, Type t, bool invert){
			List<GPlugBox> gplugs = new List<GPlugBox>();
			foreach(Group g in s.Groups)
			{
				GPlugBox[] baseLevel = g.GetLowestLevel();
				foreach(GPlugBox gp in baseLevel)
				{
					if(gp.Component.GetType().GetInterface(t.FullName) != null && !gplugs.Contains(gp))
						gplugs.Add(gp);
					if(gp.Component.GetType() == t && !gplugs.Contains(gp))
						gplugs.Add(gp);

					if(gp.Component.GetBaseType() == t && !gplugs.Contains(gp))
						gplugs.Add(gp);

					if(invert)
					{
						bool already = false;
						if(already = gplugs.Contains(gp))
							gplugs.Remove(gp);

						if(!already)
							gplugs.Add(gp);
					}
				}
			}
			return gplugs.ToArray();
		}


		/// <summary>
		/// Unlike Search, this does no duplicate check.
		/// </summary>
		public static GPlugBox[] GetGPlugs(Structure s)
		{
			List<GPlugBox> gplugs = new List<GPlugBox>();
			foreach(Group g in s.Groups)
			{
				GPlugBox[] baseLevel = g.GetLowestLevel();
				gplugs.AddRange(baseLevel);
			}
			return gplugs.ToArray();
		}

		/// <summary>
		/// Returns the first plug box whose component is a T and Equals component, or null.
		/// </summary>
		public static GPlugBox GetPlugBox<T>(T component, Structure s)
		{
			GPlugBox[] gplugs = GetGPlugs(s);
			foreach(GPlugBox gp in gplugs)
			{
				if(gp.Component is T)
					if(gp.Component.Equals(component))
						return gp;
			}
			return null;
		}

		
		public static T[] Search<T>(Structure s) where T : Atom
		{			
			List<GPlugBox> gplugs = new List<GPlugBox>();
			gplugs.AddRange(Search(s, typeof(T)));
			List<T> ts = new List<T>();
			foreach(GPlugBox gp in gplugs)
			{
				ts.Add((T)gp.Component);
			}
			return ts.ToArray();
		}

		/// <summary>
		/// port is compared with the link's FromPort, the source side.
		/// </summary>
		public static bool IsConnected(GPlugBox source, GPlugBox target, int port)
		{
			foreach(GLink link in target.Structure.GLinks)
			{
				if(link.From == source && link.To == target && link.FromPort == port)
					return true;
			}
			return false;
		}

		public static bool IsConnected(GPlugBox source, GPlugBox target)
		{
			foreach(GLink link in target.Structure.GLinks)
			{
				if(link.From == source && link.To == target)
					return true;
			}
			return false;
		}


		public static bool IsConnected(GPlugBox source, Type target, Structure s)
		{
			GPlugBox[] gplugs = Search(s, target);
			foreach(GPlugBox tg in gplugs)
				if(IsConnected(source, tg))
					return true;
			return false;
		}

		public static bool IsConnected(GPlugBox source, Type target, Structure s, int port)
		{
			GPlugBox[] gplugs = Search(s, target);
			foreach(GPlugBox tg in gplugs)
				if(IsConnected(source, tg, port))
					return true;
			return false;
		}

		public static bool LeadsTo(GPlugBox source, GPlugBox target)
		{
			return LeadsTo(source, target, new List<GPlugBox>());
		}

		/// <summary>
		/// Depth-first walk along outgoing links, with visited stopping cycles; a path back to
		/// source counts. Example: with links A-&gt;B and B-&gt;C, LeadsTo(A, C) finds no direct
		/// A-&gt;C link, follows A-&gt;B, and succeeds at B.
		/// </summary>
		private static bool LeadsTo(GPlugBox source, GPlugBox target, List<GPlugBox> visited)
		{
			if(visited.Contains(source))
				return false;
			visited.Add(source);
			foreach(GLink link in source.Structure.GLinks)
			{
				if(IsConnected(source, target))
					return true;
				if(link.From == source)
					if(LeadsTo(link.To, target, visited))
						return true;
			}
			return false;
		}

		public static bool LeadsTo(GPlugBox source, Type target, Structure s)
		{
			GPlugBox[] gplugs = Search(s, target);
			foreach(GPlugBox tg in gplugs)
				if(LeadsTo(source, tg))
					return true;
			return false;
		}

		/// <summary>
		/// A source joined by several links is listed once per link.
		/// </summary>
		public static GPlugBox [] ConnectedTo(GPlugBox target)
		{
			List<GPlugBox> gplugs = new List<GPlugBox>();
			foreach(GLink link in target.Structure.GLinks)
			{
				if(link.To == target)
					gplugs.Add(link.From);
			}
			return gplugs.ToArray();
		}

		public static GPlugBox[] ConnectedFrom(GPlugBox source)
		{
			List<GPlugBox> gplugs = new List<GPlugBox>();
			foreach(GLink link in source.Structure.GLinks)
			{
				if(link.From == source)
					gplugs.Add(link.To);							
			}
			return gplugs.ToArray();
		}

		/// <summary>
		/// Example: a change of only GLinkSwapPorts and PlugBoxColorSet masks to zero and is not
		/// permanent, while GroupRenamed always makes it permanent.
		/// </summary>
		public static bool PermanentChange(StructureChangedEventArgs c)
		{			
			for(int i=0; i < c.Count; i++)
			{
				if((c.Info[i].Change & ~(Structure.Change.GLinkSwapPorts | Structure.Change.PlugBoxCloned | Structure.Change.PlugBoxColorSet))>0 || (c.Info[i].Change & Structure.Change.GroupRenamed) == Structure.Change.GroupRenamed)					
					return true;
			}
			return false;
		}
	}

}
