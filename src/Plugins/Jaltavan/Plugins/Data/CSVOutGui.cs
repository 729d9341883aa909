/*
 * Exposes a CSV output sink's options to two settings front ends and persists them as defaults.
 * CSVOutGui wraps the CSVOut writer and reads stored defaults from ConfigManager when it is
 * constructed. It builds a grouped SettingTable whose delegates write edits straight back into its
 * properties. SetConfig and RemConfig store or clear those defaults under CSVOutGui_ keys.
 * CSVSettings is a second, PropertyGrid-style view over the same instance that lists the options
 * as FusingPropertySetting entries and routes every edit through HandleSettingChanged. Both views
 * translate between the writer's Encoding object and a small enum.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.GLib.Gui;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using System.Windows.Forms;

namespace Jaltavan.Plugins.Data
{
    /// <summary>
    /// Apart from the shadowed Path and FileName, the option properties used here come from CSVOut;
    /// this class only loads, shows and reassigns them.
    /// </summary>
    internal class CSVOutGui : CSVOut, GOutputFormat, SettingProvider, IPlugin
    {
        /// <summary>
        /// Has the same members in the same order as CSVSettings.Enc but is a distinct type; this
        /// one backs the Encoding entry of GetSettings, while stored defaults go through
        /// CSVSettings.Enc.
        /// </summary>
        internal enum Enc : byte { UTF8, UTF7, ASCII, UTF16_LE, UTF32_LE };

        /// <summary>
        /// Raised with the new value only when Path actually changes through this class's setter.
        /// </summary>
        public event SingleEventHandler<string> PathChangedEvent;
        public event SingleEventHandler<string> FileNameChangedEvent;

        /// <summary>
        /// Each GetParam call passes the property's current value as the fallback, so a key that
        /// was never stored, or was removed by RemConfig, leaves the property as it was.
        /// </summary>
        public CSVOutGui()
        {

            Header = ConfigManager.GetParam("CSVOutGui_Header", Header);
            WriteHeader = ConfigManager.GetParam("CSVOutGui_WriteHeader", WriteHeader);
            WriteColumnHeaders = ConfigManager.GetParam("CSVOutGui_WriteColumnHeaders", WriteColumnHeaders);
            // Path and FileName go through the shadowing setters here, but no handler can be
            // subscribed yet, so no change event reaches anyone.
            Path = ConfigManager.GetParam("CSVOutGui_Path", Path);
            FileName = ConfigManager.GetParam("CSVOutGui_FileName", FileName);
            Delimiter = ConfigManager.GetParam("CSVOutGui_Delimiter", Delimiter);
            DecimalSeparator = ConfigManager.GetParam("CSVOutGui_DecimalSeparator", DecimalSeparator);
            FormatParameter = ConfigManager.GetParam("CSVOutGui_FormatParameter", FormatParameter);
            HeadersAtBeginingOfNewFilesOnly = ConfigManager.GetParam("CSVOutGui_HeadersAtBeginingOfNewFilesOnly", HeadersAtBeginingOfNewFilesOnly);

            // The encoding default is boxed from CSVSettings.Enc, so it is read and applied
            // through a temporary CSVSettings view, with the current encoding as the fallback.
            CSVSettings set = new CSVSettings(this);
            set.Enco = (CSVSettings.Enc)ConfigManager.GetParam("CSVOutGui_Encoding", (Enum)set.Enco);
        }

        /// <summary>
        /// Stores the current options as defaults for later instances, using the same keys as the
        /// constructor and RemConfig; Extention, Mode and CreatePath are not written, so the
        /// constructor does not restore them.
        /// </summary>
        internal void SetConfig()
        {
            ConfigManager.SetParam("CSVOutGui_Header", Header);
            ConfigManager.SetParam("CSVOutGui_WriteHeader", WriteHeader);
            ConfigManager.SetParam("CSVOutGui_WriteColumnHeaders", WriteColumnHeaders);
            ConfigManager.SetParam("CSVOutGui_Path", Path);
            ConfigManager.SetParam("CSVOutGui_FileName", FileName);
            ConfigManager.SetParam("CSVOutGui_Delimiter", Delimiter);
            ConfigManager.SetParam("CSVOutGui_DecimalSeparator", DecimalSeparator);
            ConfigManager.SetParam("CSVOutGui_FormatParameter", FormatParameter);
            ConfigManager.SetParam("CSVOutGui_HeadersAtBeginingOfNewFilesOnly", HeadersAtBeginingOfNewFilesOnly);
            CSVSettings set = new CSVSettings(this);
            ConfigManager.SetParam("CSVOutGui_Encoding", (Enum)set.Enco);
        }

        /// <summary>
        /// Deletes the stored defaults; this instance keeps its current values, and only instances
        /// built afterwards fall back to the base-class defaults.
        /// </summary>
        internal void RemConfig()
        {
            ConfigManager.Remove("CSVOutGui_Header");
            ConfigManager.Remove("CSVOutGui_WriteHeader");
            ConfigManager.Remove("CSVOutGui_WriteColumnHeaders");
            ConfigManager.Remove("CSVOutGui_Path");
            ConfigManager.Remove("CSVOutGui_FileName");
            ConfigManager.Remove("CSVOutGui_Delimiter");
            ConfigManager.Remove("CSVOutGui_DecimalSeparator");
            ConfigManager.Remove("CSVOutGui_FormatParameter");
            ConfigManager.Remove("CSVOutGui_HeadersAtBeginingOfNewFilesOnly");
            ConfigManager.Remove("CSVOutGui_Encoding");
        }

        /// <summary>
        /// Reports the CSVOut base type rather than this GUI subclass.
        /// </summary>
        public override Type GetBaseType()
        {
            return typeof(CSVOut);
        }

        /// <summary>
        /// Builds a new CSVSettings view on every read; a view holds nothing but the reference to
        /// this instance, so several can coexist and all edit the same object.
        /// </summary>
        public SettingsFormatted SettingsObject
        {
            get {
                return new CSVSettings(this);
            }
        }

        /// <summary>
        /// Hides base.Path with new rather than overriding it, so an assignment made through a
        /// CSVOut-typed reference changes the value without raising PathChangedEvent; assigning an
        /// equal value does nothing.
        /// </summary>
        public new string Path
        {
            get { return base.Path; }
            set
            {
                if (base.Path == value) return;
                base.Path = value;
                OnPathChangedEvent();
            }
        }

        public new string FileName
        {
            get { return base.FileName; }
            set
            {
                if (base.FileName == value) return;
                base.FileName = value;
                OnFileNameChangedEvent();
            }
        }
        /// <summary>
        /// Exceptions from handlers are swallowed, so a failing subscriber cannot abort the setter;
        /// with several subscribers, one that throws keeps the later ones from running.
        /// </summary>
        protected void OnPathChangedEvent()
        {
            if (PathChangedEvent == null) return;
            try
            {
                PathChangedEvent(Path);
            }
            catch
            {
            }
        }

        protected void OnFileNameChangedEvent()
        {
            if (FileNameChangedEvent == null) return;
            try
            {
                FileNameChangedEvent(FileName);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the option table in three groups; each entry carries the value at call time and,
        /// where editable, a delegate that writes the edit back. The Header and top-of-file entries
        /// appear only if their flags were set when the table was built.
        /// </summary>
        public SettingTable GetSettings()
        {
            SettingTable res = new SettingTable();

            res["Location", "Path"] = new SettingString(Path,
                                                        "Path to the output file. (Excluding file name.)",
                                                        delegate(string s) { Path = s; });

            // Shown read-only; an existing relative path such as "out" is rendered as the working
            // directory joined with "out", and a missing one shows a fixed notice.
            string p =  Directory.Exists(Path) ? (new DirectoryInfo(Path).FullName): "Path not found";

                res["Location", "Path (abs)"] = new SettingString(p, "Path Rendered to absolute.");

                res["Location", "Browse"] = new SettingButton("", "Path to the output file. (Excluding file name.)", delegate { AsBClick(); });

                res["Location", "File Name"] = new SettingString(FileName, "Name of the file. (Excluding extension.)", delegate(string s) { FileName = s; });

                res["Location", "Extension"] = new SettingString(Extention, "FileExtention.", delegate(string s) { Extention = s; });

            #region Formating

            // Control characters would be invisible in a text field, so newline, tab, carriage
            // return and NUL are shown as two-character escapes; a tab delimiter, for example, is
            // displayed as a backslash followed by t.
            string dl = Delimiter;
            {
                Regex r = new Regex("\n|\t|\r|\0");
                dl = r.Replace(dl, unRep);
            }

            res["Formating", "Write Header"] = new SettingBool(WriteHeader,"",delegate(bool s) { WriteHeader = s; } );
            if (WriteHeader)
                res["Formating", "Header"] = new SettingString(Header, "<%t> will be replaced with a timestamp, <%s> by set, <%r> by row count and <%c> by feature count.", delegate(string s) { Header = s; });

            res["Formating", "Write Column Headers"] = new SettingBool(WriteColumnHeaders,"",delegate(bool s) { WriteColumnHeaders = s; } );
            if (WriteHeader || WriteColumnHeaders)
            res["Formating", "Only at top of new files"] = new SettingBool(HeadersAtBeginingOfNewFilesOnly, "Only write headers at the begining of new files.", delegate(bool s) { HeadersAtBeginingOfNewFilesOnly = s; } );
            // Reverses the display escaping: each backslash plus one character goes through rep,
            // so typing \t stores a tab, while an unknown pair such as \; is kept as both
            // characters.
            res["Formating", "Delimiter"] = new SettingString(dl,"What separates the values.",delegate(string s) { Regex r = new Regex(@"\\(.)"); Delimiter = r.Replace(s, rep); });
            res["Formating", "Decimal Sign"] = new SettingString(DecimalSeparator, "like the '.' in 3.1415", delegate(string s) { DecimalSeparator = s; });
            res["Formating", "Format"] = new SettingString(FormatParameter, "A formatation string.  \"{0:R}\" together with the default NumberFormat indicates a full precision roundtrip format.", delegate(string s) { FormatParameter = s; });
            // Goes through this class's Enco and so uses CSVOutGui.Enc, not CSVSettings.Enc.
            res["Formating", "Encoding"] = new SettingEnum<Enc>(Enco, "UTF8 is used by default", delegate(Enc e) { Enco = e; });
            res["Formating", "Store CSV Defaults"] = new SettingButton("Store", "Store CSV Defaults", delegate { SetConfig(); });
            res["Formating", "Remove CSV Defaults"] = new SettingButton("Restore", "Remove CSV Defaults", delegate { RemConfig(); });
            #endregion

            #region Operate
            // FMode is inherited from CSVOut; the delegate assigns the chosen value directly.
            res["Operation", "Mode"] = new SettingEnum<FMode>(Mode, "Overwrite if file exists, otherwise increment filename", delegate(FMode m) { Mode = m; });
            res["Operation", "Create Path"] = new SettingBool(CreatePath, "Attempt to create path if not found.", delegate(bool b) { CreatePath = b; });
            #endregion

            return res;
        }
        /// <summary>
        /// Joins the names with commas and no spaces; null or empty input yields an empty string,
        /// and a single name is returned unchanged.
        /// </summary>
        string merge(string[] names)
        {
            if (names == null || names.Length == 0) return "";
            StringBuilder sb = new StringBuilder(names[0]);
            for (int i = 1; i < names.Length; i++)
            {
                sb.Append(",");
                sb.Append(names[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Group 1 is the character after the backslash; anything other than n, r, t or 0 returns
        /// the whole match, backslash included.
        /// </summary>
        string rep(Match m)
        {
            switch (m.Groups[1].Value)
            {
                case "n":
                    return "\n";
                case "r":
                    return "\r";
                case "t":
                    return "\t";
                case "0":
                    return "\0";
                default:
                    return m.Groups[0].Value;
            }
        }


        /// <summary>
        /// The display regex only matches the four characters handled here, and each one is mapped
        /// to its backslash escape.
        /// </summary>
        string unRep(Match m)
        {
            switch (m.Groups[0].Value)
            {
                case "\n":
                    return @"\n";
                case "\r":
                    return @"\r";
                case "\t":
                    return @"\t";
                case "\0":
                    return @"\0";
                default:
                    return m.Groups[0].Value;
            }
        }


        /// <summary>
        /// Opens a folder picker rooted at My Computer; only an OK result changes Path, and it goes
        /// through the shadowing setter, so PathChangedEvent fires if the folder differs.
        /// </summary>
        public void AsBClick()
        {

            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.RootFolder = Environment.SpecialFolder.MyComputer;
            fbd.ShowNewFolderButton = true;
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                Path = fbd.SelectedPath;
            }

        }

        /// <summary>
        /// Maps the writer's Encoding to the enum by its runtime type; any encoding not listed, and
        /// a null Encoding, reads as UTF8.
        /// </summary>
        internal Enc Enco
        {
            get
            {
                if (Encoding is System.Text.UTF7Encoding) return Enc.UTF7;
                if (Encoding is System.Text.UTF32Encoding) return Enc.UTF32_LE;
                if (Encoding is System.Text.ASCIIEncoding) return Enc.ASCII;
                if (Encoding is System.Text.UnicodeEncoding) return Enc.UTF16_LE;
                return Enc.UTF8;
            }
            // Creates a fresh encoding on each assignment. UTF-16 and UTF-32 are little-endian
            // with a byte-order mark, while the parameterless UTF8Encoding emits none. A value
            // outside the enum matches no case and leaves Encoding unchanged.
            set
            {
                switch (value)
                {
                    case (Enc.UTF8):
                        Encoding = new System.Text.UTF8Encoding();
                        break;
                    case (Enc.UTF7):
                        Encoding = new System.Text.UTF7Encoding();
                        break;
                    case (Enc.ASCII):
                        Encoding = new System.Text.ASCIIEncoding();
                        break;
                    case (Enc.UTF16_LE):
                        Encoding = new System.Text.UnicodeEncoding(false, true);
                        break;
                    case (Enc.UTF32_LE):
                        Encoding = new System.Text.UTF32Encoding(false, true);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// PropertyGrid-oriented view bound to one CSVOutGui; it keeps only the trg reference and reads
    /// and writes that object's options directly.
    /// </summary>
    class CSVSettings : SettingsFormatted
    {

        CSVOutGui trg;
        internal CSVSettings(CSVOutGui target)
        {
            trg = target;
        }

        /// <summary>
        /// Same members and order as CSVOutGui.Enc; this type is what the constructor and SetConfig
        /// box into the stored encoding default.
        /// </summary>
        internal enum Enc : byte { UTF8, UTF7, ASCII, UTF16_LE, UTF32_LE };

        /// <summary>
        /// Each entry names its category and, where editable, routes changes to
        /// HandleSettingChanged. Browse and the two Store/Remove entries are booleans starting at
        /// false that act as triggers, not stored options.
        /// </summary>
        public SettingsTable GetSettings()
        {
            SettingsTable res = new SettingsTable();

            res["Path"] = new FusingPropertySetting((object)trg.Path, "Path to the output file. (Excluding file name.)", "Location", new System.EventHandler(HandleSettingChanged), true);
            string p = Directory.Exists(trg.Path) ? (new DirectoryInfo(trg.Path).FullName) : "Path not found";
            res["Path (abs)"] = new FusingPropertySetting(p, "Path Rendered to absolute.", "Location");
            res["Browse"] = new FusingPropertySetting(false, "Browse for path using directory browser.", "Location", HandleSettingChanged, true);
            res["File Name"] = new FusingPropertySetting((object)trg.FileName, "Name of the file. (Excluding extension.)", "Location", HandleSettingChanged, true);
            res["Extension"] = new FusingPropertySetting(trg.Extention, "FileExtention.", "Location", HandleSettingChanged, true);

            res["Delimiter"] = new FusingPropertySetting(trg.Delimiter, "What separates the values.", "Format", HandleSettingChanged, true);
            res["Decimal Sign"] = new FusingPropertySetting(trg.DecimalSeparator, "like the '.' in 3.1415", "Format", HandleSettingChanged, true);
            res["Format"] = new FusingPropertySetting(trg.FormatParameter, "A formatation string.  \"{0:R}\" together with the default NumberFormat indicates a full precision roundtrip format.", "Format", HandleSettingChanged, true);
            // Uses this view's Enco, so the grid shows and returns CSVSettings.Enc values.
            res["Encoding"] = new FusingPropertySetting(Enco, "UTF8 is used by default", "Format", HandleSettingChanged, true);

            res["Mode"] = new FusingPropertySetting(trg.Mode, "Overwrite if file exists, otherwise increment filename", "Operation", HandleSettingChanged, true);
            res["Create Path"] = new FusingPropertySetting(trg.CreatePath, "Attempt to create path if not found.", "Operation", HandleSettingChanged, true);

            res["Store CSV Defaults"] = new FusingPropertySetting(false, "Store CSV Defaults", "Format", HandleSettingChanged, true);
            res["Remove CSV Defaults"] = new FusingPropertySetting(false, "Remove CSV Defaults", "Format", HandleSettingChanged, true);

            return res;
        }

        /// <summary>
        /// Expects PropertyValueChangedEventArgs and dispatches on the changed item's label, which
        /// must match the keys used in GetSettings; any other EventArgs type makes the cast throw
        /// InvalidCastException, and an unknown label is ignored.
        /// </summary>
        public void HandleSettingChanged(object sender, EventArgs e)
        {
            PropertyValueChangedEventArgs a = (PropertyValueChangedEventArgs)e;
            switch (a.ChangedItem.Label)
            {
                // An existing directory is accepted as it is; otherwise the user is asked whether
                // to create it, and Path stays unchanged on Cancel or when creation throws.
                case "Path":
                    string P = (string)a.ChangedItem.Value;
                    if (Directory.Exists(P))
                        trg.Path = P;
                    else
                    {
                        DialogResult r = MessageBox.Show("Path does not exist. Create?" + Environment.NewLine + P, "Synapse - Sink", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                        if (r != System.Windows.Forms.DialogResult.OK) break;
                        try
                        {
                            Directory.CreateDirectory(P);
                        }
                        catch { break; }
                        trg.Path = P;
                    }
                    break;

                // The dialog opens on any change to the Browse entry, whatever its new value; only
                // OK updates Path.
                case "Browse":
                    FolderBrowserDialog fbd = new FolderBrowserDialog();
                    fbd.RootFolder = Environment.SpecialFolder.MyComputer;
                    fbd.ShowNewFolderButton = true;
                    if (fbd.ShowDialog() == DialogResult.OK)
                    {
                        trg.Path = fbd.SelectedPath;
                    }
                    break;

                case "File Name":
                    trg.FileName = (string)a.ChangedItem.Value;
                    break;

                case "Extension":
                    trg.Extention = (string)a.ChangedItem.Value;
                    break;

                case "Delimiter":
                    trg.Delimiter = (string)a.ChangedItem.Value;
                    break;
                case "Decimal Sign":
                    trg.DecimalSeparator = (string)a.ChangedItem.Value;
                    break;

                case "Format":
                    trg.FormatParameter = (string)a.ChangedItem.Value;
                    break;

                // Casts back to this class's Enc, the type that was placed in the table.
                case "Encoding":
                    Enco = (Enc)a.ChangedItem.Value;
                    break;

                case "Mode":
                    trg.Mode = (CSVOutGui.FMode)a.ChangedItem.Value;
                    break;

                case "Create Path":
                    trg.CreatePath = (bool)a.ChangedItem.Value;
                    break;

                // Only a change to true runs the action; switching the entry back to false does
                // nothing.
                case "Store CSV Defaults":
                    if ((bool)a.ChangedItem.Value)
                        trg.SetConfig();
                    break;
                case "Remove CSV Defaults":
                    if ((bool)a.ChangedItem.Value)
                        trg.RemConfig();
                    break;
            }
        }

        /// <summary>
        /// Same mapping as CSVOutGui.Enco, but it acts on trg and is expressed in CSVSettings.Enc.
        /// </summary>
        internal Enc Enco
        {
            get
            {
                if (trg.Encoding is System.Text.UTF7Encoding) return Enc.UTF7;
                if (trg.Encoding is System.Text.UTF32Encoding) return Enc.UTF32_LE;
                if (trg.Encoding is System.Text.ASCIIEncoding) return Enc.ASCII;
                if (trg.Encoding is System.Text.UnicodeEncoding) return Enc.UTF16_LE;
                return Enc.UTF8;
            }
            set
            {
                switch (value)
                {
                    case (Enc.UTF8):
                        trg.Encoding = new System.Text.UTF8Encoding();
                        break;
                    case (Enc.UTF7):
                        trg.Encoding = new System.Text.UTF7Encoding();
                        break;
                    case (Enc.ASCII):
                        trg.Encoding = new System.Text.ASCIIEncoding();
                        break;
                    case (Enc.UTF16_LE):
                        trg.Encoding = new System.Text.UnicodeEncoding(false, true);
                        break;
                    case (Enc.UTF32_LE):
                        trg.Encoding = new System.Text.UTF32Encoding(false, true);
                        break;
                }
            }
        }
    }
}
