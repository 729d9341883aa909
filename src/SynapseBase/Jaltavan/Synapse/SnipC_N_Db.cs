using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

using System.Xml;
using Jaltavan.Core;

namespace Jaltavan.Synapse
{
	/// <summary>
	/// Holds the tree of network snippets and builds the insert menu from it.
	/// </summary>
	public class SnippetContaier
    {
        /// <summary> Global reference </summary>
        public static SnippetContaier snippets;
        /// <summary> For context menu strip</summary>
		private Jaltavan.GLib.PlantNode<NetSnippet> snippetRoot;
        /// <summary> Reference to main container</summary>
        private Commander commie;
		/// <summary>
		/// Constructor
		/// </summary>
        public SnippetContaier()
        {
            // Constructing a container replaces the global reference, so the most recently
            // constructed instance is the one reached through snippets.
            snippets = this;
        }
        /// <summary>
        /// The root of the XML files to be read in
        /// </summary>
        public Jaltavan.GLib.PlantNode<NetSnippet> SnippetRoot
        {
            get
            {
                return snippetRoot;
            }
            set
            {
                snippetRoot = value;
            }
        }
        /// <summary>
        /// The toolstrip used in the context menu
        /// </summary>
        /// <param name="tg">Tag item, basically a cluster to be expanded</param>
        /// <returns>The menu item holding the snippets</returns>
        public ToolStripMenuItem GetStrip(object tg)
        {
            ToolStripMenuItem smenu = new ToolStripMenuItem();
            smenu.Text = "Insert Snippet...";
            smenu.Image = Jaltavan.Properties.Resources.netsnippet_load;
            // This tag travels down to every leaf item; sMenuClick acts only if it is a
            // ContextMenuStrip, so any other value gives a menu whose items do nothing.
            smenu.Tag = tg;
            // If ReloadTree has not run, snippetRoot is null; the resulting exception is swallowed
            // inside TraverseTree and the menu has no entries.
            TraverseTree(smenu, snippetRoot);
            return smenu;
        }
        /// <summary>
        /// Building the menu items from the snippet tree
        /// </summary>
        /// <param name="root">Menu item to fill</param>
        /// <param name="rootaswell">Tree node to read from</param>
        private void TraverseTree(ToolStripMenuItem root, Jaltavan.GLib.PlantNode<NetSnippet> rootaswell)
        {
            try
            {
                for (int i = 0; i < rootaswell.Nodes.Count; i++)
                {
                    // Children of any other node type are skipped.
                    if (rootaswell.Nodes[i] is Jaltavan.GLib.PlantNode<NetSnippet>)
                    {
                        Jaltavan.GLib.PlantNode<NetSnippet> o = rootaswell.Nodes[i] as Jaltavan.GLib.PlantNode<NetSnippet>;
                        ToolStripMenuItem item = new ToolStripMenuItem();
                        item.Text = o.Text;
                        item.Image = Jaltavan.Properties.Resources.netsnippet;
                        // Folder items get the handler too, but their Tag is not an object[], so
                        // sMenuClick returns without pasting.
                        item.MouseUp += this.sMenuClick;
                        root.DropDownItems.Add(item);
                        // A folder with no children falls through to the leaf branch with a null
                        // Tag, so it shows as a plain item that does nothing.
                        if (o.Nodes.Count > 0)
                        {
                            item.Image = Jaltavan.Properties.Resources.folder_closed;
                            // Passing the parent's tag down lets leaves at any depth carry the
                            // same context menu reference.
                            item.Tag = root.Tag;
                            TraverseTree(item, o);
                        }
                        else
                        {
                            if (o.Tag != null)
                            {
                                // sMenuClick reads this pair back as { snippet, context menu }, in
                                // this order.
                                item.Tag = new object[] { o.Tag, root.Tag};
                                String desc = o.Tag.Description;
                                if(desc != "")
                                {
                                    // Wraps the description on word boundaries for the tooltip.
                                    String[] desclist = desc.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
                                    List<String> lns = new List<string>();
                                    String shortln = "";
                                    for(int sll = 0; sll < desclist.Length; sll++)
                                    {
                                        shortln += desclist[sll]+" ";
                                        // A line is closed only after it passes 70 characters, so
                                        // it keeps the word that crossed the limit: 68 characters
                                        // plus "network " gives a 76-character line.
                                        if(shortln.Length > 70)
                                        {
                                            lns.Add(shortln);
                                            shortln = "";
                                        }
                                    }
                                    // The final part is always added, even when empty; the Trim
                                    // below removes the resulting trailing newline and the
                                    // trailing spaces.
                                    lns.Add(shortln);
                                    String shortendln = "";
                                    foreach(String ln in lns)
                                    {
                                        shortendln += ln + Environment.NewLine;
                                    }
                                    shortendln = shortendln.Trim();
                                    item.ToolTipText = shortendln;
                                }
                                // With AutoToolTip off the item shows ToolTipText instead of its
                                // Text, so a snippet without a description shows no tooltip.
                                item.AutoToolTip = false;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// The main container to be referenced in this framework
        /// </summary>
        public Commander Master
        {
			get
			{
				return commie;
			}
			set
			{
				commie = value;
			}
		}
        /// <summary>
        /// Pastes the clicked snippet at the context menu location
        /// </summary>
        /// <param name="sender">Clicked menu item</param>
        /// <param name="e">Mouse arguments</param>
        private void sMenuClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (!(sender is ToolStripMenuItem)) { return; }
                ToolStripMenuItem tsi = (ToolStripMenuItem)sender;
                object[] snippetAndMenu = tsi.Tag as object[];
                // Only leaf items built by TraverseTree have this two-element shape.
                if (snippetAndMenu == null || snippetAndMenu.Length <= 1 || !(snippetAndMenu[0] is NetSnippet) || !(snippetAndMenu[1] is ContextMenuStrip)) { return; }
                if (commie != null)
                {
                    // The snippet is pasted where the context menu was opened.
                    Point focused_point = ((ContextMenuStrip)snippetAndMenu[1]).Location;
                    Snippet snippet = (Snippet)snippetAndMenu[0];
                    // Placement is read from the configuration on every click and stored on the
                    // cached snippet instance.
                    snippet.PivotStyle = (PivotStyle)ConfigManager.GetParam("Synapse_SnippetPlacement", default(PivotStyle));
                    commie.WorkArea.Paste(snippet, focused_point);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Adding a snippet
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Handling argument</param>
        public void AddSnippet(object sender, MouseEventArgs e)
        {
            try
            {
                // The new snippet is built from the groups currently selected and is always
                // centred with FitInMid.
                SnipMan form = new SnipMan(new NetSnippet(commie.Structure.FormSnippet(commie.Structure.Selected.Groups)) { PivotStyle = PivotStyle.Center });
                form.StartPosition = FormStartPosition.CenterParent;
                form.ShowDialog();
                // Reloads after the dialog closes whatever its result, so a newly saved file
                // appears in the next menu.
                this.ReloadTree();
            }
            catch
            {
            }
        }
        /// <summary>
        /// The entire reloading of the component tree
        /// </summary>
        public void ReloadTree()
        {
            try
            {
                // The old tree is dropped first; if a later step throws, the menu shows what was
                // loaded up to that point.
                snippetRoot = new Jaltavan.GLib.PlantNode<NetSnippet>("NetSnippets");   
                //reading default snippet directory
                string activeDir = ConfigManager.GetParam("SnippetFolderDefaultPath", "\\..\\NetSnippets");
                DirectoryInfo dinfo = new DirectoryInfo(Application.StartupPath + activeDir);
                if (dinfo.Exists)
                {
                    // Program snippets are added before user snippets, into the same root; folders
                    // with the same name in both places appear as separate entries.
                    FillFolderTree(snippetRoot, dinfo.FullName);
                }
                //reading User directory
                activeDir = ConfigManager.GetParam("Synapse_UserDir");
                // The user folder is skipped when the parameter is not set.
                if (activeDir != null)
                {
                    dinfo = new DirectoryInfo(activeDir + "\\Snippets");
                    if (dinfo.Exists)
                    {
                        FillFolderTree(snippetRoot, dinfo.FullName);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Filling of the folder tree of the snippets
        /// </summary>
        /// <param name="root">Root node</param>
        /// <param name="path">Path to roots</param>
        private void FillFolderTree(Jaltavan.GLib.PlantNode<NetSnippet> root, string path)
        {
            try
            {
                //reading all files
                String[] files = Directory.GetFiles(path, "*.synsnip");
                foreach (String s in files)
                {
                    FileInfo finfo = new FileInfo(s);
                    Jaltavan.GLib.PlantNode<NetSnippet> fnode = new Jaltavan.GLib.PlantNode<NetSnippet>(finfo.Name);
                    XmlDocument xmldoc = new XmlDocument();
                    // A file that fails to load or parse is skipped on its own without stopping
                    // the rest of the folder.
                    try
                    {
                        xmldoc.Load(finfo.FullName);
                        // Menu text is the file name without its extension.
                        fnode.Text = finfo.Name.Substring(0, finfo.Name.Length - finfo.Extension.Length);
                        // This needs Master to be set; otherwise every file is skipped.
                        fnode.Tag = new NetSnippet(xmldoc, commie.Structure);
                        fnode.ImageIndex = 2;
                        // A file node is added only after it parsed successfully.
                        root.Nodes.Add(fnode);
                    }
                    catch (Exception)
                    {
                    }
                }
                //reading subdirs
                String[] dirs = Directory.GetDirectories(path);
                if (dirs.Length == 0)
                {
                    return;
                }
                foreach (String d in dirs)
                {
                    Jaltavan.GLib.PlantNode<NetSnippet> subnode = new Jaltavan.GLib.PlantNode<NetSnippet>(Path.GetFileName(d));
                    // Added before filling, so an empty subfolder still appears in the tree.
                    root.Nodes.Add(subnode);
                    subnode.SelectedImageIndex = 1;
                    subnode.ImageIndex = 0;
                    FillFolderTree(subnode, d);
                }
            }
            catch
            {
            }
        }
	}
    /// <summary>
    /// A snippet with a name, an author and a description
    /// </summary>
    public class NetSnippet : Snippet, Jaltavan.Core.NamedItem, Jaltavan.Core.DescribedItem, Jaltavan.Core.XmlSerializable
    {
        /// <summary>
        /// Author of the snippet
        /// </summary>
        private String author = null;
        /// <summary>
        /// From snippet of an snippet
        /// </summary>
        /// <param name="snip">Snippet</param>
        public NetSnippet(Snippet snip)
            : this(snip.Groups, snip.Links)
        {
        }
        /// <summary>
        /// Name
        /// </summary>
        private String name = "Snippet";
        /// <summary>
        /// Description, of short length
        /// </summary>
        private String description = "";
        /// <summary>
        /// Constructor for group/links
        /// </summary>
        /// <param name="grps">Group</param>
        /// <param name="glks">Links</param>
        public NetSnippet(Group[] grps, GLink[] glks)
            : base(grps, glks)
        {
        }
        /// <summary>
        /// Constructor from an XML document
        /// </summary>
        /// <param name="docfan">The document</param>
        /// <param name="target">The target structure</param>
        public NetSnippet(XmlDocument docfan, Structure target)
            : base(docfan, target)
        {
            //Retrieving specialized data
            this.FromXml(docfan);
        }
        /// <summary>
        /// The name of the snippet itself
        /// </summary>
        public String Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        /// <summary>
        /// Author of the snippet
        /// </summary>
        public String Author
        {
            get
            {
                return author;
            }
            set
            {
                author = value;
            }
        }
        /// <summary>
        /// A short description
        /// </summary>
        public String Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }
        /// <summary>
        /// Deserializer
        /// </summary>
        /// <param name="doc">Document</param>
        public void FromXml(XmlDocument doc)
        {
            // Only the first NetSnippet element under a Snippet is read; without one, Description
            // keeps "" and Author stays null.
            XmlNode target = doc.SelectSingleNode("//Snippet/NetSnippet");
            if (target != null)
            {
                try
                {
                    XmlAttribute descattr = target.Attributes["Description"];
                    XmlAttribute authattr = target.Attributes["Author"];
                    // A missing attribute becomes "", never null.
                    Description = (descattr != null) ? descattr.Value : "";
                    Author = (authattr != null) ? authattr.Value : "";
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Serializer
        /// </summary>
        /// <returns>XML document</returns>
        public XmlDocument ToXml()
        {
            XmlDocument target = new XmlDocument();
            // Working on a copy leaves this.XML unchanged by the appended element.
            target.LoadXml(this.XML.InnerXml);
            XmlNode tn = target.SelectSingleNode("//Snippet");
            XmlElement node = target.CreateElement("NetSnippet");
            XmlAttribute descattr = target.CreateAttribute("Description");
            XmlAttribute authattr = target.CreateAttribute("Author");
            node.Attributes.Append(descattr);
            node.Attributes.Append(authattr);
            // Only Description and Author are written; Name is not stored, and on load the menu
            // text comes from the file name.
            node.Attributes[descattr.Name].Value = Description;
            node.Attributes[authattr.Name].Value = Author;
            tn.AppendChild(node);
            return target;
        }
    }
}
