/*
 * Lets a property grid edit a Function value through a FunctionSelectorControl shown as a
 * drop-down. With no editor service the value comes back unchanged. Otherwise one control is
 * created on first use and reused for later edits. It gets the current value, the service and the
 * edited object.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using Jaltavan.Functions;
using System.Windows.Forms.Design;

namespace Jaltavan.GLib.Gui
{
    public class FunctionSelectorEditor : UITypeEditor
    {
        private FunctionSelectorControl ui;

	    public FunctionSelectorEditor()
	    {
	    }

        public override Object EditValue(ITypeDescriptorContext context, IServiceProvider sp, Object value) {
			IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)sp.GetService(typeof(IWindowsFormsEditorService));
			if (edSvc == null) {
				return value;
			}
			if (ui == null) {
				ui = new FunctionSelectorControl();
			}
            ui.SelectedFunction = (Function)value;
            ui.EditorService = edSvc;
			// The edited object must be a FunctionContainer, or this cast throws.
			ui.Target = (FunctionContainer)context.Instance;
			// DropDownControl returns when the drop-down closes, so the control's selection is
			// then final.
			edSvc.DropDownControl(ui);
            return ui.SelectedFunction;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
			return UITypeEditorEditStyle.DropDown;
		}
    }
}
