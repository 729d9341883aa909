using System;
using Jaltavan.Core;

namespace Jaltavan.Data
{
	/// <summary>
	/// DataUnit supporting indexed set selection
	/// </summary>
	public class IndexedDataUnit : DataUnit
	{
		#region set selection & events
		/// <summary>
		/// Handlers receive the unit, a three-slot flag array (train, valid, test) and whether the
		/// change was flagged manual.
		/// </summary>
		public event IndexedDataUnitSelectionEventHandler SelectionChanged;
		IndexedDataUnit target;
		Selection[] selected;
		/// <summary>
		/// Set by FlagNextSelectManual and cleared after every fire, so it marks only the next
		/// selection event.
		/// </summary>
		bool man;

		SetType set;
		public SetType PreferedSet { get { return set; } set { set = value; } }
		/// <summary>resets the selection index-array</summary>
		public void ClearSelection()
		{
			// Slots whose input buffer is null stay false and keep a null selection, so
			// GetSelection returns null for them.
			bool[] changed = new bool[3];
			selected = new Selection[3];
			for (int i = 0; i < 3; i++)
			{
				if (changed[i] = inputBuffer[i] != null)
				{
					selected[i] = new Selection();
				}
			}
			FireSelectionChanged(changed);
		}
		/// <summary>
		/// Does nothing and fires no event when that set has no input buffer.
		/// </summary>
		public void ClearSelection(SetType set)
		{
			if (inputBuffer[(int)set] != null)
			{
				selected[(int)set] = new Selection();
				OnSelectionChanged(set);
			}
		}

		/// <summary>
		/// A set counts as having data only when its selection holds at least one row, so an empty
		/// selection hides the set.
		/// </summary>
		public override bool HasData(SetType type)
		{
			if (!base.HasData(type)) return false;
			Selection sel = GetSelection(type);
			if (sel.Count < 1) 
				return false;
			return true;
		}

		public void OnSelectionChanged(SetType set)
		{ 
			FireSelectionChanged(new bool[]{set == SetType.Train, set == SetType.Valid, set == SetType.Test});
		}
		public void OnSelectionChanged(bool train, bool valid, bool test)
		{
			FireSelectionChanged(new bool[]{train, valid, test});
		}
		/// <summary>fires the selection changed event, tagging the changed sets</summary>
		/// <param name="sets">bool array with the changed sets tagged as true (note! default sizeof is 3)</param>
		protected void FireSelectionChanged(params bool[] sets)
		{
			// Handler exceptions are swallowed so one failing listener cannot stop the manual flag
			// from being reset.
			if(SelectionChanged != null)
				try { SelectionChanged(this, sets, man); }
				catch (Exception) { }
			man = false;
		}

		public void FlagNextSelectManual() { man = true; }

