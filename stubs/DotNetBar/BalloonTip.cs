// A stand-in for DevComponents.DotNetBar written for this build from its callers: balloon
// tips with a caption and a text for each control, shown on request.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>Shows a balloon with the caption and text set for a control.</summary>
    public class BalloonTip : Component
    {
        private readonly Dictionary<Control, string> captions = new Dictionary<Control, string>();
        private readonly Dictionary<Control, string> texts = new Dictionary<Control, string>();
        private readonly ToolTip tip = new ToolTip();

        public BalloonTip()
        {
            tip.IsBalloon = true;
        }

        /// <summary>The image beside the caption; stored only, the balloon shows a warning sign.</summary>
        public Image CaptionImage { get; set; }

        public void SetBalloonCaption(Control control, string caption)
        {
            captions[control] = caption;
        }

        public void SetBalloonText(Control control, string text)
        {
            texts[control] = text;
        }

        /// <summary>
        /// Shows the balloon of the control for five seconds. A control on no form marks a place
        /// on the screen (the filter stack places one at a faulty filter's row): the balloon points
        /// there from the open form that place lies on, and is not shown if there is none.
        /// </summary>
        public void ShowBalloon(Control control)
        {
            string caption, text;
            captions.TryGetValue(control, out caption);
            texts.TryGetValue(control, out text);
            tip.ToolTipTitle = caption ?? "";
            tip.ToolTipIcon = ToolTipIcon.Warning;
            Point at = new Point(control.Width / 2, control.Height / 2);
            if (control.TopLevelControl == null)
            {
                Form on = null;
                foreach (Form form in Application.OpenForms)
                    if (form.Visible && form.Bounds.Contains(control.Location))
                        on = form;
                if (on == null)
                    return;
                at = on.PointToClient(control.Location + (Size)at);
                control = on;
            }
            tip.Show(string.IsNullOrEmpty(text) ? " " : text, control, at, 5000);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                tip.Dispose();
            base.Dispose(disposing);
        }
    }
}
