/*
 * A Canvas that hosts one post-processor control at a time instead of editing a structure. Its
 * editing overrides do nothing, and its mouse mode is fixed to MoveSelect. ReceiveType reuses or
 * creates a post-processor of the requested type, applies any saved settings for it, docks its
 * control to fill the canvas, and forwards its selection events through SelectionMade. Settings
 * round-trip through ToXml and FromXml as PostProcessPlug elements keyed by the processor type's
 * full name. orig holds the document last read or written, and once it is set ToXml merges current
 * processor state with it instead of building only from started processors. ReDraw and SyncGui are
 * passed on to started processors that are DeSynced.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Jaltavan.Synapse;
using Jaltavan.Core;
using System.Xml;
using Jaltavan.Util;
using Jaltavan.Data;

namespace Jaltavan.Synapse.PostProcess{
  public class PostProcessCanvas : Canvas, PostProcessLink{
    private XmlDocument orig;
    /// <summary>
    /// Holds each processor created so far, one per exact type, since ReceiveType looks a type up
    /// here before creating it. A processor stays here after its control is swapped out, so its
    /// state survives switching.
    /// </summary>
    List<PostProcessor> startedPlugs = new List<PostProcessor>();
    /// <summary>
    /// Settings by type full name, including those for types not yet started, so saving keeps them.
    /// </summary>
    Dictionary<string, XmlDocument> loadedXml = new Dictionary<string, XmlDocument>();

    public PostProcessCanvas() {
      InitializeComponent();
    }
    
    /// <summary>
    /// Required method for Designer support - do not modify the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent(){
    }

    public override void SelectChangeListener(Structure sender, StructureSelection a) {
    }

    public override void StructureChangeListener(Structure sender, StructureChangedEventArgs a) {
    }

    public override MouseModes MouseMode {
      get {
        return MouseModes.MoveSelect;
      }
      // Assignments are ignored.
      set {
      }
    }

    public override void ReDraw() {
      foreach (PostProcessor p in startedPlugs) {
        if (p is DeSynced)
          (p as DeSynced).ReDraw();
      }
    }

    public override void SyncGui() {
      foreach (PostProcessor p in startedPlugs)
        if (p is DeSynced)
          (p as DeSynced).SyncGui();
      // The processors are synced before the base canvas.
      base.SyncGui();
    }

    public override void Copy() {
    }

    public override void Paste(PasteStyle style) {
    }

    public override void Paste(Point p) {
    }

    public override void AttachTo(Commander c) {
    }

    public override void Detach() {
    }

    /// <summary>
    /// Shows the post-processor of the type picked in the post-process bank: the one already
    /// started, or a new one, attached to the structure and given the settings stored for its
    /// type.
    /// </summary>
    public void ReceiveType(Type t, Structure s) {
      // Matches the exact runtime type only, not subclasses.
      PostProcessor p = startedPlugs.Find(delegate(PostProcessor x) { return x.GetType() == t; });
      if (p != null) {
        // A null structure means an already started processor keeps the structure it was first
        // attached to.
        LoadPlug(p, null);
        return;
      }
      // If the instance is not a PostProcessor, nothing is shown and the current control stays.
      p = TypeHolder.GetInstance(t) as PostProcessor;
      if (p == null)
        return;
      startedPlugs.Add(p);
      // Saved settings are applied before the processor is attached and shown.
      if (p is XmlSerializable && loadedXml.ContainsKey(t.FullName))
        (p as XmlSerializable).FromXml(loadedXml[t.FullName]);
      LoadPlug(p, s);
    }

    void LoadPlug(PostProcessor postProcessElement, Structure s) {
      if (s != null)
        postProcessElement.AttachTo(s);
      Control cPost = postProcessElement.Control;
      cPost.Parent = this;
      // Setting Parent already put cPost in Controls. Clear therefore removes it along with the
      // previous processor's control, and the next line adds it back as the only child.
      Controls.Clear();
      Controls.Add(cPost);
      cPost.Dock = DockStyle.Fill;
      if (postProcessElement is Atom)
        (postProcessElement as Atom).Context = GSysLib.Context;
      if (postProcessElement is PostProcessLink)
        (postProcessElement as PostProcessLink).SelectionMade += PostProcessCanvas_SelectionMade;
      // The canvas itself is passed as the activation argument.
      if (postProcessElement is Activatable<object>)
        (postProcessElement as Activatable<object>).Activate(this);
    }

    public override XmlDocument ToXml() {
      // Once orig is set, saving merges it with the current processor state through ReChewXml.
      if (orig != null)
        return ReChewXml(orig);

      XMLProducer xout = new XMLProducer("", typeof(PostProcessCanvas), false);
      foreach (PostProcessor pp in startedPlugs) {
        if (pp is XmlSerializable){
          xout.WriteStartElement("PostProcessPlug");
          xout.WriteAttributeString("Name", pp.GetType().FullName);
          // LastChild of the processor's document is written inside the PostProcessPlug element.
          xout.WriteRaw((pp as XmlSerializable).ToXml().LastChild.OuterXml);
          xout.WriteEndElement();
        }
      }
      // Stored so that later calls take the ReChewXml path.
      orig = xout.Close();
      return orig;
    }

    /// <summary>
    /// Current settings of the started processors overwrite loadedXml first. Entries from orig fill
    /// in only the types still missing. Every loadedXml entry is then written, so settings of types
    /// never started are kept.
    /// </summary>
    private XmlDocument ReChewXml(XmlDocument orig) {
      foreach (PostProcessor pp in startedPlugs) {
        if (pp is XmlSerializable) {
          loadedXml[pp.GetType().FullName] = (XmlDocument)(pp as XmlSerializable).ToXml();
        }
      }
      XmlNode root = XMLProducer.RootNode(orig);
      foreach (XmlNode xnPlug in root.SelectNodes("PostProcessPlug")) {
        XmlNode name = xnPlug.Attributes.GetNamedItem("Name");
        // An entry already in loadedXml wins over the one in orig.
        if (name != null && !loadedXml.ContainsKey(name.Value)) {
          XmlDocument doc = new XmlDocument();
          doc.LoadXml(xnPlug.InnerXml);
          loadedXml[name.Value] = doc;
        }
      }
      XMLProducer xout = new XMLProducer("", typeof(PostProcessCanvas), false);
      foreach (KeyValuePair<string, XmlDocument> kvp in loadedXml) {
        xout.WriteStartElement("PostProcessPlug");
        xout.WriteAttributeString("Name", kvp.Key);
        xout.WriteRaw(kvp.Value.LastChild.OuterXml);
        xout.WriteEndElement();
      }
      orig = xout.Close();
      return orig;
    }

    /// <summary>
    /// Replaces all saved settings. A document with no children clears orig, so the next ToXml
    /// builds only from the started processors.
    /// </summary>
    public override void FromXml(XmlDocument xml){
      loadedXml = new Dictionary<string, XmlDocument>();
      orig = null;
      if (!xml.HasChildNodes) return;
      orig = xml;

      XmlNode root = XMLProducer.RootNode(xml);
      foreach (XmlNode xnPlug in root.SelectNodes("PostProcessPlug")) {
        if (xnPlug.Attributes.GetNamedItem("Name") != null) {
          try {
            XmlDocument doc = new XmlDocument();
            // The element's inner XML is the processor document that ToXml wrapped. Malformed
            // content throws and is logged to stderr, and that plug is skipped.
            doc.InnerXml = xnPlug.InnerXml;
            loadedXml[xnPlug.Attributes.GetNamedItem("Name").Value] = doc;
          } catch {
            Console.Error.WriteLine("Could not load XML for some postproc. \n" + xnPlug.OuterXml);
          }
        }
      }
      // Processors that are already running take their new settings at once. Those without an
      // entry keep their current state.
      foreach (PostProcessor Hej in this.startedPlugs) {
        if (Hej is XmlSerializable && loadedXml.ContainsKey(Hej.GetType().FullName)) {
          (Hej as XmlSerializable).FromXml(loadedXml[Hej.GetType().FullName]);
        }
      }
    }

    public event SomeEventHandler<DataUnit, IndexedDataUnit> SelectionMade;
    private void PostProcessCanvas_SelectionMade(DataUnit sender, IndexedDataUnit e) {
      OnSelectionMade(sender, e);
    }

    private void OnSelectionMade(DataUnit d, IndexedDataUnit id) {
      // An exception from any handler is swallowed. Handlers after it in the invocation list are
      // not called, and the processor raising the event is unaffected.
      try{if (SelectionMade != null) SelectionMade(d, id);} catch {}
    }
  }
}
