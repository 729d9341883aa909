/*
 * Builds an editable settings table from the reorder filter's incoming feature names and its list
 * of recorded moves. The "Change" group picks a feature and a 1-based target position, and its
 * button appends a move. The "Moves" group shows one editable position per recorded move. The
 * "Remove" group picks a move and deletes it. The selection indices live in fields, so they
 * persist between GetSettings calls and are clamped whenever the lists shrink.
 */
using System;
using System.Collections.Generic;



using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.Data
{
    /// <summary>
    /// Gui-parts of the settings based on filter information.
    /// </summary>
    public class ReorderSettings : SettingProvider
    {
        /// <summary>
        /// The filter whose moves are edited.
        /// </summary>
        private Reorder target;

        public ReorderSettings(Reorder host)
        {
            this.target = host;
        }

        public SettingTable GetSettings()
        {
            SettingTable settings = new SettingTable();
            FilterInfo finfo = this.target.IncommingInfo;
            string[] names = null;
            names = finfo.GetNames();

            // Each name gets a 1-based prefix, so names A and B become "(1)A" and "(2)B"; these
            // labels are reused for the move entries further down.
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = "(" + (i + 1).ToString() + ")" + names[i];
            }

            if (names.Length > 0)
            {
                // A selection left over from a longer name list is clamped, because names[srcIdx]
                // is read for the position description.
                if (this.srcIdx >= names.Length)
                    this.srcIdx = names.Length - 1;
                settings["Change", "Name"] =
                    new SettingIndexedStringList(this.srcIdx, names,
                    "The name of the feature you wish to expand",
                    delegate(int s)
                    {
                        this.srcIdx = s;
                    });


                settings["Change", "New Pos"] =
                    new SettingBoundInt(this.trgIdx, 1, names.Length,
                    "The new position of " + names[this.srcIdx],
                    delegate(int s)
                    {
                        // Values outside 1..names.Length are ignored, which leaves trgIdx
                        // unchanged.
                        if (Test(s, names.Length))
                            this.trgIdx = s;
                    });

                settings["Change", "Commit"] =
                    new SettingButton("Change", "Activate the change",
                        delegate
                        {
                            // The position is shown 1-based but stored 0-based, so choosing "New
                            // Pos" 3 records the selected column with the value 2.
                            this.target.Moves.Add(
                               new KeyValuePair<ColumnInfo, int>(finfo[this.srcIdx], trgIdx - 1));
                        });
            }

            string[] moves = new string[this.target.Moves.Count];
            int j = 0;
            foreach (KeyValuePair<ColumnInfo, int> kvp in this.target.Moves)
            {
                // A move whose column is no longer among the incoming features gets a placeholder
                // label instead, such as "(?2)" for the second move.
                int found = finfo.IndexOf(kvp.Key);
                string success = found >= 0 ? names[found] : "(?" + (j + 1).ToString() + ")";
                moves[j] = success;
                settings["Moves", success] =
                    new SettingBoundInt(kvp.Value + 1, 1, names.Length,
                    "The new position of the feature.", j++,
                    delegate(int s, object t)
                    {
                        if (Test(s, names.Length))
                            this.target.Moves[(int)t] =
                                new KeyValuePair<ColumnInfo, int>(this.target.Moves[(int)t].Key, s - 1);
                    });
            }

            if (moves.Length > 0)
            {
                // Moves may have been deleted since the last call, so the remove selection is
                // pulled back into range.
                if (this.doomed >= moves.Length)
                    this.doomed = moves.Length - 1;
                foreach (string move in moves)
                {
                    settings["Remove", "Move"] =
                        new SettingIndexedStringList(this.doomed, moves,
                        "The name of the feature you wish to expand",
                        delegate(int s)
                        {
                            this.doomed = s;
                        });

                    settings["Remove", "Commit"] =
                        new SettingButton("Rmove", "Do not move the Selected Feature.",
                            delegate
                            {
                                // The stored index is checked against the current count right
                                // before removing.
                                if (this.doomed < this.target.Moves.Count)
                                    this.target.Moves.RemoveAt(this.doomed); ;
                            });
                }
            }

            return settings;
        }

        /// <summary>
        /// Returns true only for values from 1 to hi inclusive, which is the 1-based range shown to
        /// the user.
        /// </summary>
        private static bool Test(int i, int hi)
        {
            return
                i <= hi &&
                i > 0;

        }

        /// <summary>
        /// The index to the source feature name list.
        /// </summary>
        private int srcIdx;

        /// <summary>
        /// What should we target
        /// </summary>
        private int trgIdx = 1;

        private int doomed;
    }
}
