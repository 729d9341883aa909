using System;
using System.Drawing;
using System.IO;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Data;
using Jaltavan.Extras;

namespace Jaltavan.Synapse {
	/// <summary>
	/// The MDI child for a Jaltavan Synapse application file.
	/// </summary>
	public class WorkArea : Form, UniqueItem, NamedItem {
		#region Events

		public event SomeEventHandler<IndexedDataUnit, bool> PreprocessSelectionChanged;
		public event Jaltavan.Synapse.Preprocess.PreprocessCanvas.DataUnitSelectionEventHandler PreprocessIndexedSelectionChanged;
		public event SingleEventHandler<WorkModes> ModeChangeRequested;

		#endregion

		Canvas[] cs = new Canvas[4];
		Structure structure;
		Commander com;
		Context context;
		protected string guid;
		bool subLevel = false;

		MouseModes mouseMode = MouseModes.Edit;
		WorkModes workMode;
		string fileName = "Synapse WorkArea.xml";

		protected void preInit() {
		}

		protected void Init(WorkModes mode, Structure s) {
			// Canvases are stored by (int)WorkModes, so the enum values must run 0..3 to fit the
			// four slots. Only empty slots are created, so canvases already made by FromXml are
			// reused.
			foreach (WorkModes wm in Enum.GetValues(typeof(WorkModes))) {
				if (cs[(int)wm] == null)
					cs[(int)wm] = CreateCanvas(wm);
				if (cs[(int)wm] != null) {
					if (cs[(int)wm] is Preprocess.PreprocessCanvas) {
						((Preprocess.PreprocessCanvas)cs[(int)wm]).DataUnitChanged += new SomeEventHandler<IndexedDataUnit, bool>(DataUnitChanged);
						((Preprocess.PreprocessCanvas)cs[(int)wm]).DataUnitSelectionChanged += new Jaltavan.Synapse.Preprocess.PreprocessCanvas.DataUnitSelectionEventHandler(DataUnitSelectionChanged);
					}
					if (cs[(int)wm] is PostProcess.PostProcessCanvas) {
						((PostProcess.PostProcessCanvas)cs[(int)wm]).SelectionMade += new SomeEventHandler<DataUnit, IndexedDataUnit>(PostProcessSelction);
					}

					// Every canvas shares the one Commander owned by this work area.
					cs[(int)wm].Commander = com;
				}
			}
			InitializeComponent();
			// The mode is set last, after InitializeComponent, so the chosen canvas is added to a
			// form that is already set up.
			WorkMode = mode;
		}

		private void PostProcessSelction(DataUnit sUnit, IndexedDataUnit selection) {
			Preprocess.PreprocessCanvas pPpCanvas = cs[(int)WorkModes.Preprocess] as Preprocess.PreprocessCanvas;
			//Switching work mode must happen _before_ the selction comes in to 
			//ensure that the unit gets visible and selctable in the proper annotation map.
			OnModeChangeRequested(WorkModes.Preprocess);
			
			pPpCanvas.DoSomeShit(sUnit, selection);
		}

		private void OnModeChangeRequested(WorkModes p) {
			try {
				if (ModeChangeRequested != null)
					ModeChangeRequested(p);
			} catch {
			}
		}

		IContainer components;
		private ImageList icon;

		protected internal WorkArea() {
			InitializeComponent();
		}

		/// <summary>
		/// Produce a new workarea from context and an XmlDocument.
		/// </summary>
		public WorkArea(Context ctx, WorkModes mode, XmlDocument xml) {
			// The context is assigned first because FromXml uses it to build the Structure and to
			// report load errors.
			this.context = ctx;
			// On the XML path the guid field is left unset. The GUID property reads structure.GUID
			// instead.
			if (xml != null)
				FromXml(xml);
			else {
				structure = new Structure(ctx);
				com = new Commander(this, structure);
				guid = Guid.NewGuid().ToString();
			}
			Init(mode, structure);
		}
		public WorkArea(Context ctx, bool subLevel) : this(ctx, WorkModes.Design, null){
			if (subLevel)
				MakeSubArea(null, null);
		}

