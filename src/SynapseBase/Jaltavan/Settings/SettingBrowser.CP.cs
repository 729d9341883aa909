/*
 * Shows in a PropertyGrid the settings of one or more SettingProvider objects. SetObjects collects
 * each provider's settings, and Merge builds a MetaSetting for each setting they have in common,
 * using reflection. A SettingWrapper then turns that list into a PropertyBag for display. When a
 * meta setting or the wrapper reports a change, SettingChanged listeners run and the whole grid is
 * rebuilt from the remembered providers. The splitter is moved to half the grid view's width on
 * construction, on resize and on visibility change.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Maths;

namespace Jaltavan.Settings
{
    public class SettingBrowserRetro : PropertyGrid
    {
        /// <summary>
        /// Providers from the last non-null SetObjects call. Reset and SetObjects(null) do not
        /// clear this, so RefreshSettings then reloads these providers.
        /// </summary>
        private SettingProvider[] lastProvider;
        private SingleEventHandler<Setting> settingChanged;
        private bool resized;

        public event SingleEventHandler<Setting> SettingChanged
        {
            add { settingChanged += value; }
            remove { settingChanged -= value; }
        }
        
        public SettingBrowserRetro()
        {
            PropertySort = PropertySort.Categorized;
            BackColor = SystemColors.ControlLight;
            CommandsDisabledLinkColor = SystemColors.ControlLight;
            Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            HelpBackColor = SystemColors.ControlLight;
            LineColor = SystemColors.ControlLight;
            ToolbarVisible = false;
            UseCompatibleTextRendering = true;
            FixPropGridWidth();
        }
        public void Reset()
        {
            SelectedObject = null;
        }
        public void SetObjects(params SettingProvider[] settingProviders)
        {
            if (settingProviders == null)
            {
                SelectedObject = null;
                return;
            }
            lastProvider = settingProviders;

            List<SettingTable> set = new List<SettingTable>();
            foreach (SettingProvider p in settingProviders)
            {
                set.Add(p.GetSettings());
            }
            
            List<Setting> metaSettings = Merge(set.ToArray());
            SetObject(metaSettings);
        }

        private void SetObject(List<Setting> ms)
        {
            SettingWrapper wrapper = new SettingWrapper();
            // Both the wrapper and each meta setting send changes to set_SettingChanged, so an
            // edit from either path notifies listeners and rebuilds the grid.
            wrapper.SettingChanged += new SingleEventHandler<Setting>(set_SettingChanged);
            PropertyBag bag = wrapper.Wrap(ms);
            SelectedObject = bag;
        }

        private List<Setting> Merge(params List<Setting>[] elements)
        {
            // One meta setting is built for each element of the Intersection result. Each one
            // draws its members from the UnionInclusive result.
            List<Setting> common = SetLogic<Setting>.Intersection(elements);
            return GetMetaSet(common, SetLogic<Setting>.UnionInclusive(elements));
        }

        private List<Setting> GetMetaSet(List<Setting> set, List<Setting> universe)
        {
            List<Setting> metaSet = new List<Setting>();
            for (int i = 0; i < set.Count; i++)
            {
                Setting metaSetting = GetMetaSetting(set[i], universe.ToArray());
                metaSetting.SettingChanged += new SingleEventHandler<Setting>(set_SettingChanged);
                metaSet.Add(metaSetting);
            }
            return metaSet;
        }

        private void set_SettingChanged(Setting p)
        {
            OnSettingsChanged(p);
            // Listeners run before the rebuild, which calls GetSettings on the providers again.
            // Whatever the listeners change therefore shows in the new grid.
            RefreshSettings();
        }
        /// <summary>
        /// Updates the displayed Settings
        /// </summary>
        public void RefreshSettings()
        {
            if (lastProvider != null) SetObjects(lastProvider);
            else SelectedObject = null;
        }

        private void OnSettingsChanged(Setting p)
        {
            if (settingChanged != null)
            {
                try
                {
                    settingChanged.Invoke(p);
                }
                catch
                {
                }
            }
        }

        private Setting GetMetaSetting(Setting setting, Setting[] localSet)
        {
            // Keeps only the entries Equal to the given setting; these become the MetaSetting's
            // constructor argument.
            localSet = SetLogic<Setting>.Subset<Setting>(localSet,
                delegate(Setting s, Setting refSetting)
                {
                    return s.Equals(refSetting);
                }, setting);

            /*
             * grab the underlying Type of the normal Setting and use it to generate a 
             * corresponding MetaSetting.
             */

            // Find the type that implements the Setting<> (not Setting) baseclass
            Type type = FindGenericBaseSetting(setting);

            // Get its generic argument
            Type[] secondOrderParam = type.GetGenericArguments();
            // Example: for a setting typed X, where X derives from Y<int> and Y<int> derives from
            // Setting, type is Y<int>. That makes val int, and MetaSetting<int> is built.
            Type val = secondOrderParam[0];

            // Construct the needed MetaSetting and return it
            Type mSet = typeof(MetaSetting<>).MakeGenericType(new Type[] { val });
            // Activator picks the MetaSetting<T> constructor that accepts the filtered array.
            return (Setting)Activator.CreateInstance(mSet, localSet);
        }
        private Type FindGenericBaseSetting(Setting setting)
        {
            Type baseT = setting.GetType();
            int steps = 0;
            // Walks up until it reaches the class whose direct base is Setting. The setting's
            // runtime type must have Setting as a strict ancestor, or the walk runs out of base
            // types and throws.
            while (baseT.BaseType != typeof(Setting))
            {
                baseT = baseT.BaseType;
                steps++;
            }
            Type metaBase = baseT;
            int step = 0;
            while (steps < steps - 1)
            {
                metaBase = metaBase.BaseType;
                step++;
            }
            return metaBase;
        }
        /// <summary>
        /// For some reason the first time you use the propberty grid the lefthandside column is too wide, fix it
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            FixPropGridWidth();
            resized = true;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            FixPropGridWidth();
            base.OnVisibleChanged(e);
        }

        public void FixPropGridWidth()
        {
            PropertyInfo pp = this.GetType().GetProperty("Controls");
            Control.ControlCollection cie = pp.GetValue(this, null) as Control.ControlCollection;
            foreach (Control control in cie)
            {
                // The inner grid view is found by its type name and its non-public MoveSplitterTo
                // is invoked through reflection, since neither is public.
                if (control.GetType().Name == "PropertyGridView")
                {
                    MethodInfo mi = control.GetType().GetMethod("MoveSplitterTo", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    PropertyInfo wii = control.GetType().GetProperty("Width");
                    int wi = (int)wii.GetValue(control, null);
                    // Puts the splitter at half the view width, e.g. a 400-pixel view gives 200.
                    mi.Invoke(control, new object[] { wi / 2 });
                    break;
                }
            }
        }
    }
}
