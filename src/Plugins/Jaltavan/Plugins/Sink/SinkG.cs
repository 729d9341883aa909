/*
 * A sink plugin that writes incoming data through a selectable output format and exposes its
 * options to a GUI and to a setting table. The constructor picks a starting format from
 * configuration and falls back to the library default. GetSettings builds the format, buffering,
 * feature-name and unscaling options, each with a delegate that writes the chosen value straight
 * back to the sink's properties. Simplify decides whether buffer modes are offered in a reduced
 * two-value form, and it is saved to XML and restored from it alongside the base class data.
 */
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using static Jaltavan.Plugins.BufferingReceiver;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Jaltavan.Plugins.Sink
{      
    public class SinkG : Sink, GuiPlug, NamedItem, UniqueItem, PropertyFormatted, DescribedItem, SettingProvider{

        /// <summary>
        /// Shared by every SinkG instance and built on the first access to Lib.
        /// </summary>
        private static BasicLibrary<OutputFormat> OfLib;
            static private EmptyEventHandler gISetBufferButton = new EmptyEventHandler(buUpdate);
            /// <summary>
            /// Starts true, so a new sink shows the reduced buffer modes until Advanced is set.
            /// </summary>
            private bool simplify = true;

            public SinkG()
                : base()
            {
                // The configured name is looked up first. If it resolves to nothing, the library
                // default is used, and if that is also null the base class keeps its own format.
                string OfStart = ConfigManager.GetParam("Plugins_SinkG_DefaultFormat", "Jaltavan.Plugins.Data.CSVOutGui");
                GOutputFormat GOFstart = GSysLib.GOutputFormatLib.GetInstance(OfStart);
                if (GOFstart == null)
                    GOFstart = GSysLib.GOutputFormatLib.GetDefault();
                if (GOFstart != null)
                    base.Format = GOFstart;
            }

            #region Atom Members
            public IControl Control
            {
                // Each access creates a new control bound to this sink.
                get { return new Gui(this); }
            }

            public string[] Category
            {
                get
                {
                    string[] cat = { "Signal Flow" };
                    return cat;
                }
            }

            public SettingsFormatted SettingsObject
            {
                // Each access creates a new settings wrapper bound to this sink.
                get { return new Settings(this); }
            }

            public string Description
            {
                get { return "Writes data to an output format."; }
            }

            public override System.Xml.XmlDocument ToXml()
            {
                // The base class XML is nested inside this element and Simplify is written after
                // it, which is the layout FromXml reads back.
                XMLProducer xtw = new XMLProducer(guid, typeof(SinkG));
                xtw.EncloseBaseXML(base.ToXml());
                xtw.WriteElementString("Simplify", Simplify.ToString());

                return xtw.Close();
            }

            public override void FromXml(System.Xml.XmlDocument xml)
            {
                // If the base state fails to load, a message is printed to the console and reading
                // Simplify still goes ahead.
                try
                {
                    base.FromXml(XMLProducer.ExtractBaseXML(xml));
                }
                catch
                {
                    System.Console.WriteLine("Can't load base class XML. Sorry.");
                }
                try
                {
                    XmlNode node = XMLProducer.RootNode(xml);
                    try
                    {
                        // A missing or unparsable Simplify element is ignored and the current
                        // value is kept.
                        Simplify = bool.Parse(node.SelectSingleNode("Simplify").InnerText);
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }
            }
            #endregion

            /// <summary>
            /// Reports Sink rather than SinkG as the base type.
            /// </summary>
            public override System.Type GetBaseType()
            {
                return typeof(Sink);
            }

            internal BasicLibrary<OutputFormat> Lib
            {
                get
                {
                    // Built once. Every OutputFormat type is instantiated, and wherever an
                    // instance's runtime type differs from the base type it reports, that base
                    // type is dropped. For example, if an instance of B reports base type A, then
                    // A is removed and only B is offered. The filtered types form the shared
                    // library.
                    if (OfLib == null)
                    {
                        System.Type[] TList = TypeHolder.GetTypeIntersection("Jaltavan.Data.OutputFormat");
                        BasicLibrary<OutputFormat> Lib = new BasicLibrary<OutputFormat>(TList);
                        List<System.Type> TNew = new List<System.Type>(TList);
                        foreach (Atom Atm in Lib)
                        {
                            System.Type stm = Atm.GetType();
                            System.Type bsm = Atm.GetBaseType();
                            if (stm != bsm)
                            {
                                foreach (System.Type i in TList)
                                {
                                    if (i == bsm)
                                        TNew.Remove(i);
                                }
                            }
                        }

                        OfLib = new BasicLibrary<OutputFormat>(TNew.ToArray());
                        TNew = null;
                        Lib = null;
                        TList = null;
                    }
                    return OfLib;
                }
            }

            public bool Simplify
            {
                get { return simplify; }
                set { simplify = value; }
            }

            enum LazyBufferMode : byte { LazyEpoch = 0x00, LazySample = 0x02 };
            /// <summary>
            /// Masking with 0x02 keeps one bit of the style, so a style byte of 0x03 maps to
            /// LazySample and 0x01 maps to LazyEpoch.
            /// </summary>
            private LazyBufferMode Buffy(BufferStyle style)
            { return (LazyBufferMode)((byte)style & 0x02); }

            #region SettingProvider Members
            public SettingTable GetSettings()
            {
                SettingTable ST = new SettingTable();

                ST["General", -1, "Features", 10] = new SettingInt(Inputs[0], "Number of features",
                    delegate(int n) { Inputs = new int[] { n }; });

                ST["Operation", "Automatic"] = new SettingBool(Automatic, "Writes continuesly (be careful)",
                    delegate(bool b) { this.Automatic = b; });
                ST["Operation", "Write Now"] = new SettingButton("Write Now", "Force a write operation",
                    delegate { WriteNow(); });

                ST["Format", 0.9, "Format"] = new SettingTypeLib<OutputFormat>(Format, SysLib.OutputFormatLib, "Format used", SysLib.OutputFormatLib,
                    delegate(OutputFormat f) { this.Format = f; });
                // A format that provides its own settings has them merged into this table.
                if (Format is SettingProvider)
                    ST += ((SettingProvider)Format).GetSettings();


                ST["Buffering","Dirty"] = new SettingButton(Dirty.ToString() , "Has data that has not been written", delegate { gISetBufferButton(); });
                // In simplified mode the masked value is shown, and gISetmode casts the choice
                // back. Picking LazySample therefore sets the style whose byte is 0x02.
                if (Simplify)
                    ST["Buffering", "Buffer Mode"] = new SettingEnum<LazyBufferMode>(this.Buffy(BufferMode), "How to buffer.", gISetmode);
                else
                    ST["Buffering", "Buffer Mode"] = new SettingEnum<BufferStyle>(BufferMode, "How to buffer.", delegate(BufferStyle b) { BufferMode = b; });
                ST["Buffering", "Buffer Length"] = new SettingInt(BufferLength, "How much to buffer",
                    delegate(int n) { BufferLength = n; });
                ST["Buffering", "Track samples"] = new SettingBool(TrackSamples, "Track Samples",
                    delegate(bool b) { this.TrackSamples = b; });
                ST["Buffering", "Set"] = new SettingEnum<SetType>(SelectedSet, "What set to listen to",
                    delegate(SetType t) { SelectedSet = t; });
                ST["Buffering", "Target Set"] = new SettingEnum<SetType>(TargetSet, "What set to write the buffer as.",
                    delegate(SetType t) { TargetSet = t; });
                // Shown as the inverse of Simplify and negated again when set.
                ST["Buffering", "Advanced"] = new SettingBool(!Simplify, "Show more modes",
                    delegate(bool b) { this.Simplify = !b; });

                ST["Feature Names", "Policy"] = new SettingEnum<ColNamePolicy>(ManualColNamePolicy, "Policy on feature names. Void does not use manulay entered names and Automatic uses manual names if no other exists.",
                    delegate(ColNamePolicy b) { this.ManualColNamePolicy = b; });
                // Names can be edited only when the policy uses manual names. They are shown
                // comma-joined by merge and split again by SetCols.
                if (ManualColNamePolicy != ColNamePolicy.Void)
                    ST["Feature Names", "Names"] = new SettingString(merge(this.ColumnNames), "Use ',' to separate columns.",
                        SetCols);

                // Each scale depot entry becomes an item named by its Value. The first entry is
                // preselected unless an entry's Key matches the current StageID.
                NamedItem[] arr = NamedGuid.ToNICol(base.Context.ScaleDepot.List());
                NamedGuid cur = (NamedGuid)arr[0];
                foreach (NamedGuid ng in arr)
                    if (ng.Data.Key == base.StageID)
                    {
                        cur = ng;
                        break;
                    }

                ST["Unscale", "Use"] = new SettingBool(UnStage, "Retain a meaningful range by reversing any scaling, normalization or the like performed earlier.",
                    delegate(bool b) { this.UnStage = b; });
                // Choosing a supplier stores only its Key as StageID.
                ST["Unscale", "Supplier"] = new SettingNamedItem(cur, arr, "Select what data to use for unscaling.",
                    delegate(NamedItem n) { StageID = ((NamedGuid)n).Data.Key; });
                ST["Unscale", "Port"] = new SettingInt(PortMap, "Chose port if there is data stored for multiple ports.",
                    delegate(int i) { PortMap = i; });

                return ST;
            }

            /// <summary>
            /// Joins the names with commas, e.g. {"a","b","c"} gives "a,b,c". Null or empty input
            /// gives an empty string.
            /// </summary>
            private string merge(string[] names)
            {
                if (names == null || names.Length == 0)
                    return "";
                StringBuilder SBr = new StringBuilder(names[0]);
                for (int i = 1; i < names.Length; i++)
                {
                    SBr.Append(",");
                    SBr.Append(names[i]);
                }

                return SBr.ToString();
            }
            #endregion

            private static void buUpdate()
            { }

            /// <summary>
            /// Converts the reduced choice back to a BufferStyle by its byte value.
            /// </summary>
            private void gISetmode(LazyBufferMode b)
            { this.BufferMode = (BufferStyle)b; }

            void SetCols(string s)
            {
                // Splits on every comma and drops empty fields, so "a,,b" yields {"a","b"} and an
                // empty string yields no names.
                ColumnNames = s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }


}