		#endregion
		#region ctors
		/// <summary>
		/// Wraps a plain unit: selections start covering the source unit's rows, so this unit has
		/// no parent target and owns its filters.
		/// </summary>
		public IndexedDataUnit(DataUnit target) : base(new DataUnitRefFormat(target))
		{
			FinalInfo = target.Info;
			ReCalc(true);
			target.DataUnitChangedEvent += new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(TargetChanged);
			// The empty selections made here are replaced right after by ones built from the
			// source unit, and the event fires twice.
			ClearSelection();
			bool[] changed = new bool[3];
			selected = new Selection[3];
			for (int i = 0; i < 3; i++)
			{
				if (changed[i] = inputBuffer[i] != null)
				{
					selected[i] = new Selection(target, (SetType)i);
				}
			}
			FireSelectionChanged(changed);
		}
		/// <summary>
		/// Chained form: filters, recalculation and the unit name are delegated up to the parent,
		/// and selections start empty.
		/// </summary>
		public IndexedDataUnit(IndexedDataUnit target) : base(new DataUnitRefFormat(target))
		{
			ReCalc(true);
			this.target = target;
			target.DataUnitChangedEvent += new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(TargetChanged);
			ClearSelection();
		}
		#endregion
		#region filter stuff(a bit dirty)
		/// <summary>
		/// Returns the list of associated filters or - if the unit isnt an abstract 
		/// one - the target-units filter-list.
		/// </summary>
		public override System.Collections.Generic.IList<UnitFilter> Filters
		{
			get 
			{ 
				// Only the root of a chain keeps its own filter list; every chained unit reads and
				// writes the root's list.
				if (target == null) return base.Filters;
				else return target.Filters; 
			}
			protected set 
			{ 
				if (target != null) target.Filters = value;
				else base.Filters = value;
			}
		}
		public override void AddFilter(UnitFilter filter)
		{
			if (target!=null) target.AddFilter(filter);
			else base.AddFilter(filter);
		}
		#endregion
		/// <summary>
		/// A root unit rebuilds its selections from its own rows on a good change; a chained unit
		/// trims them to the new row counts and gives a set that has newly got data an empty one.
		/// </summary>
		public override void OnDataUnitChange(bool haserrors)
		{
			if (!haserrors)
			{
                if (target == null)
                {
                    bool[] changed = new bool[3];
                    selected = new Selection[3];
                    for (int i = 0; i < 3; i++)
                    {
                        if (inputBuffer[i] != null)
                        {
                            selected[i] = new Selection(this, (SetType)i);
                        }
                        // Marked true for every slot but never fired from here.
                        changed[i] = true;
                    }
                }
				else TrimSelection();
			}
			base.OnDataUnitChange(haserrors);
		}
		public override string Name
		{
			get 
			{ 
				if (target != null) return target.Name;
				else return ((DataUnitRefFormat)inFormat).SourceUnit.Name; 
			}
			set { }
		}
		/// <summary>
		/// Trims the selection of each signal of this unit to the actual number of indices(rows) available in it.
		/// </summary>
		protected void TrimSelection()
		{
			// Selections beyond the current row count are dropped so indices never point past the
			// data.
			if (selected == null) return;
			Signal data;
			for (int i = 0; i < 3; i++)
				if((data = this[(SetType)i]) != null)
				{
					// A set that got its data after this unit was made starts with none selected.
					if (selected[i] == null) selected[i] = new Selection();
					selected[i].Trim(data.Rows);
				}
		}	
		/// <summary>
		/// Flattens any dynamic filter-structure into a linear static one and deploys it 
		/// to the actual parent-unit
		/// </summary>
		public void FlattenAndDeployFilters()
		{
			if (Filters.Count > 0)
			{
				// Filters are copied out and the shared list cleared before redeploying, since the
				// root's list is the one being rebuilt.
				System.Collections.Generic.IList<UnitFilter> flist = Filters;
				CoreUnitFilter[] filters = new CoreUnitFilter[flist.Count];
				for (int i = 0; i < filters.Length; i++)
					filters[i] = (CoreUnitFilter)flist[i];
				flist.Clear();

				DataUnit target = ((DataUnitRefFormat)FindTarget().inFormat).SourceUnit;
				System.Collections.Generic.List<CoreUnitFilter> filterGroup = new System.Collections.Generic.List<CoreUnitFilter>();
				for (int i = 0; i < filters.Length; i++)
				{
					// Consecutive non-setting filters are grouped into one frame; a
					// setting-provider filter closes the group and is then added on its own.
					if (!(filters[i] is Jaltavan.Settings.SettingProvider)) filterGroup.Add(filters[i]);
					else
					{
						if (filterGroup.Count > 0)
							target.AddFilter(new FilterFrameGui(filterGroup));
						target.AddFilter(filters[i]);
						filterGroup.Clear();
					}
				}
				if (filterGroup.Count > 0) target.AddFilter(new FilterFrameGui(filterGroup));				
				target.ReCalc(false);
			}
		}
		/// <summary>
		/// Walks up the parent chain to the root unit, which is the one holding a reference format.
		/// </summary>
		private IndexedDataUnit FindTarget()
		{
			if (target != null) return target.FindTarget();
			else return this;
		}

		public override void ReCalc(bool full)
		{
			if (target != null) target.ReCalc(full);
			else base.ReCalc(full);
		}
		protected override void Fill()
		{
			if (inFormat == null)
				return;
			inFormat.FillData(this);
			InitialInfo = ((DataUnitRefFormat)inFormat).SourceUnit.Info;

			// Output is the same buffer as input; this unit filters by selection, not by copying
			// data.
			outputBuffer = inputBuffer;
			ReEval();
		}
		public Selection GetSelection(SetType set)
		{
			return selected[(int)set];
		}

		public void SetSelection(SetType set, Selection selection)
		{
			if (inputBuffer[(int)set] != null)
			{
				// The passed selection is trimmed in place to the row count and stored, not
				// copied.
				selection.Trim(inputBuffer[(int)set].Rows);
				selected[(int)set] = selection;
				OnSelectionChanged(set);
			}
		}
		private void TargetChanged(DataUnit sender, DataUnitChangedEventArgs e)
		{
			// A parent change with errors leaves this unit's data as it was.
			if (!e.HasErrors)
				base.ReCalc(true);
		}
		/// <summary>
		/// Requires a parent target; on a root unit target is null.
		/// </summary>
		public void CloneParentSelection(SetType set)
		{
			SetSelection(set, target.GetSelection(set).Clone());
		}
		public void SelectAll(SetType set)
		{
			SetSelection(set, new Selection(target, set));
		}
	}

} 
