/*
 * Exposes the Merger as a GUI plugin whose constructor builds its panel and a MergerSettings bound
 * to this instance. The plugin interfaces hand these out, and GetSettings passes straight through
 * to the settings object.
 */
using System;
using Jaltavan.Settings;
using Jaltavan.Core;

namespace Jaltavan.Plugins
{
    public class MergerGUI : Merger, GuiPlug, NamedItem, UniqueItem, SettingProvider, DescribedItem
    {
        private MergerControl mc;
        protected SettingProvider sc;

        protected MergerControl Mc
        {
            get { return mc; }
            set { mc = value; }
        }

        public MergerGUI()
        {
            mc = new MergerControl();
            // Passing this ties the settings to this merger, so edits made in the table change its
            // own Inputs.
            sc = new MergerSettings(this);
        }

        public override Type GetBaseType()
        {
            return typeof(Merger);
        }

        #region Implementation of GuiPlug

        public IControl Control
        {
            get { return mc; }
        }

        #endregion

        #region Implementation of NamedItem

        public string[] Category
        {
            // A fresh one-element array is built on each read, so no caller shares or alters
            // another's copy.
            get
            {
                string[] s = new string[1];
                s[0] = "Signal Flow";
                return s;
            }
        }

        #endregion

        #region Implementation of DescribedItem

        public string Description
        {
            get
            {
                return "The Merger combines signals on multiple ports to one signal.";
            }
        }

        #endregion

        #region Implementation of SettingProvider

        public SettingTable GetSettings()
        {
            return sc.GetSettings();
        }

        #endregion

    }
}
