/*
 * Adds the user-facing layer to the moving-average filter: a category, three icon sizes, a
 * description and a settings table. The settings are built on request by a helper that reads the
 * filter's window, incoming column info and column selection at that moment. Each setting's
 * callback writes the user's change straight back into the filter. With no selection, the table
 * shows only an inactive notice. With many columns, the per-column checkboxes collapse into a
 * single "All" toggle.
 */
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Settings;
using Common = Jaltavan.Settings.Common;
using System.Drawing;

namespace Jaltavan.Plugins.Data
{
    public class AverageFilterGUI : AverageFilter, GUnitFilter, IconProvider, SettingProvider, DescribedItem
    {
        public string Category
        {
            get { return "Temporal"; }
        }

        #region IconProvider Members

        public Image GetSmallIcon()
        {
            return Jaltavan.Plugins.Data.Properties.Resources.ma16;
        }

        public Image GetMediumIcon()
        {
            return Jaltavan.Plugins.Data.Properties.Resources.ma32;
        }

        public Image GetLargeIcon()
        {
            return Jaltavan.Plugins.Data.Properties.Resources.ma64;
        }

        #endregion

        #region SettingProvider Members

        /// <summary>
        /// A new helper is built on each call, so the table reflects the filter's state at the time
        /// of the request.
        /// </summary>
        public SettingTable GetSettings()
        {
            return new AverageSettings(this).GetSettings();
        }

        #endregion

        #region DescribedItem Members

        public string Description
        {
            get { return "Moving average filter for time series."; }
        }

        #endregion
    }


    #region Settings

    internal class AverageSettings : SettingProvider
    {
        private AverageFilterGUI target;

        internal AverageSettings(AverageFilterGUI target)
        {
            this.target = target;
        }

        #region SettingProvider Members

        public SettingTable GetSettings()
        {
            SettingTable st = new SettingTable();

            // The callback assigns the edited value directly to the filter's Window.
            st["Average", "Window"] = new Common.SettingInt(target.Window, "Averaging window of the moving average", delegate(int val)
            {
                target.Window = val;
            });

            FilterInfo current = target.IncommingInfo;
            FilterInfo result = target.OutgoingInfo;

            ColumnSelection sel = target.Selected;
            if (sel != null)
            {
                // Per-column controls are offered only while the array from ToArray over the
                // incoming columns is shorter than the configured limit, which defaults to 100.
                // For example, a length of 99 shows a checkbox per column, while 100 falls back to
                // the single "All" toggle.
                if (sel.ToArray(current).Length < ConfigManager.GetParam("Filter_ShowFeatureLimit", 100))
                {
                    st["Operator", 3, "Invert"] = new Common.SettingButton("Invert", "Invert the selection", delegate
                    {
                        target.Selected.Invert(false);
                    });
                    st["Operator", "Clear"] = new Common.SettingButton("Clear", "Clear the selection", delegate
                    {
                        target.Selected.Clear();
                    });
                    foreach (ColumnInfo col in current)
                    {
                        // The callback receives the column name and searches IncommingInfo as it
                        // stands at change time. It updates the first column with that name; if no
                        // column matches, nothing changes.
                        st["Selected", col.Name] = new Common.SettingBool(sel[col], "Selects if this feature is to be operated upon", delegate(string name, Setting<bool> setting)
                        {
                            foreach (ColumnInfo col2 in target.IncommingInfo)
                            {
                                if (col2.Name == name)
                                {
                                    target.Selected[col2] = setting.Value;
                                    return;
                                }
                            }
                        });
                    }
                }
                else
                {
                    // The initial state is read from the first incoming column alone, so at least
                    // one column must exist. Toggling writes the same value to every incoming
                    // column.
                    st["Selected", "All"] = new Common.SettingBool(sel[current[0]], "Select if filter should be applied to all features.", delegate (bool apply)
                        {
                            foreach (ColumnInfo col2 in target.IncommingInfo)
                            {
                                target.Selected[col2] = apply;
                            }

                        });
                }
            }
            else
            {
                // Shown in place of any selection controls when the filter has no selection.
                st["Selected", "Active"] = new Common.SettingString("Inactive", "This filter is inactive. Check the box next to the filter in the filter stack to activate.");
            }
            return st;
        }

        #endregion
    }
    #endregion
}