		/// <summary>
		/// Turn this into a Subarea, with the given gPlus as interface plugs
		/// </summary>
		public void MakeSubArea(GPlugBox frontCoupling, GPlugBox endCoupling) {
			// A work area can become a sub-area only once. Sever undoes this, so MakeSubArea may
			// be called again afterwards.
			if (!this.subLevel) {
				if (frontCoupling == null) {
					// Default plugs are 100x60. "In" spans x 100..200 and "Out" spans x 400..500,
					// both at y 10.
					frontCoupling = new GPlugBox(new GFrotCoupling("In"), null);
					frontCoupling.Location = new Vector(100, 10);
					frontCoupling.Size = new Vector(100, 60);
				}
				if (endCoupling == null) {
					endCoupling = new GPlugBox(new GEndCoupling("Out"), null);
					endCoupling.Location = new Vector(400, 10);
					endCoupling.Size = new Vector(100, 60);
				}
				structure.InOut(frontCoupling, endCoupling);
				subLevel = true;
			}
			else
				throw new InvalidOperationException("WorkArea is already SubArea and can not be further subdued.");
		}

		public GLink[] Sever(out GPlugBox front, out GPlugBox end) {
			if (subLevel) {
				GLink[] links = structure.Sever(out front, out end);
				subLevel = false;
				return links;
			}
			else
				throw new InvalidOperationException("WorkArea is not SubArea and can not be severed.");
		}

		private Canvas CreateCanvas(WorkModes m) {			
			// This is set before the canvas is constructed, so anything that reads it during
			// construction sees mode m.
			IControl.DefaultMode = m;
			switch(m) {
				case WorkModes.Preprocess:
					return new Preprocess.PreprocessCanvas();
				case WorkModes.Design:
					return new Design.Canvas();
				case WorkModes.Train:
					return new Training.TrainCanvas();
				case WorkModes.PostProcess:
					return new PostProcess.PostProcessCanvas();
			}
			return null;
		}

		internal void ReceiveTypeFromBar(Type t) {
			if (this.workMode == WorkModes.PostProcess &&cs[3] != null)
					(cs[3] as PostProcess.PostProcessCanvas).ReceiveType(t, this.Structure);
		}

		/// <summary>
		/// Returns if this WorkArea is a Subarea
		/// </summary>
		public bool IsSubLevel { get { return subLevel; } }

		/// <summary>
		/// Returns the unique ID of this WorkArea.
		/// </summary>
		public string GUID {
			get {
				if (structure != null && structure.GUID != null)
					return structure.GUID;
				else
					return Guid.Empty.ToString();
			}
		}

		/// <summary>
		/// Returns the commander of this work area.
		/// </summary>
		public Commander Commander { get { return com; } }
		public Structure Structure { get { return structure; } }

		public KeyBoard KeyBoard {
			set {
				foreach (Canvas c in cs)
					if (c != null)
						c.KeyBoard = value;
			}
		}

		public string FileName { get { return fileName; } set { fileName = value; } }
		public void HideCanvas() {
			cs[(int)WorkMode].Visible = false;
		}

		public void ShowCanvas() {
			cs[(int)WorkMode].Visible = true;
		}
		/// <summary>
		/// Zoom to fit the entire structure in the DesignCanvas and TrainCanvas.
		/// </summary>
		public void ZomToFitAll() {
			if (cs[(int)WorkModes.Design] != null)
				(cs[(int)WorkModes.Design] as Design.Canvas).ZoomFit(30);
			if (cs[(int)WorkModes.Train] != null)
				(cs[(int)WorkModes.Train] as Training.TrainCanvas).ZoomFit(30);
		}


		/// <summary>
		/// Zoom to fit the entire structure in the active DesignCanvas or TrainCanvas.
		/// </summary>
		public void ZoomToFit() {
			if (workMode == WorkModes.Design)
				(cs[(int)workMode] as Design.Canvas).ZoomFit(30);
			if (workMode == WorkModes.Train)
				(cs[(int)workMode] as Training.TrainCanvas).ZoomFit(30);
		}

		/// <summary>
		/// Zoom to fit all selected things in the structure in the DesignCanvas and TrainCanvas.
		/// </summary>
		public void ZoomSelection() {
			if (workMode == WorkModes.Design)
				(cs[(int)workMode] as Design.Canvas).ZoomSelection(30);
			if (workMode == WorkModes.Train)
				(cs[(int)workMode] as Training.TrainCanvas).ZoomSelection(30);
		}

		/// <summary>
		/// Copy selected components to the clip board.
		/// </summary>
		public void Copy() {
			cs[(int)workMode].Copy();
		}

