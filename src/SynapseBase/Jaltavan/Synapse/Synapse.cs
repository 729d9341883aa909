/*
 * Main MDI window of the designer. The constructor runs startup in a fixed order: it sets the
 * culture, loads config, shows a splash box and may update through an update engine. It then
 * builds the form, loads plug-ins and panes in SystemInit, opens a first work area (or a project
 * given as an argument), and starts a timer that runs nexus.SyncGui on the UI thread every 300 ms.
 * DotNetBarMan_ItemClick dispatches menu and toolbar clicks by item name to file handling, the
 * active work area's Commander or Structure, and mode switches. Each of the four work modes keeps
 * its own dock layout in the nested ModeKeeper, and SwitchMode swaps those layouts.
 */
#pragma warning disable 1591
using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using System.Xml;
using System.IO;
using System.Text;

using Jaltavan;
using Jaltavan.Util;
using Jaltavan.Core;
using Jaltavan.Extras;
using Jaltavan.Learning;  
using Jaltavan.Synapse;
using Jaltavan.Preprocess;
using Jaltavan.Training;
using Jaltavan.PostProcess;
using Jaltavan.Helpers;
using Jaltavan.Properties;
using Jaltavan.Maths;

using DevComponents.DotNetBar;

namespace Jaltavan.Synapse
{
	/// <summary>
	/// Core of the system.
	/// </summary>
#pragma warning disable 1591
	public partial  class Synapse : Form, ErrorShower
	{
		#region Private Variables.
		/// <summary>
		/// Passed to the AutoUpdate created in the constructor.
		/// </summary>
		public static Version SynapseVersion = new Version(1, 2);
		/// <summary>
		/// Stays null unless the update engine is created during startup; EndProgram checks for
		/// null before calling PreExit.
		/// </summary>
		public static UpdateEngine SynapseUpdateEngine=null;
		int WnNumber = 1;
		/// <summary>
		/// Interval in milliseconds for the guardian timer, which SystemInit creates.
		/// </summary>
		int updateStep = 300;
		/// <summary>
		/// Starts as Design, but firstSwitch makes the first SwitchMode call run even when it asks
		/// for the same mode.
		/// </summary>
		WorkModes workmode = WorkModes.Design;
		internal Nexus nexus;
		private ModeKeeper moody;
		/// <summary>
		/// Gates the update engine's PreExit call in EndProgram; true unless set elsewhere.
		/// </summary>
		internal bool updatesEnabled=true;
		/// <summary>
		/// Keeps the configured auto-update setting, while upd is overwritten with the update
		/// outcome, so the splash can tell "failed" apart from "disabled".
		/// </summary>
		bool ued2;
		/// <summary>
		/// Created but not started in SystemInit, started at the end of the constructor, and
		/// stopped and released in EndProgram and Dispose.
		/// </summary>
		System.Timers.Timer guardian;
		/// <summary>
		/// Busy flag for GuardianListener: a tick that arrives while a sync is still running is
		/// skipped, and EndProgram sets it to false so no further tick invokes.
		/// </summary>
		bool free = true;
		/// <summary>
		/// True until the first SwitchMode, which then skips storing a layout because none has been
		/// loaded yet.
		/// </summary>
		bool firstSwitch = true;
		AboutBox daBox;
		/// <summary>
		/// The "Tools" bar that RapeDNB picks; SetMouseMode checks its tbNormal, tbInternal, tbLink
		/// and tbZoom buttons.
		/// </summary>
		Bar mouseModeBar;
		public BalloonTip BaloonTipProvider;
		DeSyncedHandeler syncNexus;
		OptionsDialog optd;
		internal KeyBoard keyboard;
		/// <summary>
		/// Shared generator used only to thin out the plug-in progress messages on the splash box.
		/// </summary>
		static Random rrgen = new Random();
		private Recent recentFiles;
		internal AutoUpdate autoUpdate;
		/// <summary>
		/// Set when a file is passed on the command line, so Synapse_Shown does not open the start
		/// page over the loaded project.
		/// </summary>
		bool overrideStartpage;
		/// <summary>
		/// Set in Synapse_Shown; EndProgram saves layout and window placement only when this is
		/// true.
		/// </summary>
		bool wasShown;
		private AnyEventHandler mouseModechanged;
		#endregion

		#region Public Variables.
		internal Recent RecentFiles{get{return recentFiles;}}
		#endregion

		#region Public Constructors
		/// <summary>
		/// With null arguments the master constructor opens a blank work area and lets the start
		/// page show.
		/// </summary>
		public Synapse() : this(null) { }

		// Master Constructor
		public Synapse(string[] args)
		{
			// Start timer.
			DateTime s = DateTime.Now;
			// Registered before the config, splash and plug-ins are created, so any of them
			// reading SystemStatus.MainMDI during startup finds this form, which is not yet
			// initialised.
			SystemStatus.MainMDI = this;

			// Localisation.
			System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US", false);
			// Both UI and formatting culture are fixed to en-US with user overrides off, so
			// numbers and dates written to or read from config and project files do not depend on
			// the machine's regional settings.
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US", false);

			// Init Env Settings.
				Application.EnableVisualStyles();
				// Visual styles are enabled before InitializeComponent creates any control.
				Application.VisualStyleState = System.Windows.Forms.VisualStyles.VisualStyleState.ClientAndNonClientAreasEnabled;
			
			// Load XML Resources.
			new ConfigManager( Environment.GetFolderPath ( Environment.SpecialFolder.ApplicationData ) );
			// ConfigManager and SysConfig are built only for their side effects, both rooted at
			// the application data folder; the embedded system XML is then merged into SysConfig.
			new SysConfig( Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData) );
			XmlDocument SystemXmlDoc = new XmlDocument();
				// The embedded resource is a string, so it is parsed with LoadXml rather than
				// loaded from a file.
				SystemXmlDoc.LoadXml( Jaltavan.Properties.Resources.Synapse );
				SysConfig.Append( SystemXmlDoc );			
            
            

			// Some display stuff
				bool upd;

				// The separator line marks a new session in the update log, and sysStart records
				// when this start began.
				AutoUpdate.WriteLog("----------------------------------");
				AutoUpdate.sysStart = DateTime.Now;
				AutoUpdate.WriteLog("Synapse Start" );
				// The splash box appears before the slow startup steps and reports progress
				// through SetInfo until it is closed after SystemInit.
				daBox = new AboutBox();
				daBox.Show();
				daBox.Full = true;

				// Subscribed before InitializeComponent, so it also fires when InitializeComponent
				// sets the title.
				this.TextChanged += new EventHandler(Synapse_TextChanged);

				// A missing config entry counts as enabled; ued2 keeps this value while upd is
				// reused for the result.
				upd = ued2= ConfigManager.GetParam("Synapse_AutoUpdate",true);
				AutoUpdate.WriteLog("Auto-Updates Enabled:" + upd);

				if ( upd ) { daBox.SetInfo("Checking for updates..."); } else { daBox.SetInfo("Initializing..."); }

				AutoUpdate.WriteLog("AboutBox Visible");

                // Set app data location in config
				try
				{
					string fff;
					// The embedded system XML is written to the app data folder once, only when
					// the file is missing; any failure, such as a missing folder, is ignored.
					fff = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Jaltavan\Synapse\Synapse.system";
					if (File.Exists(fff) == false)
						File.WriteAllText(fff, Jaltavan.Properties.Resources.Synapse);
				}
				catch { }

				// Records where per-user data lives so other parts can read it from config.
				ConfigManager.SetParam("Synapse_AppDataPath", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Jaltavan\Synapse");

                // The timestamp is written in the en-US format fixed above.
                ConfigManager.SetParam("Synapse_LastStartUp", DateTime.Now.ToString());
                ConfigManager.WriteSynapseLocation(Application.StartupPath);

			// Do Auto Updates.
				autoUpdate = new AutoUpdate(SynapseVersion);
				// upd becomes false when updating the update engine fails, when no engine instance
				// is returned, or on any exception; it stays true only after CoreUpdate and
				// PreTypeLoad have both run.
				if (upd)
				{
					try
					{
						AutoUpdate.WriteLog("Begin Update of Update Engine");
						upd = autoUpdate.UpdateUpdateEngine();
						AutoUpdate.WriteLog("End Update of Update Engine");

						if (upd)
						{
							AutoUpdate.WriteLog("Create Instance of Update Engine");
							SynapseUpdateEngine = autoUpdate.GetUpdateEngine();
							if (SynapseUpdateEngine != null)
							{						
								AutoUpdate.WriteLog("Begin PreTypeLoad");
								SynapseUpdateEngine.CoreUpdate();
								SynapseUpdateEngine.PreTypeLoad();                            
								AutoUpdate.WriteLog("End PreTypeLoad");
							}
							else
								upd = false;
						}
					}
					catch { upd = false;}
				}


				// If the splash is no longer visible after the update step, a new one is shown,
				// briefly TopMost to bring it to the front, then left as a normal window.
				if ( daBox.Visible == false )
				{
					daBox = new AboutBox();
					daBox.TopMost = true;
					daBox.Show();
					daBox.Refresh();
					daBox.TopMost = false;
				}

				// The failure text appears only when updates were configured on and did not
				// succeed; with updates off the splash moves straight to "Loading GUI".
				if (ued2== true && upd != true )
					daBox.SetInfo("Checking for updates... [Failed]"); 
				else
					daBox.SetInfo("Loading GUI");
	
				AutoUpdate.WriteLog("Load All Components, Start System Begin");


				// Display
				InitializeComponent();
				// The temp folder is cleared on each start, before any plug-in or pane is loaded.
				CleanTempFiles();
				StartPosition = FormStartPosition.CenterScreen;
                
				// A component index hash is built only when config has none.
				if ( ConfigManager.GetParam("Synapse_CompIndexHash") == null )
				{
					SysHash hash = new SysHash();
					hash.MakeHash();
				}

				// Control Structure.
				recentFiles = new Recent();

				// The nexus must exist before SystemInit, which fills it with panes; HookEvents
				// runs only after those panes exist.
				nexus = new Nexus(this);

				SystemInit();
				nexus.HookEvents();
				// PostTypeLoad runs only when upd is still true, which also means
				// SynapseUpdateEngine was created; its failures are ignored.
				try  {
					if ( upd == true )
					{
						SynapseUpdateEngine.PostTypeLoad();
					}
				}
				catch {}

				// Closed only after SystemInit, which still writes progress to it.
				daBox.Close();
				
				// Keyboard.
				keyboard = new Jaltavan.Extras.KeyBoard();

				// Tab bar
				DotNetBarMan.MdiSystemItemVisible = false;
				// MDI children appear as tabs; the strip is bound to this form in IProtoGUI_Load.
				mdiStrip.MdiTabbedDocuments = true;

				// Handle Arguments
				if (args == null)
				{
					// Without arguments a single empty work area is opened.
					CreateNewDocument(null);
				}
				else
				{
					// A blank work area is opened first and then the project in the first argument
					// is loaded; any further arguments are ignored.
					CreateNewDocument(null);
					overrideStartpage = true;
					LoadProject( args[0] );
				}


				// Start Guardian
				guardian.Start();

				// Subscribed after InitializeComponent has added IProtoGUI_Load, so on Load the
				// tab strip is bound before Synapse_Load builds the layouts.
				this.Shown += new EventHandler(Synapse_Shown);
				this.Load += new EventHandler(Synapse_Load);
			

				DateTime e = DateTime.Now;
				TimeSpan eclipse = e - s;
				AutoUpdate.WriteLog("Load All Components, Start System End" );
		}

