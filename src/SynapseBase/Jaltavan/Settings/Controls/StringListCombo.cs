using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Jaltavan.Settings.Controls
{
	/// <summary>
	/// A <c>ComboBox</c> in Setting form, a standard control for <c>Setting</c>s that
	/// can work together with a list. The list is not required, but there is no point
	/// in otherwise just using a <c>StringTextBox</c>. However, I'll not bother protecting
	/// you, there may be useful things to do!
	/// </summary>
	public class StringListCombo<T> : Panel, CyclableControl, SettingControl<T>, Reloadable
	{
		private Setting<T> setting;
		private StringConverter<T> converter;
		public StringConverter<T> Converter
		{
			get { return converter; }
			set { converter = value; }
		}
		private ComboBox cb = new ComboBox();
		private Label tb = new Label();
	

		/// <summary>
		/// Constructs a new <c>StringListCombobox</c>.
		/// </summary>
		/// <param name="converter"></param>
		public StringListCombo(StringConverter<T> converter)
		{
			this.converter = converter;
			this.tb.BorderStyle = BorderStyle.None;
			this.cb.MinimumSize = this.tb.MinimumSize = new Size(18,18);
			this.cb.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cb.Margin = tb.Margin = new Padding(1);
			// The padding gives back the space the removed border took.
			this.tb.Padding = new Padding(1); //gives the border margin back!
			this.Controls.Add(tb);
			this.cb.Dock = this.tb.Dock = DockStyle.Fill;
			this.tb.Click += new EventHandler(tb_Click);
			this.cb.LostFocus += new EventHandler(cb_LostFocus);

			this.tb.AutoSize = false;
			this.tb.AutoEllipsis = true;
			this.tb.BackColor = Color.White;			
			// Both controls fill the panel. Switch keeps just one of them visible.
			this.tb.Parent = this;
			cb.Parent = this;
			cb.SelectedIndexChanged += new EventHandler(cb_SelectedIndexChanged);
		}

		/// <summary>
		/// Cycle values. First implementation of this possibility!
		/// </summary>
		public void Cycle()
		{
			// This wraps to the first item, for example with 3 items index 2 goes to 0. With no
			// items the modulo divides by zero.
			this.cb.SelectedIndex = ((cb.SelectedIndex + 1) % cb.Items.Count);
		}

		private void cb_SelectedIndexChanged(object sender, EventArgs e)
		{
			// A Setting must be assigned before the user picks an item.
			setting.SelectInList(cb.SelectedIndex);
			tb.Text = cb.Text;
			Font f = new Font(cb.Font, FontStyle.Bold);
			tb.Font = f;
			// Moving focus to the label raises the combo's LostFocus, which brings the label view
			// back.
			tb.Focus();
		}

		private void tb_Click(object sender, EventArgs e)
		{
			Switch(false);
			this.cb.DroppedDown = true;
			base.OnGotFocus(e);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			Switch(false);
			base.OnGotFocus(e);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			// The combo stays visible when focus moved into it.
			if (!cb.Focused) Switch(true);
			base.OnLostFocus(e);
		}


		private void cb_LostFocus(object sender, EventArgs e)
		{
			Switch(true);
		}

		/// <summary>
		/// Gets the collection of items in the ComboBox
		/// </summary>
		public ComboBox.ObjectCollection Items
		{
			get { return this.cb.Items; }
		}

		private void Switch(bool textbox)
		{
			// Layout is suspended so the hide and show cause a single layout pass.
			this.SuspendLayout();
			if (textbox)
			{
				cb.Hide();
				tb.Show();
			}
			else
			{
				tb.Hide();
				cb.Show();
			}
			this.ResumeLayout();
		}
		#region SettingControl<string> Members

		/// <summary>
		/// Get or set the <c>Setting</c> ... Must implement yourself
		/// when subclassing to compensate if other controls are used.
		/// </summary>
		public Setting<T> Setting
		{
			get { return setting; }
			set
			{
				// The handler is detached while items and text are rebuilt, so filling the list
				// does not call SelectInList. It is attached again at the end.
				cb.SelectedIndexChanged -= new EventHandler(cb_SelectedIndexChanged);
				cb.Items.Clear();
				this.setting = value;
				foreach (T s in setting.List)
				{
					cb.Items.Add(converter(s));
				}
				tb.Text = cb.Text = setting.HasValue ? converter(setting.Value) : "";
				cb.SelectedIndexChanged += new EventHandler(cb_SelectedIndexChanged);
			}
		}
		#endregion

		#region Reloadable Members

		/// <summary>
		/// Reload!
		/// </summary>
		public void Reload()
		{
			if (setting != null)
			{
				// Assigning the same setting again rebuilds the items and the text from it.
				this.Setting = setting;
			}
		}

		#endregion
	}
}
