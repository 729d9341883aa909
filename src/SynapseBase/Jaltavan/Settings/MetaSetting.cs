using System;
using System.Collections.Generic;
using Jaltavan.Core;
using Jaltavan.Maths;

namespace Jaltavan.Settings
{
	/// <summary>
	/// MetaSettings are used when several units are used. The list will be an
	/// intersect of all the other lists. The value is a bit more complicated.
	/// If all values are the same value, the metasetting has that value. If not,
	/// the metasetting hides the value until a new value is set.
	/// 
	/// Justification: If mixed and values are set, several different items contain
	/// different values, can't be shown in a single file anyway... Setting a new value
	/// to a metasetting will override any missmatch. Also, nulling is allowed here,
	/// since it may be a way of saying that you want the value in a new setting.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class MetaSetting<T> : Setting<T>
	{
		private List<Setting<T>> settings = new List<Setting<T>>();
		/// <summary>
		/// Constructs a <c>MetaSetting</c> from a list of <c>Setting</c>s.
		/// </summary>
		public MetaSetting(params Setting<T>[] settings)
		{
			// At least one setting is required, because settings[0] supplies the name, category,
			// description and control.
			this.settings.AddRange(settings);

			// Join list
			IEnumerable<T>[] all = new IEnumerable<T>[settings.Length];
			bool calc = false;
			this.Name = settings[0].Name;
			this.Category = settings[0].Category;
			this.description = settings[0].Description;
			double a = 0, b = 0;
			for (int i = 0; i < settings.Length; i++)
			{
				a += settings[i].CategoryPriority;
				b += settings[i].SettingPriority;
				// The result is read-only if any source is.
				this.ReadOnly |= settings[i].ReadOnly;
				if (settings[i].Description != this.description)
				{
					// A description is kept only when every source has the same one.
					this.description = "";
				}
				if (settings[i].List == null)
				{
					this.list = null;
					// A null list on any source leaves the combined list null. From then on no
					// further lists are collected.
					calc = true;
				}
				if (!calc)
				{
					all[i] = settings[i].List;
				}
			}
			// Priorities are averaged and truncated, for example 1 and 2 give 1.
			this.CategoryPriority = (int)(a / settings.Length);
			this.SettingPriority = (int)(b / settings.Length);
			if (!calc)
			{
				this.list = SetLogic<T>.Intersection(all);
			}
			// Set common value
			SetCommonValue();
			// Obvious dude!
			CustomControl = settings[0].CustomControl;
			// The control taken from the first setting is pointed at this setting, so its edits
			// reach every source.
			customControl.Setting = this;
		}
		/// <summary>
		/// Finds and sets the common value, if any. Otherwise, it
		/// shows an empty setting (null setting).
		/// </summary>
		private void SetCommonValue()
		{
			if (settings.Count < 1)
			{
				this.HasValue = false;
				return;
			}
			try
			{
				T common = settings[0].Value;
				bool calc = settings[0].HasValue;
				for (int i = 0; i < settings.Count; i++)
				{
					// There is a common value only if every source has the same HasValue and a
					// value equal to the first. Any null value or exception means no value.
					bool same = (settings[0].HasValue == settings[i].HasValue);
					if (settings[i].Value == null)
					{ // Value not set, no single value!
						HasValue = false;
						return;
					}
					bool equals = settings[i].Value.Equals(common);
					calc &= (same ? equals : false);
				}
				HasValue = calc;
				if (HasValue)
				{
					// Only on success!
					base.Value = common;
				}
			}
			catch {
				HasValue = false;

			}
		}

		/// <summary>
		/// Overrides with other matching values... Does cast and fires exceptions on errors...
		/// Other options:
		/// -MetaOverride for generic setting, then call casting method.
		/// -Set parameters manually
		/// </summary>
		/// <param name="s"></param>
		public override void MetaOverride(Setting s)
		{
			if (s is MetaSetting<T>)
			{
				MetaSetting<T> m = s as MetaSetting<T>;
				// This writes the field, so the overriding Value setter does not push the value to
				// the sources.
				value = m.Value;
				list = m.list;
				customControl.Setting = this; // For simplicity, reload the settings so it
				// appears to be new.
			}
		}

		public override T Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				try
				{
					for (int i = 0; i < settings.Count; i++)
					{
						if (settings[i].Value == null)
						{
							// A null source is filled directly and skips the Equals call below.
							if (value != null)
							{
								settings[i].Value = value; // Oh well, well!
								settings[i].OnValueChanged();
							}
							continue;
						}
						T v = settings[i].Value;
						// Sources that already equal the new value are left alone and raise no
						// OnValueChanged.
						if (!v.Equals(value))
						{
							settings[i].Value=value; // This is good!
							settings[i].OnValueChanged();
						}
					}
					if (base.Value == null || !base.Value.Equals(value))
					{
						base.Value = value; // Action!
					}
					HasValue = true;
					// Fired once, after every source has been updated.
					OnSettingChanged();
				}
				catch
				{
				}
			}
		}
	}
}
