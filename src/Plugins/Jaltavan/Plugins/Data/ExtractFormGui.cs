/*
 * Wraps the extract filter for a GUI filter stack. ExtractFilterGui supplies the category, the
 * description, three icon sizes and a settings table. The table comes from one ExtractSettings
 * instance that the filter creates on first request and then keeps. ExtractSettings builds a fresh
 * SettingTable on each call from the filter's current mode, its incoming and outgoing column info
 * and its column selection. The delegates it registers write edits straight back into the filter,
 * or into the paging fields that ExtractSettings holds itself.
 */
using System;


using Jaltavan.Data;
using Jaltavan.Core;
using Jaltavan.Settings;
using System.Drawing;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.Data
{
    /// <summary>
    /// Gui wrapper of the ExtractFilter.
    /// </summary>
    public class ExtractFilterGui : ExtractFilter, GUnitFilter, SettingProvider
    {
        /// <summary>
        /// Created on the first GetSettings call and then reused, so the paging position and window
        /// size kept in it last between rebuilds of the table.
        /// </summary>
        private ExtractSettings set;

        /// <summary>
        /// Constructs a new filter.
        /// </summary>
        public ExtractFilterGui()
        {
        }

        /// <summary>
        /// Processes the filter.
        /// </summary>
        /// <param name="du"></param>
        public override void Apply(DataUnit du)
        {
            // Adds nothing to the base behaviour.
            base.Apply(du);
        }

        /// <summary>
        /// Category is Basic.
        /// </summary>
        public string Category
        {
            get { return "Basic"; }
        }

        /// <summary>
        /// Gets the 16x16 icon of the filter.
        /// </summary>
        /// <returns></returns>
        public Image GetSmallIcon()
        {
            return Jaltavan.Plugins.Data.GExtractFilter.Resources.extract16;
        }

        /// <summary>
        /// Gets the 32x32 icon of the filter.
        /// </summary>
        /// <returns></returns>
        public Image GetMediumIcon()
        {
            return Jaltavan.Plugins.Data.GExtractFilter.Resources.extract32;
            
        }

        /// <summary>
        /// Gets the 64x64 icon of the filter.
        /// </summary>
        /// <returns></returns>
        public Image GetLargeIcon()
        {
            return Jaltavan.Plugins.Data.GExtractFilter.Resources.extract64;
        }

        /// <summary>
        /// Describes the function of the filter.
        /// </summary>
        public string Description
        {
            get { return "Removes features from data unit or splits or extracts them to a new data unit."; }
        }

        /// <summary>
        /// Gets a table of settings for this filter.
        /// </summary>
        /// <returns></returns>
        public SettingTable GetSettings()
        {
            // Creates the provider lazily on the first call and reuses it afterwards.
            return (set == null ? set = new ExtractSettings(this) :
                    set).GetSettings();
        }
     
        
    }

    /// <summary>
    /// Providing the setting dishes for the ExtractFilter.
    /// </summary>
    public class ExtractSettings : SettingProvider
    {
        /// <summary>
        /// Number of feature rows listed at once, read when this instance is created, with 50
        /// passed as the default.
        /// </summary>
        private int wSize = ConfigManager.GetParam("Filter_ShowFeatureLimit", 50);
        /// <summary>
        /// Index of the first listed feature; it starts at 0 and is only used once the column count
        /// exceeds wSize.
        /// </summary>
        private int wStart;
        private SettingTable settings;
        private ExtractFilterGui target;

        /// <summary>
        /// Constructs a new setting provider with the supplied filter as target.
        /// </summary>
        /// <param name="target"></param>
        public ExtractSettings(ExtractFilterGui target)
        {
            this.target = target;
        }

        #region Setting Dish Deliveries
        /// <summary>
        /// Add setting dish deliveries to the setting table.
        /// </summary>
        public SettingTable GetSettings()
        {
            // A new table is built on each call, so rows appear or vanish to match the filter's
            // current mode and selection.
            settings = new SettingTable();

            // The by-reference option, the child column count and the Orphan button are left out
            // in Remove mode, where no child unit is shown.
            if (target.Mode != ExtractMode.Remove)
                settings["Mode", 1, "New By Ref", 2] = new SettingBool(target.NewByRef,
                              "Create new Data Unit by reference",
                                delegate(bool n) { target.NewByRef = n; });

            // Changing the mode only updates the filter, and the table reflects it on the next
            // GetSettings call.
            settings["Mode", "Mode", 1] = new SettingEnum<ExtractMode>(target.Mode,
                      "Split a Data Unit,remove or copy features from it.",
                      delegate(ExtractMode m) { target.Mode = m; });

            FilterInfo incomming = target.IncommingInfo;
            FilterInfo outgoing = target.OutgoingInfo;
            // With no incoming info the table holds only the mode rows.
            if (incomming != null)
            {
                settings["Info", 2, "Columns In", 1] =
                       new SettingInt(incomming.Count, "Original column count");
                // Outgoing info is read without its own null check whenever incoming info exists.
                settings["Info", "Columns Out", 2] =
                        new SettingInt(outgoing.Count, "Remaining column count");
                // Counts the selected columns that are also present in the incoming columns.
                if (target.Mode != ExtractMode.Remove && target.Selected != null)
                    settings["Info", "Child Columns", 3] =
                           new SettingInt(target.Selected.IntersectionCount(
                                           incomming),
                                          "Child unit column count");
                ColumnSelection selection = target.Selected;
                if (selection != null)
                {
                    // The start field is offered only when the columns do not fit in one window.
                    if (incomming.Count > wSize)
                        settings["Selected", "Show From", - 2] =
                             new SettingInt(wStart,
                   "Specify what features to show in the list. There are a total of "
                               + incomming.Count + "features.",
                                 delegate(int dummy)
                                 { wStart = dummy; });
                    settings["Selected", 4, "Show Count", -1] =
                             new SettingInt(wSize,
                   "Specify what features to show in the list. There are a total of "
                               + incomming.Count + "features.",
                                 delegate(int dummy)
                                 { wSize = dummy; });

                    // Warns that Invert and Clear act on the whole selection, not just the visible
                    // page, when paging is in effect.
                    string affect =  incomming.Count > wSize ?
                       " This affects all features not just the ones displayed." : "";

                    settings["Operator", 3, "Invert"] =
                            new SettingButton("Invert", "Invert the selection." + affect,
                                   delegate
                                   {
                                       // Reads target.Selected when the button is pressed, not the
                                       // selection captured when the table was built.
                                       target.Selected.Invert(false);
                                   });

                    settings["Operator", "Clear"] =
                             new SettingButton("Clear", "Clear the selection." + affect,
                                   delegate
                                   {
                                       target.Selected.Clear();
                                   });

                    if (target.Mode != ExtractMode.Remove)
                        settings["Operator", "Orphan"] =
                            new SettingButton("Orphan", "Abandon child unit",
                                   delegate
                                   {
                                       target.Orphan();
                                   });
                    // With 120 columns, wSize 50 and wStart 100, rows 100 to 119 are listed. With
                    // 30 columns the start is 0 and all 30 are listed. If wStart is at or past the
                    // column count, no rows are listed.
                    int start = incomming.Count > wSize ? wStart : 0;
                    for (int i = start; i < Math.Min(incomming.Count, start + wSize); ++i)
                    {
                        // The current selection state of this column sets the checkbox's initial
                        // value.
                        bool s = selection[incomming[i]];
                        Setting item =
                        new SettingBool(s, "Selects if this feature is to be operated upon",
                                           delegate(string name, Setting<bool> setting)
                         {
                             // The Tag carries the column, so the handler knows which entry of the
                             // selection to set.
                             target.Selected[(ColumnInfo)setting.Tag] = setting.Value;
                         });
                        // Each row's Tag is set here to the incoming column at index i.
                        item.Tag = incomming[i];
                        settings["Selected", incomming[i].Name, i] = item;
                    }
                }
                else
                {
                    // Shown when the filter has no selection object, in place of the feature list
                    // and the operator buttons.
                    settings["Selected", "Active"] = new SettingString("Inactive",
                     "This filter is inactive. Check the box next to the filter in the filter stack to activate.");
                }
            }
            return settings;
        }
        #endregion
    }
}
