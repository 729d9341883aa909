/*
 * Keeps an editable, grouped view of a network of components on top of a private molecule
 * (StructureCore), which holds the atoms, the links and the control system. Public Add and Remove
 * calls update the molecule, fire one molecule change for the batch and then raise ChangedEvent.
 * MoleculeChangedListener mirrors changes that a manipulator made on the molecule by calling the
 * same private methods with the molecule flag false, so nothing is written back. The tops list,
 * the atom2box map and the name server are shared state that grouping, add and remove steps keep
 * in step. The control system runs through a ThreadedHelmsman that is created on first Run,
 * StepEpoch, StepSample or Reset, and ToXml and FromXml save and restore the name, base data,
 * topology and control system.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using System.Text.RegularExpressions;
using System.Text;
using System.IO;
using Jaltavan.Settings;
using Jaltavan.Learning;

namespace Jaltavan.Core
{
	/// <summary>
	/// The In and Out boxes set through InOut are filtered out of group selections, rejected by
	/// FormSnippet, left out of the saved topology and skipped by the public Remove.
	/// </summary>
	public class Structure : Atom, Helmsman, Resettable, Validatable, NamedItem, XmlSerializable, SettingProvider
	{
		/// <summary>
		/// Wraps a container that UnGroup took apart; passing it back to Group(GroupInfo[])
		/// re-forms that container from its current Members.
		/// </summary>
		public class GroupInfo
		{
			Group carcas;

			public GroupInfo(Group group)
			{
				this.carcas = group;
			}

			public Group Group
			{
				get { return carcas; }
			}
		}

		/// <summary>
		/// Bit flags; several can be or-ed into one ChangeInfo, as Remove does with GroupRemoved |
		/// LinkRemoved. The kinds from LayoutChanged to StructureNameChanged fall inside
		/// HighLevelMask, so change &amp; HighLevelMask is non-zero for them. ControlSystem,
		/// Location and Name share values with ControlSystemChanged, LayoutChanged and
		/// GroupRenamed, so a test for one matches the other.
		/// </summary>
		public enum Change : int
		{
			GroupAdded = 1,
			GroupRemoved = 4,
			LinkAdded = 2,
			LinkRemoved = 8,
			ControlSystemChanged = 64,
			LinkZToggled = 16,
			LayoutChanged = 0x1000,
			ModeChanged = 0x2000,
			GroupRenamed = 0x4000,
			GroupUnGrouped = 0x8000,
			GroupShattered = 0x16000,
			StructureNameChanged = 0x80000,
			HighLevelMask = 0xFF000,
			// Changes that leave the topology as it was: swapped link ports, a cloned box, a new
			// box colour.
			GLinkSwapPorts = 0x100000,
			PlugBoxCloned = 0x200000,
			PlugBoxColorSet = 0x400000,
			// A property of a component was changed (the batch optimizer's view reloads on it).
			GenericComponentPropertyChanged = 0x20000000,
			// The names the designer's views use for these changes, and kinds only they tell.
			ControlSystem = ControlSystemChanged,
			Location = LayoutChanged,
			Name = GroupRenamed,
			Dependency = 0x800000,
			Selection = 0x1000000,
			MinorGroupChange = 0x2000000,
			UpdateExistingUnit = 0x4000000,
			UpdateGroup = 0x8000000,
			Validation = 0x10000000
		}

		/// <summary>
		/// The three events keep their handlers in private delegate fields so that OnChange,
		/// OnSelectionEvent and OnProgressUpdate can invoke them directly.
		/// </summary>
		private SomeEventHandler<Structure, StructureChangedEventArgs> bf;
        public event SomeEventHandler<Structure, StructureChangedEventArgs> ChangedEvent 
        {
            add { bf = (SomeEventHandler<Structure, StructureChangedEventArgs>)Delegate.Combine(bf, value); }
            remove { bf = (SomeEventHandler<Structure, StructureChangedEventArgs>)Delegate.Remove(bf, value); }
        }
		private SomeEventHandler<Structure, StructureSelection> bg;
        public event SomeEventHandler<Structure, StructureSelection> SelectionEvent 
        {
            add { bg = (SomeEventHandler<Structure, StructureSelection>)Delegate.Combine(bg, value); }
            remove { bg = (SomeEventHandler<Structure, StructureSelection>)Delegate.Remove(bg, value); }
        }
		private SomeEventHandler<Structure, ProgressUpdateArgument> bh;
        public event SomeEventHandler<Structure, ProgressUpdateArgument> ControlSystemEvent 
        {
            add { bh = (SomeEventHandler<Structure, ProgressUpdateArgument>)Delegate.Combine(bh, value); }
            remove { bh = (SomeEventHandler<Structure, ProgressUpdateArgument>)Delegate.Remove(bh, value); }
        }

		private struct LinksTF
		{
			public GLink[] To;
			public GLink[] From;

			public LinksTF(GLink[] to, GLink[] from)
			{
				To = to;
				From = from;
			}
		}

		/// <summary>
		/// Set by Run, StepEpoch and StepSample, and recomputed by Halt from the helmsman's Ready
		/// flag.
		/// </summary>
		public bool CSIsRunning;
		/// <summary>
		/// Owns the atoms, links and control system; this class keeps only the boxes and groups
		/// laid over them.
		/// </summary>
		private StructureCore molly;
		/// <summary>
		/// Set together with Out by InOut; IsSubLevel, InOut(out, out) and Sever all test In for
		/// null.
		/// </summary>
		private Group In = null;
		private Group Out = null;
		/// <summary>
		/// Top-level groups in the order they were added; grouping, ungrouping, adding and removing
		/// move entries in and out, and Groups returns a copy.
		/// </summary>
		private List<Group> tops = new List<Group>();
		private GLink[] allLinks = new GLink[0];
		private StructureSelection selected = StructureSelection.Empty;
		private Jaltavan.Util.NameServer nameServer;
		/// <summary>
		/// Maps each component to the box that shows it. Add fills it in its lowest-level loop,
		/// hidden-host lookup and the guid indexer read it, and Remove empties it atom by atom.
		/// </summary>
		private Dictionary<Atom, GPlugBox> atom2box = new Dictionary<Atom, GPlugBox>();
		private Thread sisyphus;
		/// <summary>
		/// Created lazily by Run, StepEpoch, StepSample and Reset, and dropped by the ControlSystem
		/// setter so that the next run binds to the new system.
		/// </summary>
		private ThreadedHelmsman lasseBerghagen;
		/// <summary>
		/// Set by MoleculeChangedListener when a removed atom carries links, and consumed once by
		/// the private Remove so that those links appear in its change event.
		/// </summary>
		private Molecule.MoleculeArgs bufferedArg = null;
		/// <summary>
		/// True only while the XML constructor runs FromXml; during that time Validate reports true
		/// without asking the control system.
		/// </summary>
		private bool NoValidation = false;

		ThreadPriority prio = ThreadPriority.Normal;
		internal bool WasLastValid = true;
		/// <summary>
		/// Created on the first GetSettings call and reused after that.
		/// </summary>
		private StructureSettingsRedux set;

		/// <summary>
		/// Routes this object's errors to the context and the molecule's errors through
		/// HandleErrorRouting, then attaches the default control system. The name server has to
		/// exist before any box is named.
		/// </summary>
		public Structure(Context ctx)
		{
			base.ErrorDetected += new ReportErrorEventHandler(ctx.OnErrorDetected);
			base.Context = ctx;

			setupNameServer();

			molly = new StructureCore(ctx);
			molly.ErrorDetected += new ReportErrorEventHandler(this.HandleErrorRouting);
			this.ControlSystem = GSysLib.GControlSystemLib.GetDefault();
		}

		/// <summary>
		/// Built like the other constructor but without a default control system up front, because
		/// FromXml attaches one and falls back to the default itself; validation is suppressed
		/// while it loads.
		/// </summary>
		public Structure(Context ctx, XmlDocument xml)
		{
			base.ErrorDetected += new ReportErrorEventHandler(ctx.OnErrorDetected);
			base.Context = ctx;

			setupNameServer();

			molly = new StructureCore(ctx);
			molly.ErrorDetected += new ReportErrorEventHandler(this.HandleErrorRouting);
			
			NoValidation = true;
			this.FromXml(xml);
			NoValidation = false;
		}

		#region setupNameServer
		/// <summary>
		/// Names reject every character that is invalid in a file name, plus the characters from
		/// the InvalidStructureNameChars setting, which has its own default.
		/// </summary>
		private void setupNameServer()
		{
			List<char> invalidNameChars = new List<char>(Path.GetInvalidFileNameChars());
			string invalidChars = ConfigManager.GetParam("InvalidStructureNameChars", " \u00A0%()[]{}.#@!^*+-");
			invalidNameChars.AddRange(invalidChars.ToCharArray());
			nameServer = new Jaltavan.Util.NameServer(invalidNameChars.ToArray());
		}
		#endregion
		#region DuplicateFilter
		/// <summary>
		/// Expects g sorted so that equal references sit next to each other, and yields each
		/// distinct element once while skipping In and Out. For [a, a, In, b] it yields a, the
		/// inner while passes over the second a and In, and then b is yielded.
		/// </summary>
		private IEnumerable<T> DuplicateFilter<T>(T[] g) where T : class
		{
			if (g != null && g.Length > 0)
			{
				if (g[0] != In && g[0] != Out) yield return g[0];
				int i;
				for (i = 0; i < g.Length; )
				{
					while (++i < g.Length && (g[i] == g[i - 1] || g[i] == In || g[i] == Out)) ;
					if (i < g.Length) yield return g[i];
				}
			}
		}
		/// <summary>
		/// Same walk as DuplicateFilter; Remove passes the caller's array unsorted, so only
		/// duplicates that sit next to each other are dropped.
		/// </summary>
		private IEnumerable<Group> InOutDuplicateFilter(Group[] g)
		{
			if (g != null && g.Length > 0)
			{
				if (g[0] != In && g[0] != Out) yield return g[0];
				int i;
				for (i = 0; i < g.Length; )
				{
					while (++i < g.Length && (g[i] == g[i - 1] || g[i] == In || g[i] == Out)) ;
					if (i < g.Length) yield return g[i];
				}
			}
		}
		#endregion

		#region Grouping and Structuring
		/// <summary>
		/// Both boxes are added like any group, so they get names and enter the molecule and tops;
		/// the molecule then records their components as its in and out atoms.
		/// </summary>
		public void InOut(GPlugBox frontCoupling, GPlugBox endCoupling)
		{
			if (frontCoupling == null || endCoupling == null) throw new ArgumentNullException("front " + (frontCoupling == null ? "==" : "!=") + " null\t end " + (endCoupling == null ? "==" : "!=") + " null");
			this.In = frontCoupling;
			this.Out = endCoupling;
			this.Add(this.In, this.Out);
			molly.SetInOut(frontCoupling, endCoupling);
		}
		/// <summary>
		/// Returns false and two nulls until InOut(front, end) has been called.
		/// </summary>
		public bool InOut(out GPlugBox frontCoupling, out GPlugBox endCoupling)
		{
			frontCoupling = (GPlugBox)this.In;
			endCoupling = (GPlugBox)this.Out;
			return this.In != null;
		}
		/// <summary>
		/// Uses the private Remove, which skips the In and Out filter of the public one, and
		/// returns the links cut off with both boxes.
		/// </summary>
		public GLink[] Sever(out GPlugBox frontCoupling, out GPlugBox endCoupling)
		{
			frontCoupling = (GPlugBox)this.In;
			endCoupling = (GPlugBox)this.Out;
			if (this.In == null) return new GLink[0];
			return this.Remove(true, this.In, this.Out);
		}

		/// <summary>
		/// PGroup does the work. The event reports the old groups as removed and the new container
		/// as added, and the container becomes the selection.
		/// </summary>
		public Group Group(params Group[] group)
		{
			Group g = PGroup(group);
			this.OnChange(new ChangeInfo(Structure.Change.GroupRemoved, group), new ChangeInfo(Structure.Change.GroupAdded, g));
			this.Selected = new StructureSelection(g);
			return g;
		}
		/// <summary>
		/// Throws on null or on fewer than two groups. Members leave tops before the Container is
		/// built, and the container's name is made unique through the name server.
		/// </summary>
		private Group PGroup(Group[] group)
		{
			if (group == null) throw new ArgumentNullException();
			if (group.Length < 2) throw new ArgumentException("You need at least two groups to group.");
			foreach (Group g in group) tops.Remove(g);
			Container c = new Container(this, group);
			tops.Add(c);
			c.Name = this.GetNextName(c.Name, c.DefaultName);
			return c;
		}
		/// <summary>
		/// For each container, members leave tops and are placed relative to it: the container's
		/// location is subtracted, then location and size go through MembWiseDiv with the
		/// container's size. This is the reverse order of the MembWiseProd-then-add step in
		/// PUnGroup. Members then point at the container, and the renamed containers become the
		/// selection.
		/// </summary>
		public void Group(params GroupInfo[] group)
		{
			List<Group> g = new List<Group>();
			List<Group> set = new List<Group>();
			Group cont;
			foreach (GroupInfo gi in group)
			{
				cont = gi.Group;
				foreach (Group m in cont.Members)
				{
					this.tops.Remove(m);
					set.Add(m);
					m.Location = (m.Location - cont.Location).MembWiseDiv(cont.Size);
					m.Size = m.Size.MembWiseDiv(cont.Size);
					m.ParentGroup = cont;
				}
				this.tops.Add(cont);
				g.Add(cont);
				((DNamedItem)cont).Name = this.GetNextName(((DNamedItem)cont).Name, null);
			}
			Group[] gg = g.ToArray();
			this.OnChange(new ChangeInfo(Structure.Change.GroupRemoved, set.ToArray()), new ChangeInfo(Structure.Change.GroupAdded, gg));
			this.Selected = new StructureSelection(gg);
		}
		/// <summary>
		/// Base-level groups have nothing to take apart, so they move from the work list into tbs
		/// and only rejoin the final selection. j indexes extra and steps back on each removal: for
		/// [A, b, C] with b base-level, b is taken at j = 1, j drops to 0, and C is then read at j
		/// = 1.
		/// </summary>
		public GroupInfo[] UnGroup(params Group[] group)
		{
			List<Group> extra = new List<Group>(group);
			List<Group> tbs = new List<Group>();
			for (int i = 0, j = 0; i < group.Length; i++, j++)
			{
				if (group[i] == null) throw new ArgumentNullException("group[" + i + "]");
				if (group[i].IsSubGroup) throw new ArgumentException("Group is sub-group.", "group[" + i + "]");
				if (group[i].IsBaseLevel)
				{
					tbs.Add(extra[j]);
					extra.RemoveAt(j--);
				}
			}
			// group is replaced by the trimmed list only when something was taken out.
			if (extra.Count != group.Length)
			{
				group = extra.ToArray();
			}
			List<Group> toBeGroup = new List<Group>();
			// One GroupInfo per container, in input order, so the caller can hand them to
			// Group(GroupInfo[]) to re-form the same containers.
			GroupInfo[] gInfo = new GroupInfo[group.Length];
			for (int i = 0; i < group.Length; i++)
			{
				toBeGroup.AddRange(PUnGroup(group[i]));
				gInfo[i] = new GroupInfo(group[i]);
			}
			this.OnChange(new ChangeInfo(Structure.Change.GroupRemoved, group), new ChangeInfo(Structure.Change.GroupAdded, toBeGroup.ToArray()));
			toBeGroup.AddRange(tbs);
			this.Selected = new StructureSelection(toBeGroup.ToArray());
			return gInfo;
		}
		/// <summary>
		/// Frees the container's name, then takes member positions out of the container's frame:
		/// MembWiseProd with the container size, then the container location added. Members lose
		/// their parent and join tops.
		/// </summary>
		private Group[] PUnGroup(Group group)
		{
			this.ClearName(group.Name);
			tops.Remove(group);
			foreach (Group m in group.Members)
			{
				m.Location = m.Location.MembWiseProd(group.Size) + group.Location;
				m.Size = m.Size.MembWiseProd(group.Size);
				m.ParentGroup = null;
			}
			tops.AddRange(group.Members);
			return group.Members;
		}
		#endregion
		#region Atom Add, Remove
		public Group[] Add(params Group[] group)
		{
			return Add(true, group);
		}
		/// <summary>
		/// Adds each group and every lowest-level box inside it. With addToMollecule false (calls
		/// from MoleculeChangedListener), the molecule is left alone and no box events are
		/// subscribed, because the molecule already holds the atoms.
		/// </summary>
		private Group[] Add(bool addToMollecule, params Group[] group)
		{
			SortedDictionary<Atom, GPlugBox> a = new SortedDictionary<Atom, GPlugBox>(new HashCmp<Atom>());
			// Hidden boxes are swapped toward the end so that the second loop reaches them after
			// the boxes whose components it enters in atom2box; a collects component-to-box pairs
			// as a fallback for finding a hidden box's host. For [h1, b1, b2] with h1 hidden, h1
			// and b2 swap, l falls to 1 and the loop stops, giving [b2, b1, h1].
			for (int i = 0, l = group.Length - 1; i < l; i++)
			{
				GPlugBox k;
				if ((k = group[i] as GPlugBox) != null)
				{
					a.Add(k.Component, k);
					if (k.IsHidden)
					{
						for (; l > i && group[l] is GPlugBox && ((GPlugBox)group[l]).IsHidden; l--) ;
						Group c = group[l];
						group[l--] = group[i];
						group[i] = c;
					}
				}
			}
			List<Group> toAdd = new List<Group>();
			for (int i = 0; i < group.Length; i++)
			{
				Group g = group[i];
				GPlugBox k = g as GPlugBox;
				if (k != null)
				{
					if (k.IsHidden)
					{
						// A hidden box with no host gets one built from its Hidden component's
						// HostPortRef; the host box is looked up in atom2box first and then in a.
						PortRef hPref = k.Host;
						if (hPref == null)
						{
							Hidden hid = (Hidden)k.Component;
							InPortRef hInRef = hid.HostPortRef;
							GPlugBox host;
							if (!atom2box.TryGetValue(hInRef.Host, out host))
							{
								host = a[hInRef.Host];
							}
							hPref = new PortRef(host, hInRef.Port);
							k.Host = hPref;
						}
						// The host's parent container takes the hidden box, and any box it hands
						// back is removed from the structure.
						GPlugBox gb_new = ((Container)k.Host.Box.ParentGroup).SetHiddenPreProcessor(k);
						if (gb_new != null)
						{
							this.Remove(gb_new);
						}
					}
					else if (k.Component is SignalEmitter && k.Component is SignalReciever)
					{
						// A box whose component both emits and receives signals is wrapped in a
						// new Container, which replaces it in the array that is returned.
						group[i] = g = new Container(this, g);
					}
				}

				List<Group> par = new List<Group>();
				foreach (GPlugBox box in g.GetLowestLevel())
				{
					// The default name is passed only when it differs from the box's current name;
					// otherwise null is passed.
					box.Name = GetNextName(box.Name, box.DefaultName == box.Name ? null : box.DefaultName);
					if (addToMollecule)
					{
						molly.Add(box);
						box.RuleOrPropSwitch += new SomeEventHandler<Box, BoxPart>(this.PartSwitch);
						box.ErrorDetected += new ReportErrorEventHandler(this.HandleErrorRouting);
					}
					// Set on both paths, so boxes mirrored from the molecule can also be found by
					// their component later.
					atom2box[box.Component] = box;
					// Boxes inside a sub-group queue their parent for the climb below; hidden
					// boxes join neither tops nor the event.
					if (box.IsSubGroup) par.Add(box.ParentGroup);
					else if (!box.IsHidden)
					{
						tops.Add(box);
						toAdd.Add(box);
					}
				}

				// Climbs parent groups level by level. Each level is sorted and de-duplicated, and a
				// group met again on a higher level (its members sit at different depths) is passed
				// over, so a parent shared by many boxes is renamed and added to tops once.
				List<Group> climbed = new List<Group>();
				while (par.Count > 0)
				{
					Group[] set = par.ToArray();
					Array.Sort(set, new HashCmp<Group>());
					par.Clear();
					foreach (Group aG in DuplicateFilter(set))
					{
						if (climbed.Contains(aG)) continue;
						climbed.Add(aG);
						// Base-level groups keep their names; the others are renamed through the
						// name server.
						if (!aG.IsBaseLevel) aG.Name = this.GetNextName(aG.Name);
						if (aG.IsSubGroup) par.Add(aG.ParentGroup);
						else if (!tops.Contains(aG))
						{
							tops.Add(aG);
							toAdd.Add(aG);
						}
					}
				}
			}
			// The molecule change fires once for the whole call, not once per box.
			if (addToMollecule) molly.FireMoleculeChanged(Molecule.Change.AtomAdded);
			this.OnChange(new ChangeInfo(Structure.Change.GroupAdded, toAdd.ToArray()));
			// Returns the same array, in which some boxes may have been replaced by wrapping
			// containers.
			return group;
		}

		/// <summary>
		/// Drops In, Out, adjacent duplicates and any group that has In or Out among its Members,
		/// then removes the rest from the molecule as well.
		/// </summary>
		public GLink[] Remove(params Group[] group)
		{
			List<Group> ok = new List<Group>();
			foreach (Group aG in InOutDuplicateFilter(group))
			{
				bool yes = true;
				foreach (Group g in aG.Members) yes = yes && g != this.In && g != this.Out;
				if (yes) ok.Add(aG);
			}
			return Remove(true, ok.ToArray());
		}
		/// <summary>
		/// Returns the links removed along with the boxes. An empty group array returns an empty
		/// array and raises no event.
		/// </summary>
		private GLink[] Remove(bool fromMolecule, params Group[] group)
		{
			bool groupSet = false;
			List<Link> eR = new List<Link>();
			List<Atom> atms = new List<Atom>();
			List<Group> selGroups = null;
			// A copy of a group selection is pruned as groups go and written back only if it
			// shrank, so a removal that touches no selected group raises no selection event.
			if (this.selected.IsGroupSelection) selGroups = new List<Group>(this.selected.Groups);
			foreach (Group g in group)
			{
				// Names of base-level boxes are cleared in the inner loop by box name.
				if (!g.IsBaseLevel) this.ClearName(g.Name);
				groupSet = true;
				// Hidden boxes are not in tops; instead, their host's container gives up the
				// pre-processor on the host port.
				if (g is GPlugBox && ((GPlugBox)g).IsHidden)
				{
					((Container)((GPlugBox)g).Host.Box.ParentGroup).RemoveHiddenPreProcessor(((GPlugBox)g).Host.P);
				}
				else
				{
					this.tops.Remove(g);
					if (selGroups != null) selGroups.Remove(g);
				}
				foreach (GPlugBox box in g.GetLowestLevel())
				{
					this.ClearName(box.Name);
					// Removing a component from the molecule returns the links attached to it. On
					// the mirrored path the molecule has already removed them, so the links
					// buffered by MoleculeChangedListener are used once and then cleared.
					if (fromMolecule)
					{
						eR.AddRange(molly.Remove(box.Component));
					}
					else if (bufferedArg != null)
					{
						eR.AddRange(this.bufferedArg.Link);
						this.bufferedArg = null;
					}
					atms.Add(box.Component);
				}
			}
			if (groupSet)
			{
				foreach (Atom a in atms) this.atom2box.Remove(a);
				// Fires Change.All, not AtomRemoved, and only when boxes were removed from the
				// molecule here.
				if (fromMolecule && atms.Count > 0) molly.FireMoleculeChanged(Molecule.Change.All);
				// GLink.Cast turns each removed Link into a GLink for both the return value and
				// the event.
				GLink[] ret = eR.ConvertAll<GLink>(GLink.Cast).ToArray();
				this.OnChange(new ChangeInfo(Structure.Change.GroupRemoved | Structure.Change.LinkRemoved, group, ret));
				if (selGroups != null && selGroups.Count != this.selected.Groups.Length) this.Selected = new StructureSelection(selGroups.ToArray());
				return ret;
			}
			return new GLink[0];
		}
		#endregion
		#region Link Add, Remove, Get
		public void Add(params GLink[] link)
		{
			Add(true, link);
		}

		/// <summary>
		/// Every link enters the molecule when toMolecule is true, but links that leave a hidden
		/// box are kept out of the change event, matching GLinks.
		/// </summary>
		public void Add(bool toMolecule, params GLink[] link)
		{
			List<GLink> addLink = new List<GLink>();
			for (int i = 0; i < link.Length; i++)
			{
				if (toMolecule) molly.Add(link[i]);
				if (!link[i].From.IsHidden) addLink.Add(link[i]);
			}
			if (toMolecule) molly.FireMoleculeChanged(Molecule.Change.LinkAdded);
			this.OnChange(new ChangeInfo(Structure.Change.LinkAdded, addLink.ToArray()));
		}

		public void Remove(params GLink[] link)
		{
			Remove(true, link);
		}

		/// <summary>
		/// Links that leave hidden boxes are removed from the molecule but not reported, as in Add.
		/// A link selection is pruned of the removed links and rewritten only if it shrank.
		/// </summary>
		private void Remove(bool fromMolecule, params GLink[] link)
		{
			List<GLink> remLink = new List<GLink>();


			if (fromMolecule)
			{
				foreach (Link l in link) molly.Remove(l);
			}
			foreach (GLink l in link)
			{
				if (!l.From.IsHidden)
				{
					remLink.Add(l);
				}
			}
			if (!this.selected.IsGroupSelection)
			{
				List<GLink> links = new List<GLink>(this.selected.GLinks);
				foreach (GLink l in link) links.Remove(l);
				if (links.Count < this.selected.GLinks.Length) this.Selected = new StructureSelection(links.ToArray());
			}
			if (fromMolecule) molly.FireMoleculeChanged(Molecule.Change.LinkRemoved);
			this.OnChange(new ChangeInfo(Structure.Change.LinkRemoved, remLink.ToArray()));
		}

		/// <summary>
		/// The argument is not used; listeners get a GroupRenamed change that names no group.
		/// </summary>
		internal void IAmRenamed(Group g)
		{
			this.OnChange(new ChangeInfo(Structure.Change.GroupRenamed));
		}

		public GLink[] GetLinks(GPlugBox from, GPlugBox to)
		{
			return molly.GetLinks(from.Component, to.Component);
		}
		/// <summary>
		/// Results for each lowest-level box are concatenated without removing repeats.
		/// </summary>
		public GLink[] GetAllLinksTo(params Group[] group)
		{
			System.Collections.ArrayList ret = new System.Collections.ArrayList();
			foreach (Group g in group)
			{
				foreach (GPlugBox box in g.GetLowestLevel())
				{
					ret.AddRange(molly.GetAllLinksTo(box));
				}
			}
			return (GLink[])ret.ToArray(typeof(GLink));
		}
		public GLink[] GetAllLinksTo(GPlugBox box, int port)
		{
			return molly.GetAllLinksTo(box, port);
		}
		public GLink[] GetAllInternalLinks(params Group[] group)
		{
			return InternalLinks(true, group);
		}
		/// <summary>
		/// Keeps the links that GetAllLinksTo finds for the groups' boxes whose From box is also
		/// one of those boxes. A BinarySearch miss is confirmed by a linear scan before the link is
		/// dropped. With pruneHidden the scan does not run, so any miss, and any link from a hidden
		/// box, is dropped.
		/// </summary>
		private GLink[] InternalLinks(bool pruneHidden, params Group[] group)
		{
			List<GLink> ret = new List<GLink>();
			List<GPlugBox> set = new List<GPlugBox>();
			foreach (Group g in group)
			{
				GPlugBox[] gb = g.GetLowestLevel();
				set.AddRange(gb);
				ret.AddRange(GetAllLinksTo(gb));
			}
			GPlugBox[] set1 = set.ToArray();
			if (set1.Length > 1)
			{
				// BinarySearch below needs this array sorted with the same default ordering.
				Array.Sort(set1);
			}
			for (int i = 0; i < ret.Count; i++)
			{
				if ((pruneHidden && ret[i].From.IsHidden) || Array.BinarySearch(set1, ret[i].From) < 0)
				{
					bool found = false;
					for (int j = 0; !pruneHidden && j < set1.Length; j++)
					{
						if (found = set1[j] == ret[i].From) break;
					}
					if (!found) ret.RemoveAt(i--);
				}
			}
			return ret.ToArray();
		}
		/// <summary>
		/// Gathers both link arrays that GetAllLinks returns for every lowest-level box, then sorts
		/// them by hash. Both copies of any link listed twice are removed: a link from a to b with
		/// both boxes inside is listed twice and dropped, while one to an outside box is listed
		/// once and kept.
		/// </summary>
		public GLink[] GetAllPublicLinks(params Group[] group)
		{
			List<GLink> ret = new List<GLink>();
			foreach (Group g in group)
			{
				foreach (GPlugBox box in g.GetLowestLevel())
				{
					GLink[][] set = molly.GetAllLinks(box);
					ret.AddRange(set[0]);
					ret.AddRange(set[1]);
				}
			}
			ret.Sort(new HashCmp<GLink>());
			for (int i = 1; i < ret.Count; i++)
			{
				if (ret[i] == ret[i - 1])
				{
					// i is set back one so that, after the loop's increment, the element that
					// moved into the freed slot is compared with the one before it.
					ret.RemoveRange(i = i - 1, 2);
				}
			}
			return ret.ToArray();
		}
		#endregion
		#region Explicit Get and Set
		/// <summary>
		/// True while no In box has been set.
		/// </summary>
		public bool IsSubLevel
		{
			get { return this.In == null; }
		}

		public StructureSelection Selected
		{
			get { return this.selected; }
			// Private setter; each assignment raises SelectionEvent.
			private set
			{
				this.selected = value;
				this.OnSelectionEvent();
			}
		}

		public Group[] Groups
		{
			get { return tops.ToArray(); }
		}

		/// <summary>
		/// Built from the molecule's links on every call, leaving out links that leave hidden
		/// boxes.
		/// </summary>
		public GLink[] GLinks
		{
			get
			{
				List<GLink> gl = new List<GLink>();
				foreach (Link l in molly.Links)
				{
					GLink g = (GLink)l;
					if (!g.From.IsHidden)
						gl.Add(g);
				}
				return gl.ToArray();
			}
		}

		public GControlSystem ControlSystem
		{
			get
			{
				return (GControlSystem)molly.ControlSystem;
			}
			// Halts a running system first. If the helmsman is still not Ready, a warning is
			// raised and the old system stays. Otherwise the helmsman is dropped, so the next Run,
			// StepEpoch, StepSample or Reset builds one for the new system.
			set
			{
				this.Halt();
				if (lasseBerghagen != null && !lasseBerghagen.Ready)
				{
					OnErrorDetected("Change Error", "Could not change control system since the old one is still running and refuses to stop.", ErrorAlert.Warning, ErrorReportStyle.AllowCaption);
					return;
				}

				molly.SetControlSystem(value);
				lasseBerghagen = null;
				this.OnChange(new ChangeInfo(Structure.Change.ControlSystemChanged));
			}
		}

		public Atom[] Components
		{
			get { return molly.AllComponents(); }
		}

		/// <summary>
		/// Returns null when the molecule has no atom with that guid or when no box is mapped to
		/// that atom.
		/// </summary>
		public GPlugBox this[string guid]
		{
			get
			{
				GPlugBox ret = null;
				Atom a = molly[guid];
				if (a != null)
				{
					this.atom2box.TryGetValue(a, out ret);
				}
				return ret;
			}
		}
		#endregion
		#region Snippet and Link and Select and Stuff
		/// <summary>
		/// Throws if any group, or any of its base-level groups, is In or Out. Links from hidden
		/// boxes are kept in the snippet.
		/// </summary>
		public Snippet FormSnippet(Group[] group)
		{

			if (group == null || group.Length == 0) throw new ArgumentException("No Groups provided. Need at least one Group.");
			foreach (Group g in group)
			{
				if (g == this.In || g == this.Out)
					throw new ArgumentException("Cannot include In or Out in a snippet");
				foreach (Group subg in g.GetBaselevel())
				{
					if (subg == this.In || subg == this.Out)
						throw new ArgumentException("Cannot include In or Out in a snippet");
				}
			}

			return new Snippet(group, InternalLinks(false, group));
		}
		
		public bool Containes(GPlugBox from, int fromPort, GPlugBox to, int toPort)
		{
			return molly.Containes(from, fromPort, to, toPort);
		}

		public bool ContainesLinkFrom(GPlugBox gPlugBox, int p)
		{
			return molly.ContainsLinkFrom(gPlugBox, p);
		}

		public bool ContainesLinkTo(GPlugBox gPlugBox, int p)
		{
			return molly.ContainsLinkTo(gPlugBox, p);
		}

		/// <summary>
		/// Sets the field directly and raises the selection event itself.
		/// </summary>
		public void UnselectAll()
		{
			this.selected = new StructureSelection(new Group[0]);
			this.OnSelectionEvent();
		}
		/// <summary>
		/// Sorts the caller's array in place, then keeps the distinct groups other than In and Out;
		/// a shorter result is copied into an array of the right size.
		/// </summary>
		public void Select(Group[] groups)
		{
			Array.Sort(groups, new HashCmp<Group>());
			Group[] sGroup = new Group[groups.Length];
			int count = 0;
			foreach (Group g in DuplicateFilter<Group>(groups)) sGroup[count++] = g;
			if (count == groups.Length) this.Selected = new StructureSelection(sGroup);
			else
			{
				Group[] newSel = new Group[count];
				Array.Copy(sGroup, newSel, count);
				this.Selected = new StructureSelection(newSel);
			}
			this.OnSelectionEvent();
		}
		/// <summary>
		/// Merges both arrays and sorts them by hash so that repeats sit next to each other before
		/// they are dropped.
		/// </summary>
		public void Select(Group[] groups_1, Group[] groups_2)
		{
			List<Group> set = new List<Group>(groups_1.Length + groups_2.Length);
			set.AddRange(groups_1);
			set.AddRange(groups_2);
			set.Sort(new HashCmp<Group>());
			for (int i = 1; i < set.Count; i++)
			{
				if (set[i] == set[i - 1] || set[i] == In || set[i] == Out)
				{
					set.RemoveAt(i--);
				}
			}
			this.Selected = new StructureSelection(set.ToArray());
			this.OnSelectionEvent();
		}
		public void Select(GLink[] links)
		{
			Array.Sort(links, new HashCmp<GLink>());
			GLink[] lSet = new GLink[links.Length];
			int i1 = 0;
			foreach (GLink l in DuplicateFilter<GLink>(links)) lSet[i1++] = l;
			if (i1 == links.Length) this.Selected = new StructureSelection(lSet);
			else
			{
				GLink[] newSelLinks = new GLink[i1];
				Array.Copy(lSet, newSelLinks, i1);
				this.Selected = new StructureSelection(newSelLinks);
			}
		}
		/// <summary>
		/// Concatenates the two arrays and hands them to Select(GLink[]), which sorts the caller's
		/// copy and drops repeats.
		/// </summary>
		public void Select(GLink[] links_1, GLink[] links_2)
		{
			GLink[] links = new GLink[links_1.Length + links_2.Length];
			links_1.CopyTo(links, 0);
			links_2.CopyTo(links, links_1.Length);
			this.Select(links);
		}
		#endregion
		#region Naming
		/// <summary>
		/// Naming goes through the name server built in setupNameServer; Remove and PUnGroup give
		/// dropped names back through ClearName.
		/// </summary>
		public bool Containes(string name)
		{
			return nameServer.Contains(name);
		}
		public bool Accepts(string name)
		{
			return nameServer.Accepts(name);
		}
		public string GetNextName(string name, string defaultName)
		{
			return nameServer.GetNextName(name, defaultName);
		}
		public string GetNextName(string name)
		{
			return nameServer.GetNextName(name);
		}

		public void ClearName(string name)
		{
			nameServer.ClearName(name);
		}
		#endregion

		/// <summary>
		/// Searches linearly through every lowest-level box under the top-level groups and returns
		/// the first with that name, or null.
		/// </summary>
		public GPlugBox GetPlugBox(string name)
		{
			List<GPlugBox> pBs = new List<GPlugBox>();
			foreach (Group g in this.Groups) pBs.AddRange(g.GetLowestLevel());
			for (int i = 0; i < pBs.Count; i++) if (pBs[i].Name == name) return pBs[i];
			return null;
		}

		/// <summary>
		/// Orders by GetHashCode and returns 0 only for the same reference; callers sort with it
		/// and then drop adjacent repeats.
		/// </summary>
		struct HashCmp<T> : IComparer<T> where T : class
		{
			#region IComparer<T> Members

			public int Compare(T x, T y)
			{
				if (x != y)
				{
					if (x.GetHashCode() <= y.GetHashCode()) return -1;
					else return 1;
				}
				else return 0;
			}

			#endregion

			#region IEqualityComparer<T> Members

			public bool Equals(T x, T y)
			{
				return x == y;
			}

			public int GetHashCode(T obj)
			{
				return obj.GetHashCode();
			}
			#endregion
		}

		/// <summary>
		/// Mirrors changes made on the molecule by a manipulator through the private Add and Remove
		/// with the molecule flag false, so the change is not applied a second time. Events with a
		/// null Manipulator are ignored.
		/// </summary>
		public void MoleculeChangedListener(Molecule m, Molecule.MoleculeArgs a)
		{
			if (a.Manipulator == null) return;
			switch (a.Change)
			{
				case Molecule.Change.AtomAdded:
					{
						GPlugBox box;
						// A Hidden atom gets a hidden box; any other atom is cast to GuiPlug.
						if (a.Atom is Hidden)
							box = new GPlugBox((Hidden)a.Atom, this);
						else
							box = new GPlugBox((GuiPlug)a.Atom, this);
						this.Add(false, box);
					} break;
				case Molecule.Change.AtomRemoved:
					{
						// Links that come with the removed atom are parked in bufferedArg for the
						// private Remove to report.
						if (a.Link != null && a.Link.Length > 0)
						{
							bufferedArg = a;
						}
						// The atom2box indexer throws KeyNotFoundException when no box is mapped
						// to the atom.
						this.Remove(false, this.atom2box[a.Atom]);
					} break;
				case Molecule.Change.LinkAdded:
					if (a.Link != null && a.Link.Length > 0)
					{
						// Array.CopyTo into a GLink[] needs every element to be a GLink and throws
						// otherwise.
						GLink[] links = new GLink[a.Link.Length];
						a.Link.CopyTo(links, 0);
						this.Add(false, links);
					} break;
				case Molecule.Change.LinkRemoved:
					if (a.Link != null && a.Link.Length > 0)
					{
						GLink[] links = new GLink[a.Link.Length];
						a.Link.CopyTo(links, 0);
						this.Remove(false, links);
					} break;
			}
		}

		#region Atom's events
		/// <summary>
		/// Passes the box's new forward rule, propagator or backward rule to the molecule; other
		/// BoxPart values are ignored.
		/// </summary>
		public void PartSwitch(Box box, BoxPart part)
		{
			switch (part)
			{
				case BoxPart.F:
					molly.SetForwardRule(null, box.Component, box.ForwardUpdate); break;
				case BoxPart.P:
					molly.SetPropagator(null, box.Component, box.Propagator); break;
				case BoxPart.B:
					molly.SetBackwardRule(null, box.Component, box.BackUpdate); break;
			}
		}
		#endregion

		#region OnEvent functions
		public void OnCosmeticUpdate()
		{
			this.OnChange(new ChangeInfo(Structure.Change.LayoutChanged));
		}
		/// <summary>
		/// Pauses a running control system before announcing the mode change.
		/// </summary>
		public void OnModeChanged()
		{
			this.Pause();
			this.OnChange(new ChangeInfo(Structure.Change.ModeChanged));
		}

		/// <summary>
		/// The running flag in the argument is true while a helmsman exists and is not Ready.
		/// Exceptions from handlers are swallowed here and in the other raisers, and a handler that
		/// throws stops the ones after it in the invocation list.
		/// </summary>
		public void OnProgressUpdate()
		{
			try
			{
				if (bh != null)
				{
					ProgressUpdateArgument arg =	new ProgressUpdateArgument(
						(lasseBerghagen != null) && !(lasseBerghagen.Ready),
						molly.ProgressInfo
					);
					bh(this, arg);
				}
			}
			catch { }
		}

		public void OnSelectionEvent()
		{
			try
			{
				if (bg != null)
				{
					bg(this, this.selected);
				}
			}
			catch (Exception) { }
		}
		
		/// <summary>
		/// Wraps all the change infos in one StructureChangedEventArgs, so listeners get a batch
		/// such as the removed and added groups of a grouping.
		/// </summary>
		internal void OnChange(params ChangeInfo[] info)
		{
			try
			{
				if (bf != null)
				{
					bf(this, new StructureChangedEventArgs(info));
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Stamps this structure's GUID as the origin of errors from its boxes and molecule before
		/// passing them on.
		/// </summary>
		public virtual void HandleErrorRouting(object sender, ReportErrorEventArgs args)
		{
			if (args != null) args.Origin = GUID;
			OnErrorDetected(sender, args);
		}
		#endregion
		#region Run, Halt, StepEpoch, StepSample, Reset, Pause
		/// <summary>
		/// Creates the helmsman on first use. If it is busy (not Ready), the call is refused with
		/// an information message. Exceptions are reported rather than thrown.
		/// </summary>
		public void Run()
		{
			try
			{
				if (this.lasseBerghagen == null)
					this.lasseBerghagen = new ThreadedHelmsman(this.ControlSystem, new ErrorReporter(this.OnErrorDetected));
				else if (!this.lasseBerghagen.Ready)
				{
					this.OnErrorDetected("Execution", "Already running", ErrorAlert.Information, ErrorReportStyle.AllowCaption);
					return;
				}
				this.lasseBerghagen.Run();
				this.CSIsRunning = true;
			}
			catch (Exception e)
			{
				this.OnErrorDetected("CS Run", e.Message, ErrorAlert.Error, ErrorReportStyle.AllowCaption);
			}
		}
		/// <summary>
		/// Runs the control system on the caller's thread and pauses on any exception.
		/// </summary>
		private void safeRun()
		{
			try
			{
				this.ControlSystem.Run();
			}
			catch { Pause(); }
		}
		/// <summary>
		/// With no helmsman, it only clears the flag. Otherwise it halts a busy helmsman and sets
		/// the flag from whether it is still busy.
		/// </summary>
		public void Halt()
		{
			try
			{
				if (this.lasseBerghagen == null) { this.CSIsRunning = false;  return; }
				if (!lasseBerghagen.Ready) this.lasseBerghagen.Halt();
				this.CSIsRunning = !lasseBerghagen.Ready;
			}
			catch (Exception e)
			{
				this.OnErrorDetected("CS Halt", e.Message, ErrorAlert.Error, ErrorReportStyle.AllowCaption);
			}
		}
		/// <summary>
		/// Uses the same lazy creation and busy check as Run, then steps one epoch.
		/// </summary>
		public void StepEpoch()
		{
			try
			{
				if (this.lasseBerghagen == null)
					this.lasseBerghagen = new ThreadedHelmsman(this.ControlSystem, new ErrorReporter(this.OnErrorDetected));
				else if (!this.lasseBerghagen.Ready)
				{
					this.OnErrorDetected("Execution", "Already running", ErrorAlert.Information, ErrorReportStyle.AllowCaption);
					return;
				}
				this.lasseBerghagen.StepEpoch();
				this.CSIsRunning = true;
			}
			catch (Exception e)
			{
				this.OnErrorDetected("CS Epoch", e.Message, ErrorAlert.Error, ErrorReportStyle.AllowCaption);
			}
		}
		private void safeStepEpoch()
		{
			try
			{
				this.ControlSystem.StepEpoch();
			}
			catch { Pause(); }
		}
		/// <summary>
		/// The flag is set only for the length of the call.
		/// </summary>
		public void StepSample()
		{
			try
			{
				if (this.lasseBerghagen == null)
					this.lasseBerghagen = new ThreadedHelmsman(this.ControlSystem, new ErrorReporter(this.OnErrorDetected));
				else if (!this.lasseBerghagen.Ready)
				{
					this.OnErrorDetected("Execution", "Already runninig", ErrorAlert.Information, ErrorReportStyle.AllowCaption);
					return;
				}
				this.CSIsRunning = true;
				this.lasseBerghagen.StepSample();
				this.CSIsRunning = false;
			}
			catch (Exception e)
			{
				this.OnErrorDetected("CS Batch", e.Message, ErrorAlert.Error, ErrorReportStyle.AllowCaption);
			}
		}
		/// <summary>
		/// Creates the helmsman if needed; unlike Run, it does not check Ready first.
		/// </summary>
		public override void Reset()
		{
			try
			{
				if (this.lasseBerghagen == null)
					this.lasseBerghagen = new ThreadedHelmsman(this.ControlSystem, new ErrorReporter(this.OnErrorDetected));
				this.lasseBerghagen.Reset();
			}
			catch (Exception e)
			{
				this.OnErrorDetected("CS Reset", e.Message, ErrorAlert.Error, ErrorReportStyle.AllowCaption);
			}
		}
		/// <summary>
		/// Does nothing unless a busy helmsman exists; errors are swallowed.
		/// </summary>
		public void Pause()
		{
			try
			{
				if (this.lasseBerghagen != null && !this.lasseBerghagen.Ready)
					this.lasseBerghagen.Pause();
			}
			catch { }
		}
		#endregion
		#region Validate
		/// <summary>
		/// Reports true without asking the control system while loading from XML or when no control
		/// system exists. A null error report goes out before the control system is asked.
		/// </summary>
		public bool Validate()
		{
			if (!NoValidation && this.ControlSystem != null)
			{
				this.OnErrorDetected(this, null);
				return this.WasLastValid = this.ControlSystem.Validate();
			}
			else return this.WasLastValid = true;
		}
		#endregion

		#region NamedItem Members

		/// <summary>
		/// Stored on the molecule; setting it raises StructureNameChanged even when the value is
		/// unchanged.
		/// </summary>
		public string Name
		{
			get
			{
				return molly.Name;
			}
			set
			{
				molly.Name = value;
				this.OnChange(new ChangeInfo(Structure.Change.StructureNameChanged));
			}
		}

		#endregion
		#region XmlSerializable
		/// <summary>
		/// Each part is read in its own try, so a missing or broken part is reported and the rest
		/// still loads. The control system is attached before the topology, so boxes and links
		/// enter a molecule that already has it. In and Out are not restored here.
		/// </summary>
		public override void FromXml(XmlDocument xml)
		{
			OnErrorDetected(null);
			OnErrorDetected("Reload", "Reloading from XML started.", ErrorAlert.Information, ErrorReportStyle.AllowCaption);
			try { this.Name = xml.SelectSingleNode("//Structure/Name").InnerText; }
			catch { OnErrorDetected("XML extraction", "Cannot extract Name from XML", ErrorAlert.Information, ErrorReportStyle.None); }
			try { this.GUID = xml.SelectSingleNode("//Structure/Base/" + XMLProducer.HEADER).Attributes.GetNamedItem(XMLProducer.ID).Value; }
			catch { OnErrorDetected("XML extraction", "Cannot extract GUID from XML", ErrorAlert.Information, ErrorReportStyle.None); }

			GControlSystem gcs = null;
			try
			{
				XmlNode csXmlRoot = xml.SelectSingleNode("//Structure/ControlSystem");
				try
				{
					// The Type attribute holds the full type name that ToXml writes. A failed
					// lookup leaves gcs null, and the next block replaces it with the default.
					gcs = GSysLib.GControlSystemLib.GetInstance(csXmlRoot.Attributes.GetNamedItem("Type").InnerText);
					try
					{
						XmlDocument csXml = new XmlDocument();
						csXml.LoadXml(csXmlRoot.InnerXml);
						gcs.FromXml(csXml);
					}
					catch { OnErrorDetected("XML extraction", "Error loading ControlSystem XML", ErrorAlert.Error, ErrorReportStyle.None); }
				}
				catch { OnErrorDetected("ControlSystem", "Specified ControlSystem not found. Using default.", ErrorAlert.Error, ErrorReportStyle.None); }
			}
			catch { OnErrorDetected("XML extraction", "Cannot extract ControlSystem from XML. Using default.", ErrorAlert.Error, ErrorReportStyle.None); }

			try
			{
				// Goes through the ControlSystem setter, which halts and discards any helmsman.
				if (gcs == null) gcs = GSysLib.GControlSystemLib.GetDefault();
				this.ControlSystem = gcs;
			}
			catch { OnErrorDetected("!!!", "Error Attaching ControlSystem " + gcs.Name + ". Will retry with default.", ErrorAlert.Error, ErrorReportStyle.None); this.ControlSystem = GSysLib.GControlSystemLib.GetDefault(); }
			
			try
			{
				XmlNode topXml = xml.SelectSingleNode("//Structure/Topology");
				if (topXml != null && topXml.InnerXml.Length > 0)
				{
					XmlDocument topRoot = new XmlDocument();
					topRoot.LoadXml(topXml.InnerXml);
					// Groups are added to the molecule before links.
					Snippet s = new Snippet(topRoot, this);
					s.regenerate = false;
					this.Add(true, s.Groups);
					this.Add(true, s.Links);
				}
			}
			catch { OnErrorDetected("XML extraction", "Cannot extract Topology from XML", ErrorAlert.Error, ErrorReportStyle.None); }
		}

		/// <summary>
		/// Writes a Structure element with Name, Base, Topology and ControlSystem children, the
		/// layout FromXml reads back, into a memory stream, then loads that stream into a new
		/// XmlDocument.
		/// </summary>
		public override XmlDocument ToXml()
		{
			XmlDocument xmlRoot = new XmlDocument();
			XmlTextWriter xmlNew = new XmlTextWriter(new MemoryStream(), Encoding.UTF8);
			xmlNew.Formatting = Formatting.Indented;
			xmlNew.WriteStartDocument();
			xmlNew.WriteStartElement("Structure");
			xmlNew.WriteElementString("Name", this.Name);
			xmlNew.WriteStartElement("Base");
			XmlDocument baseXml = base.ToXml();
			if (baseXml != null && baseXml.HasChildNodes) xmlNew.WriteRaw(baseXml.LastChild.OuterXml);
			xmlNew.WriteEndElement();
			xmlNew.WriteStartElement("Topology");
			// Saves every top-level group except In and Out, because FormSnippet rejects
			// them.
			List<Group> savedTops = new List<Group>(tops);
			savedTops.Remove(this.In);
			savedTops.Remove(this.Out);
			if (savedTops.Count > 0)
				xmlNew.WriteRaw(this.FormSnippet(savedTops.ToArray()).ToXml().LastChild.OuterXml);
			xmlNew.WriteEndElement();
			xmlNew.WriteStartElement("ControlSystem");
			xmlNew.WriteAttributeString("Type", this.ControlSystem.GetType().FullName);
			baseXml = this.ControlSystem.ToXml();
			if (baseXml != null && baseXml.HasChildNodes) xmlNew.WriteRaw(baseXml.LastChild.OuterXml);
			xmlNew.WriteEndElement();
			xmlNew.WriteEndElement();
			xmlNew.WriteEndDocument();
			// Flush pushes buffered output into the stream, and rewinding lets Load read it from
			// the start.
			xmlNew.Flush();
			xmlNew.BaseStream.Position = 0;
			xmlRoot.Load(xmlNew.BaseStream);
			return xmlRoot;
		}

		#endregion
		#region Explicit Operators
		/// <summary>
		/// Gives direct access to the inner molecule.
		/// </summary>
		public static explicit operator Molecule(Structure s)
		{
			return s.molly;
		}
		#endregion
		#region SettingProvider
		public SettingTable GetSettings()
		{
			if (set != null) return set.GetSettings();
			return (set = new StructureSettingsRedux(this)).GetSettings();
		}
		#endregion


		/// <summary>
		/// Exposes Molecule's protected members to Structure and converts link results to GLink
		/// arrays; null boxes give empty arrays.
		/// </summary>
		private class StructureCore : Molecule
		{
			public StructureCore(Context ctx) : base(ctx) { }
			#region exposing internals
			/// <summary>
			/// Fires with null as the first argument, for batches that Structure made itself.
			/// </summary>
			public void FireMoleculeChanged(Molecule.Change change)
			{
				this.OnMoleculeChanged(null, change);
			}
			/// <summary>
			/// Registers the component together with the box's forward rule, propagator and
			/// backward rule.
			/// </summary>
			public void Add(GPlugBox box)
			{
				Attrib at = new Attrib(box.Component, box.ForwardUpdate, box.Propagator, box.BackUpdate);
				this.Add(at.atom, at);
			}
			public void Add(GLink gLink)
			{
				base.Add(gLink);
			}
			public Link[] Remove(Atom atom)
			{
				return base.Remove(atom);
			}
			public void Remove(Link link)
			{
				base.Remove(link);
			}
			public GLink[] GetLinks(Atom from, Atom to)
			{
				if (to == null || from == null) return new GLink[0];
				Link[] links = base.GetLinks(from, to);
				GLink[] links1 = new GLink[links.Length];
				links.CopyTo(links1, 0);
				return links1;
			}
			public GLink[] GetAllLinksTo(GPlugBox box)
			{
				if (box == null) return new GLink[0];
				Link[] links = base.GetAllLinksTo(box.Component);
				GLink[] links1 = new GLink[links.Length];
				links.CopyTo(links1, 0);
				return links1;
			}
			/// <summary>
			/// Any exception from the molecule yields an empty array.
			/// </summary>
			public GLink[] GetAllLinksTo(GPlugBox box, int port)
			{
				if (box == null) return new GLink[0];
				try
				{

					Link[] links = base.GetAllLinksTo(box.Component, port);
					GLink[] links1 = new GLink[links.Length];
					links.CopyTo(links1, 0);
					return links1;
				}
				catch { return new GLink[0]; }
			}
			public GLink[][] GetAllLinks(GPlugBox box)
			{
				return (GLink[][])base.GetAllLinks(box.Component);
			}
			public bool Containes(GPlugBox from, int fromPort, GPlugBox to, int toPort)
			{
				return base.GetLink(from.Component, fromPort, to.Component, toPort) != null;
			}
			public bool ContainsLinkFrom(GPlugBox gPlugBox, int p)
			{
				return this.GetAllLinksFrom(gPlugBox.Component, p).Length > 0;
			}
			public bool ContainsLinkTo(GPlugBox gPlugBox, int p)
			{
				return this.GetAllLinksTo(gPlugBox.Component, p).Length > 0;
			}
			public Atom[] AllComponents()
			{
				return base.Atoms;
			}
			public void SetControlSystem(ControlSystem cs)
			{
				this.ControlSystem = cs;
			}

			/// <summary>
			/// Stores the boxes' components, not the boxes.
			/// </summary>
			public void SetInOut(GPlugBox In, GPlugBox Out)
			{
				this.inOut = new Atom[] { In.Component, Out.Component };
			}
			#endregion
		}

	}
}
