/*
 * Keeps the list of recently opened solutions, stored in the configuration parameter RecentFiles
 * as one braced entry per line. The constructor parses that text with ProjInfo.TryParse and sorts
 * the entries oldest-opened first. Add updates or appends an entry, trims the oldest entries down
 * to the MaxRecent parameter, stores the list back and raises RecentChangedEvent. ProjInfo values
 * are matched by path alone, and both list lookups and the path indexer rely on this.
 */
namespace Jaltavan.Core {

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;



    public class Recent {
        #region ProjInfo Struct
        /// <summary>
        /// Immutable record of one solution file; updates replace the whole value through a ref
        /// parameter. DateTime.MaxValue in a date field marks that date as unknown.
        /// </summary>
        public struct ProjInfo : IComparable<ProjInfo> {
            #region Fields
            public readonly string Path;
            public readonly string Name;
            public readonly DateTime LastModified;
            public readonly DateTime LastOpened;
            #endregion


            /// <summary>
            /// Fills the fields, then Update replaces this value with the file's name, its last
            /// write time, and the current time as LastOpened. Throws ArgumentException when no
            /// file exists at path, the only case that Update rejects.
            /// </summary>
            public ProjInfo(string path) {
                Path = path;
                Name = System.IO.Path.GetFileName(Path);
                LastModified = DateTime.Now;
                LastOpened = DateTime.Now;
                if (!Update(ref this))
                    throw new ArgumentException("File does not seem to be a Synaps solution");
            }

            public ProjInfo(string path, string name, DateTime mod, DateTime opn) {
                Path = path;
                Name = name;
                LastModified = mod;
                LastOpened = opn;
            }


            /// <summary>
            /// True when no file exists at Path, including when Path is null.
            /// </summary>
            public bool Dead {
                get {
                    return !File.Exists(Path);
                }
            }


            /// <summary>
            /// False for Dummy values, for default values with a null Path, and for entries whose
            /// dates failed to parse.
            /// </summary>
            public bool Intact {
                get {
                    return
                        Path != null &&
                        LastModified != DateTime.MaxValue &&
                        LastOpened != DateTime.MaxValue;
                }
            }


            /// <summary>
            /// Path-only key for lookups; because == and Equals compare Path alone, it matches the
            /// stored entry with that path.
            /// </summary>
            public static ProjInfo Dummy(string path) {
                return new ProjInfo(path, null, DateTime.MaxValue, DateTime.MaxValue);
            }


            /// <summary>
            /// Parses the text between braces that ToEntryString writes. Example: ' a,,b.sol, n,
            /// d1, d2' splits into 'a\0b.sol', 'n', 'd1' and 'd2', and trimming then restores
            /// 'a,b.sol'. It fails on fewer than four fields, an empty path, or a path with invalid
            /// path characters; fields past the fourth are ignored.
            /// </summary>
            static internal bool TryParse(string entry, out ProjInfo info) {
                info = new ProjInfo();
                if (entry == null)
                    return false;

                // A doubled comma is a comma of the path or name, as ToEntryString writes it.
                string[] fields = entry.Replace(",,", "\0").Split(',');
                if (fields.Length < 4)
                    return false;

                int i;
                for (i = 0; i < fields.Length; i++)
                    fields[i] = fields[i].Trim().Replace('\0', ',');

                if (fields[0].Length == 0 || fields[0].IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0)
                    return false;

                DateTime mod, open;
                // A date that does not parse becomes MaxValue. The entry is kept but is no longer
                // Intact, and it sorts last, so trimming in Add removes it only after all the
                // other entries.
                if (!DateTime.TryParse(fields[2], out mod))
                    mod = DateTime.MaxValue;
                if (!DateTime.TryParse(fields[3], out open))
                    open = DateTime.MaxValue;

                // An empty name falls back to the file name of the path, or to the whole path if
                // GetFileName throws.
                if (fields[1] == "") {
                    try {
                        fields[1] = System.IO.Path.GetFileName(fields[0]);
                    } catch {
                        fields[1] = fields[0];
                    }
                }
                info = new ProjInfo(fields[0], fields[1], mod, open);
                return true;
            }


            /// <summary>
            /// Refreshes from the file system: LastModified becomes the file's last write time and
            /// LastOpened the current time, and the name is derived from the path only when it is
            /// empty. Returns false and leaves info unchanged if the file is gone.
            /// </summary>
            public static bool Update(ref ProjInfo info) {

                if (info.Dead)
                    return false;

                string name = null;
                if (info.Name == null || info.Name == "")
                    name = System.IO.Path.GetFileName(info.Path);
                info = new ProjInfo(
                    info.Path,
                    name != null ? name : info.Name,
                    File.GetLastWriteTime(info.Path),
                    DateTime.Now
                );
                return true;
            }


            /// <summary>
            /// Reads the name and date from the XML file's root Solution element. A load failure or
            /// a missing Name or Date attribute returns false and leaves info unchanged. An
            /// unparsable Date keeps the old LastModified, and LastOpened is never changed here.
            /// </summary>
            public static bool RigoriousUpdate(ref ProjInfo info) {

                if (info.Dead)
                    return false;

                string name = null;
                DateTime mod = DateTime.MaxValue;
                try {
                    XmlDocument doc = new XmlDocument();
                    // External resources referenced by the document, such as a DTD, are not
                    // fetched.
                    doc.XmlResolver = null;
                    doc.Load(info.Path);
                    XmlNode sol = doc.SelectSingleNode("Solution");
                    if (sol != null) {
                        name = sol.Attributes.GetNamedItem("Name").Value;
                        if (!DateTime.TryParse(sol.Attributes.GetNamedItem("Date").Value, out mod))
                            mod = DateTime.MaxValue;
                    }
                } catch {
                    return false;
                }
                info = new ProjInfo(
                    info.Path,
                    (name != null) ? name : info.Name,
                    (mod != DateTime.MaxValue) ? mod : info.LastModified,
                    info.LastOpened
                );
                return true;
            }



