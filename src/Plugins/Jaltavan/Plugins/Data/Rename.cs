/*
 * Renames incoming columns by substitution and keeps each rename in one of two forms: during setup
 * as a pair of column object and new name (swap), and for lockdown and saving as a pair of column
 * position and new name (swapPos). BuildOutgoingInfo rebuilds swap from swapPos whenever swap is
 * null, then renames the matching columns in a clone of the incoming info. LockDown turns swap
 * back into positions and drops it. ToXml and FromXml save and load the positions. RenameSettings
 * builds a settings table whose callbacks edit the Renames list directly.
 */
using System;
using System.Collections.Generic;
using Jaltavan.Core;


using Jaltavan.Settings;
using Jaltavan.Settings.Common;

using Jaltavan.Data;
using Pd = Jaltavan.Data;


using System.Xml;

namespace Jaltavan.Plugins.Data {
    /// <summary>
    ///  Data Operator - Rename
    /// 
    /// Will change the names of incomming stuff
    /// on a simple substitution basis. 
    /// (i.e. Column[idx] = name)
    ///</summary>
    public class Rename: Pd.CoreUnitFilter, Pd.GUnitFilter, IconProvider, SettingProvider, DescribedItem {
        // Storage during setup
        private List<KeyValuePair<Pd.ColumnInfo, string>> swap = null;
        // Storage during persistance
        private List<KeyValuePair<int, string>> swapPos = new List<KeyValuePair<int, string>>();


        /// <summary>
        /// Holds a list only once BuildOutgoingInfo has run; after construction, LockDown or
        /// FromXml it is null until then.
        /// </summary>
        public List<KeyValuePair<Pd.ColumnInfo, string>> Renames { get { return swap; } }


        public Rename() {
            name = "Rename";
        }


        public override void LockDown() {
            base.LockDown();


            // When swap is already null, nothing was rebuilt since the last lockdown or load, so
            // swapPos is kept as it is.
            if (swap != null) {
                swapPos.Clear();
                Pd.FilterInfo fi = IncommingInfo;
                foreach (KeyValuePair<ColumnInfo, string> kvp in swap) {
                    // Each column becomes its index in the incoming info; for example, a rename of
                    // the third column is stored as (2, name). A column that is gone yields a
                    // negative index, which is kept here and skipped when rebuilding.
                    swapPos.Add(new KeyValuePair<int, string>(
                        fi.IndexOf(kvp.Key), 
                        kvp.Value));
                }

                // Clearing swap makes the next BuildOutgoingInfo rebuild the column pairs from the
                // positions just stored.
                swap = null;
            }
        }


        protected override FilterInfo BuildOutgoingInfo(FilterInfo incommingInfo) {
            FilterInfo fi = IncommingInfo.GClone(); // clone a clone (IncommingInfo clones internally)


            // set up rename
            if (swap == null) {
                // Rebuilds the column pairs from the saved positions, taking each column from the
                // cloned info fi.
                swap = new List<KeyValuePair<ColumnInfo, string>>();
                foreach (KeyValuePair<int, string> kvp in swapPos) {
                    // A negative position (a column already missing when saved) is skipped; others
                    // are used as an index directly, not checked against the current column count.
                    if (kvp.Key < 0) {
                        continue;
                    }
                    swap.Add(new KeyValuePair<ColumnInfo, string>(fi [kvp.Key], kvp.Value));
                }
            }

            // rename
            int idx;
            // Each rename is found by its column object, not by its stored position, so it follows
            // the column if columns have moved since setup.
            foreach (KeyValuePair<ColumnInfo, string> kvp in swap) {
                idx = fi.IndexOf(kvp.Key);
                // SetError records the failure and the entry is skipped, so Rename is never called
                // with a negative idx.
                if (idx < 0) {
                    SetError("Error");
                    continue;
                }
                fi.Rename(idx, kvp.Value);
            }


            return fi;
        }