		void Synapse_TextChanged(object sender, EventArgs e)
		{
			Console.Write("Text Changed");
		}

		/// <summary>
		/// RapeDNB must run before the first SwitchMode, because that call loads the layouts it
		/// registers. A saved place is kept instead of the centred start position. If no maximized
		/// state was stored, the current state is kept.
		/// </summary>
		void Synapse_Load(object sender, EventArgs e)
		{
			// Load runs after the constructor, so nexus panes and moody exist when the bars are
			// built.
			RapeDNB();
			SwitchMode(WorkModes.Preprocess);

			string str;
			str = ConfigManager.GetParam("SynapseLayout_User_Location");
			if (str != null)
			{
				// Decodes the pair written by EndProgram with Integer.Encode(false, X, Y); pos[0]
				// is X and pos[1] is Y.
				int[] pos = Jaltavan.Maths.Integer.Decode(str);
				StartPosition = FormStartPosition.Manual;
				DesktopLocation = new Point(pos[0], pos[1]);
			}

			// When the key is missing, the current window state is used as the default, so nothing
			// changes.
			if (ConfigManager.GetParam("SynapseLayout_WindowMaximized", WindowState == FormWindowState.Maximized))
			{
				WindowState = FormWindowState.Maximized;
			}
		}

		void Synapse_Shown(object sender, EventArgs e)
		{
			// The start page opens only when config allows it (default true) and no project was
			// given on the command line.
			if (ConfigManager.GetParam("Synapse_ShowStartPane", true) == true && overrideStartpage==false )
				LaunchStartPage(false);

			// From here on, EndProgram will save layout and window placement.
			wasShown = true;
		}

		/// <summary>
		/// enableCreateNew is false at startup and true when opened from the Tools menu.
		/// </summary>
		internal void LaunchStartPage(bool enableCreateNew)
		{
			Jaltavan.StartPane.StartWindow sw = new Jaltavan.StartPane.StartWindow();
				sw.Synapse = this;
				sw.EnableCreateNew = enableCreateNew;
				// Modal, so the code below runs only after the start window closes.
				sw.ShowDialog();
 
			// A non-empty StartUrl chosen in the start window is passed to the shell; launch
			// errors are ignored.
			if (sw.StartUrl != "")
				try { Process.Start(sw.StartUrl); }
				catch { }
		}

		/// <summary>
		/// Deltes temporary extracted files from the temp directory in the user directory
		/// </summary>
		private void CleanTempFiles()
		{
			// The whole Temp folder under the app data path is deleted recursively; only
			// IOException is swallowed here.
			string temp=Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ) + @"\Jaltavan\Synapse\Temp";
			try
			{
				if (Directory.Exists(temp))
					Directory.Delete(temp, true);
			}
			catch (IOException) { }
        }

		/// <summary>
		/// Runs once, from the constructor, after nexus is created and before HookEvents. It loads
		/// plug-ins, runs the core system loader, creates user folders, snippets and library state,
		/// builds every pane on the nexus, creates ModeKeeper, sizes the window, and prepares the
		/// sync delegate and the guardian timer.
		/// </summary>
		public void SystemInit()
		{
			// Create Works
			daBox.SetInfo("Loading Plugins...");

			// Subscribed before the TypeLoader is created, so every type it reports shows on the
			// splash.
			TypeLoader.TypeLoaded += new SingleEventHandler<string>(TypeLoader_TypeLoaded);
			
			// The plugins folder is a sibling of the current directory: with a current directory
			// of C:\App\bin it is C:\App\plugins.
			new TypeLoader(Directory.GetParent ( Directory.GetCurrentDirectory()).FullName+@"\plugins", true);
			// The designer's own core loader is registered by hand, after the plug-ins, as SysLib and
			// GSysLib register their own types.
			TypeHolder.LoadedTypes.Add(typeof(SynapseCoreLoader));
			
			

			Type[] csl;
			CoreSysLoader sysll;
			LoadInfo condition;
			try
			{
				// The first CoreSysLoader type found is used. If there is none, csl[0] throws, and
				// the catch reports Miss, as it does for any exception from LoadSystem.
				csl = TypeHolder.GetTypes(typeof(CoreSysLoader));
				sysll = (CoreSysLoader)TypeHolder.GetInstance(csl[0]);
		
				condition = sysll.LoadSystem();	
				daBox.ManageLoadInfo(condition);
			} catch {
				daBox.ManageLoadInfo( Jaltavan.Core.LoadInfo.Miss);
			}

			// The user folder defaults to "Jaltavan Synapse" under the personal documents folder
			// unless Synapse_UserDir overrides it; creation errors are only written to stderr.
			string UserDir = Environment.GetFolderPath( Environment.SpecialFolder.Personal );
			UserDir = ConfigManager.GetParam("Synapse_UserDir", UserDir + @"\Jaltavan Synapse");

			if ( Directory.Exists ( UserDir) == false)
			{
				try
				{
					Directory.CreateDirectory(UserDir);
				} catch ( Exception x )
				{
					Console.Error.WriteLine(x.Message );
				}
			}
			// UserDir is reassigned inside the condition, so the check and the creation below both
			// use the Snippets subfolder.
			if ( Directory.Exists ( UserDir=UserDir+@"\Snippets") == false)
			{
				try
				{
					Directory.CreateDirectory(UserDir);
				} catch ( Exception x)
				{
					Console.Error.WriteLine(x.Message );
				}
			}

			daBox.SetInfo("Loading NetSnippets...");
			new SnippetContaier();
			daBox.SetInfo("Creating panes...");

			XSysLib.InitLib();
			TypeHolder.GetTypeIntersection(typeof(UpdateEngine));
			
			// These are the controls that RapeDNB places in the mode layouts and
			// DotNetBarMan_ContainerLoad places in named dock containers.
			nexus.Solution = new Solution(nexus);
			nexus.SolutionIntruder = new SolutionIntruder(nexus);
			nexus.PropertyViewer = new PropertyBrowser(nexus);
			nexus.SettingBrowser = new SettingsViewer();
			nexus.ComponentSidebar = new ComponentSidebar(nexus);
			nexus.ProgressViewer = new ProgressViewer();
			nexus.OptExplorer = new BatchPane(nexus);
			nexus.InputManager = new InputManager(nexus);
			nexus.ValidationList = new ValidationList(nexus);
			nexus.FilterBank = new FilterBonk(nexus);
			nexus.FilterStack = new FilterStackManager();
			nexus.StatPane = new StatisticsPane();
			nexus.PostProcessBank = new PostProcessBank();

			// Side panels are created only after all panes exist.
			nexus.FilterBank.CreateSidePanel();
			nexus.ComponentSidebar.CreateSidePanel();
			nexus.PostProcessBank.CreateSidePanel();

			// ModeKeeper wraps the bar manager; RapeDNB fills it in Synapse_Load.
			moody = new ModeKeeper(DotNetBarMan);
			
			
			
			int[] size;
			// The user size from the last exit wins; otherwise SynapseLayout_Size is used,
			// defaulting to an encoded 1024 by 768.
			if (ConfigManager.Contains("SynapseLayout_User_Size"))
				size = Integer.Decode(ConfigManager.GetParam("SynapseLayout_User_Size"));
			else
				size = Integer.Decode(ConfigManager.GetParam("SynapseLayout_Size",Integer.Encode(false,1024,768)));
			
			// Each dimension above 50 is kept and any other value falls back: a decoded pair
			// 30,600 gives 1024 by 600. A null result or a length other than 2 gives a fixed 1024
			// by 786.
			if ( size != null && size.Length == 2)
				this.Size = new Size (size[0] >50 ? size[0] : 1024, size[1] > 50 ? size[1] : 768 );
			else
				this.Size = new Size(1024,786);

			// Created once and reused by every timer tick.
			syncNexus = new DeSyncedHandeler(nexus.SyncGui);

			// The timer is only created here; it starts at the end of the constructor, after the
			// first document exists.
			guardian = new System.Timers.Timer ( this.updateStep );
			guardian.AutoReset = true;
			guardian.Elapsed += new ElapsedEventHandler(GuardianListener);
		}

		void TypeLoader_TypeLoaded(string p)
		{
			// NextDouble is above 0.6 in about 40% of calls, so only some plug-in loads update the
			// splash text.
			if ( rrgen.NextDouble() > 0.6)
			{
				daBox.Full = false;
				daBox.SetInfo("Loading Plugins... (" + p + ")");
				daBox.Full = true;
			}
		}
		#endregion

