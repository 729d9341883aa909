/*
 * Builds and shows a right-click menu for a canvas, wiring each entry to a Commander handler.
 * ShowContextMenu creates a fresh ContextMenuStrip on every call and fills it from GetDefault.
 * GetDefault sets the editing items' enabled state from ContextItems flags, then adds extra items
 * depending on whether a component or the empty desk was clicked. When one SignalCapacitor is
 * selected it offers Load Weights, which lw_MouseUp handles by reading a space-separated text file
 * into a matrix and assigning it to that component.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Properties;

namespace Jaltavan.Synapse {
    public class ContextMenuBuilder:UserControl
    {
        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Name = "ContextMenuBuilder";
        }
        #endregion
        /// <summary>
        /// Commander whose methods handle every menu command. Only the two-argument constructor
        /// sets it, so menus must be built through that constructor.
        /// </summary>
        private Commander com;
        private Control parent;
        /// <summary>
        /// Holds the menu from the most recent ShowContextMenu call; it is replaced each time
        /// rather than reused.
        /// </summary>
        ContextMenuStrip ctxMnu;
        public ContextMenuBuilder()
        {
            InitializeComponent();
        }
        public ContextMenuBuilder(Commander com,Control cvs):this()
        {
            // Static setting, so it turns on visual styles for every tool strip in the process,
            // not just this menu.
            ToolStripManager.VisualStylesEnabled = true;
            parent = cvs;
            this.com = com;
        }
        public void ShowContextMenu(Control targ,Point p, ClickContext cc,ContextItems items) {
            // Points the shared snippet container at this Commander before the menu is built, so
            // the snippet entries created below use it.
            SnippetContaier.snippets.Master = com;
            ctxMnu = new ContextMenuStrip();
            // The new strip is passed in so the desk branch can build its snippet submenu against
            // it.
            ctxMnu.Items.AddRange(GetDefault(ctxMnu ,cc,items));
            ctxMnu.Show(targ,p);
        }
        /// <summary>
        /// Cut, Copy, Remove, Group and Ungroup take their enabled state from the flags in items.
        /// For example, items = Cut|Group enables Cut, Remove and Group and disables Copy and
        /// Ungroup. Paste and Paste Preview are not disabled here.
        /// </summary>
        private ToolStripItem[] GetDefault( ContextMenuStrip lord,ClickContext cc, ContextItems items) {
            List<ToolStripItem> lst = new List<ToolStripItem>();
            ToolStripMenuItem Cut = new ToolStripMenuItem();
            Cut.Text = "&Cut"; Cut.Image=Resources.cut;

            Cut.Click += new EventHandler(com.CutSelected);
            Cut.Enabled = (items & ContextItems.Cut) == ContextItems.Cut;
            
            ToolStripMenuItem Cop = new ToolStripMenuItem();
            Cop.Text = "&Copy"; Cop.Image = Resources.copy;
            Cop.Click += new EventHandler(com.CopySelected);
            Cop.Enabled = (items & ContextItems.Copy) == ContextItems.Copy;

            ToolStripMenuItem Pas = new ToolStripMenuItem();
            Pas.Text = "&Paste"; Pas.Image = Resources.paste;
            Pas.Click += new EventHandler(com.PasteAtPointer);
            
            ToolStripMenuItem Pre = new ToolStripMenuItem();
            Pre.Text = "&Paste Preview"; Pre.Image = Resources.paste;
            Pre.Click += new EventHandler(com.PastePreview);

            
            ToolStripMenuItem Rem = new ToolStripMenuItem();
            Rem.Text = "&Remove"; Rem.Image = Resources.remove;
            Rem.Click += new EventHandler(com.RemoveSelected);
            // Remove checks the Cut flag; no separate flag is tested for it.
            Rem.Enabled = (items & ContextItems.Cut) == ContextItems.Cut;

            ToolStripMenuItem Gro = new ToolStripMenuItem();
            Gro.Text = "&Group"; Gro.Image = Resources.Group;
            Gro.Click += new EventHandler(com.Group);
            Gro.Enabled = (items & ContextItems.Group) == ContextItems.Group;
            ToolStripMenuItem UnGro = new ToolStripMenuItem();
            UnGro.Text = "&Ungroup"; UnGro.Image = Resources.UnGroup;
            UnGro.Click += new EventHandler(com.UnGroup);
            UnGro.Enabled = (items & ContextItems.Ungroup) == ContextItems.Ungroup;
            lst.Add(Cut);
            lst.Add(Cop);
            lst.Add(Pas);
            lst.Add(Pre);
            lst.Add(Rem);
            lst.Add(Gro);
            lst.Add(UnGro);
            // The seven editing items always come first, then one separator, then any
            // context-specific items.
            lst.Add(new ToolStripSeparator());
            if (cc == ClickContext.Component)
            {
                // Snippet creation is offered for any non-empty selection and is wired to MouseUp
                // rather than Click.
                if ((com.Structure.Selected.Count > 0))
                {

                    ToolStripMenuItem saves = new ToolStripMenuItem();
                    saves.Text = "Create NetSnippet...";
                    saves.MouseUp +=new MouseEventHandler(SnippetContaier.snippets.AddSnippet);
                    saves.Image = Resources.netsnippet_new;
                    lst.Add(saves);
                }
                // Requires exactly one selection whose first group's first lowest-level box holds
                // a SignalCapacitor. lw_MouseUp repeats the same lookup when clicked.
                if (com.Structure.Selected.Count == 1) {
                    StructureSelection sele = com.Structure.Selected;
                    GPlugBox[] gps = sele.Groups[0].GetLowestLevel();
                    if (gps[0].Component as SignalCapacitor != null) {
                        ToolStripMenuItem ld = new ToolStripMenuItem();
                        ld.Text = "Load Weights...";
                        ld.MouseUp += new MouseEventHandler(lw_MouseUp);
                        ld.Image = Resources.netsnippet_new;
                        lst.Add(ld);
                    }
                }
            }
            if (cc == ClickContext.Desk)
            {
                // A desk click clears the selection, so Cut, Copy and Remove are forced off
                // regardless of items, while Group and Ungroup still follow the flags.
                com.UnselectAll();
                Cut.Enabled = false;
                Cop.Enabled = false;
                Rem.Enabled = false ;
            
            
                // Refreshes the snippet tree on each desk click before asking it for the load
                // submenu.
                SnippetContaier.snippets.ReloadTree() ;
                ToolStripMenuItem ld = SnippetContaier.snippets.GetStrip(lord);
                ld.Image = Resources.netsnippet_load;
                lst.Add(ld);
            }                
            return lst.ToArray() ;        
                
        }

        /// <summary>
        /// Reads one matrix row per text line, with numbers separated by spaces. For example, lines
        /// "1 2 3" and "4 5 6" become two 1x3 rows passed together to Matrix.Concat(false, ...),
        /// while a single line is used as-is. Any exception, such as a parse error, an empty file
        /// or no file chosen, is written to the console and the component keeps its old matrix.
        /// </summary>
        void lw_MouseUp(object sender, MouseEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.CheckFileExists = true;
            ofd.CheckPathExists = true;
            ofd.ShowDialog();
            try {
                System.IO.StreamReader sr = new System.IO.StreamReader(ofd.FileName);
                List<Jaltavan.Maths.Matrix> wts = new List<Jaltavan.Maths.Matrix>();
                while (!sr.EndOfStream) {
                    string line=sr.ReadLine();
                    line = line.Trim() ;
                    string[] ns = line.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    double[] vals = new double[ns.Length];
                    for (int i = 0; i < ns.Length; i++) {
                        // double.Parse uses the current culture, so the decimal separator follows
                        // system settings.
                        vals[i] = double.Parse(ns[i].Trim());
                    }
                    wts.Add(new Jaltavan.Maths.Matrix(1, vals.Length, vals, false));
                }
                Jaltavan.Maths.Matrix mx = (wts.Count>1) ? Jaltavan.Maths.Matrix.Concat(false, wts.ToArray()) : wts[0];
                StructureSelection sele = com.Structure.Selected;
                GPlugBox[] gps = sele.Groups[0].GetLowestLevel();
                // The target is looked up again from the selection at click time, not from the
                // selection when the menu opened.
                Atom at = gps[0].Component ;
               (at as SignalCapacitor).DataMatrix = mx;
                sr.Close();
            } 
            catch (Exception exc) { Console.WriteLine(exc); }
            
        }

    }
}
