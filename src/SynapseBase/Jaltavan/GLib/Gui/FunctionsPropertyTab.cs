/*
 * Adds a property-grid tab that shows a FunctionContainer as an editable list of its functions.
 * For a container, GetProperties stores it in target and builds a "Channels" count property
 * followed by one property per function slot. Other components get their converter's properties,
 * or the plain TypeDescriptor ones. Setting Channels grows or shrinks the function list and asks
 * the grid to refresh, so the per-slot properties are rebuilt to match the new count. Each slot is
 * edited through a FunctionSelectorEditor.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;

using Jaltavan.Functions;

namespace Jaltavan.GLib.Gui
{
	/// <summary>
	/// A tab that shows all the functions of a function container.
	/// </summary>
	public class FunctionsPropertyTab : System.Windows.Forms.Design.PropertyTab
	{
		/// <summary>
		/// Overwritten by GetProperties with the last FunctionContainer it was given.
		/// </summary>
		internal FunctionContainer target = null;

		public FunctionsPropertyTab()
		{
		}

		#region Overrides

		public override string TabName
		{
			get { return "Function Collection"; }
		}

		public override Bitmap Bitmap
		{
			get { return null; }
		}

		public override bool CanExtend(object o)
		{
			return (o is FunctionContainer);
		}
		
		public override PropertyDescriptorCollection GetProperties(object component, Attribute[] attrs)
		{
			// Forwards to the context overload with no context.
			return GetProperties(null, component, attrs);
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attrs)
		{
			FunctionContainer obj = component as FunctionContainer;

			// Not a container: fall back to the component's type converter if it has one,
			// otherwise to its ordinary reflected properties.
			if (obj == null)
			{
				TypeConverter converter = TypeDescriptor.GetConverter(component);

				if (converter != null)
					return converter.GetProperties(context, component, attrs);
				else
					return TypeDescriptor.GetProperties(component, attrs);
			}

			target = obj;

			// Build a collection with the PropertyDescriptor for each function in the container
			System.Collections.ArrayList propertyList = new System.Collections.ArrayList();

			// Channels comes first, then "Function 0" to "Function n-1", so each slot descriptor's
			// index matches its list position when the list is built.
			propertyList.Add(new NumPointsPropertyDescriptor(this));

			for (int i = 0; i < obj.Functions.Count; i++)
				propertyList.Add(new FunctionPropertyDescriptor(this, i));

			PropertyDescriptor[] properties = (PropertyDescriptor[]) propertyList.ToArray(typeof(PropertyDescriptor));

			return new PropertyDescriptorCollection(properties);
		}

		#endregion

		#region Property Descriptors

		private class NumPointsPropertyDescriptor : PropertyDescriptor
		{
			private FunctionsPropertyTab owner = null;

			public NumPointsPropertyDescriptor(FunctionsPropertyTab owner)
				: base("Channels", new Attribute[] { CategoryAttribute.Data, RefreshPropertiesAttribute.All })
			{
				this.owner = owner;
			}

			public override System.Type PropertyType { get { return typeof(int); } }
			public override System.Type ComponentType { get { return System.Type.GetType("Jaltavan.Functions.FunctionContainer"); } }
			public override bool IsReadOnly { get { return false; } }

			public override object GetValue(object o)
			{
				return ((FunctionContainer) o).Functions.Count;
			}

			public override void SetValue(object o, object value)
			{
				FunctionContainer f = o as FunctionContainer;

				// Resize the number of functions
				int diff = (int) value - f.Functions.Count;
				bool sub = diff < 0;
				diff = System.Math.Abs(diff);

				// Checked before the loop, so a value below 1 throws ArgumentException without
				// touching the list.
				if ((int) value < 1)
					throw new System.ArgumentException();

				// Example: 3 functions and value 5 gives diff 2, so FunctionLib[0] is appended
				// twice; value 1 gives diff 2 with sub set, so the last two are removed.
				for (int i = 0; i < diff; i++)
				{
					if (! sub)
						f.Functions.Add( Jaltavan.Core.SysLib.FunctionLib[0]);
					else
						f.Functions.RemoveAt(f.Functions.Count-1);
				}
			}

			public override void ResetValue(object o) { }
			public override bool CanResetValue(object o) { return false; }
			public override bool ShouldSerializeValue(object o) { return false; }
		}

		private class FunctionPropertyDescriptor : PropertyDescriptor
		{
			private FunctionsPropertyTab owner = null;
			private int index;
			private UITypeEditor editor = null;
			
			public FunctionPropertyDescriptor(FunctionsPropertyTab owner, int index)
				: base("Function " + index, new Attribute[] { CategoryAttribute.Data })
			{
				this.owner = owner;
				this.index = index;
			}

			public override System.Type ComponentType { get { return typeof(FunctionContainer); } }
			public override bool IsReadOnly { get { return false; } }
			public override System.Type PropertyType { get { return typeof(Function); } }

			/// <summary>
			/// One editor is created on first request and reused for this descriptor; other editor
			/// base types go to the default lookup.
			/// </summary>
			public override object GetEditor(System.Type editorBaseType)
			{
				if (editorBaseType == typeof(UITypeEditor))
				{
					if (editor == null)
						editor = new FunctionSelectorEditor();

					return editor;
				}

				return base.GetEditor(editorBaseType);
			}
				
			public override object GetValue(object o)
			{
				return ((FunctionContainer) o).Functions[index];
			}

			public override void SetValue(object o, object value)
			{
				FunctionContainer f = o as FunctionContainer;

				f.Functions[index] = (Function) value;
			}

			public override void ResetValue(object o) { }
			public override bool CanResetValue(object o) { return false; }
			public override bool ShouldSerializeValue(object o) { return false; }
		}

		#endregion
	}
}