		#region Public methodes.
		/// <summary>
		/// guardian is not in the designer's components container, so it is released here on its
		/// own.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (guardian != null)
				{
					guardian.Close();
					guardian.Dispose();
				}

				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		/// <summary>
		/// Any reported change marks the nexus dirty.
		/// </summary>
		internal void HandleChangesMade(object sender, BinaryEventArg args)
		{
			nexus.Dirty=true;
		}
		/// <summary>
		/// The bar manager raises this when a dock container needs its control. The six item names
		/// below map to nexus panes; items with other names are left untouched.
		/// </summary>
		private void DotNetBarMan_ContainerLoad(object sender, EventArgs e)
		{
			BaseItem temp = sender as BaseItem;
			if (temp == null) return;
			if (temp.Name == "PropDoc")
			{
				DockContainerItem i = temp as DockContainerItem;
				i.Control = this.nexus.SettingBrowser;
				i.Width = 200;
				i.Displayed = true;
			}
			if (temp.Name == "SolutionDock")
			{
				DockContainerItem i = temp as DockContainerItem;
				i =	temp as DockContainerItem;
				i.Control = nexus.SolutionIntruder;
				temp.Displayed = true;
			}
			if (temp.Name == "SideBarDock")
			{
				DockContainerItem i = temp as DockContainerItem;
				i.Control = nexus.ComponentSidebar;
				i.Displayed = true;
			}
			if (temp.Name == "ValidationDock")
			{
				DockContainerItem i = temp as DockContainerItem;
				i.Control = nexus.ValidationList;
				i.Displayed = true;
			}
			if (temp.Name == "DUnitDock")
			{
				DockContainerItem i = temp as DockContainerItem;
				i.Control = nexus.InputManager;
				i.Displayed = true;
			}
			if (temp.Name == "FStackDock")
			{
				DockContainerItem i = temp as DockContainerItem;
				i.Control = nexus.FilterStack;
				i.Displayed = true;
			}
		}
		/// <summary>
		/// Double-clicking the MDI background opens the project file dialog.
		/// </summary>
		private void BgDoubleClicked(object sender, EventArgs e)
		{
			LoadProject();
		}
		/// <summary>
		/// Progress from a structure's control system is forwarded to the progress pane.
		/// </summary>
		internal void Protein_ControlSystemEvent(Structure sender, ProgressUpdateArgument a)
		{
			nexus.ProgressViewer.ControlSystemListener(sender, a);
		}
		internal void WorkAreaClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The closing work area is removed from nexus.Sync so timer ticks no longer reach it,
			// and is then hidden.
			nexus.Sync -= ((WorkArea)sender).SyncGui;
			
