/*
 * Vertical and horizontal scroll bars that clamp the position carried by thumb-position messages
 * into Minimum..Maximum before normal handling, and drop any exception thrown while a message is
 * handled. The two classes are identical apart from their base control.
 */
using System;
using System.Windows.Forms;

namespace Jaltavan.Synapse
{
    public class SaferVScrollBar : System.Windows.Forms.VScrollBar
    {
        private const int SB_THUMBPOSITION=5;

        protected override void WndProc(ref Message m)
        {
            try
            {
                int ai=m.WParam.ToInt32();
                int n;

                // The low word of WParam is the scroll request code and the high word is the thumb
                // position; a position outside the range is rewritten, e.g. with Maximum 100, a
                // position of 120 becomes (100<<16)|5.
                if((ai&0xFFFF)==SB_THUMBPOSITION)
                {
                    // ai>>16 is an arithmetic shift, so a high word of 0x8000 or above reads as a
                    // negative position.
                    n=(ai>>16);
                    if(n<this.Minimum)
                    {
                        m.WParam = new IntPtr((this.Minimum<<16)|SB_THUMBPOSITION);
                    }

                    if(n>this.Maximum)
                    {
                        m.WParam = new IntPtr((this.Maximum<<16)|SB_THUMBPOSITION);
                    }
                }
                base.WndProc(ref m);
            }catch(Exception){
                return;
            }
        }
    }

    public class SaferHScrollBar : System.Windows.Forms.HScrollBar
    {
        private const int SB_THUMBPOSITION=5;

        protected override void WndProc(ref Message m)
        {
            try{
                int ai=m.WParam.ToInt32();
                int n;

                // Same clamping as the vertical bar.
                if((ai&0xFFFF)==SB_THUMBPOSITION)
                {
                    n=(ai>>16);
                    if(n<this.Minimum)
                    {
                        m.WParam = new IntPtr((this.Minimum<<16)|SB_THUMBPOSITION);
                    }

                    if(n>this.Maximum)
                    {
                        m.WParam = new IntPtr((this.Maximum<<16)|SB_THUMBPOSITION);
                    }
                }
                base.WndProc(ref m);
            }catch(Exception){
                return;
            }
        }
    }
}