		/// <summary>
		/// Paste items from the clip board.
		/// </summary>
		/// <param name="style">Wether the items should be pastet side by side with the original or on the mouse position.</param>
		public void Paste(PasteStyle style) {
			// Placing at the mouse position is only used while the canvas has focus. Otherwise the
			// paste falls back to relative placement.
			if (!cs[(int)workMode].Focused)
				style = PasteStyle.Relative;
			cs[(int)workMode].Paste(style);
		}

		public void Paste(Point ScreenPoint) {
			cs[(int)workMode].Paste(cs[(int)workMode].PointToClient(ScreenPoint));
		}

		internal void Paste(Snippet snip, Point ScreenPoint) {
			Design.Canvas c = cs[(int)workMode] as Design.Canvas;
			// Snippets are pasted only when the active canvas is a design canvas. In any other
			// mode they are ignored.
			if (c != null)
				c.Paste(snip, c.PointToClient(ScreenPoint));
		}

		public MouseModes MouseMode {
			get { return mouseMode; }
			set {
				// Assigning the current mode again does nothing. A real change always clears the
				// selection.
				if (mouseMode != value) {
					com.UnselectAll();
					cs[(int)WorkMode].MouseMode = mouseMode = value;
				}
			}
		}

		public WorkModes WorkMode {
			get { return workMode; }
			set {
				// DefaultMode is updated even when the mode is unchanged.
				IControl.DefaultMode = value;
				if (workMode != value || !Controls.Contains(cs[(int)value])) {
					// detach in edit mode
					if (cs[(int)workMode] != null && Controls.Contains(cs[(int)workMode]))
						cs[(int)workMode].Detach();
					// Remove
					Controls.Remove(cs[(int)workMode]);
					// The old canvas must be detached and removed before workMode changes, because
					// workMode is the index that selects which canvas these calls reach.
					workMode = value;
					// add
					Controls.Add(cs[(int)workMode]);
					// attach
					cs[(int)workMode].AttachTo(com);
					cs[(int)workMode].MouseMode = MouseMode;
					cs[(int)workMode].Show();
					cs[(int)workMode].Focus();
				}
			}
		}

		private void Resized(object sender, EventArgs e) {
		}

		protected override void OnShown(EventArgs e) {
			base.OnShown(e);
			// All four canvases are redrawn, not only the active one, so every slot must be filled
			// by now.
			for (int i = 0; i < 4; i++) {
				cs[i].ReDraw();
			}
		}

		/// <summary>
		/// Sync the GUI in all canvases with underlying components.
		/// </summary>
		public void SyncGui() {
			if (this.Visible) {
				this.Structure.OnProgressUpdate();
				cs[(int)workMode].SyncGui();
			}
		}

		internal void FocusCanvas() {
			cs[(int)WorkMode].Focus();
		}

		/// <summary>
		/// Invalidate and refresh the entire work area.
		/// </summary>
		public void ReDrawComponents() {
			cs[(int)workMode].ReDraw();
		}

		public XmlDocument ToXml() {
			// output xmlncdocument
			XmlDocument xml = new XmlDocument();

			// make contents of the structure memory stream
			XmlTextWriter xtw = new XmlTextWriter(new MemoryStream(), Encoding.UTF8);
			xtw.Formatting = Formatting.Indented;
			xtw.WriteStartDocument();
			xtw.WriteStartElement("WorkArea");
			xtw.WriteAttributeString("GUID", GUID);

			xtw.WriteStartElement("Topology");
			XmlNode nodeTopology;
			// WriteRaw does not escape text, so the structure's root element must already be
			// well-formed XML.
			if ((nodeTopology = structure.ToXml().SelectSingleNode("/*")) != null)
				xtw.WriteRaw(nodeTopology.OuterXml);
			xtw.WriteEndElement();

			xtw.WriteStartElement("WorkModes");
			for(int i = 0; i < 4; i++) {
				xtw.WriteStartElement("Mode");
					xtw.WriteAttributeString("Name", ((WorkModes)i).ToString());
					XmlDocument modeXml = cs[i].ToXml();
					// Only LastChild is copied, which leaves out an XML declaration that comes
					// before the root element.
					if (modeXml != null && modeXml.HasChildNodes)
						xtw.WriteRaw(modeXml.LastChild.OuterXml);
				xtw.WriteEndElement();
			}
			xtw.WriteEndElement();

			xtw.WriteStartElement("Data");
			xtw.WriteEndElement();

			xtw.WriteEndElement(); // closing outer element
			xtw.WriteEndDocument();
			xtw.Flush();

			// The stream is rewound so Load reads the document from its start.
			xtw.BaseStream.Position = 0;

			// laad it in xmldoc
			xml.Load(xtw.BaseStream);

			return xml;
		}