			((Form)sender).Hide();
		}
		private void IProtoGUI_Load(object sender, EventArgs e)
		{
			// Binds the tab strip to this MDI parent.
			mdiStrip.MdiForm = this;
		}
		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread, so SyncGui is marshalled
		/// with Invoke, which blocks until the UI thread has run it. InvalidOperationException,
		/// thrown while the handle is not yet created or already gone, and every other exception
		/// are swallowed, and free is always reset.
		/// </summary>
		public void GuardianListener (object sender, ElapsedEventArgs e)
		{
			if (free ==true )
			{
				try
				{
					free = false;
					this.Invoke(syncNexus);
					Application.DoEvents();
				}
				catch (InvalidOperationException){}
				catch (Exception){}
				finally { free = true; }
			}
		}
		
		#endregion

		#region Overrided Methodes
		/// <summary>
		/// EndProgram returns false when the user cancels or a requested save left the project
		/// changed; closing is then cancelled and the active work area's close flag cleared. On
		/// success EndProgram has already called Application.Exit.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			if (EndProgram() == false)
			{
				e.Cancel = true;
				if (ActiveWorkArea != null)
					ActiveWorkArea.close = false;
				return;
			}
			if (ActiveWorkArea != null)
				ActiveWorkArea.close = true;
			base.OnClosing(e);
		}
		#endregion

		#region Gui Eventers Handelds
		/// <summary>
		/// Items are dispatched by name. active is the Commander of the active work area or null,
		/// so edit commands do nothing without one. Mouse-mode items, which have both a toolbar and
		/// a menu name, and recent-file items, matched by prefix, are handled after the switch.
		/// </summary>
		private void DotNetBarMan_ItemClick(object sender, EventArgs e)
		{
			BaseItem temp = sender as BaseItem;
			Commander active = null;
			if (ActiveWorkArea != null)
				active = ActiveWorkArea.Commander;
			switch (temp.Name)
			{
				// Preprocess 
				case "mNewP":
					NewProject();
					break;
				case "mOpen":
					LoadProject();
					break;
				case "mSave":
					SaveProject(false);
					break;
				case "mSaveAs":
					SaveProject(true);
					break;
				case "mExit":
					EndProgram();
					break;

				//Edit Menu
				case "mNew":
					CreateNewDocument(null);
					break;
				case "mSelectAll" :
					if (active != null) active.SelectAll();
					break;
				case "mDelete" :
					if (active != null) active.RemoveSelected(); 
					break;
				case "mCopy" :
					if (active != null) active.CopySelected();
					break;
				case "mPaste" :
					if (active != null) active.Paste(PasteStyle.Relative);
					break;
				case "mCut" :
					if (active != null) active.CutSelected();
					break;
				case "mUnSelectAll" :
					if (active != null) active.UnselectAll();
					break;
				case "mUndo" :
					if (active != null) active.Undo();
					break;
				case "mRedo" :
					if (active != null) active.Redo();
					break;
				case "mGroup":
					if (active != null) active.GroupSelected();
					break;
				case "mUngroup":
					if (active != null) active.UnGroupSelected();
					break;
				// A new options dialog is created when none exists or the previous one is no
				// longer visible; a visible one is left as it is, so only one is shown at a time.
				case "mOptions":
					if (optd == null)
				    {
						optd = new OptionsDialog(nexus);
						optd.Visible = true;
						break;
					}
				    if (optd.Visible == false)
				    {
						optd = new OptionsDialog(nexus);
						optd.Visible = true;
				    }
					break;

				case "mStartPage":
					this.LaunchStartPage(true);
					break;

				case "resurrect":
					// Makes every bar visible again, including ones the user closed.
					foreach (Bar b in DotNetBarMan.Bars)
					{
						b.Visible = true;
					}
					break;
				// Rebuilds the current mode's layout from the per-bar config keys and loads it;
				// layout is suspended so the bar manager lays out once.
				case "restoreGui":
					DotNetBarMan.SuspendLayout = true;
					moody.Restore(workmode);
					moody.Load(workmode);
					DotNetBarMan.SuspendLayout = false;
					break;
				case "mAboutBox":
					AboutForm ab = new AboutForm();
					ab.ShowDialog();
					break;
				case "mHelp":
					System.Diagnostics.Process.Start("http://www.vendor.example/WebDoc");
					break;
				case "mUsersGuide":
					System.Diagnostics.Process.Start("http://www.vendor.example/WebDoc/UsrGuide");
					break;
				case "mTutorials":
					System.Diagnostics.Process.Start("http://www.vendor.example/WebDoc/Tutorials");
					break;
				case "mComponents":
					System.Diagnostics.Process.Start("http://www.vendor.example/WebDoc/Components");
					break;
				case "mWebsite":
					System.Diagnostics.Process.Start("http://www.vendor.example");
					break;
				case "mWebshop":
					System.Diagnostics.Process.Start("http://shop.vendor.example");
					break;
				case "mBlog":
					System.Diagnostics.Process.Start("http://blog.vendor.example");
					break;

				// Toolbar
				case "tbNewP":
					NewProject();
					break;
				case "tbNew":
					CreateNewDocument(null);
					break;
				case "tbOpen":
					LoadProject();
					break;
				case "tbSave":
					SaveProject(false);
					break;
				case "tbCopy" :
					if (active != null) active.CopySelected();
					break;
				case "tbPaste" :
					if (active != null) active.Paste(PasteStyle.Relative);
					break;
				case "tbCut" :
					if (active != null) active.CutSelected();
					break;
				case "tbUndo" :
					if (active != null) active.Undo();
					break;
				case "tbRedo" :
					if (active != null) active.Redo();
					break;
				case "tbTest" :
					ActiveWorkArea.Commander.Anything( );
					break;
				// The solution is marked changed only when the control system allows updates and
				// the structure has groups, since only then can a run alter it.
				case "tbPlay":
					if (ActiveWorkArea == null) break;
					ActiveWorkArea.Structure.Run();
					if (((ControlSystem)ActiveWorkArea.Structure.ControlSystem).NoUpdate == false && ActiveWorkArea.Structure.Groups.Length > 0)
						nexus.Solution.Filthy=true;
					break;
				case "tbPause":
					if (ActiveWorkArea == null) break;
					ActiveWorkArea.Structure.Pause();
					break;
				// Halts and then resets; unlike Play and the steps, any stop with groups marks the
				// solution changed, whatever NoUpdate says.
				case "tbStop":
					if (ActiveWorkArea == null) break;
					ActiveWorkArea.Structure.Halt();
					ActiveWorkArea.Structure.Reset();
					if (ActiveWorkArea.Structure.Groups.Length > 0)
						nexus.Solution.Filthy=true;
					break;
				case "tbStepIter":
					if (ActiveWorkArea == null) break;
					ActiveWorkArea.Structure.StepEpoch();
					if (((ControlSystem)ActiveWorkArea.Structure.ControlSystem).NoUpdate == false && ActiveWorkArea.Structure.Groups.Length > 0)
						nexus.Solution.Filthy=true;
                    break;
				case "tbStepSample":
					if (ActiveWorkArea == null) break;
					ActiveWorkArea.Structure.StepSample();
					if (((ControlSystem)ActiveWorkArea.Structure.ControlSystem).NoUpdate == false && ActiveWorkArea.Structure.Groups.Length > 0)
						nexus.Solution.Filthy=true;
					break;
				case "tbReset":
					if (ActiveWorkArea == null) break;
					ActiveWorkArea.Structure.Reset();
                   
					if (ActiveWorkArea.Structure.Groups.Length > 0)
						nexus.Solution.Filthy=true;
					break;

				// Pane
				case "bBenchmark":
					
					break;

				// DotNetBar
				case "modePreprocess":
					SwitchMode(WorkModes.Preprocess);
					break;
				case "modeTrain":
					SwitchMode(WorkModes.Train);					
					break;
				case "modeDesign":
					SwitchMode(WorkModes.Design);
					break;
				case "modeDeployment":
					SwitchMode(WorkModes.Deploy);
					break;
			}

            // Mouse modes handled centrally
			if (temp.Name == "tbNormal" || temp.Name == "mSelMode")
			{
				SetMouseMode(MouseModes.MoveSelect);
			}
			if (temp.Name == "tbInternal" || temp.Name == "mComMode")
			{
				SetMouseMode(MouseModes.Edit);
			}
			if (temp.Name == "tbLink" || temp.Name == "mLinkMode")
			{
				SetMouseMode(MouseModes.Link);
			}
            if (temp.Name == "tbZoom" || temp.Name == "mZoomMode")
			{
				SetMouseMode(MouseModes.Zoom);
			}

			// Recent-file items are named mRFile1 to mRFile4 and carry the Recent.ProjInfo placed
			// in Tag by DotNetBarMan_PopupOpen.
			if (temp.Name.StartsWith("mRFile"))
			{
				Recent.ProjInfo ri = (Recent.ProjInfo)temp.Tag;
				LoadProject(ri.Path);
			}
        }
		#endregion
	
		#region Pubilc Graphic Handeling.
		/// <summary>
		/// Sets caption, text and image and then shows the balloon at the given control;
		/// CaptionImage is shared, so the last call's image is used.
		/// </summary>
		public void DisplayError(Control control, string caption, string text, Image img)
		{
			BaloonTipProvider.SetBalloonCaption(control, caption);
			BaloonTipProvider.SetBalloonText(control, text);
			BaloonTipProvider.CaptionImage = img;
			BaloonTipProvider.ShowBalloon(control);
		}
		public void DrawAlertBalloon(ReportErrorEventArgs args, Image img)
		{
			// Only errors whose reference is a GPlugBox get a balloon; all others are ignored
			// here.
			if (args.Reference is GPlugBox)
			{
				GPlugBox gb = (GPlugBox)args.Reference;
				BaloonTipProvider.SetBalloonCaption(gb.Control, args.ErrorType);
				BaloonTipProvider.SetBalloonText(gb.Control, args.Description);
				BaloonTipProvider.CaptionImage = img;
				BaloonTipProvider.ShowBalloon(gb.Control);
			}
		}
		#endregion
		
		#region DotNetBar-forsooking-wrappers
		public void SetBar(string bar, int dockline, int dockoffset, eDockSide dockside, bool visible, int width, int height)
		{
			// A null name keeps the bar's current title.
			SetBar(bar, null, dockline, dockoffset, dockside, visible, width, height);
		}
		/// <summary>
		/// Dock line, offset, side, size and title are applied only when the bar is to be visible.
		/// A width or height of -1 leaves that dimension as it is, while 0 is applied.
		/// </summary>
		public void SetBar(string bar, string name, 
								int dockline, int dockoffset,
								eDockSide dockside, bool visible, int width, int height)
		{
			// The visibility step runs when visibility will change or the bar is auto-hidden;
			// AutoHide is cleared before Visible is set.
			bool needVisibilityHack = false;
			if ((DotNetBarMan.Bars[bar].Visible == true && visible == false) ||
				(visible == true && DotNetBarMan.Bars[bar].Visible == false))
			{
				needVisibilityHack = true;
			}
			if (DotNetBarMan.Bars[bar].AutoHide == true)
			{
				needVisibilityHack = true;
			}

			if (visible)
			{
				DotNetBarMan.Bars[bar].DockLine = dockline;
				DotNetBarMan.Bars[bar].DockOffset = dockoffset;
				DotNetBarMan.Bars[bar].DockSide = dockside;

				if (width > -1) DotNetBarMan.Bars[bar].Width = width;
				if (height > -1) DotNetBarMan.Bars[bar].Height = height;

				if (name != null) DotNetBarMan.Bars[bar].Text = name;
				
			}
			if (needVisibilityHack)
			{
				DotNetBarMan.Bars[bar].AutoHide = false;
				DotNetBarMan.Bars[bar].Visible = visible;
			}
		}
		#endregion

		#region Non-Public Gui Modes and Controks
		/// <summary>
		/// Fills ModeKeeper once. The main menu, toolbar, mode bar and status bar become common to
		/// all modes. Each mode then loads its saved whole-mode layout
		/// "SynapseLayout_User_&lt;mode&gt;", or gets default docked panes. The
		/// SynapseLayout_Corrupt key, written by EndProgram when ModeKeeper reported a bad layout,
		/// forces the defaults and overwrites the stored per-bar layouts.
		/// </summary>
		private void RapeDNB()
		{
			DotNetBarMan.SuspendLayout = true;
			Bar main = DotNetBarMan.Bars["mmainmenu"];
			Bar tools = DotNetBarMan.Bars["mtoolBar"];
			Bar pane = DotNetBarMan.Bars["Tools"];
			Bar modes = DotNetBarMan.Bars["Modes"];
			Bar status = DotNetBarMan.Bars["theStatusBar"];
			Bar train = DotNetBarMan.Bars["trainBar"];
			// The mouse-mode buttons live on the "Tools" bar.
			mouseModeBar = pane;
			bool reset = ConfigManager.Contains("SynapseLayout_Corrupt");
			moody.AddCommonToolBarOrMenue(main, reset);
			moody.AddCommonToolBarOrMenue(tools, reset);
			moody.AddCommonToolBarOrMenue(modes, reset);
			moody.AddCommonToolBarOrMenue(status, reset);

			// Maps the item names stored in a user layout to pane controls; the keys must match
			// the names given to AddDockedContainer, because GetUserLayout writes those names.
			Dictionary<string, Control> ctrl = new Dictionary<string, Control>();
			string xml;
			xml = ConfigManager.GetParam("SynapseLayout_User_" + WorkModes.Preprocess);
			if (xml != null && reset == false)
			{
				ctrl.Clear();
				ctrl["InputManager"] = nexus.InputManager;
				ctrl["Statistics"] = nexus.StatPane;
				ctrl["FilterStack"] = nexus.FilterStack;
				ctrl["FilterBar"] = nexus.FilterBank;
				moody.Clear(WorkModes.Preprocess);
				moody.AddUserLayout(xml, WorkModes.Preprocess, ctrl, main, tools, modes, status);
			}
			else
			{
				int width = 204;
				moody.AddDockedContainer(nexus.InputManager, WorkModes.Preprocess, eDockSide.Left, 0, 0, width, "InputManager", "Data Unit Manager", reset);
				moody.AddDockedContainer(nexus.StatPane, WorkModes.Preprocess, eDockSide.Left, 0, 1, width, "Statistics", "Statistics", reset);

				moody.AddDockedContainer(nexus.FilterStack, WorkModes.Preprocess, eDockSide.Right, 0, 0, 183, "FilterStack", "Filter Stack", reset);
				moody.AddDockedContainer(nexus.FilterBank, WorkModes.Preprocess, eDockSide.Right, 2, 0, 127, "FilterBar", "Filter Bar", reset);
			}

			xml = ConfigManager.GetParam("SynapseLayout_User_" + WorkModes.Design);
			if (xml != null && reset == false)
			{
				ctrl.Clear();
				ctrl["ComponentBar"] = nexus.ComponentSidebar;
				ctrl["SolutionExplorer"] = nexus.SolutionIntruder;
				ctrl["Properties"] = nexus.SettingBrowser;
				ctrl["InfoBar"] = nexus.ValidationList;
				moody.Clear(WorkModes.Design);
				// Design also passes the Tools bar, so its saved Bar entry is matched to the
				// existing bar instead of building a new dock container.
				moody.AddUserLayout(xml, WorkModes.Design, ctrl, main, tools, pane, modes, status);
			}
			else
			{
				moody.AddToolBarOrMenue(pane, WorkModes.Design, reset);
				moody.AddDockedContainer(nexus.ComponentSidebar, WorkModes.Design, eDockSide.Left, 0, 0, 167, "ComponentBar", "Component Bar", reset);
				moody.AddDockedContainer(nexus.SolutionIntruder, WorkModes.Design, eDockSide.Right, 0, -1, 200, "SolutionExplorer", "Solution Explorer", reset);
				moody.AddDockedContainer(nexus.SettingBrowser, WorkModes.Design, eDockSide.Right, 0, 198, 200, "Properties", "Properties", reset);
				moody.AddDockedContainer(nexus.ValidationList, WorkModes.Design, eDockSide.Bottom, 0, 0, 116, "InfoBar", "Status Bar", reset);
			}

			xml = ConfigManager.GetParam("SynapseLayout_User_" + WorkModes.Train);
			if (xml != null && reset == false)
			{
				ctrl.Clear();
				ctrl["ControlSystem"] = nexus.ProgressViewer;
				ctrl["BatchProcessors"] = nexus.OptExplorer;
				ctrl["Properties"] = nexus.SettingBrowser;
				ctrl["InfoBar"] = nexus.ValidationList;
				moody.Clear(WorkModes.Train);
				moody.AddUserLayout(xml, WorkModes.Train, ctrl, main, tools, pane, modes, status, train );
			}
			else
			{
				// The train bar is made visible before its layout is read, so the Train default
				// records it as shown.
				train.Visible = true;
				moody.AddToolBarOrMenue(train, WorkModes.Train, reset);
				moody.AddToolBarOrMenue(pane, WorkModes.Train, reset);
				moody.AddDockedContainer(nexus.ProgressViewer, WorkModes.Train, eDockSide.Left, 0, 0, 167, "ControlSystem", "Control System", reset);
				moody.AddDockedContainer(nexus.OptExplorer, WorkModes.Train, eDockSide.Right, 0, -1, 200, "BatchProcessors", "Batch Processors", reset);
				moody.AddDockedContainer(nexus.SettingBrowser, WorkModes.Train, eDockSide.Right, 0, 198, 200, "Properties", "Properties", reset);
				moody.AddDockedContainer(nexus.ValidationList, WorkModes.Train, eDockSide.Bottom, 0, 0, 116, "InfoBar", "Status Bar", reset);
			}

			xml = ConfigManager.GetParam("SynapseLayout_User_" + WorkModes.Deploy);
			if (xml != null && reset == false)
			{
				ctrl.Clear();
				ctrl["Postprocessors"] = nexus.PostProcessBank;
				ctrl["InfoBar"] = nexus.ValidationList;
				moody.Clear(WorkModes.Deploy);
				moody.AddUserLayout(xml, WorkModes.Deploy, ctrl, main, tools, modes, status);
			}
			else
			{
				moody.AddDockedContainer(nexus.PostProcessBank, WorkModes.Deploy, eDockSide.Left, 0, 0, 200, "Postprocessors", "Postprocessors", reset);
				moody.AddDockedContainer(nexus.ValidationList, WorkModes.Deploy, eDockSide.Bottom, 0, 0, 116, "InfoBar", "Status Bar", reset);
			}
			// After defaults were forced once, the flag is removed so the next start uses the
			// saved layouts again.
			if (reset)
				ConfigManager.Remove("SynapseLayout_Corrupt");
		}
		private string VisualBar(Bar b)
		{
			// The layout definition is read while the bar is hidden, and visibility is then
			// restored.
			bool visible = b.Visible;
			b.Visible = false;
			string def = b.LayoutDefinition;
			b.Visible = visible;
			return def;
		}
		private void PlaceBar(string bar, eDockSide side, int line, int off)
		{
			// Sets only the dock position; visibility and size are left unchanged.
			DotNetBarMan.Bars[bar].DockLine = line;
			DotNetBarMan.Bars[bar].DockOffset = off;
			DotNetBarMan.Bars[bar].DockSide = side;
		}

		/// <summary>
		/// SwitchMode does nothing when the mode is unchanged, except on the first call. It stores
		/// the outgoing layout in ModeKeeper and config, removes the mode-specific bars, and loads
		/// the incoming mode's bars. It then passes the mode to every work area, enables the
		/// matching menu and toolbar items, and checks the mode button. Going from Design to Train
		/// stores "SynapseLayout_User_Design" and leaves only Select All and Unselect All enabled
		/// under Edit.
		/// </summary>
		public void SwitchMode(WorkModes workmode)
		{
			if (this.workmode == workmode && firstSwitch == false)
				return;

			DotNetBarMan.SuspendLayout = true;
			
			// Save current
			if (firstSwitch)
				firstSwitch = false;
			else
			{
				// Store must run before Clean, which removes the bars whose layouts Store reads.
				moody.Store(this.workmode);
				ConfigManager.SetParam("SynapseLayout_User_" + this.workmode, moody.GetUserLayout(this.workmode));
			}
			// Wipe current dock
			moody.Clean();
			this.workmode = workmode;
			// Load new
			moody.Load(this.workmode);
			// Every work area, not only the active one, follows the new mode.
			foreach (WorkArea wkspc in nexus.Solution.GetWorkAreas())
				wkspc.WorkMode = workmode;

			if (workmode == WorkModes.Preprocess)
			{
				SetMenu(DotNetBarMan.Bars["mmainmenu"].Items["mTools"], new string[] { "resurrect", "restoreGui", "mOptions", "mStartPage" }, false);
				SetMenu(DotNetBarMan.Bars["mmainmenu"].Items["mEdit"], new string[] { }, false);
				// With hide false, items not listed stay visible but disabled; in Preprocess only
				// new project, open and save stay enabled on the toolbar.
				SetBar(DotNetBarMan.Bars["mtoolBar"], new string[] { "tbNewP", "tbOpen", "tbSave" }, false);
			}
			if (workmode == WorkModes.Design)
			{
				SetMenu(DotNetBarMan.Bars["mmainmenu"].Items["mTools"], null, false);
				SetMenu(DotNetBarMan.Bars["mmainmenu"].Items["mEdit"], null, false);
				SetBar(DotNetBarMan.Bars["mtoolBar"], null, false);
			}
			if (workmode == WorkModes.Train)
			{
				SetMenu(DotNetBarMan.Bars["mmainmenu"].Items["mTools"], null, false);
				SetMenu(DotNetBarMan.Bars["mmainmenu"].Items["mEdit"], new string[] { "mSelectAll", "mUnSelectAll" }, false);
				SetBar(DotNetBarMan.Bars["mtoolBar"], new string[] { "tbNewP", "tbOpen", "tbSave" }, false);
			}
			if (workmode == WorkModes.Deploy)
			{
				SetMenu(DotNetBarMan.Bars["mmainmenu"].Items["mTools"], new string[] { "resurrect", "restoreGui", "mOptions", "mStartPage" }, false);
				SetMenu(DotNetBarMan.Bars["mmainmenu"].Items["mEdit"], new string[] { }, false);
				SetBar(DotNetBarMan.Bars["mtoolBar"], new string[] { "tbNewP", "tbOpen", "tbSave" }, false);
			}

			CheckModeButton(workmode);
			DotNetBarMan.SuspendLayout = false;

			// The active structure is told about the change only after layout and menus are in
			// place.
			if (ActiveWorkArea != null)
				ActiveWorkArea.Structure.OnModeChanged();
		}

		/// <summary>
		/// A null list shows the bar and makes every item visible and enabled. An empty list hides
		/// the whole bar. Otherwise listed items are shown and enabled, and the others are hidden
		/// when hide is true or only disabled when it is false.
		/// </summary>
		private void SetBar(Bar bar, string[] items, bool hide)
		{
			List<string> show = new List<string>();
			
			bar.Visible = true;
			if (items != null)
				show.AddRange(items);
			if (show.Count == 0)
			{
				bar.Visible = items != null ? false : true;
			}

			foreach (BaseItem i in bar.Items)
			{
				if (items == null)
				{
					i.Visible = true;
					i.Enabled = true;
					continue;
				}
				if (show.Contains(i.Name) == false)
				{
					if (hide)
						i.Visible = false;
					else
						i.Enabled = false;
				}
				else
				{
					i.Visible = i.Enabled = true;
				}
			}
		}

		/// <summary>
		/// Same rules as SetBar, applied to the menu's sub-items; the empty list used for Edit in
		/// Preprocess and Deploy hides that whole menu.
		/// </summary>
		private void SetMenu(BaseItem baseItem, string[] items, bool hide)
		{
			List<string> show = new List<string>();

			baseItem.Visible = true;
			if (items != null)
				show.AddRange(items);
			if (show.Count == 0)
			{
				baseItem.Visible = items != null ? false : true;
			}

			foreach (BaseItem i in baseItem.SubItems)
			{
				if (items == null)
				{
					i.Visible = true;
					i.Enabled = true;
					continue;
				}
				if (show.Contains(i.Name) == false)
				{
					if (hide)
						i.Visible = false;
					else
						i.Enabled = false;
				}
				else
				{
					i.Visible = i.Enabled = true;
				}
			}
		}

		/// <summary>
		/// Only the button named for the mode is checked on the Modes bar; items that are not
		/// ButtonItem are skipped.
		/// </summary>
		private void CheckModeButton(WorkModes m)
		{
			string s="";
			switch (m)
			{
				case WorkModes.Preprocess:
					s = "modePreprocess";
					break;
				case WorkModes.Design:
					s = "modeDesign";
					break;
				case WorkModes.Train:
					s="modeTrain";
					break;
				case WorkModes.Deploy:
					s = "modeDeployment";
					break;
			}
			foreach (object item in DotNetBarMan.Bars["Modes"].Items)
			{
				if (item is ButtonItem)
				{
					if ((item as ButtonItem).Name != s)
						((ButtonItem)item).Checked = false;
					else
						((ButtonItem)item).Checked = true;
				}
			}
		}
		#endregion

		#region Gui and file handling
		/// <summary>
		/// The setter writes the field without going through SwitchMode, so layout and menus do not
		/// follow it.
		/// </summary>
		public WorkModes WorkMode { get { return this.workmode; } set { this.workmode = value; } }
		
		public void ShowAboutBox()
		{
			daBox.CreateControl();
			daBox.Show();
		}

		internal void CreateNewDocument(XmlDocument xml)
		{
			// A null document gives an empty work area.
			nexus.Solution.CreateWorkArea(xml);

			// Puts every work area back to move-select mode, then marks the solution unchanged and
			// resets the title.
			SetMouseMode(MouseModes.MoveSelect);
			nexus.Solution.Filthy = false;
			Text = "Jaltavan Synapse";
		}
		/// <summary>
		/// A user key is asked for through EncBox, and cancelling it saves this time without
		/// encryption. The integrated mode uses the fixed key string also used by LoadProject. The
		/// existing file name is reused unless Save As was chosen or the name is empty. Any
		/// exception is logged through nexus.ErrorHandler and the solution stays marked changed,
		/// which EndProgram checks.
		/// </summary>
		private void SaveProject(bool saveas)
		{
			try
			{
				string encKey="";
				if (nexus.Solution.EncryptionKeyMode == EncryptionMode.UserKey)
				{
					EncBox e = new EncBox();
					e.ShowDialog(this);
					encKey = e.Key;

					if (e.Cancel == true)
					{
						// Cancelling the key switches the solution to no encryption, so the save
						// below writes plain content.
						nexus.Solution.EncryptionKeyMode = EncryptionMode.NoEncryption;
					}
				}
				if (nexus.Solution.EncryptionKeyMode == EncryptionMode.IntegratedKey)
					encKey = "INTEGRATED_KEY_PLACEHOLDER";

				XmlDocument xml = GetXML(encKey);

				if (nexus.Solution.FileName != null && nexus.Solution.FileName != "" && saveas == false)
				{
                    // $SOLUTIONDIR$ is pointed at the target folder before the document is
                    // written.
                    PathConverter.SetPath("$SOLUTIONDIR$", System.IO.Path.GetDirectoryName(nexus.Solution.FileName));
					FileInfo fi = new FileInfo(nexus.Solution.FileName);
					// An extension containing "xml" is saved as plain XML; others, such as
					// ".synx", go through SaveBinary as compressed bytes.
					if (fi.Extension.Contains("xml"))
						xml.Save(nexus.Solution.FileName);
					else
						SaveBinary(nexus.Solution.FileName, xml);
					
					recentFiles.Add(nexus.Solution.FileName,true);
					nexus.Solution.Filthy = false;
					Text = "Jaltavan Synapse [" + new FileInfo(nexus.Solution.FileName).Name + "]";
				}
				else
				{
					SaveFileDialog dialog = new SaveFileDialog();
					dialog.FileName = nexus.Solution.Name;
					dialog.AddExtension = true;
					dialog.DefaultExt = "synx";
					dialog.Title = "Synapse - Save Project";
					dialog.ValidateNames = true;
					// The compressed format comes first in the filter and matches DefaultExt
					// "synx".
					dialog.Filter = "Synpse Compressed Xml (*.synx)|*.synx|Synapse Project Xml (*.xml)|*.xml|All files (*.*)|*.*";

					if (dialog.ShowDialog() == DialogResult.OK)
					{
                        PathConverter.SetPath("$SOLUTIONDIR$", System.IO.Path.GetDirectoryName(dialog.FileName));
						FileInfo fi = new FileInfo(dialog.FileName);
						if (fi.Extension.Contains("xml"))
							xml.Save(dialog.FileName);
						else
							SaveBinary(dialog.FileName, xml);
						
						// The file name, recent list, changed flag and title are updated only
						// after the write has succeeded.
						nexus.Solution.FileName = dialog.FileName;
						recentFiles.Add(dialog.FileName, true);
						nexus.Solution.Filthy = false;
						Text = "Jaltavan Synapse [" + new FileInfo(nexus.Solution.FileName).Name + "]";
					}
				}
			}
			catch
			{
				nexus.ErrorHandler.HandleReceivedError(this,new ReportErrorEventArgs("Save", "Save Failed", ErrorAlert.Error,ErrorReportStyle.Log));
			}
		}

		/// <summary>
		/// The whole document is turned into UTF-8 bytes and then compressed. Errors are reported
		/// in a message box here and then passed on to SaveProject.
		/// </summary>
		private void SaveBinary(string p, XmlDocument xml)
		{
			try
			{
				// LoadProject reverses this with Compressor.Decompress and UTF-8 decoding.
				byte[] ba = Compressor.Compress(Encoding.UTF8.GetBytes(xml.OuterXml));
				File.WriteAllBytes(p, ba);
			}
			catch (Exception ee)
			{
				Console.WriteLine(ee);
				MessageBox.Show("File not saved.");
				throw;
			}
		}

		private XmlDocument GetXML(string key)
		{
			XmlDocument doc;
			// Every mode other than NoEncryption goes through ToEncryptedXml with the given key.
			if (nexus.Solution.EncryptionKeyMode == EncryptionMode.NoEncryption)
				doc = nexus.Solution.ToXml();
			else
				doc = nexus.Solution.ToEncryptedXml(key);
			return doc;
		}

		/// <summary>
		/// Creates a new project, handling the saveing of active project.
		/// </summary>
		internal void NewProject()
		{
			// ask holds [save, discard, cancel]. When the project is unchanged no question is
			// asked and the second condition lets the new project start. After Yes, a save that
			// succeeds clears Filthy and the code continues; a failed save leaves Filthy true with
			// discard false, so nothing is replaced.
			bool[] ask = new bool[3];
			if (nexus.Solution.Filthy == true)
			{
				ask = AskIfSave();
				if (ask[2] == true)
					return;
				if (ask[0] == true)
					SaveProject(false);
			}
			if (ask[1] == true || nexus.Solution.Filthy == false)
			{
				nexus.Solution.FileName = "";
				// Tabs are cleared and the old solution is closed before the new work area is
				// created.
				mdiStrip.Tabs.Clear();
				nexus.Solution.Close();

				CreateNewDocument(null);
				nexus.ValidationList.ClearList();
				nexus.Solution.Filthy = false;
			}
		}

		internal void LoadProject()
		{
			// A cancelled dialog loads nothing.
			OpenFileDialog load = new OpenFileDialog();
			load.CheckFileExists = true;
			load.DefaultExt = "synx";
			load.Title = "Synapse - Load project";
			load.Filter = "Synpse Project Files|*.synx;*.xml|Synpse Compressed Xml (*.synx)|*.synx|Synapse Project Xml (*.xml)|*.xml|All files (*.*)|*.*";

			if (load.ShowDialog() == DialogResult.OK)
				LoadProject(load.FileName);
		}
		/// <summary>
		/// A missing file shows a message and changes nothing. A changed project goes through the
		/// same save question as NewProject. Any exception during loading shows an error box,
		/// leaving the recent list, file name and title unchanged.
		/// </summary>
		internal void LoadProject(string path)
		{
			if (new FileInfo(path).Exists == false)
			{
				MessageBox.Show(this, "File not found");
				return;
			}
			try
			{
				bool[] ask= new bool[3];
				if (nexus.Solution.Filthy == true)
				{
					ask = AskIfSave();
					if (ask[2] == true)
						return;
					if (ask[0] == true)
						SaveProject(false);
				}

				if (nexus.Solution.Filthy == false || ask[1] == true)
				{
					// $SOLUTIONDIR$ is set to the file's folder before the document is parsed.
					PathConverter.SetPath("$SOLUTIONDIR$", System.IO.Path.GetDirectoryName(path));
                    FileInfo fi = new FileInfo(path);
					XmlDocument doc = new XmlDocument();
					// With no resolver, external resources referenced by the document are not
					// fetched while loading.
					doc.XmlResolver = null;

					// Same extension rule as SaveProject: a name containing "xml" is read as text,
					// anything else is decompressed and decoded as UTF-8.
					if (fi.Extension.Contains("xml"))
						doc.Load(path);
					else
					{
						byte[] ba = Compressor.Decompress(File.ReadAllBytes(path));
						doc.LoadXml(Encoding.UTF8.GetString(ba));
					}

					// The encryption mode is read from the document itself, not from the current
					// solution's setting.
					EncryptionMode encmode = nexus.Solution.GetEncryptionMode(doc);
					if (encmode == EncryptionMode.NoEncryption)
					{
						nexus.Solution.FromXml(doc);
					}
					else if (encmode == EncryptionMode.IntegratedKey)
					{
						nexus.Solution.FromEncryptedXml(doc, "INTEGRATED_KEY_PLACEHOLDER");
					}
					else if (encmode == EncryptionMode.UserKey)
					{
						EncBox e = new EncBox();
						e.ShowDialog(this);
						string key = e.Key;

						// Cancelling the key returns before the recent list, file name or title
						// change.
						if (e.Cancel == true)
						{
							return;
						}
						nexus.Solution.FromEncryptedXml(doc, key);
					}

					recentFiles.Add(path,false);
					nexus.Solution.FileName = path;

					SetMouseMode(MouseModes.MoveSelect);
					Text = "Jaltavan Synapse [" + new FileInfo(nexus.Solution.FileName).Name + "]";
					// Both the nexus and the solution are marked unchanged after a successful
					// load.
					nexus.Dirty = false;
					nexus.Solution.Filthy = false;
				}
			}
			catch
			{
				MessageBox.Show("Synapse could not open file\n" + path,
				"Error in open",
				MessageBoxButtons.OK,
				MessageBoxIcon.Error);
			}
		}
		private void SaveAsWorkArea()
		{

		}
		private void SaveAsWorkArea(XmlDocument doc)
		{

		}
		private void SelectAll()
		{

		}
		private void UnSelectAll()
		{

		}
		/// <summary>
		/// Returns [save, discard, cancel]. An unchanged project returns discard without asking.
		/// Yes gives [true,false,false] and No gives [false,true,false]; Cancel, which is also the
		/// result when the box is closed, gives [false,false,true].
		/// </summary>
		private bool[] AskIfSave()		{
			if ( nexus.Solution.Filthy == false)
				return new bool[] { false, true, false };
			DialogResult dr = MessageBox.Show(this, "The current project has been changed.\nDo you wish to save the changes?", "Save Changes?", MessageBoxButtons.YesNoCancel);
			
			if ( dr == DialogResult.Yes )
				return new bool[] { true, false, false };
			if (dr == DialogResult.No )
				return new bool[] { false, true, false };
			
			return new bool[] { false, false, true };
		}
		/// <summary>
		/// Returns false when the user cancels, or when Yes was chosen but the solution is still
		/// changed, for example after cancelling the Save As dialog. Otherwise it stops the timer,
		/// saves layout and placement if the form was shown, lets the update engine finish,
		/// disposes the child windows and this form, and exits the application.
		/// </summary>
		private bool EndProgram()
		{
			bool[] ask;
			if (nexus.Solution.Filthy == true)
			{
				ask = AskIfSave();
				if (ask[0] == true)
					SaveProject(false);
				if (ask[2] == true || (ask[0] == true && nexus.Solution.Filthy == true))
					return false;
			}
			// free is cleared first so a tick that arrives now skips the Invoke.
			free = false;
			guardian.Stop();
			guardian.Close();
			guardian.Dispose();
			
			if (wasShown)
			{
				// When ModeKeeper saw a bad layout, the corrupt flag is set and all four
				// whole-mode layouts are removed, so RapeDNB rebuilds defaults at the next start.
				if (moody.Bad == false)
				{
					moody.Store(this.workmode);
					ConfigManager.SetParam("SynapseLayout_User_" + this.workmode, moody.GetUserLayout(this.workmode));
				}
				else
				{
					ConfigManager.SetParam("SynapseLayout_Corrupt", true);
					ConfigManager.Remove("SynapseLayout_User_" + WorkModes.Preprocess);
					ConfigManager.Remove("SynapseLayout_User_" + WorkModes.Design);
					ConfigManager.Remove("SynapseLayout_User_" + WorkModes.Train);
					ConfigManager.Remove("SynapseLayout_User_" + WorkModes.Deploy);
				}

				ConfigManager.SetParam("SynapseLayout_User_Location", Integer.Encode(false, DesktopLocation.X, DesktopLocation.Y));
				ConfigManager.SetParam("SynapseLayout_WindowMaximized", WindowState == FormWindowState.Maximized);
				// The size is saved only when not maximized, so the normal size survives a
				// maximized session.
				if (WindowState != FormWindowState.Maximized)
				{
					ConfigManager.SetParam("SynapseLayout_User_Size", Integer.Encode(false, Size.Width, Size.Height));
				}
				// A minimized window has no useful location or size, so both keys are removed and
				// the next start uses the defaults.
				if (WindowState == FormWindowState.Minimized)
				{
					ConfigManager.Remove("SynapseLayout_User_Location");
					ConfigManager.Remove("SynapseLayout_User_Size");
				}
			}
			if (updatesEnabled == true && SynapseUpdateEngine != null)
			{
				SynapseUpdateEngine.PreExit();
			}

			foreach (Form child in this.MdiChildren)
			{
				child.Dispose();
			}
			base.Dispose();
			Application.Exit();
			return true;
		}
		/// <summary>
		/// Every work area takes the mode, also before one is active (at the start), so each canvas
		/// follows the toolbar. Toolbar and menu check states are kept in step. Nothing is checked
		/// when no work area is active, but MouseModeChanged is still raised.
		/// </summary>
		private void SetMouseMode(MouseModes mode)
		{
			// Work areas are updated first, so the check marks below follow a mode that is already
			// in effect.
			foreach (WorkArea wa in nexus.Solution.GetWorkAreas())
				wa.MouseMode = mode;
			if (mode == MouseModes.MoveSelect)
				if (ActiveWorkArea != null)
				{
					((ButtonItem)mouseModeBar.Items["tbNormal"]).Checked = true;
					((ButtonItem)mouseModeBar.Items["tbInternal"]).Checked = false;
					((ButtonItem)mouseModeBar.Items["tbLink"]).Checked = false;
                    ((ButtonItem)mouseModeBar.Items["tbZoom"]).Checked = false;
				
					((ButtonItem)DotNetBarMan.Bars["mmainmenu"].Items["mTools"].SubItems["mSelMode"]).Checked = true;
					((ButtonItem)DotNetBarMan.Bars["mmainmenu"].Items["mTools"].SubItems["mComMode"]).Checked = false;
					((ButtonItem)DotNetBarMan.Bars["mmainmenu"].Items["mTools"].SubItems["mLinkMode"]).Checked = false;
                    ((ButtonItem)DotNetBarMan.Bars["mmainmenu"].Items["mTools"].SubItems["mZoomMode"]).Checked = false;
				}

			if (mode == MouseModes.Edit)
				if (ActiveWorkArea != null)
				{
					((ButtonItem)mouseModeBar.Items["tbNormal"]).Checked = false;
					((ButtonItem)mouseModeBar.Items["tbInternal"]).Checked = true;
					((ButtonItem)mouseModeBar.Items["tbLink"]).Checked = false;
                    ((ButtonItem)mouseModeBar.Items["tbZoom"]).Checked = false;

					((ButtonItem)DotNetBarMan.Bars["mmainmenu"].Items["mTools"].SubItems["mComMode"]).Checked = true;
					((ButtonItem)DotNetBarMan.Bars["mmainmenu"].Items["mTools"].SubItems["mSelMode"]).Checked = false;
					((ButtonItem)DotNetBarMan.Bars["mmainmenu"].Items["mTools"].SubItems["mLinkMode"]).Checked = false;
                    ((ButtonItem)DotNetBarMan.Bars["mmainmenu"].Items["mTools"].SubItems["mZoomMode"]).Checked = false;
				}

			if (mode == MouseModes.Link)
				if (ActiveWorkArea != null)
				{
					((ButtonItem)mouseModeBar.Items["tbNormal"]).Checked = false;
					((ButtonItem)mouseModeBar.Items["tbInternal"]).Checked = false;
					((ButtonItem)mouseModeBar.Items["tbLink"]).Checked = true;
                    ((ButtonItem)mouseModeBar.Items["tbZoom"]).Checked = false;

					((ButtonItem)DotNetBarMan.Bars["mmainmenu"].Items["mTools"].SubItems["mLinkMode"]).Checked = true;
					((ButtonItem)DotNetBarMan.Bars["mmainmenu"].Items["mTools"].SubItems["mSelMode"]).Checked = false;
					((ButtonItem)DotNetBarMan.Bars["mmainmenu"].Items["mTools"].SubItems["mComMode"]).Checked = false;
                    ((ButtonItem)DotNetBarMan.Bars["mmainmenu"].Items["mTools"].SubItems["mZoomMode"]).Checked = false;
				}

            if (mode == MouseModes.Zoom)
                if (ActiveWorkArea != null)
                {
                    ((ButtonItem)mouseModeBar.Items["tbNormal"]).Checked = false;
                    ((ButtonItem)mouseModeBar.Items["tbInternal"]).Checked = false;
                    ((ButtonItem)mouseModeBar.Items["tbLink"]).Checked = false;
                    ((ButtonItem)mouseModeBar.Items["tbZoom"]).Checked = true;

                    ((ButtonItem)DotNetBarMan.Bars["mmainmenu"].Items["mTools"].SubItems["mZoomMode"]).Checked = true;
                    ((ButtonItem)DotNetBarMan.Bars["mmainmenu"].Items["mTools"].SubItems["mSelMode"]).Checked = false;
                    ((ButtonItem)DotNetBarMan.Bars["mmainmenu"].Items["mTools"].SubItems["mComMode"]).Checked = false;
                    ((ButtonItem)DotNetBarMan.Bars["mmainmenu"].Items["mTools"].SubItems["mLinkMode"]).Checked = false;
                }

            // Subscribers receive the mode wrapped in AnyEventArgs.
            if ( mouseModechanged != null )
            {
                this.mouseModechanged(this, new AnyEventArgs(mode));
            }

        }
		/// <summary>
		/// Before the Edit menu opens in Design mode, Delete, Copy and Cut need a selection, Group
		/// needs more than one selected group, and Ungroup needs at least one selected group that
		/// is not base level. With two base-level groups selected, Group is enabled and Ungroup is
		/// not.
		/// </summary>
		private void DotNetBarMan_PopupOpen(object sender, PopupOpenEventArgs e)
		{
			BaseItem temp = sender as BaseItem;
            if (temp == null) return;
            if (temp.Name == "mEdit")
			{
				if (nexus.ActiveWorkArea.WorkMode == WorkModes.Design)
				{
					temp.SubItems["mDelete"].Enabled = temp.SubItems["mCopy"].Enabled = temp.SubItems["mCut"].Enabled = ! ActiveWorkArea.Structure.Selected.IsEmpty;
					if (ActiveWorkArea.Structure.Selected.IsEmpty == false)
					{
						temp.SubItems["mGroup"].Enabled = ActiveWorkArea.Structure.Selected.Groups.Length > 1 ? true : false;

						bool ugr=false;
						foreach (Group g in ActiveWorkArea.Structure.Selected.Groups)
						{
							if (!g.IsBaseLevel)
								ugr = true;
						}
						temp.SubItems["mUngroup"].Enabled = ugr;
					}
					else
					{
						temp.SubItems["mGroup"].Enabled = temp.SubItems["mUngroup"].Enabled = false;
					}
                }
            }
            // Fills four recent-file slots, mRFile1 to mRFile4, in the reverse order of the recent
            // list's array. With two entries, slots 1 and 2 show and 3 and 4 are hidden; with six,
            // slots show the last four array entries. Dead entries are disabled, the path becomes
            // the tooltip, and the ProjInfo goes into Tag for DotNetBarMan_ItemClick.
            if (temp.Name == "mFile")
			{
				Recent.ProjInfo[] rs = recentFiles.ToArray();
				System.Array.Reverse(rs);
				int c = rs.Length;
				string n;
			
				for (int i=1; i<5; i++)
				{
					n = "mRFile"+i;
					if (i<=rs.Length)
					{
						temp.SubItems[n].Visible=true;
						temp.SubItems[n].Text = rs[i-1].Name;
						temp.SubItems[n].Tag = rs[i-1];
						temp.SubItems[n].Enabled = rs[i-1].Dead!=true;
						temp.SubItems[n].Tooltip = rs[i-1].Path;
					}
					else
					{
						temp.SubItems[n].Visible=false;
					}
				}
			}
		}
        /// <summary>
        /// Returns the first visible tab whose display rectangle contains the point, or null when
        /// the point is outside the strip or over no tab.
        /// </summary>
        private TabItem TabItemFromPoint(Point pClient)
        {
            
            Rectangle rClient = mdiStrip.ClientRectangle;
            if (!rClient.Contains(pClient))
                return null;

            foreach (TabItem item in mdiStrip.Tabs)
            {
                if (item.Visible)
                {
                    Rectangle rItem = item.DisplayRectangle;
                    if (rItem.Contains(pClient))
                        return item;
                }
            }
            return null;
        }

        #endregion

        #region Events
        /// <summary>
        /// Wraps the private delegate that SetMouseMode raises.
        /// </summary>
        public event AnyEventHandler MouseModeChanged
        {
            add { mouseModechanged += value; }
            remove { mouseModechanged -= value; }
        }
        /// <summary>
        /// Null when there is no active child or the active child is not a WorkArea.
        /// </summary>
        public WorkArea ActiveWorkArea { get { return (ActiveMdiChild is WorkArea) ? (WorkArea)ActiveMdiChild : null; } }

		private void MdiStrip_SelectedTabChanged(object sender, TabStripTabChangedEventArgs e)
        {
        }

        private void iProtoGUI_MdiChildActivate(object sender, EventArgs e)
        {
            // Only work-area children update the nexus; other children leave its active work area
            // as it is.
            if (ActiveMdiChild != null && ActiveMdiChild is WorkArea)
            {
                nexus.OnActiveWorkAreaChanged((ActiveMdiChild as WorkArea));
            }
        }

        private void iProtoGUI_Resize(object sender, EventArgs e)
        {
        }

        private void mdiStrip_Click(object sender, EventArgs e)
        {

        }

        #endregion

		private void DotNetBarMan_BarDock(object sender, EventArgs e)
		{
		}

		internal void HandleTrainingTakeover(bool takeover)
		{
			// The training toolbar is disabled while a takeover is active and enabled again when
			// it ends.
			DotNetBarMan.Bars["trainBar"].Enabled = !takeover;
		}




		/// <summary>
		/// Keeps a layout for each of the four work modes, indexed by (int)WorkModes. Common bars
		/// stay in the bar manager in every mode; other bars are added by Load and removed by
		/// Clean. Config keys "SynapseLayout_&lt;mode&gt;_&lt;bar title or pane name&gt;" hold one
		/// bar's layout, while "SynapseLayout_User_&lt;mode&gt;" holds a whole mode as written by
		/// GetUserLayout.
		/// </summary>
		private class ModeKeeper
		{
			const string PreQ = "SynapseLayout_";
			/// <summary>
			/// A bar and the layout XML to apply to it; the one-argument constructor captures the
			/// bar's current layout.
			/// </summary>
			private struct Pair
			{
				public readonly Bar Bar;
				public readonly string Xml;
				public Pair(Bar b) { this.Bar = b; this.Xml = b.LayoutDefinition; }
				public Pair(Bar b,string xml) { this.Bar = b; this.Xml = xml; }
				
				/// <summary>
				/// The two conversions let a Pair and a KeyValuePair of bar and XML be used in
				/// place of each other.
				/// </summary>
				public static implicit operator KeyValuePair<Bar,string>(Pair p)
				{
					return new KeyValuePair<Bar,string>(p.Bar, p.Xml);
				}
				public static implicit operator Pair(KeyValuePair<Bar, string> kp)
				{
					return new Pair(kp.Key, kp.Value);
				}
			}
			private class List2 : List<Pair>
			{
				public void Add(Bar b)
				{
					base.Add(new Pair(b));
				}
				public void Add(Bar b, string xml)
				{
					base.Add(new Pair(b, xml));
				}
			}
			/// <summary>
			/// Shown maps each pane control to its dock item so Load can reattach it. Other lists
			/// the mode's own non-common toolbars, which Restore reads again. BarStatus is applied
			/// by Load in order.
			/// </summary>
			private class Mode
			{
				public List2 BarStatus=new List2();
				public Dictionary<Control, DockContainerItem> Shown = new Dictionary<Control, DockContainerItem>();
				public List<Bar> Other = new List<Bar>();
				public void Clear()
				{
					BarStatus.Clear();
					Shown.Clear();
					Other.Clear();
				}
			}
			private Mode[] mood= new Mode[4];
			private DotNetBarManager NetBMgr;
			
			
			public List<Bar> Common=new List<Bar>();
			/// <summary>
			/// Set by Load when a layout is empty or cannot be applied, and not cleared here;
			/// EndProgram reads it to decide between saving the layout and marking it corrupt.
			/// </summary>
			public bool Bad;

			public ModeKeeper(DotNetBarManager mgr)
			{
				NetBMgr = mgr;
				for (int i = 0; i < 4; i++)
				{
					mood[i] = new Mode();
				}
			}
			/// <summary>
			/// For each of the four modes the bar's layout comes from
			/// "SynapseLayout_&lt;mode&gt;_&lt;bar title&gt;". With force, the current layout
			/// overwrites all four keys; otherwise a stored value wins and the current layout is
			/// only the default.
			/// </summary>
			public void AddCommonToolBarOrMenue(Bar b, bool force)
			{
				if (Common.Contains(b) == false)
					Common.Add(b);
				for (int i = 0; i < 4; i++)
				{
					string xml = b.LayoutDefinition;
					if (force)
						ConfigManager.SetParam(PreQ + ((WorkModes)i).ToString() + "_" + b.Text, xml);
					else
						xml = ConfigManager.GetParam(PreQ + ((WorkModes)i).ToString() + "_" + b.Text, xml);
					mood[i].BarStatus.Add(b, xml);
				}
			}
			/// <summary>
			/// Same key rule as the common bars but for a single mode, and the bar is also listed
			/// in Other so Restore can find it.
			/// </summary>
			public void AddToolBarOrMenue(Bar b, WorkModes toWorkmode, bool force)
			{
				string xml = b.LayoutDefinition;
				if (force)
					ConfigManager.SetParam(PreQ + toWorkmode + "_" + b.Text, xml);
				else
					xml = ConfigManager.GetParam(PreQ + toWorkmode + "_" + b.Text, xml); 

				mood[(int)toWorkmode].BarStatus.Add(b, xml);
				mood[(int)toWorkmode].Other.Add(b);
			}

			public void Clear(WorkModes workmode)
			{
				mood[(int)workmode].Clear();
			}
			/// <summary>
			/// Reads XML written by GetUserLayout. Each Bar element is matched by title against the
			/// given bars and reused with its stored layout, non-common ones also going into Other.
			/// An unmatched title gets a new dock container bar whose items come from its Item
			/// elements: pos gives the index and the text is the key into ctrls.
			/// </summary>
			public void AddUserLayout(string xml, WorkModes toWorkmode, IDictionary<string,Control> ctrls, params Bar[] more)
			{
				Mode mode = mood[(int)toWorkmode];

				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xml);
				foreach (XmlNode b in doc.LastChild.SelectNodes("Bar"))
				{
					string title = b.Attributes["Title"].Value;
					string layout = b["Layout"].InnerXml;
					
					// quick linear search for bars in list
					bool found=false;
					foreach (Bar bb in more)
					{
						if (bb.Text == title)
						{
							found = true;
							mode.BarStatus.Add(bb, layout);
							if (Common.Contains(bb))
								break;
							mode.Other.Add(bb);
							break;
						}
					}
					if (found == false)
					{
						Bar temp = new Bar(title);
                        temp.LayoutType = eLayoutType.DockContainer;
						temp.Stretch = true;
						temp.AutoHideAnimationTime = 0;
						temp.GrabHandleStyle = eGrabHandleStyle.Caption;
						temp.CanHide = true;
						temp.CanCustomize = false;
						foreach (XmlNode c in b.SelectNodes("Item"))
						{
							int pos = int.Parse(c.Attributes["pos"].Value);
							string control = c.InnerText;
							DockContainerItem dci = new DockContainerItem(control,c.Attributes["Title"].Value);
							mode.Shown.Add(ctrls[control], dci);
							temp.Items.Add(dci,pos);
						}
						
						mode.BarStatus.Add(temp, layout);
					}
				}
			}

			/// <summary>
			/// Writes a UserLayout root with one Bar element per BarStatus entry, holding its
			/// title, raw Layout XML and one Item per bar item with position, title and name.
			/// AddUserLayout reads this same shape back.
			/// </summary>
			public string GetUserLayout(WorkModes workmode)
			{
				Mode mode = mood[(int)workmode];

				XMLProducer x = new XMLProducer("", typeof(int), false);
				x.WriteStartElement("UserLayout");
				foreach (Pair b in mode.BarStatus)
				{
					x.WriteStartElement("Bar");
					x.WriteAttributeString("Title", b.Bar.Text);
					x.WriteElementStringRaw("Layout", b.Xml);
					
					for (int i = 0; i < b.Bar.Items.Count; i++)
					{
						x.WriteStartElement("Item");
						x.WriteAttributeString("pos", i.ToString());
						x.WriteAttributeString("Title", b.Bar.Items[i].Text);
						x.WriteString(b.Bar.Items[i].Name);
						x.WriteEndElement();
					}
					x.WriteEndElement();
					
				}
				x.WriteEndElement();

				XmlDocument doc = x.Close();

				return doc.SelectSingleNode("//UserLayout").OuterXml;
			}
			/// <summary>
			/// Builds a dock-container bar holding one item with the control. Width sets item width
			/// for left and right docks and item height for top and bottom. A layout stored under
			/// "SynapseLayout_&lt;mode&gt;_&lt;name&gt;" overrides side, line, offset and size;
			/// when there is none, or force is set, the new bar's layout is stored. The bar stays
			/// in the manager only until its layout is read or applied; Load adds it back.
			/// </summary>
			public void AddDockedContainer(Control c, WorkModes toWorkmode, eDockSide side, int line, int offset, int width, string name, string Title, bool force)
			{
				string q = PreQ + toWorkmode.ToString() + "_" + name;

				string xml = force ? null : ConfigManager.GetParam(q);
				
				// Create bar.
				Bar b = new Bar(Title);
                b.LayoutType = eLayoutType.DockContainer;
				b.Stretch = true;
				b.AutoHideAnimationTime = 0;
				b.GrabHandleStyle = eGrabHandleStyle.Caption;
				b.CanHide = true;
				b.CanCustomize = false;
				NetBMgr.Bars.Add(b);
				b.DockSide = side;
				b.DockLine = line;
				b.DockOffset = offset;

				// Create item.
				DockContainerItem item = new DockContainerItem(name,Title);
                b.Items.Add(item);
				item.Control = c;
				item.Size = c.Size;
				// set width if new
				if (width > 0)
				{
					if (side == eDockSide.Left || side == eDockSide.Right)
						item.Width = width;
					else if (side == eDockSide.Top || side == eDockSide.Bottom)
						item.Height = width;
				}

				mood[(int)toWorkmode].Shown.Add(c, item);
				if (xml == null)
				{
					ConfigManager.SetParam(q, xml=b.LayoutDefinition);
				}
				else
				{
					b.LayoutDefinition = xml;
				}
				mood[(int)toWorkmode].BarStatus.Add(b, xml);
				NetBMgr.Bars.Remove(b);
			}
			public void Remove(Control c, WorkModes fromWorkmode)
			{

			}
			/// <summary>
			/// Replaces the mode's list with every bar now in the manager, common ones included,
			/// together with their live layouts.
			/// </summary>
			public void Store(WorkModes workmode)
			{
				Mode mode = mood[(int)workmode];

				mode.BarStatus.Clear();
				foreach (Bar b in NetBMgr.Bars)
				{
					mode.BarStatus.Add(b,b.LayoutDefinition);
				}
			}
			/// <summary>
			/// Iterates over a copy because bars are removed from the manager's collection inside
			/// the loop; auto-hidden bars are first taken off their auto-hide panel.
			/// </summary>
			public void Clean()
			{
				Bar[] temp = new Bar[NetBMgr.Bars.Count];
				NetBMgr.Bars.CopyTo(temp);
				foreach (Bar b in temp)
				{
					if (Common.Contains(b) == false)
					{
						if (b.AutoHide)
						{
							b.GetAutoHidePanel().RemoveBar(b);
						}
						NetBMgr.Bars.Remove(b);
					}
				}
			}
			/// <summary>
			/// Reattaches each pane to its dock item first, since one control such as
			/// SettingBrowser is shared by several modes. It then adds non-common bars and applies
			/// each stored layout. An empty or null layout marks the state bad, drops the mode's
			/// saved layout and shows the bar docked left, 100 wide. The warning appears only when
			/// this call turned Bad on.
			/// </summary>
			public void Load(WorkModes workmode)
			{
				bool last = Bad;
				Mode mode = mood[(int)workmode];

				foreach (KeyValuePair<Control, DockContainerItem> kp in mode.Shown)
				{
					kp.Value.Control = kp.Key;
				}
				foreach (Pair p in mode.BarStatus)
				{
					if (Common.Contains(p.Bar) == false)
					{
						NetBMgr.Bars.Add(p.Bar);
					}
					if (p.Xml != "" && p.Xml != null)
					{
						try
						{
							p.Bar.LayoutDefinition = p.Xml;
							p.Bar.Style = eDotNetBarStyle.Office2003;
						}
						catch
						{
							Bad = true;
						}
					}
					else
					{
						Bad = true;
						ConfigManager.Remove("SynapseLayout_User_" + workmode);
						p.Bar.DockSide = eDockSide.Left;
						p.Bar.AutoHide = false;
						p.Bar.Visible = true;
						p.Bar.Width = 100;
					}
					p.Bar.CanCustomize = false;
				}
				if (last != Bad)
				{
					MessageBox.Show("The layout information in the settings file apper to be missing or corrupt. " + Environment.NewLine +
						"Please close Synapse normaly and the layout will be fine again " + Environment.NewLine + 
						"next time synapse is started. We apologise for this inconvenience.", "Synapse - Layout information lost", MessageBoxButtons.OK,MessageBoxIcon.Warning);
				}
			}

			/// <summary>
			/// Rebuilds a mode from the per-bar config keys: common and Other bars by title, and
			/// each pane in a new dock-container bar wrapping its existing item, keyed by item
			/// name. A key that is missing yields null, which the next Load treats as a lost
			/// layout.
			/// </summary>
			internal void Restore(WorkModes workMode)
			{
				Clean();

				Mode mode = mood[(int)workMode];

				mode.BarStatus.Clear();
				foreach (Bar b in Common)
				{
					mode.BarStatus.Add(b, ConfigManager.GetParam(PreQ + workMode + "_" + b.Text));
				}
				foreach (Bar b in mode.Other)
				{
					mode.BarStatus.Add(b, ConfigManager.GetParam(PreQ + workMode + "_" + b.Text));
				}
				foreach (KeyValuePair<Control, DockContainerItem> kp in mode.Shown)
				{
					Bar temp = new Bar(kp.Value.Text);
                    temp.LayoutType = eLayoutType.DockContainer;
					temp.Stretch = true;
					temp.AutoHideAnimationTime = 0;
					temp.GrabHandleStyle = eGrabHandleStyle.Caption;
					temp.CanHide = true;
					temp.CanCustomize = false;
					temp.Items.Add(kp.Value);
					
					mode.BarStatus.Add(temp,
						ConfigManager.GetParam(PreQ + workMode + "_" + kp.Value.Name));
					

				}
			}
		}
	}
#pragma warning restore 1591
}
#pragma warning restore 1591