        /// <summary>
        /// Leaves each data unit untouched; the rename lives wholly in the column info built by
        /// BuildOutgoingInfo.
        /// </summary>
        public override void Apply(DataUnit du) {
        }


        // Write internal
        public override System.Xml.XmlDocument ToXml() {
            XMLProducer xp = new XMLProducer(guid, typeof (Rename), false);
            // The base XML is wrapped first; FromXml extracts it the same way before reading the
            // NewName elements.
            xp.EncloseBaseXML(base.ToXml());


            // Map the ColumnInfos to their id, so we can store them in a way that will work
            // if the demands have changed.
            List<KeyValuePair<int, string>> swapPosTemp = new List<KeyValuePair<int, string>>();
            FilterInfo fii = IncommingInfo;
            // With a live swap and at least one incoming column, positions are recomputed from the
            // columns. Otherwise the stored swapPos is written as it is, for example after
            // LockDown or FromXml.
            if (swap != null && IncommingInfo.Count>0) {
                foreach (KeyValuePair<ColumnInfo, string> kvp in swap) {
                    swapPosTemp.Add(new KeyValuePair<int, string>(
                        fii.IndexOf(kvp.Key), 
                        kvp.Value));
                }
            } else {
                swapPosTemp = swapPos;
            }

            // Write it out
            foreach (KeyValuePair<int, string> kvp in swapPosTemp) {
                // A negative position raises an error alert, but the element is still written. On
                // reload, BuildOutgoingInfo skips it.
                if (kvp.Key < 0) {
                    OnErrorDetected("XML Save",
                        "Rename Filter seems to refer to unknown or mnissing feature.", 
                        ErrorAlert.Error);
                }
                // XmlConvert.EncodeName escapes characters that are not allowed in XML names, so a
                // space becomes _x0020_. FromXml reverses this with DecodeName.
                xp.WriteElementStringWithAtrib("NewName", 
                           XmlConvert.EncodeName(kvp.Value), 
                           "pos", kvp.Key.ToString());
            }

            return xp.Close();
        }
        // Read Serialized
        public override void FromXml(System.Xml.XmlDocument xml) {
            base.FromXml(XMLProducer.ExtractBaseXML(xml));


            XmlNode xn = XMLProducer.RootNode(xml);


            swapPos.Clear();
            // Each NewName element adds one position and name pair, in document order. A missing
            // or non-numeric pos attribute makes the load throw.
            foreach (XmlNode xnTemp in xn.SelectNodes("NewName")) {
                swapPos.Add(new KeyValuePair<int, string>(
                    int.Parse(xnTemp.Attributes["pos"].Value),
                    XmlConvert.DecodeName(xnTemp.InnerText)));
            }
            // Clearing swap forces BuildOutgoingInfo to rebuild the column pairs from the
            // positions just loaded.
            swap = null;
        }


        #region MetaData
        public string Category { get { return "Basic"; } }
        public System.Drawing.Image GetSmallIcon() { return Properties.Resources.Rename16; }
        public System.Drawing.Image GetMediumIcon() { return Properties.Resources.Rename32; }
        public System.Drawing.Image GetLargeIcon() { return Properties.Resources.Rename64; }
        public string Description { get { return "Rename Features"; } }
        #endregion


        /// <summary>
        /// Created on the first GetSettings call and reused afterwards, so the chosen indexes and
        /// the typed name persist between calls.
        /// </summary>
        RenameSettings settings = null;

        /// <summary>
        /// Return the Settings for this Operator
        /// </summary>
        public SettingTable GetSettings() {
            if (settings == null) {
                settings = new RenameSettings(this);
                return settings.GetSettings();
            }
            return settings.GetSettings();
        }


    }

    /// <summary>
    /// Holds editing state for one Rename: the source column index, the pending new name and the
    /// index chosen for removal. It rebuilds a SettingTable on every GetSettings call, and the
    /// table's callbacks update that state or the target's Renames list.
    /// </summary>
    public class RenameSettings : SettingProvider {
        Rename target;


