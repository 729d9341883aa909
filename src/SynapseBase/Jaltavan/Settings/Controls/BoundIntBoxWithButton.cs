using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Jaltavan.Settings.Controls
{
    /// <summary>
    /// A control that consists of a single line textbox with a button to accompany it. Pressing
    /// the button invokes a callback method, allowing you to parse the entry in the textbox.
    /// </summary>
    public class BoundIntBoxWithbutton : Panel, SettingControl<int>, Reloadable 
    {
        private BoundIntTextBox box;

        protected SettingCallBackEventHandler<int> asButtonClick;
        private Button b = new Button();
        
        /// <summary>
        /// Constructs a BoundIntBoxWithbutton
        /// </summary>
        /// <param name="min">Minimum allowed value</param>
        /// <param name="max">Max allowed value</param>
        /// <param name="text"> The text that will be drawn on the button</param>
        /// <param name="asButtonClick"> A method that is invoked when the button is pressed.</param>
        public BoundIntBoxWithbutton (int min, int max, string text, SettingCallBackEventHandler<int> asButtonClick)
        {
            // The box has to exist before the panel can copy its BackColor and dock it.
            box = new BoundIntTextBox(min, max);
            BackColor = box.BackColor;
            box.Dock = DockStyle.Fill;
            b.Dock = DockStyle.Right;
            b.Text = text;
            b.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            b.AutoSize = true;
            Controls.AddRange ( new Control[] {box,b});
            b.Click += new EventHandler(b_Click);
            this.asButtonClick = asButtonClick;
        }

        void b_Click(object sender, EventArgs e)
        {
            // Callback errors are swallowed so a click never throws into the UI.
            if (asButtonClick != null)
                try
                {
                    // Passes the bound setting rather than the text, so the callback reads and
                    // writes the validated int value.
                    asButtonClick.Invoke(box.Setting );
                }
                catch { }
        }

        /// <summary>
        /// Bind to some other setting. null to unbind.
        /// </summary>
        public Setting<int> Setting
        {
            get
            {
                return box.Setting;
            }
            set
            {
                box.Setting = value;
            }
        }

        /// <summary> Reloads the state of this SettingControl from the underlying setting</summary>
        public void Reload() 
        {
            box.Reload();
        }

    }
}
