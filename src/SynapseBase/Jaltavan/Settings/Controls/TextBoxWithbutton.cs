using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Jaltavan.Settings.Controls
{
    /// <summary>
    /// A control that consists of a single line textbox with a button to accompany it. Pressing
    /// the button invokes a callback method, allowing you to parse the entry in the textbox.
    /// </summary>
    public class TextBoxWithbutton : Panel, SettingControl<string>, Reloadable
    {
        StringTextBox box = new StringTextBox();
        Button b = new Button();

        protected SettingCallBackEventHandler<string> asButtonClick;

        /// <summary>
        /// Constructs a TextBoxWithbutton
        /// </summary>
        /// <param name="text"> The text that will be drawn on the button</param>
        /// <param name="asButtonClick"> A method that is invoked when the button is pressed.</param>
        public TextBoxWithbutton (string text, SettingCallBackEventHandler<string> asButtonClick)
        {
            // Matching the text box colour hides the panel behind the docked children.
            BackColor = box.BackColor;
            box.Dock = DockStyle.Fill;
            
            // The button is docked right before being added, so the Fill-docked box takes whatever
            // width the auto-sized button leaves.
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
            // Exceptions from the callback are swallowed, so a failing handler never takes down
            // the click.
            if (asButtonClick != null)
                try
                {
                    asButtonClick.Invoke(box.Setting );
                }
                catch { }
        }

        /// <summary>
        /// Bind to some other setting. null to unbind.
        /// </summary>
        public Setting<string> Setting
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
