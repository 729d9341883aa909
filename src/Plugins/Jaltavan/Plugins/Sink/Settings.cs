/*
 * Builds the property-grid view of a SinkG's settings and applies edits made in that grid back to
 * the sink. GetSettings reads the sink's current values into a SettingsTable under text labels and
 * attaches Update as the change handler for the editable entries. Update switches on the changed
 * item's label and casts its value to the matching SinkG property, so the labels in both methods
 * must match exactly. When the sink is simplified, the buffer mode is shown through a reduced enum
 * that keeps only one bit of the style.
 */
using System;
using System.Collections.Generic;
using Jaltavan.Core;

namespace Jaltavan.Plugins.Sink
{
    using System.Windows.Forms;

    using Jaltavan.GLib;
    using Jaltavan.GLib.Gui;
    using static Jaltavan.Plugins.BufferingReceiver;
    using Jaltavan.Data;


    class Settings : SettingsFormatted
        {

            protected const byte SampleMask=0x02;
            enum LazyBufferMode : byte { LazyEpoch = 0x00, LazySample = SampleMask };

            /// <summary>
            /// The sink that GetSettings reads from and Update writes to.
            /// </summary>
            SinkG target;
            internal Settings(SinkG target)
            {
                this.target = target;
            }
            /// <summary>
            /// Masking with SampleMask keeps only that bit, so a style byte of 0x03 becomes 0x02
            /// (LazySample) and 0x01 becomes 0x00 (LazyEpoch).
            /// </summary>
            private LazyBufferMode Buffy(BufferStyle style)
            { return (LazyBufferMode)((byte)style & SampleMask); }

            #region SettingsFormatted Members
            public SettingsTable GetSettings()
            {
                SettingsTable t = new SettingsTable();

                t["Features"] = new FusingPropertySetting(target.Inputs[0], "Number of features", "Layout");
                t["Dirty"] = new FusingPropertySetting(target.Dirty, "Has data that has not been written", "Buffering");
                // The simplified view shows the masked mode and the advanced view shows the full
                // BufferStyle. The "Advanced" entry below is the inverse of Simplify.
                if (target.Simplify)
                    t["Buffer Mode"] = new FusingPropertySetting(Buffy(target.BufferMode), "How to buffer.", "Buffering", Update);
                else
                    t["Buffer Mode"] = new FusingPropertySetting(target.BufferMode, "How to buffer.", "Buffering", Update);
                t["Buffer Length"] = new FusingPropertySetting(target.BufferLength, "How much to buffer", "Buffering", Update);
                t["Track samples"] = new FusingPropertySetting(target.TrackSamples, "Track Samples", "Buffering", Update);
                t["Set"] = new FusingPropertySetting(target.SelectedSet, "What set to listen to", "Buffering", Update);
                t["Advanced"] = new FusingPropertySetting(!target.Simplify, "Show more modes", "Buffering", Update);

                // Shown as an unchecked box. Update treats any change to it as a request to write
                // and does not store the value.
                t["Write Now"] = new FusingPropertySetting(false, "Force a write operation", "Operation", Update);
                t["Automatic"] = new FusingPropertySetting(target.Automatic, "Writes continuesly (be careful)", "Operation", Update);

                FusingPropertySetting ofSetting; 
                // The format is edited as a name picked from a list. BuildList fills that list
                // from the sink's format library, and Update maps the chosen name back to an
                // instance.
                ofSetting = new FusingPropertySetting(((NamedItem)target.Format).Name, "Output format used by this Sink", "Format used", typeof(GenericListConverter), Update);
                
                t["Format"] = ofSetting;
                
                GenericListConverter.BuildList(ofSetting, target.Lib.ToArray());

                // Formats that carry their own settings have them merged into the same table.
                if (target.Format is PropertyFormatted)
                    t += ((PropertyFormatted)target.Format).SettingsObject.GetSettings();
                
                return t;

            }

            public void Update(object sender, EventArgs e)
            {
                // The cast expects the grid's property-changed arguments.
                PropertyValueChangedEventArgs pE = (PropertyValueChangedEventArgs)e;
                switch (pE.ChangedItem.Label)
                {
                    case "Features":
                        target.Inputs = new int[] { (int)pE.ChangedItem.Value };
                        break;
                    case "Buffer Mode":
                        target.BufferMode = (BufferStyle)pE.ChangedItem.Value;
                        break;
                    case "Buffer Length":
                        target.BufferLength = (int)pE.ChangedItem.Value;
                        break;
                    case "Track samples":
                        target.TrackSamples = (bool)pE.ChangedItem.Value;
                        break;
                    case "Set":
                        target.SelectedSet = (SetType)pE.ChangedItem.Value;
                        break;
                    case "Advanced":
                        // The grid shows "Advanced", which is the inverse of Simplify, so the
                        // value is negated on the way back.
                        target.Simplify = !(bool)pE.ChangedItem.Value;
                        break;
                    case "Write Now":
                        target.WriteNow();
                        break;
                    case "Automatic":
                        target.Automatic = (bool)pE.ChangedItem.Value;
                        break;
                    case "Unstage":
                        // UnStage is switched on only when the selected pair has a non-null key.
                        target.StageID = ( (KeyValuePair<string, string>)pE.ChangedItem.Value ).Key;
                        target.UnStage = target.StageID != null;
                        break;
                    case "Port":
                        target.PortMap = (int)pE.ChangedItem.Value;                      
                        break;
                    case "Format":
                        string shortName = (string) pE.ChangedItem.Value;
                        // Resolves the chosen name through the same library that filled the list.
                        target.Format = target.Lib.GetInstanceByName(shortName);                  
                        break;
                }

            }
            #endregion
        }
}
