/*
 * Two undo entries for property edits: one snapshots each selected object's XML when Execute runs
 * and reloads it on UnExecute, the other sets a named property by reflection to a new value and
 * back to an old one.
 */
using System.Xml;
using Jaltavan.Core;

namespace Jaltavan.Synapse
{
    class PropertyChangeCommand : UndoableCommand
    {
        private Jaltavan.Core.XmlSerializable[] selected;
        private XmlDocument[] oldshit;
        public PropertyChangeCommand(Jaltavan.Core.XmlSerializable[] selected)
        {
            this.selected = selected;
        }
        #region Command Members

        public void Execute()
        {
            // Execute only records state and changes nothing, so it must run before UnExecute,
            // which otherwise has no snapshots to read.
            this.oldshit = new XmlDocument[selected.Length];
            for (int i = 0; i < selected.Length; i++)
            {
                this.oldshit[i] = selected[i].ToXml();
            }
        }

        public void UnExecute()
        {
            for (int i = 0; i < oldshit.Length; i++)
            {
                selected[i].FromXml((XmlDocument)oldshit[i]);
            }
        }

        #endregion
    }
    class ChangePropertyCommand : UndoableCommand
    {
        private Jaltavan.Core.Atom[] selected;
        private object oldValue;
        private object newValue;
        private string name;
        public ChangePropertyCommand(Jaltavan.Core.Atom[] selected, string property, object oldValue, object newValue)
        {
            this.selected = selected;
            this.oldValue = oldValue;
            this.newValue = newValue;
            this.name = property;

        }
        #region Command Members

        public void Execute()
        {
            foreach (Atom item in selected)
            {
                // The property is looked up on each item's runtime type; if a type lacks it
                // GetProperty returns null and this call throws. Every item receives the same
                // value.
                item.GetType().GetProperty(name).SetValue(item, newValue, null);
            }
        }

        public void UnExecute()
        {
            foreach (Atom item in selected)
            {
                // Undo writes the single oldValue to every item, whatever each one held before.
                item.GetType().GetProperty(name).SetValue(item, oldValue, null);                
            }
        }

        #endregion
    }
}
