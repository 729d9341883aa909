/*
 * Adds the presentation side to the crop filter: fixed icons in three sizes, a category, a
 * description and a settings table. GetSettings reads the filter's current properties and pairs
 * each with a setter lambda that writes an edited value back into that same property. Which
 * entries the table holds depends on Mode and Style when it is built, so a change to either needs
 * a new table to show the matching fields.
 */
using System;
using System.Drawing;

using Jaltavan.Data;
using Jaltavan.Core;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
namespace Jaltavan.Plugins.Data
{
    public class CropFilterGUI : CropFilter, GUnitFilter, IconProvider, SettingProvider, DescribedItem
    {
        public CropFilterGUI()
            : base()
        {

        }


        public System.Drawing.Image GetSmallIcon()
        {
            return GCrop.Resources.crop16;
        }


        public Image GetMediumIcon()
        {
            return GCrop.Resources.crop32;
        }


        public Image GetLargeIcon()
        {
            return GCrop.Resources.crop64;
        }


        /// <summary>
        /// Reports CropFilter, not this subclass, as the base type.
        /// </summary>
        public override Type GetBaseType()
        {
            return typeof(CropFilter);
        }


        #region SettingProvider Members

        /// <summary>
        /// The category of this data processing resource
        /// </summary>
        /// <value>Basic</value>
        public string Category { get { return "Basic"; } }


        /// <summary>
        /// Collects the settings of this data processing resource
        /// </summary>
        /// <returns>A setting table</returns>
        public SettingTable GetSettings()
        {
            SettingTable settings = new SettingTable();
            // Keys are group then name, and every table holds Mode and Style.
            settings["Crop", "Mode"] = new SettingEnum<CropMode>(Mode, "Determines how to crop the data", m => Mode = m);
            settings["Crop", "Style"] = new SettingEnum<CropStyle>(Style, "Determines how to crop the data", m => Style = m);

            // Seed is listed only in Random mode.
            if (Mode == CropMode.Random)
            {
                settings["Crop", "Seed"] = new SettingInt(Seed, "Seed for random generator", ss => Seed = ss);
            }

            // Exactly one amount entry appears: Percent for Percentage style, and NumSamples for
            // any other style.
            if (Style == CropStyle.Percentage)
            {
                settings["Amount", "Percent"] = new SettingDouble(Percent, "Percentage of the data to be cropped (kept). Must be between 0 and 100", p => Percent = p);
            }
            else
            {
                settings["Amount", "Samples"] = new SettingInt(NumSamples, "Number of data samples to be cropped (kept).", ns => NumSamples = ns);
            }
                                  
            // Index 0 of Set is the training flag and index 1 the validation flag, and each setter
            // writes back into its own slot.
            settings["Operation", "Training"] = new SettingBool(Set[0], "Apply to training", t=>Set[0] = t);
            settings["Operation", "Validation"] = new SettingBool(Set[1], "Apply to validation", t => Set[1] = t);

            return settings;
        }

        #endregion

        #region DescribedItem Members

        public string Description
        {
            get { return "Crops the data unit samples to a desired percentage"; }
        }

        #endregion
    }
}
