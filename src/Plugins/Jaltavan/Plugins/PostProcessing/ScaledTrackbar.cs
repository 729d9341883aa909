/*
 * TrackBar whose value-change override only calls the base handler.
 */
using System;

namespace Jaltavan.Plugins.PostProcessing
{
    public class ScaledTrackbar : System.Windows.Forms.TrackBar
    {

        protected override void OnValueChanged(EventArgs e)
        {
            base.OnValueChanged(e);
        }
    }
}
