/*
 * Turns the DFT filter into a GUI unit by adding icons, a category and description, and editable
 * settings. DFTFilterGUI hands settings requests to a DFTSettings helper built in its constructor.
 * That helper builds a fresh table whose entries carry the filter's current Inverse and Outtype
 * values plus callbacks that write edits back to the filter. DFTFilterSettings offers a second
 * route: it builds a property-grid style table whose entries all report changes to one Update
 * handler, which picks the field to set by the changed item's label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using DFTFilterGUI.Properties;

using Jaltavan.Data;
using Jaltavan.Core;
using Jaltavan.GLib.Gui;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

using Jaltavan.Plugins.Data.GDFT;

namespace Jaltavan.Plugins.Data
{
    public class DFTFilterGUI : DFTFilter, GUnitFilter, IconProvider,
                       SettingProvider
    {
        private DFTSettings nfs;

        public DFTFilterGUI()
            : base()
        {
            // The helper keeps a reference back to this filter, so its callbacks change this
            // instance.
            nfs = new DFTSettings(this);
        }

        #region IconProvider Members

        public Image GetSmallIcon()
        {
            return Resources.dft16;
        }

        public Image GetMediumIcon()
        {
            return Resources.dft32;
        }

        public Image GetLargeIcon()
        {
            return Resources.dft64;
        }

        #endregion

        #region UnitFilter Members

        /// <summary>
        /// Reports the plain DFTFilter type rather than this GUI subclass as the unit's base type.
        /// </summary>
        public override Type GetBaseType()
        {
            return typeof(DFTFilter);
        }
        #endregion

        #region SettingProvider Members

        public string Category
        {
            get 
            {
                return "Temporal";
            }
        }

        public string Description
        {
            get
            {
                return "Performs a Discreete Fourier Transform on the data set.";
            }
        }

        public SettingTable GetSettings()
        {
            return nfs.GetSettings();
        }
        /// <summary>
        /// Explicit interface implementation, reachable only through a NamedItem reference;
        /// forwards to the filter's inherited Name.
        /// </summary>
        string NamedItem.Name
        {
            get { return base.Name; }
        }

        #endregion
        

    }

    public class DFTSettings : SettingProvider
    {
        private DFTFilterGUI target;

        public DFTSettings(DFTFilterGUI target)
        {
            this.target = target;
        }

        #region SettingProvider Members

        public SettingTable GetSettings()
        {
            SettingTable settings = new SettingTable();

            // Each entry copies the current value when the table is built and its delegate writes
            // the user's choice back, so a table built earlier does not see later changes made
            // elsewhere.
            settings["Mode", "Inverse"] = new SettingBool(
                             target.Inverse,
                              "Inverse FFT",
                              delegate(bool olla)
                              {
                                  target.Inverse = olla;
                              });
           
            settings["Mode", "Format"] = new SettingEnum<DFTOutputType>(
                                          target.Outtype,
                                          "Output format",
                                          delegate(DFTOutputType d)
                                          {
                                              target.Outtype = d;
                                          });

            return settings;
        }

        #endregion
    }

    public class DFTFilterSettings : SettingsFormatted
    {
        private DFTFilterGUI target;
        private Jaltavan.GLib.Gui.SettingsTable settings;

        public DFTFilterSettings(DFTFilterGUI target)
        {
            this.target = target;
        }

        #region SettingFormatted Members

        public Jaltavan.GLib.Gui.SettingsTable GetSettings()
        {
            // Replaced on every call; the stored table is always the most recent one built.
            settings = new Jaltavan.GLib.Gui.SettingsTable();

            // One handler serves every entry, which is why Update must tell them apart by label.
            EventHandler e = new EventHandler(this.Update);

            settings["Atom"] =
                new FusingPropertySetting(
                    target.Name,
                    "Type of component",
                    "General",
                    e,
                    false);

            settings["Inverse"] =
                new FusingPropertySetting(
                    target.Inverse,
                    "Inverse FFT",
                    "Mode",
                    e,
                    true);

            settings["Out Format"] =
                new FusingPropertySetting(
                    target.Outtype,
                    "Output format",
                    "Mode",
                    e,
                    true);

            return settings;
        }

        #endregion

        public void Update(object sender, EventArgs args)
        {
            // Assumes the sender raises property-value-changed arguments; any other EventArgs type
            // throws InvalidCastException here.
            PropertyValueChangedEventArgs temp = (PropertyValueChangedEventArgs)args;

            // Labels matched by no case leave the filter unchanged.
            switch (temp.ChangedItem.Label)
            {
                case "Inverse":
                    target.Inverse = (Boolean)temp.ChangedItem.Value;
                    break;
                case "Normalization":
                    target.Outtype = (DFTOutputType)temp.ChangedItem.Value;
                    break;
            }
        }
    }
}
