/*
 * Offers a container's name as an editable setting and checks each change against the container's
 * Structure before renaming.
 */
using System;
using Jaltavan.GLib.Gui;
using System.Windows.Forms;

namespace Jaltavan.Core
{
    public class ContainerSettings : SettingsFormatted
    {
        private Container c;
        public ContainerSettings( Container target )
        {
            c = target;
        }
        /// <summary>
        /// Only a Name entry in the General category is exposed; edits go to updateName.
        /// </summary>
        public SettingsTable GetSettings()
        {
            SettingsTable ret = new SettingsTable();

            ret["Name"] = new FusingPropertySetting(c.Name, "", "General", new EventHandler(updateName), true);

            return ret;
        }
        public void updateName(object sender, EventArgs e)
        {
            PropertyValueChangedEventArgs evArgs = (PropertyValueChangedEventArgs)e;

            string name = (string)evArgs.ChangedItem.Value;
            bool falseness = false;
            // The assignment inside each condition records whether that check failed; a rejected
            // or already used name shows a message box and changes nothing, otherwise the rename
            // goes through the Container.Name setter.
            if (falseness = ! c.structure.Accepts(name))
            {
                MessageBox.Show("\"" + name + "\" is not a legitimate name.");
            }
            else if (falseness = c.structure.Containes( name ))
            {
                MessageBox.Show("A name \"" + name + "\" already exists." + Environment.NewLine + "(Or one that differ only with non-deployable characters.)");
            }

            if (falseness) 
                return;
            
            c.Name = name;
        }
    }
}
