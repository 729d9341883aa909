/*
 * Cancelable event data that carries a current and a proposed object. Both stay null with the
 * parameterless constructor. Handlers can set the inherited Cancel flag.
 */
using System.ComponentModel;

namespace Jaltavan.GLib.Gui
{
    public class TreeCancelEventArgs : CancelEventArgs
    {
        private object oCurrent;
        private object oProposed;

        public TreeCancelEventArgs()
        {
        }

        public TreeCancelEventArgs(object current, object proposed)
        {
            oCurrent = current;
            oProposed = proposed;
        }

        public object Current
        {
            get { return oCurrent; }
        }

        public object Proposed
        {
            get { return oProposed; }
        }
    }
}
