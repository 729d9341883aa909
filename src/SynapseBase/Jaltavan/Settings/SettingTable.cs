/*
 * Holds an ordered list of settings, each with a category priority and a setting priority within
 * its category. The setter-only indexers stamp name, category and priorities onto a setting and
 * add it unless that category and name already exist. Missing priorities come from entries already
 * in the table. The scale methods remap priorities linearly into a given range. ForceCategory uses
 * them to merge every setting into one category while keeping the old ordering inside the setting
 * priority.
 */
using System;
using System.Collections.Generic;

using Jaltavan.Maths;

namespace Jaltavan.Settings
{
	public sealed class SettingTable : List<Setting>
	{
		public SettingTable() : base() { }
		public SettingTable(IEnumerable<Setting> settings)
		{
			this.AddRange(settings);
		}

		// merges setting tables
		public static SettingTable operator +(SettingTable p, SettingTable q)
		{
			SettingTable newPref = new SettingTable();

			newPref.AddRange(p);
			newPref.AddRange(q);
			
			return newPref;
		}

		public Setting this[string category, string name]
		{
			set
			{
				// A new setting goes after the others in its category: with setting priorities 1.0
				// and 2.0 it gets 3.0, and in an empty category it gets 1.0.
				this[category, GetDefaultCatPrio(category), name, GetMaxSettingPrio(category)+1.0] = value;
			}
		}

		public Setting this[string category, string name, double settingPriority]
		{
			set
			{
				this[category, GetDefaultCatPrio(category), name, settingPriority] = value;
			}
		}

		public Setting this[string category, double categoryPriority, string name]
		{
			set
			{
				this[category, categoryPriority, name, GetMaxSettingPrio(category)+1.0] = value;
			}
		}

		public Setting this[string category, double categoryPriority, string name, double settingPriority]
		{
			set
			{
				Setting s = value;

				s.Name = name;
				s.SettingPriority = settingPriority;

				s.Category = category;
				s.CategoryPriority = categoryPriority;

				// The value's fields have already been overwritten. If the category and name pair
				// exists, the old entry is kept and the new one is not added.
				for (int i=0; i<Count; i++)
					if (this[i].Category == category && this[i].Name == name)
						return;

				this.Add(s);
			}
		}

		/// <summary>
		/// Returns the highest category priority already used by cat. If there is none, or it is 0,
		/// it returns MaxCatPrio + 1, placing the category after all others.
		/// </summary>
		private double GetDefaultCatPrio(string cat)
		{
			int n = 1;
			double p = 0.0;

			foreach (Setting s in this)
			{
				if (s.Category == cat)
				{
					p = s.CategoryPriority > p ? s.CategoryPriority : p;
					n++;
				}
			}

			if (p != 0)
				return p;
			else
				return MaxCatPrio + 1.0;
		}

		public double MaxCatPrio
		{
			get
			{
				double max = 0;

				foreach (Setting s in this)
				{
					if (s.CategoryPriority > max)
						max = s.CategoryPriority;
				}

				return max;
			}
		}

		public double MinCatPrio
		{
			get
			{
				// On an empty table this stays Double.MaxValue, while MaxCatPrio returns 0.
				double min = Double.MaxValue;

				foreach (Setting s in this)
				{
					if (s.CategoryPriority < min)
						min = s.CategoryPriority;
				}

				return min;
			}
		}

		public double GetMaxSettingPrio(string category)
		{
			// Starts at 0, so an unknown category, or one with only non-positive priorities, gives
			// 0.
			double max = 0;

			for (int i=0; i<Count; i++)
				if (this[i].Category == category && max < this[i].SettingPriority)
					max = this[i].SettingPriority;

			return max;
		}

		public double GetMinSettingPrio(string category)
		{
			double min = Double.MaxValue;

			for (int i=0; i<Count; i++)
				if (this[i].Category == category && min > this[i].SettingPriority)
					min = this[i].SettingPriority;

			return min;
		}

		public SettingTable[] SplitByCategory()
		{
			List<string> cat = GetCategories();
			
			SettingTable[] tt = new SettingTable[cat.Count];

			for (int i=0; i<this.Count; i++)
			{
				int n = cat.IndexOf(this[i].Category);

				// Each category gets one table, built when its first entry is met. The table sits
				// at the category's index in first-appearance order.
				if (tt[n] == null)
					tt[n] = new SettingTable(
						SetLogic<Setting>.Subset(this, delegate(Setting s, string name) { return (s.Category == name); }, this[i].Category));
			}

			return tt;
		}

		public List<string> GetCategories()
		{
			List<string> temp = new List<string>();

			for (int i=0; i<Count; i++)
				if (!temp.Contains(this[i].Category))
					temp.Add(this[i].Category);

			return temp;
		}

		public void ScaleTable(double minSetPriom, double maxSetPrio)
		{
			double min = this.MinCatPrio;
			double max = this.MaxCatPrio;

			for (int i=0; i<Count; i++)
			{
				Matrix m = new Matrix(new double[] { this[i].SettingPriority });

				// Linear map from [MinCatPrio, MaxCatPrio] onto the given range: priorities 1..3
				// mapped to 0..10 send 2 to 5. If all are equal, each gets the midpoint.
				this[i].CategoryPriority = max != min ? (this[i].CategoryPriority-min)*((maxSetPrio-minSetPriom)/(max-min))+minSetPriom : (maxSetPrio+minSetPriom)/2.0;
			}
		}

		public void ScaleCategory(string category, double minSetPriom, double maxSetPrio)
		{
			double min = GetMinSettingPrio(category);
			double max = GetMaxSettingPrio(category);

			for (int i=0; i<Count; i++)
			{
				if (this[i].Category == category)
				{
					Matrix m = new Matrix(new double[] { this[i].SettingPriority });

					// Same mapping for setting priorities inside one category. A single-entry
					// category goes to the midpoint.
					double n = max != min ? (this[i].SettingPriority-min)*((maxSetPrio-minSetPriom)/(max-min))+minSetPriom : (maxSetPrio+minSetPriom)/2.0;

					this[i].SettingPriority = n;
				}
			}
		}

		public void ForceCategory(string category, double catprio)
		{
			List<string> cats = GetCategories();

			// Squeezes each category's setting priorities into 0.1..0.9, so adding the old
			// category priority keeps categories apart: a setting at 0.5 in category 2 becomes
			// 2.5. Categories whose priorities differ by at least 0.8 keep their order.
			foreach (string cat in cats)
				ScaleCategory(cat, 0.1, 0.9);

			foreach (Setting set in this)
			{
				set.SettingPriority = set.CategoryPriority + set.SettingPriority;
				set.CategoryPriority = catprio;
				set.Category = category;
			}
		}
	}
}
