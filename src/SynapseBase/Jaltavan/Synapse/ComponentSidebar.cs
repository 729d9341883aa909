/*
 * Builds a WinForms user control around a DevComponents SideBar that lists components as buttons,
 * with one panel per category, and remembers where the user drags them. CreateSidePanel gets the
 * components from the virtual GetItems and GetCategories, so subclasses such as FilterBonk choose
 * what the bar shows. It then builds the panels, stamps each button with its starting
 * name:category:index, and replays the moves saved under orderSetting. When the user rearranges
 * the bar, sideBar_UserCustomize compares the buttons with their stamps and writes the differences
 * back under the same setting. Mouse handlers give the bar focus for wheel scrolling and give it
 * back to the active work area's canvas on leave, while a shared ToolTip shows each button's
 * description.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Jaltavan.Core;
using Jaltavan;

namespace Jaltavan.Synapse
{
    /// <summary>
    /// Universal component sidebar for assorted control panels
    /// </summary>
    public class ComponentSidebar : UserControl
    {
        public DevComponents.DotNetBar.SideBar sideBar;
        private System.ComponentModel.Container components = null;

        protected Nexus nex;
        /// <summary>
        /// Maps a category name to its panel. InitCategories fills it, the button loop in
        /// CreateSidePanel reads it, and so does the category indexer used by ReOrder.
        /// </summary>
        protected Dictionary<string, SideBarPanelItem> panelHash = new Dictionary<string,SideBarPanelItem>();
        /// <summary>
        /// Config key under which the user's button moves are loaded and saved. Subclasses
        /// overwrite it in their constructor, as FilterBonk does, so each bar keeps its own order.
        /// </summary>
        protected string orderSetting = "ComponentBar_Order";

        /// <summary>
        /// One ToolTip shared by all buttons. btn_MouseHover replaces its text on each hover,
        /// because InitCategories switches the sidebar's own tooltips off.
        /// </summary>
        System.Windows.Forms.ToolTip t = new System.Windows.Forms.ToolTip();

        public ComponentSidebar(Nexus nex)
        {
            InitializeComponent();

            this.nex = nex;

            // WinForms sends wheel messages to the focused control, so MouseEnter gives the bar
            // focus. Wheel events that reach the user control itself are forwarded to the same
            // handler.
            sideBar.MouseWheel += new MouseEventHandler(this.sideBar1_MouseWheel);
            sideBar.MouseEnter += new EventHandler(this.sideBar1_MouseEnter);
            this.MouseWheel += new MouseEventHandler(this.ComponentSidebar_MouseWheel);
            sideBar.MouseLeave += new EventHandler(this.ComponentSidebar_MouseLeave);
            sideBar.UserCustomize += new EventHandler(this.sideBar_UserCustomize);
        }

        private void ComponentSidebar_MouseLeave(object sender, EventArgs e)
        {
            // Hands focus back to the active work area's canvas once the pointer leaves, so
            // keyboard and wheel input go to the canvas again.
            nex.ActiveWorkArea.FocusCanvas();
        }

        private void sideBar1_MouseEnter(object sender, EventArgs e)
        {
            sideBar.Focus();
        }

        private void ComponentSidebar_MouseWheel(object sender, MouseEventArgs e)
        {
            sideBar1_MouseWheel(sender, e);
        }

        private void sideBar1_MouseWheel(object sender, MouseEventArgs e)
        {
            SideBarPanelItem active = sideBar.ExpandedPanel;
            // A standard wheel notch is 120, so one notch gives delta 1 and moves the top item by
            // one. Wheel up gives a positive value, which lowers TopItemIndex and shows earlier
            // items. Deltas under 100 give 0 and do not scroll.
            int delta = e.Delta / 100;
            int newValue = active.TopItemIndex - delta;
            if (active.SubItems.Count == 0)
            {
                return;
            }
            // Number of items that fit in the panel, taking the first item's height for all of
            // them; for example, 300 px / 20 px = 15.
            int numberOfItemsInSinglePanel = active.Size.Height / active.SubItems[0].Size.Height;
            if (newValue >= 0 && newValue < active.SubItems.Count)
            {
                // Stops scrolling once fewer than one panel's worth less one item would remain
                // from the top. With 15 fitting and 20 items, the top index can reach 6 (20 - 6 =
                // 14) but not 7.
                if ((active.SubItems.Count - newValue) >= (numberOfItemsInSinglePanel - 1))
                {
                    active.TopItemIndex = newValue;
                }
            }
        }

        #region Init and index

        /// <summary>
        /// Fills the bar with one button per component, in a panel for each of its categories.
        /// A button's Tag holds the component's Type, which a drop on a canvas or the filter stack
        /// instantiates. Components without a category are left out. The user's saved order is
        /// applied last.
        /// </summary>
        public void CreateSidePanel()
        {
            // Keys are sorted, so panels are created in alphabetical order of category, and the
            // panel expanded at the end is the alphabetically first one.
            SortedDictionary<string, List<ButtonItem>> buttons = new SortedDictionary<string, List<ButtonItem>>();
            foreach (NamedItem item in GetItems())
            {
                string[] categories = GetCategories(item);
                // A null array, such as FilterBonk returns for its Hidden filters, keeps the item
                // off the bar entirely.
                if (categories == null)
                {
                    continue;
                }
                // An item gets one button per category it names, so the same component can appear
                // in several panels.
                foreach (string category in categories)
                {
                    if (category == null)
                    {
                        continue;
                    }
                    ButtonItem btn = new ButtonItem();
                    btn.Text = item.Name;
                    btn.Tag = item.GetType();
                    btn.Tooltip = item is DescribedItem ? ((DescribedItem)item).Description : "";
                    // GuiPlugs supply their icon through their Control. Other items supply one
                    // only if they are IconProviders themselves; without one the button shows text
                    // alone.
                    IconProvider icons = item is GuiPlug ? ((GuiPlug)item).Control : item as IconProvider;
                    if (icons != null)
                    {
                        btn.Image = icons.GetSmallIcon();
                    }
                    btn.ButtonStyle = eButtonStyle.ImageAndText;
                    btn.MouseHover += new EventHandler(btn_MouseHover);
                    if (!buttons.ContainsKey(category))
                    {
                        buttons[category] = new List<ButtonItem>();
                    }
                    buttons[category].Add(btn);
                }
            }

            // Panels must exist before buttons are added, because the loop below looks each
            // category up in panelHash.
            InitCategories(new List<string>(buttons.Keys));
            foreach (KeyValuePair<string, List<ButtonItem>> pair in buttons)
            {
                foreach (ButtonItem btn in pair.Value)
                {
                    panelHash[pair.Key].SubItems.Add(btn);
                }
            }
            // Stamping happens before ReOrder, so each stamp records the default position. Saved
            // moves therefore always refer to the default layout, not to earlier moves.
            IndexElements();
            ReOrder(orderSetting);
            // Expands the first panel. With no items at all, no panel exists and nothing is
            // expanded.
            if (sideBar.Panels.Count > 0)
            {
                sideBar.ExpandedPanel = (SideBarPanelItem)sideBar.Panels[0];
            }
        }

        /// <summary>
        /// The components this bar offers: the GUI plugs of the loaded plug-ins.
        /// </summary>
        protected virtual NamedItem[] GetItems()
        {
            return GSysLib.GuiPlugLib.ToArray();
        }

        /// <summary>
        /// The categories under which a component is shown; null leaves it out.
        /// </summary>
        protected virtual string[] GetCategories(NamedItem item)
        {
            return ((GuiPlug)item).Category;
        }

        /// <summary>
        /// Initializes the categories - called after each new panel type is created
        /// </summary>
        /// <param name="categories">The list of categories that shall be added</param>
        protected void InitCategories(List<string> categories)
        {
            // add all categories
            for (int i = 0; i < categories.Count; i++)
            {
                // The category becomes the panel's text. IndexElements and sideBar_UserCustomize
                // read it back as the middle part of a button's position, and ReOrder looks that
                // part up in panelHash, so it must equal the key.
                SideBarPanelItem sb = new SideBarPanelItem("",categories[i]);
                this.panelHash[categories[i]] = sb;

                sb.ThemeAware = true;
                sb.Style = eDotNetBarStyle.Office2003;
                sb.BackgroundStyle.BackColor1.Color = Color.FromArgb(232, 232, 232);
                sb.BackgroundStyle.BackColor2.Color = Color.White;
                sb.BackgroundStyle.Border = eBorderType.SingleLine;
                sb.BackgroundStyle.BorderColor.Color = Color.FromArgb(59, 97, 156);
                sb.HeaderHotStyle.BackColor1.Color = Color.FromArgb(133, 171, 228);
                sb.HeaderHotStyle.BackColor2.Color = Color.FromArgb(221, 236, 254);
                sb.HeaderHotStyle.GradientAngle = 90;
                sb.HeaderSideHotStyle.BackColor1.Color = Color.FromArgb(133, 171, 228);
                sb.HeaderSideHotStyle.BackColor2.Color = Color.FromArgb(221, 236, 254);
                sb.HeaderSideHotStyle.GradientAngle = 90;
                sb.HeaderSideStyle.BackColor1.Color = Color.FromArgb(200, 220, 248);
                sb.HeaderSideStyle.BackColor2.Color = Color.FromArgb(94, 137, 207);
                sb.HeaderSideStyle.Border = eBorderType.SingleLine;
                sb.HeaderSideStyle.BorderColor.Color = Color.FromArgb(59, 97, 156);
                sb.HeaderSideStyle.BorderSide = ((eBorderSide.Right | eBorderSide.Top) | eBorderSide.Bottom);
                sb.HeaderSideStyle.GradientAngle = 90;
                sb.HeaderStyle.BackColor1.Color = Color.FromArgb(221, 236, 254);
                sb.HeaderStyle.BackColor2.Color = Color.FromArgb(133, 171, 228);
                sb.HeaderStyle.Border = eBorderType.SingleLine;
                sb.HeaderStyle.BorderColor.Color = Color.FromArgb(59, 97, 156);
                sb.HeaderStyle.BorderSide = ((eBorderSide)(((eBorderSide.Left | eBorderSide.Top)|eBorderSide.Right)));
                sb.HeaderStyle.Font = new Font("Arial",9,FontStyle.Bold);
                sb.HeaderStyle.ForeColor.Color = Color.FromArgb(0, 51, 102);
                sb.HeaderStyle.GradientAngle = 90;
                this.sideBar.Panels.Add(sb);
                this.sideBar.PredefinedColorScheme = eSideBarColorScheme.SystemColors;
            }
            // The bar's built-in tooltips are off; btn_MouseHover shows descriptions through the
            // shared ToolTip instead.
            this.sideBar.ShowToolTips = false;
        }
        /// <summary>
        /// Indexes the elements by their type, category and position
        /// </summary>
        protected void IndexElements()
        {
            // AlternateShortCutText serves as each button's store for its starting position; for
            // example, "Median:Noise:2" is the third button of the Noise panel.
            for (int i = 0; i < this.sideBar.Panels.Count; i++)
            {
                BaseItem t = this.sideBar.Panels[i];
                for (int j = 0; j < this.sideBar.Panels[i].SubItems.Count; j++)
                {
                    BaseItem o = this.sideBar.Panels[i].SubItems[j];
                    if (!(o is ButtonItem))
                    {
                        // Stamping a panel stops at its first item that is not a button, and the
                        // items after it stay unstamped.
                        break;
                    }
                    ButtonItem co = o as ButtonItem;
                    //type:category:index
                    co.AlternateShortCutText = co.Text + ":" + t.Text + ":" + j;
                }
            }
        }
        protected void ReOrder(string configname)
        {
            // A missing or empty setting keeps the default layout.
            string order = ConfigManager.GetParam(configname, "");
            if (order == "")
            {
                return;
            }

            // ok, we have a ";" seperated list of changes
            // type:oldcategory:index->type:category:index;
            string[] changeblocks = order.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < changeblocks.Length; i++)
            {
                // A malformed entry or a non-numeric index throws. Only that entry is skipped. A
                // position past the end of the target panel places the button last.
                try
                {

               
                    // For "Median:Noise:2->Median:Smoothing:0", the button named Median is looked
                    // up in the Noise panel and inserted at position 0 of Smoothing.
                    string[] changes = changeblocks[i].Split(new string[] { "->" }, StringSplitOptions.RemoveEmptyEntries);
                    string oldP = changes[0];
                    string newP = changes[1];
                    string[] old = oldP.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                    string oldType = old[0];
                    string oldCategory = old[1];
                    int oldIndex = int.Parse(old[2]);

                    string[] nw = newP.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                    string newCategory = nw[1];
                    int newIndex = int.Parse(nw[2]);

                    // Unknown categories or button names give null, so entries for components no
                    // longer loaded are skipped without error.
                    SideBarPanelItem oldC = this[oldCategory];
                    SideBarPanelItem newC = this[newCategory];
                    ButtonItem bi = this[oldType, oldC];

                    if (oldC != null && newC != null && bi != null)
                    {
                        // The button is removed before it is inserted, so a move within the same
                        // panel also works.
                        oldC.SubItems.Remove(bi);
                        newC.SubItems.Insert(Math.Min(newIndex, newC.SubItems.Count), bi);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Looks up a panel by category name; an unknown name gives null instead of throwing.
        /// </summary>
        private SideBarPanelItem this[string name]
        {
            get
            { 
                if (!panelHash.ContainsKey(name))
                    return null;

                return panelHash[name];
            }
        }
 
        /// <summary>
        /// Finds a button by its text in the given panel. The first match wins, and a null panel or
        /// no match gives null.
        /// </summary>
        private ButtonItem this[string name, SideBarPanelItem spi]
        {
            get
            {
                if (spi == null)
                {
                    return null;
                }
                for (int i = 0; i < spi.SubItems.Count; i++)
                {
                    if (spi.SubItems[i].Text == name)
                    {
                        return spi.SubItems[i] as ButtonItem;
                    }
                }
                return null;
            }
        }
        #endregion

        private void sideBar_UserCustomize(object sender, EventArgs e)
        {
            // Writes the current layout as moves from each button's stamped start, in the format
            // ReOrder reads. Buttons still at their start add nothing, so an unchanged bar saves
            // an empty string.
            StringBuilder reorderseria = new StringBuilder();
            for (int i = 0; i < this.sideBar.Panels.Count; i++)
            {
                BaseItem t = this.sideBar.Panels[i];
                for (int j = 0; j < this.sideBar.Panels[i].SubItems.Count; j++)
                {
                    BaseItem o = this.sideBar.Panels[i].SubItems[j];
                    if (!(o is ButtonItem))
                    {
                        // A non-button item ends the handler before the setting is written, so the
                        // saved order stays as it was.
                        return;
                    }
                    ButtonItem co = o as ButtonItem;
                    if (co.AlternateShortCutText != co.Text + ":" + t.Text + ":" + j)
                    {
                        reorderseria.Append(co.AlternateShortCutText);
                        reorderseria.Append("->");
                        reorderseria.Append(co.Text + ":" + t.Text + ":" + j);
                        reorderseria.Append(";");
                    }
                }
            }
            // Replaces the whole saved value, so the setting holds the full set of moves from the
            // default layout.
            ConfigManager.SetParam(this.orderSetting, reorderseria.ToString());
        }

        /// <summary>
        /// trigger tooltip
        /// </summary>
        protected void btn_MouseHover(object sender, EventArgs e)
        {
            if (sender is ButtonItem)
            {
                ButtonItem btn = sender as ButtonItem;
                if (btn.Tooltip != "")
                {
                    // hacks to make the tooltip rebuild with new text
                    t.AutomaticDelay = 0;
                    t.ReshowDelay = 1000;
                    t.InitialDelay = 1000;
                    t.AutoPopDelay = 3000;
                    t.IsBalloon = true;
                    t.Active = false;
                    t.Active = true;

                    // The tooltip is bound to the button's container control rather than to the
                    // button, so its text is replaced on every hover.
                    t.SetToolTip(btn.ContainerControl, btn.Tooltip);
                }
                else
                {
                    // A button without a description switches the shared tooltip off, so the
                    // previous button's text does not linger.
                    t.Active = false;
                }
            }
        }

        #region Designer stuff

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is the designer container; it is released only on explicit disposal.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        protected void InitializeComponent()
        {
			sideBar = new DevComponents.DotNetBar.SideBar();
			this.SuspendLayout();

			sideBar.AccessibleRole = System.Windows.Forms.AccessibleRole.ToolBar;
			sideBar.AllowDrop = true;
			sideBar.AllowExternalDrop = true;
			sideBar.Appearance = eSideBarAppearance.Flat;
			sideBar.BackColor = System.Drawing.SystemColors.Window;
			sideBar.BorderStyle = DevComponents.DotNetBar.eBorderType.None;
			sideBar.ColorScheme.ItemCheckedBackground = System.Drawing.Color.Empty;
			sideBar.ColorScheme.ItemCheckedBorder = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(128)))));
			sideBar.ColorScheme.ItemCheckedText = System.Drawing.Color.Black;
			sideBar.ColorScheme.ItemExpandedBackground = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(142)))), ((int)(((byte)(75)))));
			sideBar.ColorScheme.ItemExpandedBackground2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(207)))), ((int)(((byte)(139)))));
			sideBar.ColorScheme.ItemExpandedShadow = System.Drawing.Color.Empty;
			sideBar.ColorScheme.ItemExpandedText = System.Drawing.Color.Black;
			sideBar.ColorScheme.ItemHotBackground = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(244)))), ((int)(((byte)(204)))));
			sideBar.ColorScheme.ItemHotBackground2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(209)))), ((int)(((byte)(147)))));
			sideBar.ColorScheme.ItemHotBorder = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(128)))));
			sideBar.ColorScheme.ItemHotText = System.Drawing.Color.Black;
			sideBar.ColorScheme.ItemPressedBackground = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(142)))), ((int)(((byte)(75)))));
			sideBar.ColorScheme.ItemPressedBackground2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(207)))), ((int)(((byte)(139)))));
			sideBar.ColorScheme.ItemPressedBorder = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(128)))));
			sideBar.ColorScheme.ItemPressedText = System.Drawing.Color.Black;
			sideBar.ColorScheme.ItemText = System.Drawing.Color.Black;
            sideBar.ColorScheme.MenuBackground = System.Drawing.Color.FromArgb(((int)(((byte)(232)))), ((int)(((byte)(232)))), ((int)(((byte)(232)))));
            sideBar.ColorScheme.MenuBackground2 = System.Drawing.Color.White;
            sideBar.ColorScheme.MenuBorder = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(128)))));
			sideBar.ColorScheme.MenuSide = System.Drawing.Color.FromArgb(((int)(((byte)(94)))), ((int)(((byte)(137)))), ((int)(((byte)(207)))));
			sideBar.ColorScheme.MenuSide2 = System.Drawing.Color.Empty;
			sideBar.Dock = System.Windows.Forms.DockStyle.Fill;
			sideBar.ExpandedPanel = null;
			sideBar.Font = new System.Drawing.Font("Tahoma", 11, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
			sideBar.Location = new System.Drawing.Point(0, 0);
			sideBar.Name = "sideBar1";
			sideBar.Size = new System.Drawing.Size(176, 576);
			sideBar.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
			sideBar.TabIndex = 0;
			sideBar.TabStop = false;
			sideBar.Text = "sideBar1";
			sideBar.UseNativeDragDrop = true;
			BackColor = SystemColors.Window;
			Controls.Add(sideBar);
			Name = "ComponentSidebar";
			Size = new System.Drawing.Size(176, 576);
			this.ResumeLayout(false);
		}
        #endregion

    }
}
