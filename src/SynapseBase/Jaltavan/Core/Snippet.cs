using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using Jaltavan.Maths;

namespace Jaltavan.Core
{
    /// <summary>
    /// A part of a structure: some groups and the links between their boxes. It is what is copied,
    /// pasted, kept in the snippet library and saved as the topology of a structure.
    /// </summary>
    /// <remarks>
    /// Saved as
    /// <code>
    /// &lt;Snippet&gt;
    ///   &lt;Groups&gt;&lt;Group Type="..."&gt;group xml&lt;/Group&gt;...&lt;/Groups&gt;
    ///   &lt;Links&gt;&lt;Link From="box id" FromPort="0" To="box id" ToPort="0"&gt;link xml&lt;/Link&gt;...&lt;/Links&gt;
    /// &lt;/Snippet&gt;
    /// </code>
    /// A snippet read from XML gives its groups new IDs when they are first taken, so a paste does
    /// not clash with what it was copied from, unless <see cref="regenerate"/> is cleared first.
    /// </remarks>
    public class Snippet : PlaceHolder
    {
        /// <summary>
        /// Whether the groups read from XML get new IDs before they are handed out.
        /// </summary>
        public bool regenerate = true;

        private Group[] groups;
        private GLink[] links;
            private bool fromXml;

        public Snippet(Group[] groups, GLink[] links)
        {
            this.groups = groups;
            this.links = links;
        }

        /// <summary>
        /// Builds the groups and links saved in doc for the target structure. They are not added to
        /// it.
        /// </summary>
        public Snippet(XmlDocument doc, Structure target)
        {
            fromXml = true;
            List<Group> gs = new List<Group>();
            Dictionary<string, GPlugBox> boxes = new Dictionary<string, GPlugBox>();
            foreach (XmlNode n in doc.SelectNodes("//Snippet/Groups/Group"))
            {
                XmlDocument buffer = new XmlDocument();
                buffer.LoadXml(n.InnerXml);
                Group g;
                if (n.Attributes.GetNamedItem("Type").Value == typeof(Container).FullName)
                    g = new Container(buffer, target);
                else
                    g = new GPlugBox(buffer, target);
                gs.Add(g);
                foreach (GPlugBox box in g.GetLowestLevel())
                    boxes[box.GUID] = box;
            }
            List<GLink> ls = new List<GLink>();
            foreach (XmlNode n in doc.SelectNodes("//Snippet/Links/Link"))
            {
                GLink l = new GLink(boxes[n.Attributes.GetNamedItem("From").Value],
                    XmlConvert.ToInt32(n.Attributes.GetNamedItem("FromPort").Value),
                    boxes[n.Attributes.GetNamedItem("To").Value],
                    XmlConvert.ToInt32(n.Attributes.GetNamedItem("ToPort").Value));
                if (n.HasChildNodes)
                {
                    XmlDocument buffer = new XmlDocument();
                    buffer.LoadXml(n.InnerXml);
                    l.FromXml(buffer);
                }
                ls.Add(l);
            }
            groups = gs.ToArray();
            links = ls.ToArray();
            // A group read from XML has its banned ports but not yet the links between them, which
            // it hides.
            foreach (Group g in groups)
                if (g is Container)
                    ((Container)g).investigate(links);
        }

        /// <summary>
        /// Gives the groups read from XML new IDs, once, and rehashes the links, whose hashes follow
        /// the IDs of their ends.
        /// </summary>
        private void Regenerate()
        {
            if (!fromXml || !regenerate)
                return;
            fromXml = false;
            foreach (Group g in groups)
                g.GenerateNewID();
            foreach (GLink l in links)
                l.Rehash();
        }

        public Group[] Groups
        {
            get
            {
                Regenerate();
                return groups;
            }
        }

        public GLink[] Links
        {
            get
            {
                Regenerate();
                return links;
            }
        }

        /// <summary>
        /// The smallest rectangle that holds all groups.
        /// </summary>
        public override RectangleF Bounds
        {
            get
            {
                RectangleF r = RectangleF.Empty;
                for (int i = 0; i < groups.Length; i++)
                {
                    RectangleF b = new RectangleF((float)groups[i].Location.x, (float)groups[i].Location.y,
                        (float)groups[i].Size.x, (float)groups[i].Size.y);
                    r = i == 0 ? b : RectangleF.Union(r, b);
                }
                return r;
            }
        }

        /// <summary>
        /// The frame of each group, shown where the snippet is being placed.
        /// </summary>
        public override RectangleF[] Contours
        {
            get
            {
                RectangleF[] r = new RectangleF[groups.Length];
                for (int i = 0; i < groups.Length; i++)
                    r[i] = Shifted(new RectangleF((float)groups[i].Location.x, (float)groups[i].Location.y,
                        (float)groups[i].Size.x, (float)groups[i].Size.y));
                return r;
            }
        }

        /// <summary>
        /// The snippet as XML.
        /// </summary>
        public XmlDocument XML
        {
            get { return ToXml(); }
        }

        public XmlDocument ToXml()
        {
            XmlTextWriter w = new XmlTextWriter(new MemoryStream(), Encoding.UTF8);
            w.Formatting = Formatting.Indented;
            w.WriteStartDocument();
            w.WriteStartElement("Snippet");
            w.WriteStartElement("Groups");
            foreach (Group g in groups)
            {
                w.WriteStartElement("Group");
                w.WriteAttributeString("Type", g.GetType().FullName);
                w.WriteRaw(g.ToXml().DocumentElement.OuterXml);
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.WriteStartElement("Links");
            foreach (GLink l in links)
            {
                w.WriteStartElement("Link");
                w.WriteAttributeString("From", l.From.GUID);
                w.WriteAttributeString("FromPort", XmlConvert.ToString(l.FromPort));
                w.WriteAttributeString("To", l.To.GUID);
                w.WriteAttributeString("ToPort", XmlConvert.ToString(l.ToPort));
                XmlDocument lx = l.ToXml();
                if (lx.HasChildNodes)
                    w.WriteRaw(lx.DocumentElement.OuterXml);
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.WriteEndElement();
            w.WriteEndDocument();
            w.Flush();
            w.BaseStream.Position = 0;
            XmlDocument doc = new XmlDocument();
            doc.Load(w.BaseStream);
            return doc;
        }
    }
}
