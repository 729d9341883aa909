/*
 * A start-page control that lists recent projects from a Recent source and offers links to open or
 * create a solution or to start one of three project kinds. Each of those actions raises its own
 * event. The handlers get a ref bool that starts at AutoClose and decides whether CloseClicked
 * follows. The list is rebuilt whenever the Recent source reports a change. Clicks on two areas of
 * a picture set StartUrl and then raise CloseClicked. Mouse events on the background panels are
 * raised again as the control's own. Disposal detaches from Recent and releases the shared item
 * font.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using Jaltavan.Core;

namespace Jaltavan.StartPane
{
	/// <summary>
	/// With the parameterless constructor the list stays empty until Recent is assigned.
	/// </summary>
	public class StartBox : UserControl
	{
        /// <summary>
        /// Only the picture hotspots assign this, and nothing in this control clears it, so it
        /// keeps its last value across later closes.
        /// </summary>
        private string startUrl = "";

		/// <summary>
		/// Holds the source whose RecentChangedEvent this control subscribes to; the Recent setter
		/// and Requiem detach the handler.
		/// </summary>
		private Jaltavan.Core.Recent recent;
		private System.Drawing.Font font;
		/// <summary>
		/// Only read on activation: dead entries are still listed and drawn grey whether or not
		/// this is set.
		/// </summary>
		private bool filterDead;
		/// <summary>
		/// Starts false, so by default an action does not close the page unless a handler sets its
		/// ref flag to true.
		/// </summary>
		private bool autoClose;
        
        public StartBox()
		{
			InitializeComponent();
			Init();
			prew.Focus();
		}

		/// <summary>
		/// Init must run after InitializeComponent: it overwrites the designer's checkbox state and
		/// needs prew to exist.
		/// </summary>
		public StartBox(Recent rec) 
		{
			InitializeComponent();
			Init();
			// Assigning here subscribes and fills the list at once; a null argument would throw
			// when the handler is attached.
			Recent = rec;
			prew.Focus();
		}

		//-------------------------------------------------------------

		private void Init()
		{
			// Key and default match showOnStartup_Click, so a first run with nothing saved shows
			// the page.
			showOnStartup.Checked = ConfigManager.GetParam( "Synapse_ShowStartPane", true );

			// Image order matters: index 0 is the normal icon and index 1 the dead-project icon,
			// as chosen in rec_RecentChangedEvent.
			ImageList list = new ImageList();
			list.Images.Add(Jaltavan.Properties.Resources.fileIcon);
			list.Images.Add(Jaltavan.Properties.Resources.badfileicon);
			prew.SmallImageList = list;

			// This font is shared by every list item and is disposed in Requiem, so items must not
			// outlive the control.
			font = new System.Drawing.Font( Font.FontFamily, 10, GraphicsUnit.Point );
		}

		//-------------------------------------------------------------

		private void Requiem()
		{
			// Failures during teardown are swallowed so that Dispose still reaches base.Dispose.
			try {
				if( recent!=null )
				{
					// A fresh delegate still removes the subscription, because delegate equality
					// compares target and method.
					recent.RecentChangedEvent -= new SingleEventHandler<Jaltavan.Core.Recent>( rec_RecentChangedEvent );
				}
				recent = null;


				if( font!=null )
				{
					// The field is not nulled; Requiem runs only from Dispose, so it is not
					// disposed twice through this path.
					font.Dispose();
				}
			}
			catch {}
		}

		//-------------------------------------------------------------

		public Jaltavan.Core.Recent Recent
		{
			// Value must not be null, since the handler is attached to it. The old source's items
			// are cleared and the list is filled from the new one at once.
			set
			{
				if( recent!=null )
				{
					recent.RecentChangedEvent -= new SingleEventHandler<Jaltavan.Core.Recent>( rec_RecentChangedEvent );
					// Clears the old entries before the new source fills the list, although
					// rec_RecentChangedEvent clears the list again anyway.
					prew.Items.Clear();
				}

				recent = value;
				recent.RecentChangedEvent += new SingleEventHandler<Jaltavan.Core.Recent>( rec_RecentChangedEvent );
				// Called directly once so the list shows the new source's entries without waiting
				// for a change event.
				rec_RecentChangedEvent( recent );
			}
		}

		//-------------------------------------------------------------

		public bool FilterDead
		{
			get 
			{
				return filterDead;
			}
			set 
			{
				filterDead = value;
			}
		}

        //-------------------------------------------------------------

        public string StartUrl
        {
            get
            {
                return startUrl;
            }
            set
            {
                startUrl = value;
            }
        }

		//-------------------------------------------------------------

		public bool AutoClose
		{
			get 
			{
				return autoClose;
			}

			set 
			{
				autoClose = value;
			}
		}

		//-------------------------------------------------------------

		private void rec_RecentChangedEvent( Jaltavan.Core.Recent p )
		{
			// Reversed so the last entry held by Recent is listed first.
			Jaltavan.Core.Recent.ProjInfo[] info = p.ToArray();
			// For example, a source holding A, B, C is listed as C, B, A.
			Array.Reverse( info );
			// Every change rebuilds the whole list rather than patching single items.
			prew.Items.Clear();
			foreach( Jaltavan.Core.Recent.ProjInfo i in info )
			{
				// A dead entry gets image index 1 and light grey text, and a live one gets index 0
				// and black; both share the control's background colour and font.
				ListViewItem item = new ListViewItem( new string[]{ i.Name }, 
					i.Dead ? 1 : 0, 
					i.Dead ? Color.LightGray : Color.Black,
					BackColor,
					font );
				// Tag holds the ProjInfo that prew_ItemActivate casts back.
				item.Tag = i;
				prew.Items.Add( item );
				// The tooltip shows the last-modified time and the path, and it appears because
				// ShowItemToolTips is on in the designer.
				item.ToolTipText = i.LastModified.ToString() + "    " + i.Path;
			}

		}

		//-------------------------------------------------------------

		public event ResponseHandler<Jaltavan.Core.Recent.ProjInfo> ProjInfoClicked;

		/// <summary>
		/// Handlers take the sender plus a ref bool that controls whether CloseClicked follows; see
		/// OnProjInfoClicked.
		/// </summary>
		public event ResponseHandler<StartBox> CreateClicked;

		public event ResponseHandler<StartBox> OpenClicked;

		public event ResponseHandler<StartBox> TimePredClicked;

		public event ResponseHandler<StartBox> FuncModClicked;

		public event ResponseHandler<StartBox> ClassifyClicked;

		/// <summary>
		/// Raised by the close button, by any action whose close flag ends true, and by the picture
		/// hotspots; this control never hides or disposes itself.
		/// </summary>
		public event SingleEventHandler<StartBox> CloseClicked;

		//-------------------------------------------------------------
		
        private void open_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
		{
			OnOpenClicked();
		}

		//-------------------------------------------------------------

		private void create_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
		{
			OnCreateClicked();
		}

		//-------------------------------------------------------------
		
        private void prew_ItemActivate( object sender, EventArgs e )
		{
			// MultiSelect is off, so only the first selected item is read.
			if( prew.SelectedItems[ 0 ] == null )
			{
				return;
			}
			
            // The cast holds because every item is created in rec_RecentChangedEvent with a
            // ProjInfo as its Tag.
            Jaltavan.Core.Recent.ProjInfo info = (Jaltavan.Core.Recent.ProjInfo) prew.SelectedItems[ 0 ].Tag;
			// With FilterDead set, activating a dead entry does nothing.
			if( filterDead && info.Dead )
			{
				return;
			}

			// Reached only for a live entry, or for any entry when FilterDead is false.
			OnProjInfoClicked( info );
		}

		//-------------------------------------------------------------

		private void close_Click( object sender, EventArgs e )
		{
			OnCloseClicked();
		}

		//-------------------------------------------------------------

        private void timePred_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
		{
			OnTimePredClicked();
		}

		//-------------------------------------------------------------
		
        private void funcMod_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
		{
			OnFuncModClicked();
		}

		//-------------------------------------------------------------
		
        private void classify_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
		{
			OnClassifyClicked();
		}

		/// <summary>
		/// Shared by the classification icon panel and its title label, so both lead to the same
		/// event as the link.
		/// </summary>
		private void ClassifyIco_Click( object sender, EventArgs e )
		{
			OnClassifyClicked();
		}

		
		//-------------------------------------------------------------

		private void FuncModIco_Click( object sender, EventArgs e )
		{
			OnFuncModClicked();
		}

		//-------------------------------------------- ---------------

		private void TimePredIco_Click( object sender, EventArgs e )
		{
			OnTimePredClicked();
		}

		//-------------------------------------------------------------

		private void OnProjInfoClicked( Recent.ProjInfo info )
		{
			// Starts from AutoClose. Handlers get it by ref and may override it, and each handler
			// sees the value left by the one before. Handler exceptions are swallowed, and the
			// close decision still applies.
			bool e = autoClose;
			if( ProjInfoClicked!=null )
			{
				try
				{
					ProjInfoClicked( info, ref e );
				}
				catch {}
			}

			// Example: with AutoClose true and no subscribers, e stays true and CloseClicked is
			// raised at once; with AutoClose false a handler must set e to true for the page to
			// close.
			if( e ) OnCloseClicked();
		}

		//-------------------------------------------------------------
		
        private void OnCreateClicked()
		{
			// Follows the same pattern as OnProjInfoClicked, except that the control itself is
			// passed as sender; the other On*Clicked methods below do the same.
			bool e = autoClose;
			if( CreateClicked!=null )
			{
				try
				{
					CreateClicked( this, ref e );
				}
				catch {}
			}

			if( e ) OnCloseClicked();
		}

		//-------------------------------------------------------------
		
        private void OnOpenClicked()
		{
			bool e = autoClose;
			if( OpenClicked!=null )
			{
				try
				{
					OpenClicked( this, ref e );
				}
				catch {}
			}

			if( e ) OnCloseClicked();
		}

		//-------------------------------------------------------------

		private void OnTimePredClicked()
		{
			bool e = autoClose;
			if( TimePredClicked!=null )
			{
				try
				{
					TimePredClicked( this, ref e );
				}
				catch {}
			}

			if( e ) OnCloseClicked();
		}

		//-------------------------------------------------------------

		private void OnFuncModClicked()
		{
			bool e = autoClose;
			if( FuncModClicked!=null )
			{
				try
				{
					FuncModClicked( this, ref e );
				}
				catch {}
			}

			if( e ) OnCloseClicked();
		}

		//-------------------------------------------------------------

		private void OnClassifyClicked()
		{
			bool e = autoClose;
			if( ClassifyClicked!=null )
			{
				try
				{
					ClassifyClicked( this, ref e );
				}
				catch {}
			}

			if( e ) OnCloseClicked();
		}

		//-------------------------------------------------------------

		private void OnCloseClicked()
		{
			if( CloseClicked!=null )
			{
				try
				{
					// Handler exceptions are swallowed, so a failing close handler does not break
					// the click that triggered it.
					CloseClicked( this );
				}
				catch {}
			}
		}

		//-------------------------------------------------------------
		
        private void showOnStartup_Click(object sender, EventArgs e)
		{
			// Click fires after the checkbox has toggled, so Checked is already the new state.
			ConfigManager.SetParam( "Synapse_ShowStartPane", showOnStartup.Checked );
		}

		#region -- Mover -----------------------------------------------
		/// <summary>
		/// Mouse events on the background panels are raised again as this control's own events,
		/// offset by Location, so a host listening on the control can drag it from those areas.
		/// </summary>
		private void splitContainer1_Panel1_MouseDown( object sender,
			MouseEventArgs e )
		{
			// e.X and e.Y are relative to the panel that raised the event, and only the control's
			// Location is added: a press at (10, 5) with Location (100, 50) is raised as (110,
			// 55).
			OnMouseDown ( new MouseEventArgs ( e.Button, e.Clicks, e.X + Location.X,
				e.Y + Location.Y, e.Delta ) );
		}

		private void splitContainer1_Panel1_MouseUp( object sender,
			MouseEventArgs e )
		{
			OnMouseUp ( new MouseEventArgs ( e.Button, e.Clicks, e.X + Location.X,
				e.Y + Location.Y, e.Delta ) );
		}

		private void splitContainer1_Panel1_MouseMove( object sender,
			MouseEventArgs e )
		{
			OnMouseMove ( new MouseEventArgs ( e.Button, e.Clicks, e.X + Location.X,
				e.Y + Location.Y, e.Delta ) );
		}

		private void splitContainer1_Panel2_MouseDown( object sender,
			MouseEventArgs e )
		{
			OnMouseDown( new MouseEventArgs( e.Button, e.Clicks, e.X + Location.X,
				e.Y + Location.Y, e.Delta ) );
		}

		private void splitContainer1_Panel2_MouseMove( object sender,
			MouseEventArgs e )
		{
			OnMouseMove( new MouseEventArgs( e.Button, e.Clicks, e.X + Location.X,
				e.Y + Location.Y, e.Delta ) );
		}

		private void splitContainer1_Panel2_MouseUp( object sender,
			MouseEventArgs e )
		{
			OnMouseUp( new MouseEventArgs( e.Button, e.Clicks, e.X + Location.X,
				e.Y + Location.Y, e.Delta ) );
		}

		private void panel3_MouseDown( object sender,
			MouseEventArgs e )
		{
			OnMouseDown( new MouseEventArgs( e.Button, e.Clicks, e.X + Location.X,
				e.Y + Location.Y, e.Delta ) );
		}

		private void panel3_MouseUp( object sender,
			MouseEventArgs e )
		{
			OnMouseUp( new MouseEventArgs( e.Button, e.Clicks, e.X + Location.X,
				e.Y + Location.Y, e.Delta ) );
		}

		private void panel3_MouseMove( object sender,
			MouseEventArgs e )
		{
			OnMouseMove( new MouseEventArgs( e.Button, e.Clicks, e.X + Location.X,
				e.Y + Location.Y, e.Delta ) );
		}
		#endregion

		private void readFunMod_LinkClicked( object sender,
			LinkLabelLinkClickedEventArgs e )
		{
			// Opens the address with the system's default handler; this does not raise
			// CloseClicked or change StartUrl.
			Process.Start( "http://www.vendor.example/applications/applications.html#funmod" );
		}

		private void readClass_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
		{
			Process.Start( "http://www.vendor.example/applications/applications.html#classification" );
		}

		private void readTimeSer_LinkClicked( object sender,
			LinkLabelLinkClickedEventArgs e )
		{
			Process.Start( "http://www.vendor.example/applications/applications.html#sysidentification" );
		}

        /// <summary>
        /// Both start at 0, which lies outside both hotspots, so a click that comes before any
        /// mouse move does nothing.
        /// </summary>
        private int lastX;
        private int lastY;

        /// <summary>
        /// Click carries no coordinates, so the last move position is kept for
        /// newToSynapseBox_Click.
        /// </summary>
        private void newToSynapseBox_MouseMove(object sender, MouseEventArgs e)
        {
            lastX = e.X;
            lastY = e.Y;

            // A hand cursor marks the two clickable areas, and everywhere else on the picture
            // shows an arrow.
            if (insideTutor(e.X, e.Y) || insideBlog(e.X, e.Y))
            {
                Cursor = Cursors.Hand;
            } 
            else
            {
                Cursor = Cursors.Arrow;
            }
        }

        private bool insideTutor(int x, int y)
        {
            // Hotspot in the picture's pixels, bounds exclusive: x from 7 to 93, y from 30 to 51.
            int xStart = 6;
            int yStart = 29;
            int width = 88;
            int height = 23;

            // Example: (7, 30) is inside; (6, 30) is not, because 6 > 6 fails; (94, 30) is not,
            // because 94 < 94 fails.
            return x > xStart && y > yStart && x < xStart + width && y < yStart + height;
        }

        private bool insideBlog(int x, int y)
        {
            // Bounds exclusive: x from 179 to 227, y from 54 to 75. This does not overlap the
            // tutorial area.
            int xStart = 178;
            int yStart = 53;
            int width = 50;
            int height = 23;

            // Example: (200, 60) passes all four tests; (228, 60) fails because 228 < 228 is
            // false.
            return x > xStart && y > yStart && x < xStart + width && y < yStart + height;
        }

        private void newToSynapseBox_Click(object sender, EventArgs e)
        {
            if (insideTutor(lastX, lastY))
            {
                // StartUrl is set before CloseClicked is raised, so a handler of that event can
                // read it.
                StartUrl = "http://www.vendor.example/WebDoc/Tutorials";
                OnCloseClicked();
            }

            // Checked on its own rather than as an else, but the two areas do not overlap, so at
            // most one branch runs.
            if (insideBlog(lastX, lastY))
            {
                StartUrl = "http://blog.vendor.example";
                OnCloseClicked();
            }
        }

		//-------------------------------------------------------------

		protected override void Dispose( bool disposing )
		{
			// Requiem runs only on explicit disposal, because it touches other managed objects.
			if( disposing )
			{
				// Detaches from Recent so the source no longer holds a reference to this disposed
				// control through its event.
				Requiem();
			}
			if( disposing && components != null )
			{
				components.Dispose();
			}
			// Always reached, whatever disposing is, so the base class can release the window
			// handle.
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		private System.ComponentModel.IContainer components = null;
		private SplitContainer splitContainer1;
		private Panel panel1;
		/// <summary>
		/// The designer checks this box, but Init then replaces the state with the saved setting.
		/// </summary>
		private CheckBox showOnStartup;
		private Button exitButton;
		private Panel panel3;
		private LinkLabel timePred;
		private LinkLabel classify;
		private Panel timePredIco;
		private LinkLabel funcMod;
		private Label label2;
		private Label label7;
		private Label label6;
		private Panel funcModIco;
		private Panel panel2;
		private Label label8;
		private LinkLabel create;
		private Label label1;
		private LinkLabel open;
		/// <summary>
		/// Single-selection list of recent projects; each item's Tag is the ProjInfo that
		/// prew_ItemActivate reads back.
		/// </summary>
		private ListView prew;
		private ColumnHeader columnHeader1;
		private LinkLabel readTimeSer;
		private LinkLabel readClass;
		private LinkLabel readFunMod;
		private Panel classifyIco;
		/// <summary>
		/// AutoSize makes the box match its image, so the pixel rectangles in insideTutor and
		/// insideBlog line up with the picture.
		/// </summary>
		private PictureBox newToSynapseBox;

		/// <summary>
		/// Besides the layout, this wires every event handler used above. prew uses one-click
		/// activation with scrolling off, so entries beyond its 230-pixel height cannot be scrolled
		/// into view.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( StartBox ) );
			this.splitContainer1 = new SplitContainer();
			this.exitButton = new Button();
			this.panel1 = new Panel();
			this.newToSynapseBox = new PictureBox();
			this.showOnStartup = new CheckBox();
			this.panel3 = new Panel();
			this.readTimeSer = new LinkLabel();
			this.readClass = new LinkLabel();
			this.readFunMod = new LinkLabel();
			this.timePred = new LinkLabel();
			this.classify = new LinkLabel();
			this.timePredIco = new Panel();
			this.funcMod = new LinkLabel();
			this.label2 = new Label();
			this.label7 = new Label();
			this.label6 = new Label();
			this.funcModIco = new Panel();
			this.classifyIco = new Panel();
			this.panel2 = new Panel();
			this.label8 = new Label();
			this.create = new LinkLabel();
			this.label1 = new Label();
			this.open = new LinkLabel();
			this.prew = new ListView();
			this.columnHeader1 = new ColumnHeader();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			( (System.ComponentModel.ISupportInitialize)( this.newToSynapseBox ) ).BeginInit();
			this.panel3.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			this.splitContainer1.BackColor = Color.Transparent;
			this.splitContainer1.BorderStyle = BorderStyle.FixedSingle;
			this.splitContainer1.Dock = DockStyle.Fill;
			this.splitContainer1.FixedPanel = FixedPanel.Panel1;
			this.splitContainer1.IsSplitterFixed = true;
			this.splitContainer1.Location = new Point( 0, 0 );
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = Orientation.Horizontal;
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.BackgroundImage = Jaltavan.Properties.Resources.synHead2;
			this.splitContainer1.Panel1.Controls.Add( this.exitButton );
			this.splitContainer1.Panel1.Controls.Add( this.panel1 );
			this.splitContainer1.Panel1.MouseDown += new MouseEventHandler( this.splitContainer1_Panel1_MouseDown );
			this.splitContainer1.Panel1.MouseMove += new MouseEventHandler( this.splitContainer1_Panel1_MouseMove );
			this.splitContainer1.Panel1.MouseUp += new MouseEventHandler( this.splitContainer1_Panel1_MouseUp );
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.BackColor = Color.Transparent;
			this.splitContainer1.Panel2.BackgroundImageLayout = ImageLayout.Center;
			this.splitContainer1.Panel2.Controls.Add( this.newToSynapseBox );
			this.splitContainer1.Panel2.Controls.Add( this.showOnStartup );
			this.splitContainer1.Panel2.Controls.Add( this.panel3 );
			this.splitContainer1.Panel2.Controls.Add( this.panel2 );
			this.splitContainer1.Panel2.MouseDown += new MouseEventHandler( this.splitContainer1_Panel2_MouseDown );
			this.splitContainer1.Panel2.MouseMove += new MouseEventHandler( this.splitContainer1_Panel2_MouseMove );
			this.splitContainer1.Panel2.MouseUp += new MouseEventHandler( this.splitContainer1_Panel2_MouseUp );
			this.splitContainer1.Size = new Size( 760, 560 );
			this.splitContainer1.SplitterDistance = 105;
			this.splitContainer1.SplitterWidth = 1;
			this.splitContainer1.TabIndex = 0;
			this.splitContainer1.Text = "splitContainer1";
			// 
			// exitButton
			// 
			this.exitButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.exitButton.BackgroundImage = Jaltavan.Properties.Resources.close;
			this.exitButton.FlatStyle = FlatStyle.Popup;
			this.exitButton.Image = Jaltavan.Properties.Resources.close;
			this.exitButton.Location = new Point( 718, 9 );
			this.exitButton.Margin = new Padding( 0 );
			this.exitButton.Name = "exitButton";
			this.exitButton.Size = new Size( 30, 30 );
			this.exitButton.TabIndex = 0;
			this.exitButton.Click += new EventHandler( this.close_Click );
			// 
			// panel1
			// 
			this.panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.panel1.BackColor = Color.FromArgb( 81, 92, 103 );
			this.panel1.Location = new Point( 0, 100 );
			this.panel1.Name = "panel1";
			this.panel1.Size = new Size( 758, 5 );
			this.panel1.TabIndex = 0;
			// 
			// newToSynapseBox
			// 
			this.newToSynapseBox.BackgroundImage = (Image)resources.GetObject( "newToSynapseBox.BackgroundImage" );
			this.newToSynapseBox.Location = new Point( 22, 333 );
			this.newToSynapseBox.Name = "newToSynapseBox";
			this.newToSynapseBox.Size = new Size( 229, 81 );
			this.newToSynapseBox.SizeMode = PictureBoxSizeMode.AutoSize;
			this.newToSynapseBox.TabIndex = 4;
			this.newToSynapseBox.TabStop = false;
			this.newToSynapseBox.Click += new EventHandler( this.newToSynapseBox_Click );
			this.newToSynapseBox.MouseMove += new MouseEventHandler( this.newToSynapseBox_MouseMove );
			// 
			// showOnStartup
			// 
			this.showOnStartup.AutoSize = true;
			this.showOnStartup.Checked = true;
			this.showOnStartup.CheckState = CheckState.Checked;
			this.showOnStartup.Font = new System.Drawing.Font( "Arial", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.showOnStartup.Location = new Point( 22, 420 );
			this.showOnStartup.Name = "showOnStartup";
			this.showOnStartup.Size = new Size( 231, 18 );
			this.showOnStartup.TabIndex = 3;
			this.showOnStartup.Text = "Always show this window on startup";
			this.showOnStartup.Click += new EventHandler( this.showOnStartup_Click );
			// 
			// panel3
			// 
			this.panel3.BackColor = Color.Transparent;
			this.panel3.BackgroundImage = Jaltavan.Properties.Resources.WizFrame;
			this.panel3.Controls.Add( this.readTimeSer );
			this.panel3.Controls.Add( this.readClass );
			this.panel3.Controls.Add( this.readFunMod );
			this.panel3.Controls.Add( this.timePred );
			this.panel3.Controls.Add( this.classify );
			this.panel3.Controls.Add( this.timePredIco );
			this.panel3.Controls.Add( this.funcMod );
			this.panel3.Controls.Add( this.label2 );
			this.panel3.Controls.Add( this.label7 );
			this.panel3.Controls.Add( this.label6 );
			this.panel3.Controls.Add( this.funcModIco );
			this.panel3.Controls.Add( this.classifyIco );
			this.panel3.Location = new Point( 276, 14 );
			this.panel3.Name = "panel3";
			this.panel3.Size = new Size( 462, 421 );
			this.panel3.TabIndex = 2;
			this.panel3.MouseDown += new MouseEventHandler( this.panel3_MouseDown );
			this.panel3.MouseMove += new MouseEventHandler( this.panel3_MouseMove );
			this.panel3.MouseUp += new MouseEventHandler( this.panel3_MouseUp );
			// 
			// readTimeSer
			// 
			this.readTimeSer.AutoSize = true;
			this.readTimeSer.LinkBehavior = LinkBehavior.HoverUnderline;
			this.readTimeSer.LinkColor = Color.FromArgb( 75, 85, 118 );
			this.readTimeSer.Location = new Point( 154, 374 );
			this.readTimeSer.Name = "readTimeSer";
			this.readTimeSer.Size = new Size( 202, 13 );
			this.readTimeSer.TabIndex = 15;
			this.readTimeSer.TabStop = true;
			this.readTimeSer.Text = "Read more about Time Series Modeling...";
			this.readTimeSer.LinkClicked += new LinkLabelLinkClickedEventHandler( this.readTimeSer_LinkClicked );
			// 
			// readClass
			// 
			this.readClass.AutoSize = true;
			this.readClass.LinkBehavior = LinkBehavior.HoverUnderline;
			this.readClass.LinkColor = Color.FromArgb( 75, 85, 118 );
			this.readClass.Location = new Point( 154, 256 );
			this.readClass.Name = "readClass";
			this.readClass.Size = new Size( 162, 13 );
			this.readClass.TabIndex = 14;
			this.readClass.TabStop = true;
			this.readClass.Text = "Read more about Classification...";
			this.readClass.LinkClicked += new LinkLabelLinkClickedEventHandler( this.readClass_LinkClicked );
			// 
			// readFunMod
			// 
			this.readFunMod.AutoSize = true;
			this.readFunMod.LinkBehavior = LinkBehavior.HoverUnderline;
			this.readFunMod.LinkColor = Color.FromArgb( 75, 85, 118 );
			this.readFunMod.Location = new Point( 153, 134 );
			this.readFunMod.Name = "readFunMod";
			this.readFunMod.Size = new Size( 188, 13 );
			this.readFunMod.TabIndex = 13;
			this.readFunMod.TabStop = true;
			this.readFunMod.Text = "Read more about Function Modeling...";
			this.readFunMod.LinkClicked += new LinkLabelLinkClickedEventHandler( this.readFunMod_LinkClicked );
			// 
			// timePred
			// 
			this.timePred.LinkBehavior = LinkBehavior.HoverUnderline;
			this.timePred.LinkColor = Color.Navy;
			this.timePred.Location = new Point( 154, 322 );
			this.timePred.Name = "timePred";
			this.timePred.Size = new Size( 198, 52 );
			this.timePred.TabIndex = 12;
			this.timePred.TabStop = true;
			this.timePred.Text = "Make a system that uses temporal information to model input-output relationships from data.";
			this.timePred.VisitedLinkColor = Color.Blue;
			this.timePred.LinkClicked += new LinkLabelLinkClickedEventHandler( this.timePred_LinkClicked );
			// 
			// classify
			// 
			this.classify.LinkBehavior = LinkBehavior.HoverUnderline;
			this.classify.LinkColor = Color.Navy;
			this.classify.Location = new Point( 153, 205 );
			this.classify.Name = "classify";
			this.classify.Size = new Size( 181, 40 );
			this.classify.TabIndex = 11;
			this.classify.TabStop = true;
			this.classify.Text = "Make a system that classifies input patterns into categories or groups.";
			this.classify.VisitedLinkColor = Color.Blue;
			this.classify.LinkClicked += new LinkLabelLinkClickedEventHandler( this.classify_LinkClicked );
			// 
			// timePredIco
			// 
			this.timePredIco.BackgroundImage = Jaltavan.Properties.Resources.timeseries;
			this.timePredIco.Cursor = Cursors.Hand;
			this.timePredIco.Location = new Point( 22, 285 );
			this.timePredIco.Name = "timePredIco";
			this.timePredIco.Size = new Size( 110, 110 );
			this.timePredIco.TabIndex = 0;
			this.timePredIco.Click += new EventHandler( this.TimePredIco_Click );
			// 
			// funcMod
			// 
			this.funcMod.LinkBehavior = LinkBehavior.HoverUnderline;
			this.funcMod.LinkColor = Color.Navy;
			this.funcMod.Location = new Point( 152, 84 );
			this.funcMod.Name = "funcMod";
			this.funcMod.Size = new Size( 181, 34 );
			this.funcMod.TabIndex = 10;
			this.funcMod.TabStop = true;
			this.funcMod.Text = "Make a system that learns an input-output relationship from data.";
			this.funcMod.VisitedLinkColor = Color.Blue;
			this.funcMod.LinkClicked += new LinkLabelLinkClickedEventHandler( this.funcMod_LinkClicked );
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Cursor = Cursors.Hand;
			this.label2.Font = new System.Drawing.Font( "Franklin Gothic Medium", 21.75F, FontStyle.Regular, GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.label2.ForeColor = Color.FromArgb( 75, 85, 118 );
			this.label2.Location = new Point( 150, 285 );
			this.label2.Name = "label2";
			this.label2.Size = new Size( 283, 37 );
			this.label2.TabIndex = 2;
			this.label2.Text = "Time Series Modeling";
			this.label2.Click += new EventHandler( this.TimePredIco_Click );
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Cursor = Cursors.Hand;
			this.label7.Font = new System.Drawing.Font( "Franklin Gothic Medium", 21.75F, FontStyle.Regular, GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.label7.ForeColor = Color.FromArgb( 75, 85, 118 );
			this.label7.Location = new Point( 150, 168 );
			this.label7.Name = "label7";
			this.label7.Size = new Size( 183, 37 );
			this.label7.TabIndex = 7;
			this.label7.Text = "Classification";
			this.label7.Click += new EventHandler( this.ClassifyIco_Click );
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Cursor = Cursors.Hand;
			this.label6.Font = new System.Drawing.Font( "Franklin Gothic Medium", 21.75F, FontStyle.Regular, GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.label6.ForeColor = Color.FromArgb( 75, 85, 118 );
			this.label6.Location = new Point( 150, 46 );
			this.label6.Name = "label6";
			this.label6.Size = new Size( 246, 37 );
			this.label6.TabIndex = 6;
			this.label6.Text = "Function Modeling";
			this.label6.Click += new EventHandler( this.FuncModIco_Click );
			// 
			// funcModIco
			// 
			this.funcModIco.BackgroundImage = Jaltavan.Properties.Resources.funapprox;
			this.funcModIco.Cursor = Cursors.Hand;
			this.funcModIco.Location = new Point( 22, 44 );
			this.funcModIco.Name = "funcModIco";
			this.funcModIco.Size = new Size( 110, 110 );
			this.funcModIco.TabIndex = 1;
			this.funcModIco.Click += new EventHandler( this.FuncModIco_Click );
			// 
			// classifyIco
			// 
			this.classifyIco.BackgroundImage = Jaltavan.Properties.Resources.classification;
			this.classifyIco.Cursor = Cursors.Hand;
			this.classifyIco.Location = new Point( 22, 164 );
			this.classifyIco.Name = "classifyIco";
			this.classifyIco.Size = new Size( 110, 110 );
			this.classifyIco.TabIndex = 1;
			this.classifyIco.Click += new EventHandler( this.ClassifyIco_Click );
			// 
			// panel2
			// 
			this.panel2.BackColor = Color.Transparent;
			this.panel2.BackgroundImage = Jaltavan.Properties.Resources.RecentFrame;
			this.panel2.BackgroundImageLayout = ImageLayout.Stretch;
			this.panel2.Controls.Add( this.label8 );
			this.panel2.Controls.Add( this.create );
			this.panel2.Controls.Add( this.label1 );
			this.panel2.Controls.Add( this.open );
			this.panel2.Controls.Add( this.prew );
			this.panel2.Location = new Point( 22, 14 );
			this.panel2.Name = "panel2";
			this.panel2.Size = new Size( 228, 313 );
			this.panel2.TabIndex = 1;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new Point( 15, 285 );
			this.label8.Name = "label8";
			this.label8.Size = new Size( 44, 13 );
			this.label8.TabIndex = 4;
			this.label8.Text = "Create :";
			// 
			// create
			// 
			this.create.AutoSize = true;
			this.create.Location = new Point( 147, 285 );
			this.create.Name = "create";
			this.create.Size = new Size( 45, 13 );
			this.create.TabIndex = 3;
			this.create.TabStop = true;
			this.create.Text = "Solution";
			this.create.VisitedLinkColor = Color.Blue;
			this.create.LinkClicked += new LinkLabelLinkClickedEventHandler( this.create_LinkClicked );
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point( 15, 263 );
			this.label1.Name = "label1";
			this.label1.Size = new Size( 39, 13 );
			this.label1.TabIndex = 2;
			this.label1.Text = "Open :";
			// 
			// open
			// 
			this.open.AutoSize = true;
			this.open.Location = new Point( 147, 263 );
			this.open.Name = "open";
			this.open.Size = new Size( 45, 13 );
			this.open.TabIndex = 1;
			this.open.TabStop = true;
			this.open.Text = "Solution";
			this.open.VisitedLinkColor = Color.Blue;
			this.open.LinkClicked += new LinkLabelLinkClickedEventHandler( this.open_LinkClicked );
			// 
			// prew
			// 
			this.prew.Activation = ItemActivation.OneClick;
			this.prew.BackColor = Color.FromArgb( 250, 250, 250 );
			this.prew.BorderStyle = BorderStyle.None;
			this.prew.Columns.AddRange( new ColumnHeader[] { this.columnHeader1 } );
			this.prew.HeaderStyle = ColumnHeaderStyle.None;
			this.prew.Location = new Point( 4, 30 );
			this.prew.MultiSelect = false;
			this.prew.Name = "prew";
			this.prew.Scrollable = false;
			this.prew.ShowItemToolTips = true;
			this.prew.Size = new Size( 221, 230 );
			this.prew.TabIndex = 0;
			this.prew.UseCompatibleStateImageBehavior = false;
			this.prew.View = View.List;
			this.prew.ItemActivate += new EventHandler( this.prew_ItemActivate );
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Files";
			this.columnHeader1.Width = 200;
			// 
			// StartBox
			// 
			this.AutoScaleDimensions = new SizeF( 6F, 13F );
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.FromArgb( 250, 250, 250 );
			this.Controls.Add( this.splitContainer1 );
			this.DoubleBuffered = true;
			this.Name = "StartBox";
			this.Size = new Size( 760, 560 );
			this.splitContainer1.Panel1.ResumeLayout( false );
			this.splitContainer1.Panel2.ResumeLayout( false );
			this.splitContainer1.Panel2.PerformLayout();
			this.splitContainer1.ResumeLayout( false );
			( (System.ComponentModel.ISupportInitialize)( this.newToSynapseBox ) ).EndInit();
			this.panel3.ResumeLayout( false );
			this.panel3.PerformLayout();
			this.panel2.ResumeLayout( false );
			this.panel2.PerformLayout();
			this.ResumeLayout( false );
		}

		#endregion
    }


}
