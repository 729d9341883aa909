using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.GLib.Gui;

namespace Jaltavan.Plugins.Sink
{
    /// <summary>
    /// The sink's face on the canvas: the standard component panel, labelled Sink.
    /// </summary>
    class Gui : IControl
    {
        public Gui(SinkG host)
        {
            StandardControl c = new StandardControl();
            c.Label = "Sink";
            c.ShortLabel = "Sink";

            Controls.Add(c);
            c.Dock = DockStyle.Fill;
        }
    }
}
