using System;
using System.Windows.Forms;
using System.Drawing;

namespace Jaltavan.Settings.Controls
{
    /// <summary>
    /// A Button that is also a SettingContorl. Useful for debugging binding issues.
    /// </summary>
    public class SetttingsButton : Button, SettingControl<string>, Reloadable
    {
	    ///<summary> The setting we are bound to</summary>
        private Setting<string> setting;

        public SetttingsButton()
        {
            // Keeps the current font family but drops the size to 6 points so long status text
            // fits on the button.
            Font = new Font(Font.FontFamily, 6); ;
            UseVisualStyleBackColor = true;
        }

        /// <summary>
        /// Clicking the button writes the time of the click to the setting.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClick(EventArgs e)
        {
            base.OnClick (e);
            // The millisecond suffix makes each click write a distinct value, so every click shows
            // up as a change on the bound setting.
            setting.Value="Clicked at "+ DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond;
        }
        
        /// <summary>
        /// Bind to some other setting.
        /// </summary>
        public Setting<string> Setting
        {
            get
            {
                return setting;
            }
            set
            {
                setting = value;
                // Throws if the setting is null; the button only shows a value when a setting is
                // assigned.
                Text = setting.Value;
            }
        }

        /// <summary> Reloads the state of this SettingControl from the underlying setting</summary>
        public void Reload ()
        {
            // Re-assigning the same setting re-reads its value into Text.
            if ( setting != null ) 
                Setting = setting;
        }
    
    }
}
