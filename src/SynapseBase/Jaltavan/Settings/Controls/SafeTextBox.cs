/*
 * Text boxes edit a typed Setting: a parser delegate turns the typed text into a value, and a
 * converter delegate turns the setting's value back into text. Text is committed only when Return
 * is pressed or the box loses focus. AssignValue then writes the parsed value into the setting, or
 * shows an error and selects the text again. Assigning Setting fills the text and locks the box
 * for read-only settings, and Reload reassigns the same setting to refresh it. The subclasses
 * supply fixed parser and converter pairs for int, bounded int and string.
 */
using System;
using System.Windows.Forms;

namespace Jaltavan.Settings.Controls
{
	/// <summary>
	/// A "safe" textbox - audiautomatic checking of values from a <c>Setting</c>
	/// using this control. No changes gets applied until the user have de-focused
	/// the control.
	/// </summary>
	public class SafeTextBox<T> : TextBox, SettingControl<T>, Reloadable
	{
		/// <summary>
		/// One tooltip is shared by all boxes with the same type argument; hovering shows the full
		/// text for one second.
		/// </summary>
		public static ToolTip tt = new ToolTip();
		private Parser<T> parser;
		private Setting<T> setting;
		private StringConverter<T> converter;
		/// <summary>
		/// Set while AssignValue moves focus or shows a message box, so the focus loss this causes
		/// does not run AssignValue a second time.
		/// </summary>
		private bool focusing = false; //hack to avoid timing errors!
		public SafeTextBox(Parser<T> parser, StringConverter<T> converter)
		{			
			this.BorderStyle = BorderStyle.None;
			this.parser = parser;
			this.converter = converter;
		}

		protected override void OnMouseHover(EventArgs e)
		{
			tt.Show(this.Text, this, 1000);
			base.OnMouseHover(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return) AssignValue();
			base.OnKeyDown(e);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			if (!focusing) AssignValue();
			this.SelectionLength = 0;
			base.OnLostFocus(e);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			this.ScrollToCaret();
			this.SelectAll();
			base.OnGotFocus(e);
		}

		private void AssignValue()
		{
			T value = default(T);
			if (parser(this.Text, out value))
			{
				setting.Value = value;
				focusing = true;
				this.Parent.Focus();
				focusing = false;
			}
			else
			{
				focusing = true;
				MessageBox.Show("Invalid value in setting");
				focusing = false;
				this.SelectAll();
			}
		}		
		#region SettingControl Members

		/// <summary>
		/// Attach this to a <c>Setting</c>.
		/// </summary>
		public Setting<T> Setting
		{
			get { return setting; }
			set
			{
				setting = value;
				if (setting.HasValue)
					this.Text = converter(setting.Value);
				else
					this.Text = "";
				if (setting.ReadOnly)
				{
					this.ReadOnly = true;
					this.BackColor = System.Drawing.Color.White;
					this.ForeColor = System.Drawing.Color.DarkGray;
				}
			}
		}
		#endregion

		#region Reloadable Members

		public void Reload()
		{
			if (setting != null)
			{
				// Reassigning the same setting reruns the setter, which refreshes the text from
				// the setting's current value.
				this.Setting = setting;
			}
		}

		#endregion
	}

	/// <summary>
	/// An int-speciallized SafeTextBox.
	/// </summary>
	public class IntTextBox : SafeTextBox<int>
	{
		static Parser<int> parser = new Parser<int>(delegate(string text, out int result)
		{
			return int.TryParse(text, out result);
		});
		static StringConverter<int> converter = new StringConverter<int>(delegate(int value)
		{
			return ""+value;
		});

		public IntTextBox()
			: base(parser, converter)
		{
		}
	}

	public class BoundIntTextBox:SafeTextBox<int>
	{
		static StringConverter<int> converter = new StringConverter<int>(delegate(int value)
		{
			return value.ToString();
		});

		public BoundIntTextBox(int min, int max)
			: base(delegate(string text, out int result)
			{
				// Both bounds are excluded: with min 0 and max 10, only 1 to 9 are accepted.
				return int.TryParse(text, out result) && result > min && result < max;
			}, converter)
		{
		}
	}

	/// <summary>
	/// A string-specific <c>SafeTextBox</c>.
	/// </summary>
	public class StringTextBox : SafeTextBox<string>
	{
		static Parser<string> parser = new Parser<string>(delegate(string text, out string result)
		{
			result = text;
			return true;
		});

		static StringConverter<string> converter = new StringConverter<string>(delegate(string value)
		{
			return value;
		});

		public StringTextBox()
			: base(parser, converter)
		{
		}
	}
}