            #region Operators
            /// <summary>
            /// Delegates to ==, so Equals, List.IndexOf and GetHashCode all match on Path.
            /// </summary>
            public override bool Equals(object obj) {
                if (!(obj is ProjInfo))
                    return false;
                return (ProjInfo)obj == this;
            }


            /// <summary>
            /// Orders by LastOpened ascending; the tick difference is reduced to its sign because a
            /// long does not fit in an int.
            /// </summary>
            public static int CompairByOpenDate(ProjInfo a, ProjInfo b) {
                long diff = (a.LastOpened - b.LastOpened).Ticks;
                return (diff < 0) ? -1 : ((diff > 0) ? 1 : 0);
            }


            public override int GetHashCode() {
                if (Path != null)
                    return Path.GetHashCode();
                return 0;
            }


            /// <summary>
            /// Equality is by Path only; Name and dates are ignored.
            /// </summary>
            public static bool operator ==(ProjInfo a, ProjInfo b) {
                return
                    a.Path == b.Path;
            }


            /// <summary>
            /// Compares all four fields, so two values with the same path and different dates are
            /// both == and != each other.
            /// </summary>
            public static bool operator !=(ProjInfo a, ProjInfo b) {
                return
                    a.Path != b.Path ||
                    a.Name != b.Name ||
                    a.LastModified != b.LastModified ||
                    a.LastOpened != b.LastOpened;
            }
            #endregion

            public int CompareTo(ProjInfo other) {
                return CompairByOpenDate(this, other);
            }

            /// <summary>
            /// The braces are the delimiters the Recent constructor splits on. A comma in the path
            /// or name is doubled. Dates use the current culture, as DateTime.TryParse does when
            /// reading them back.
            /// </summary>
            internal string ToEntryString() {
                return "{ " + Path.Replace(",", ",,") + ", " +
                        Name.Replace(",", ",,") + ", " +
                        LastModified.ToString() + ", " +
                        LastOpened.ToString() + "}";
            }
        }
        #endregion

        #region Events
        private SingleEventHandler<Recent> recentChanged;
        public event SingleEventHandler<Recent> RecentChangedEvent {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { recentChanged += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { recentChanged -= value; }
        }
        #endregion


        List<ProjInfo> list;


        /// <summary>
        /// Splitting on braces and line breaks turns each stored entry into its inner text; blank
        /// pieces are dropped and unparsable ones are skipped.
        /// </summary>
        public Recent() {

            string recentList = ConfigManager.GetParam("RecentFiles", "");
            string[] lists = recentList.Split(new char[] { '{', '}', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            list = new List<ProjInfo>(lists.Length);

            ProjInfo tempoInfo;
            foreach (string s in lists) {
                if (ProjInfo.TryParse(s, out tempoInfo))
                    list.Add(tempoInfo);
                // Sorting inside the loop ends in the same order as sorting once: oldest opened
                // first.
                list.Sort(ProjInfo.CompairByOpenDate);
            }
        }


        public ProjInfo[] ToArray() {
            return list.ToArray();
        }


        public ProjInfo this[int i] {
            get {
                return list[i];
            }
        }


        /// <summary>
        /// Returns default(ProjInfo), with a null Path and not Intact, when no entry has this path.
        /// </summary>
        public ProjInfo this[string path] {
            get {
                ProjInfo dummy = ProjInfo.Dummy(path);
                foreach (ProjInfo i in list) {
                    if (i == dummy)
                        return i;
                }
                return new ProjInfo();
            }
        }


        /// <summary>
        /// saved decides whether an existing entry's LastModified becomes now. A new path goes
        /// through ProjInfo(path), which throws for a missing file; the catch then skips the trim
        /// and Store, but RecentChangedEvent is still raised.
        /// </summary>
        public void Add(string path, bool saved) {

            // A negative MaxRecent is clamped to 0, which empties the list on the trim below.
            int maxRecent = ConfigManager.GetParam("MaxRecent", 10);
            if (maxRecent < 0)
                maxRecent = 0;

            try {

                ProjInfo dummy = ProjInfo.Dummy(path);
                int i = list.IndexOf(dummy);
                if (i >= 0) {
                    list[i] = new ProjInfo(path, list[i].Name, saved ? DateTime.Now : list[i].LastModified, DateTime.Now);
                } else {
                    list.Add(new ProjInfo(path));
                }

                // After the ascending sort, index 0 is the least recently opened entry, so with
                // MaxRecent 10 and 11 entries the oldest-opened one is dropped.
                list.Sort(ProjInfo.CompairByOpenDate);
                while (list.Count > maxRecent)
                    list.RemoveAt(0);

                Store();

            } catch { }

            OnRecentChangedEvent();
        }

        public void Store() {
            // Slots alternate a line break and an entry, so each entry starts on its own line; an
            // empty list stores the empty string.
            string[] vals = new string[list.Count * 2];
            for (int i = 0; i < list.Count; i++) {
                vals[i * 2] = Environment.NewLine;
                vals[i * 2 + 1] = list[i].ToEntryString();
            }

            ConfigManager.SetParam(
                "RecentFiles",
                vals.Length > 0 ? String.Concat(vals) : ""
            );
        }

        /// <summary>
        /// Handler exceptions are discarded so that a failing subscriber cannot break Add.
        /// </summary>
        private void OnRecentChangedEvent() {

            if (recentChanged != null) {
                try {
                    recentChanged(this);
                } catch { }
            }
        }
    }
}