		public void FromXml(XmlDocument xml) {
			try {
				XmlNode node = xml.SelectSingleNode("//WorkArea[@GUID]");

				XmlDocument topologyXml = new XmlDocument();
				// Topology's InnerXml is the structure root element that ToXml wrote.
				topologyXml.LoadXml(node.SelectSingleNode("Topology").InnerXml);
				structure = new Structure(context, topologyXml);
				com = new Commander(this, structure);
	
				// Existing canvases are detached before they load new state.
				for (int i = 0; i < 4; i++)
					if (cs[i] == null)
						cs[i] = CreateCanvas((WorkModes)i);
					else
						cs[i].Detach();

				foreach (XmlNode n in node.SelectNodes("WorkModes/Mode")) {
					XmlDocument modeXml = new XmlDocument();
					if (n.HasChildNodes)
						modeXml.LoadXml(n.InnerXml);
					// The Name attribute must be a WorkModes name, matching the ToString output
					// from ToXml.
					int index = (int)XMLProducer.ParseEnum<WorkModes>(n.Attributes.GetNamedItem("Name").Value);
					cs[index].FromXml(modeXml);
				}
			}
			catch (Exception) {
				// Any failure is reported as a warning and not rethrown. Fields assigned before
				// the failure keep their new values.
				context.OnErrorDetected(this, new ReportErrorEventArgs("XML Error", "Could not load WorkArea", ErrorAlert.Warning, ErrorReportStyle.ErrorBox));
				if (structure == null)
					structure = new Structure(context);
				if (com == null)
					com = new Commander(this, structure);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WorkArea));
			this.icon = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// icon
			// 
			this.icon.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("icon.ImageStream")));
			this.icon.Images.SetKeyName(0, "");
			// 
			// WorkArea
			// 
			this.AllowDrop = true;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(1292, 1181);
			this.ControlBox = false;
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Margin = new System.Windows.Forms.Padding(0);
			this.MinimizeBox = false;
			this.Name = "WorkArea";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.WindowsDefaultBounds;
			this.Text = "";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Resize += new System.EventHandler(this.Resized);
			this.SizeChanged += new System.EventHandler(this.WorkArea_SizeChanged);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WorkArea_FormClosing);
			this.ResumeLayout(false);

		}

		private void WorkArea_SizeChanged(object sender, EventArgs e) {
			
		}

		private void DataUnitChanged(IndexedDataUnit unit, bool changed) {
			// Events are forwarded only while Preprocess is the active mode, and listener
			// exceptions are swallowed.
			if (workMode == WorkModes.Preprocess)
				if (PreprocessSelectionChanged != null)
					try {
						PreprocessSelectionChanged(unit, changed);
					}
					catch (Exception) {
					}
		}

		private void DataUnitSelectionChanged(IndexedDataUnit unit, bool changed, bool man) {
			if (workMode == WorkModes.Preprocess)
				if (PreprocessIndexedSelectionChanged != null)
					try {
						PreprocessIndexedSelectionChanged(unit, changed, man);
					}
					catch (Exception) {
					}
		}

		private void WorkArea_FormClosing(object sender, FormClosingEventArgs e) {
			e.Cancel = true;
		}

		protected override void OnFormClosing(FormClosingEventArgs e) {
			// Close requests are cancelled here until the internal close flag is set. Base is not
			// called, so the FormClosing event is not raised from this path.
			e.Cancel = !close;
		}

		protected override void OnClosed(EventArgs e) {					
			base.OnClosed(e);
		}

		protected override void DestroyHandle() {
			base.DestroyHandle();
		}

		internal bool close = false;
		protected override void OnClosing(CancelEventArgs e) {
			// Base closing runs only once the internal close flag has been set.
			if (close == true)
				base.OnClosing (e);
		}
		


		#region NamedItem Members

		string Jaltavan.Core.NamedItem.Name {
			get {return this.Name;}
		}

		#endregion
	}
}
