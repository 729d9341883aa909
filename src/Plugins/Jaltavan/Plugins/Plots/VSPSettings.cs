/*
 * Presents a VsPlot's settings as a SettingsTable of FusingPropertySetting entries grouped under
 * General, Buffering and View, and writes edits back to the plot. GetSettings reads each value
 * from the host when it is called and attaches Update as the change handler for every entry but
 * the first. Update then casts the edited value to the type of the matching host property and
 * assigns it.
 */
using System;
using System.Drawing.Design;
using System.Collections.Generic;
using System.Windows.Forms;

using Jaltavan.GLib.Gui;
using Jaltavan.Core;

namespace Jaltavan.Plugins.Plots
{
	public class VSPSettings : SettingsFormatted
	{
        readonly VsPlot host;

        public VSPSettings(VsPlot host)
        {
            this.host = host;
        }

        #region SettingsFormatted Members

        public SettingsTable GetSettings()
        {
            SettingsTable result = new SettingsTable();
            // Built without a change handler, unlike every other entry, and Update's matching case
            // does nothing.
            result["Atom"]= new FusingPropertySetting( host.Name, "Type of component", "General" );
            // Only the first port's feature count is shown; Update writes an edited count back as
            // a one-element array.
            result["Inputs"]= new FusingPropertySetting( host.Inputs[0], "Number of features", 
                                                    "General", new EventHandler( Update ), true );
            result["Buffer Mode"]= new FusingPropertySetting( host.BufferMode, "What kind of buffer", "Buffering",
                                                                 new EventHandler( Update ), true );
            result["Buffer Length"]= new FusingPropertySetting( host.BufferLength, "The number of \"Buffer Units\" to buffer", "Buffering",
                                                                 new EventHandler( Update ), true );
            result["Track samples"]= new FusingPropertySetting( host.TrackSamples, "Keeps track of sample index.", "Buffering",
                                                                 new EventHandler( Update ), true );
            result["Set"]= new FusingPropertySetting( host.SelectedSet, "what set to listen to.", "Buffering",
                                                       new EventHandler( Update ), true );
            result["Flood Limit"]= new FusingPropertySetting( host.Limit, 
                        "Flooding plots can slow things down. With Limit you can deside how many datapoints you wish to plot",
                                                     "View", new EventHandler( Update ), true );
            return result;
        }

        public void Update(  object sender, EventArgs args )
        {
            // The handler must be raised with PropertyValueChangedEventArgs; any other EventArgs
            // makes this cast throw InvalidCastException.
            PropertyValueChangedEventArgs pvcargs = (PropertyValueChangedEventArgs) args;
            // Dispatches on the label of the edited grid item, and a label matching no case leaves
            // the host unchanged. Each cast must match the exact type of the boxed value, e.g. an
            // int for Buffer Length.
            switch ( pvcargs.ChangedItem.Label )
            {
                case "Type of component":
                    break;
                case "Inputs":
                    host.Inputs = new int[]{ (int) pvcargs.ChangedItem.Value };
                    break;
                case "Buffer Mode":
                    host.BufferMode = (BufferingReceiver.BufferStyle) pvcargs.ChangedItem.Value;
                    break;
                case "Buffer Length":
                    host.BufferLength = (int) pvcargs.ChangedItem.Value;
                    break;
                case "Track samples":
                    host.TrackSamples = (bool) pvcargs.ChangedItem.Value;
                    break;
               case "Unstage":
                    // Only the key of the selected pair becomes the host's stage key; the value
                    // part is dropped.
                    host.UnStage = ((KeyValuePair<string,string>) pvcargs.ChangedItem.Value).Key;
                    break;
                case "Port":
                    host.PortMap = (int) pvcargs.ChangedItem.Value;
                    break;
                case "Set":
                    host.SelectedSet = (Jaltavan.Data.SetType)pvcargs.ChangedItem.Value;
                    break;
                case "Flood Limit":
                    host.Limit = (int)pvcargs.ChangedItem.Value;
                    break;
            }
        }

        #endregion
    }

}
