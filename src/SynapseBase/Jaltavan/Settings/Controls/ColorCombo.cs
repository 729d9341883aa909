using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Jaltavan.Settings.Controls
{
    /// <summary>
    /// A color select combobox.
    /// </summary>
    public class ColorCombo : ComboBox, SettingControl<Color>, Reloadable
    {
        ///<summary> The setting we are bound to</summary>
        private Setting<Color> setting;

        private bool update = false;

        /// <summary>
        /// Cnstructs a colorcombo. To use it you have to bind it to a setting. 
        /// </summary>
        public ColorCombo()
        {
            // DropDownList stops free text entry, so only colours from the setting's list can be
            // picked.
            DropDownStyle = ComboBoxStyle.DropDownList;
            // OwnerDrawFixed routes every item through OnDrawItem, which paints a colour swatch
            // instead of text.
            DrawMode = DrawMode.OwnerDrawFixed;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            Graphics g = e.Graphics;
            // An index of -1 means the closed box with no item selected, so the setting's current
            // value is painted. This needs a bound setting.
            Color color = e.Index >= 0 ? (Color)Items[e.Index] : setting.Value;

            e.Graphics.FillRectangle(new SolidBrush(color), e.Bounds);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged (e);
        }

        /// <summary>
        /// Bind to some other setting.
        /// </summary>
        public Setting<Color> Setting
        {
            get
            {
                return setting;
            }
            set
            {
                setting = value;
                update = true;
                // Clearing first keeps items from piling up on Reload, which rebinds the same
                // setting.
                Items.Clear();
                foreach (Color c in setting.List)
                {
                    Items.Add(c);
                }
                update = true;
            }
        }

        /// <summary> Reloads the state of this SettingControl from the underlying setting</summary>
        public void Reload() 
        {
            if (setting != null)
                Setting = setting;
        }


    }
}