        // settings
        int srcIdx = 0;

        /// <summary>
        /// Index into the list of existing renames, chosen for removal.
        /// </summary>
        int doomed = 0;
        int trgIdx = 1;
        string newName = "";


        public RenameSettings(Rename host) {
            target = host;
        }

        public SettingTable GetSettings() {
            SettingTable st = new SettingTable();

            string[] currNames, doomedNames;
            int i;
            string s;

            #region Add new rename operations
            Pd.FilterInfo finfo = target.IncommingInfo;
            currNames = null;
            currNames = finfo.GetNames();

            // The Change group appears only when there are incoming columns. A stale srcIdx is
            // clamped to the last column; for example, 5 with three columns becomes 2.
            if (currNames.Length > 0) {
                if (srcIdx >= currNames.Length)
                    srcIdx = currNames.Length - 1;
                st ["Change", "Name"] = new SettingIndexedStringList(
                    srcIdx, 
                    currNames, "The name of the feature you wish to expand", 
                    delegate (int val) {
                        srcIdx = val;
                    });


                st ["Change", "New Name"] = new SettingString(newName,
                    "The new name",
                    delegate(string name) {
                        newName = name;
                    });

                st ["Change", "Commit"] = new SettingButton("Change", "Activate the change",
                    delegate {
                        if (Test(newName)) {
                            // Stores the ColumnInfo object taken from the info captured when the
                            // table was built, not the index. Names that are empty or only
                            // whitespace are rejected with a message box instead.
                            target.Renames.Add(new KeyValuePair<ColumnInfo, string>(finfo [srcIdx], newName));
                        } else {
                            System.Windows.Forms.MessageBox.Show(newName +
                                " is not valid. Try another.", "Synapse input error",
                                System.Windows.Forms.MessageBoxButtons.OK,
                                System.Windows.Forms.MessageBoxIcon.Exclamation);
                        }
                    });
            }
            #endregion


            #region Show/modify existing rename operations
            doomedNames = new string[target.Renames.Count];
            i = 0;


            foreach (KeyValuePair<ColumnInfo, string> kvp in target.Renames) {
                // Shows the current column name rather than the new one; a rename whose column is
                // gone shows its new name instead.
                int pos = finfo.IndexOf(kvp.Key);
                s = pos >= 0 ? currNames[pos] : kvp.Value;
                doomedNames [i] = s;

                // The post-increment passes the entry's list position as the setting's index, and
                // the callback casts it back to replace that entry. Entries are keyed by their
                // shown name, so two renames showing the same name share one key.
                st ["Renamed", s] = new SettingString(kvp.Value, "The new name of the feature.", i++,
                    delegate (string newName, object index) {
                        if (Test(newName)) {
                            target.Renames [(int) index] = new KeyValuePair<ColumnInfo, string>(
                                target.Renames [(int) index].Key,
                                newName);
                        }
                    });
            }
            #endregion


            #region Remove rename operations
            if (doomedNames.Length > 0) {
                foreach (string _ in doomedNames) {
                    st ["Remove", "Renamed"] = new SettingIndexedStringList(
                        doomed, doomedNames,
                        "The name of the feature you wish to expand",
                        delegate (int val) {
                            doomed = val;
                        });

                    st ["Remove", "Commit"] = new SettingButton("Rmove",
                        "Do not rename the selected Feature.",
                        delegate {
                            // The bounds check covers the list having shrunk since the table was
                            // built.
                            if (doomed < target.Renames.Count)
                                target.Renames.RemoveAt(doomed);
                        });
                }
            }
            #endregion
            
            return st;
        }


        /// <summary>
        /// Test if the name string is valid for a feature name
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static bool Test(String s) {
            {
                // A name is valid only if something remains after trimming; for example, "  "
                // trims to "" and fails.
                return s.Trim() != "";
            }
        }



    }
}
