/*
 * Holds a property grid for the nexus and reacts to grid edits, global configuration changes and
 * structure changes. Each time, it revalidates the active work area's structure and, once settings
 * are buffered, marks the nexus dirty and refreshes them from their settings objects. The settings
 * array is static, so every PropertyBrowser shares the last one passed to SetSettings or
 * ReloadBufferedSettings.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Data;
using System.Windows.Forms;
using Jaltavan.GLib;
using Jaltavan.GLib.Gui;
using Jaltavan.Core;
using System.Reflection;

namespace Jaltavan.Synapse
{
    public partial class PropertyBrowser : UserControl
    {
        private static PropertyFormatted[] buffer;
        private Nexus nexus;

        public PropertyBrowser(Nexus nexus)
        {
            InitializeComponent();
            this.nexus = nexus;
            PropViewer.InstantUpdate = true;
            int ls = PropViewer.PropertyTabs.Count;

            PropViewer.DirectPropertyChanged += new AnyEventHandler(HandleQuickUpdate);
            ConfigManager.GlobalConfigChanged += new EmptyEventHandler(ConfigManager_GlobalConfigChanged);
        }

        void ConfigManager_GlobalConfigChanged()
        {
            HandleQuickUpdate(null, null);
        }

        /// <summary>
        /// Returns at once, so selection changes leave the grid as it is.
        /// </summary>
        public void Structure_SelectionEvent(Structure str, StructureSelection sel)
        {
            return;
        }
        /// <summary>
        /// Calls GetSettings on each given settings object, then keeps the array as the shared
        /// buffer.
        /// </summary>
        public void SetSettings(params PropertyFormatted[] prfs)
        {
            List<SettingsTable> stl = new List<SettingsTable>();
            foreach (PropertyFormatted pf in prfs)
            {
                stl.Add(pf.SettingsObject.GetSettings());
            }
            buffer = prfs;
        }
        /// <summary>
        /// Validation runs only while an active work area exists and its structure's CSIsRunning is
        /// false, and it runs even with no buffered settings. sender and ae are not read, which
        /// lets the other handlers pass null.
        /// </summary>
        public void HandleQuickUpdate(object sender, AnyEventArgs ae)
        {
            if (nexus.Synapse.ActiveWorkArea != null
                && !nexus.Synapse.ActiveWorkArea.Structure.CSIsRunning)
            {
                nexus.Synapse.ActiveWorkArea.Structure.Validate();
            }
            if (buffer == null) return;
            nexus.Dirty = true;
            ReloadBufferedSettings(buffer);

        }
        public void ReloadBufferedSettings(PropertyFormatted[] selection)
        {
            buffer = selection;
            SettingsTable[] stl = new SettingsTable[selection.Length];
            for(int i=0 ; i < selection.Length ; i++)
            {
                stl[i] = selection[i].SettingsObject.GetSettings();
            }
        }
        /// <summary>
        /// Every structure change, whatever its kind, goes on to HandleQuickUpdate.
        /// </summary>
        public void Structure_ChangedEvent(Structure sender, StructureChangedEventArgs e)
        {
            List<Structure.Change> skip = new List<Structure.Change>();
            skip.Add(Structure.Change.Location);
            skip.Add(Structure.Change.Dependency);
            skip.Add(Structure.Change.Name);
            skip.Add(Structure.Change.Selection);
            HandleQuickUpdate(this, null);
        }

        private void PropViewer_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {

        }
        private void PropertyBrowser_Resize(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Finds the grid's child whose type name is PropertyGridView by reflection and calls its
        /// non-public MoveSplitterTo with half that child's width, so a 192-pixel view puts the
        /// splitter at 96. Without such a child nothing moves.
        /// </summary>
        public void FixPropGridWidth()
        {
            // get the control collection of the propertygrid.
            PropertyInfo info = PropViewer.GetType().GetProperty("Controls");
            Control.ControlCollection cc = info.GetValue(PropViewer, null) as Control.ControlCollection;

            foreach (Control control in cc)
            {
                if (control.GetType().Name == "PropertyGridView")
                {
                    MethodInfo moveMethod = control.GetType().GetMethod("MoveSplitterTo", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic);
                    PropertyInfo widthInf = control.GetType().GetProperty("Width");
                    int width = (int)widthInf.GetValue(control, null);
                    moveMethod.Invoke(control, new object[]{width/2});
                    break;
                }
            }
        }
    }

}
