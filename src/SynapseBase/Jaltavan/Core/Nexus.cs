/*
 * Central hub of the main window: it holds the panes, the solution and the error handler, and
 * wires their events to each other. Callers set the panes through the accessor properties and then
 * call HookEvents once. HookEvents dereferences most of the panes and builds the FilthMonger from
 * the current Solution, so all of them must be set first. Each work area is connected through
 * AttachWorkArea and disconnected through DetachWorkArea. SyncGui broadcasts a refresh to every
 * subscriber of Sync, and the dirty flag records permanent structure changes.
 */
namespace Jaltavan.Core {

    using DevComponents.DotNetBar;


    using Jaltavan.Data;
    using Jaltavan.Extras;
    using Jaltavan.Helpers;
    using Jaltavan.PostProcess;
    using Jaltavan.Preprocess;
    using Jaltavan.Settings;
    using Jaltavan.Synapse;
    using Jaltavan.Training;

    using System.Windows.Forms;


    public class Nexus : DeSynced {


        /// <summary>
        /// Backing delegate for Sync; the synchronized add and remove lock on the instance, and
        /// SyncGui invokes the delegate.
        /// </summary>
        private DeSyncedHandeler syncHandler;
        public event DeSyncedHandeler Sync {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { syncHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { syncHandler -= value; }
        }

        /// <summary>
        /// Backing delegate for ActiveWorkAreaChanged, invoked only by OnActiveWorkAreaChanged.
        /// </summary>
        ActiveWorkAreaChangedHandler activeWorkAreaChangedHandler;
        public event ActiveWorkAreaChangedHandler ActiveWorkAreaChanged {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { activeWorkAreaChangedHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { activeWorkAreaChangedHandler -= value; }
        }


        private PropertyBrowser propViewer;
        private ErrorHandler tErrorHandler;
        private Solution sol;

        private SettingsViewer sBrowse;
        public SettingsViewer SettingBrowser {
            get { return sBrowse; }
            set { sBrowse = value; }
        }


        private FilterBonk fib;
        private FilterStackManager fis;
        private InputManager inpman;
        private StatisticsPane stats;

        private ComponentSidebar theSideBar;
        private ValidationList theBottomBar;
        private SolutionIntruder sin;
        private ProgressViewer progressView;
        private BatchPane optExplore;
        private PostProcessBank ppbank;

        /// <summary>
        /// Set by Structure_ChangedEvent when a structure change is permanent; nothing in this
        /// class clears it.
        /// </summary>
        private bool dirty;
        internal bool Dirty {
            get { return dirty; }
            set { dirty = value; }
        }


        /// <summary>
        /// Owning main form: the MDI parent of work areas, the error GUI, and the target of several
        /// forwarded events.
        /// </summary>
        Synapse dad;

        public Nexus(Synapse dad) {
            this.dad = dad;
        }

        FilthMonger filthMonger;
        public FilthMonger FilthMonger {
            get { return filthMonger; }
            set { filthMonger = value; }
        }

        /// <summary>
        /// Must run after Solution, ErrorHandler, ValidationList, InputManager, FilterStack,
        /// StatPane, PostProcessBank, OptExplorer and SettingBrowser are set, because each of them
        /// is dereferenced here. Calling it a second time subscribes every handler twice and
        /// replaces FilthMonger while the old instance stays subscribed.
        /// </summary>
        public void HookEvents() {

            // Created before the subscriptions below, which attach this instance's handlers.
            filthMonger = new FilthMonger(this.Solution);

            ErrorManagement.ErrorGUI = dad;
            
            this.ErrorHandler.ErrorListChanged += new ErrorListChangedEventHandler(ValidationList.HandleErrorListChanged);

            // Both the filter stack and the statistics pane follow the input selection.
            inpman.SelectionChangedEvent += new SomeEventHandler<InputManager, DataUnitChangedEventArgs>(fis.HandleSelectionChange);
            inpman.SelectionChangedEvent += new SomeEventHandler<InputManager, DataUnitChangedEventArgs>(stats.HandleSelectionChange);

            ppbank.PreprocessModeChanged += new SomeEventHandler<SideBar,System.Type>(ppbank_PreprocessModeChanged);
            optExplore.BPActivationChanged += new SingleEventHandler<bool>(dad.HandleTrainingTakeover);
     
            // Filter changes reach the input manager here and the FilthMonger further down; both
            // subscribe to the same event.
            FilterStack.FiltersChanged += new SomeEventHandler<FilterStackManager,bool>(inpman.FilterStack_FiltersChanged);
            
            this.Solution.SolutionChanged += new SomeEventHandler<Solution, SolutionChangedEventArgs>(sBrowse.SolutionChangedHandler);
            this.Solution.SolutionChanged += new SomeEventHandler<Solution, SolutionChangedEventArgs>(filthMonger.solution_SolutionChanged);
            
            sBrowse.SettingChanged += new SingleEventHandler<Setting>(filthMonger.sview_SettingChanged);
            
            // Depot changes go to both the FilthMonger and the input manager.
            GSysLib.Context.DataUnits.DepotChanged += new SomeEventHandler<DataUnitDepot,DataUnitDepot.Way>(filthMonger.dataunits_DepotChanged);
            GSysLib.Context.DataUnits.DepotChanged += new SomeEventHandler<DataUnitDepot, DataUnitDepot.Way>(inpman.DataUnits_DepotChanged);
            FilterStack.FiltersChanged += new SomeEventHandler<FilterStackManager, bool>(filthMonger.FilterStack_FiltersChanged);

            // The validation list joins the Sync broadcast here; the other panes join through
            // their setters and through AttachWorkArea.
            Sync += new DeSyncedHandeler(ValidationList.SyncGui);
        }
                
        /// <summary>
        /// Makes w an MDI child of the main form in the current work mode and shows it maximized.
        /// It then connects w's structure change and selection events to the intruder, property
        /// viewer, settings viewer, statistics pane, this class and the FilthMonger. w's SyncGui
        /// joins Sync, and the batch pane attaches to its structure. HookEvents must have run
        /// first, because filthMonger is used here.
        /// </summary>
        public void AttachWorkArea(WorkArea w) {
            w.MdiParent = dad;
            w.WorkMode = dad.WorkMode;
            w.WindowState = FormWindowState.Minimized;
            w.Show();
            w.WindowState = FormWindowState.Maximized;
            w.Closing += new System.ComponentModel.CancelEventHandler(dad.WorkAreaClosing);
            
            w.Structure.ControlSystemEvent += new SomeEventHandler<Structure, ProgressUpdateArgument>(dad.Protein_ControlSystemEvent);
            w.Structure.ChangedEvent += new SomeEventHandler<Structure, StructureChangedEventArgs>(sin.Structure_ChangedEvent);
            w.PreprocessSelectionChanged += new SomeEventHandler<Data.IndexedDataUnit, bool>(stats.w_PreprocessSelectionChanged);
            w.PreprocessIndexedSelectionChanged += new Jaltavan.Synapse.Preprocess.PreprocessCanvas.DataUnitSelectionEventHandler(stats.w_PreprocessIndexedSelectionChanged);
            // Mode requests from the work area go through w_ModeChangeRequested to
            // Synapse.SwitchMode.
            w.ModeChangeRequested += new SingleEventHandler<WorkModes>(w_ModeChangeRequested);

            Sync += new DeSyncedHandeler(w.SyncGui);
            w.KeyBoard = dad.keyboard;

            w.Structure.SelectionEvent += new SomeEventHandler<Structure, StructureSelection>(sin.Structure_SelectionEvent);
            w.Structure.SelectionEvent += new SomeEventHandler<Structure, StructureSelection>(propViewer.Structure_SelectionEvent);
            w.Structure.ChangedEvent += new SomeEventHandler<Structure, StructureChangedEventArgs>(propViewer.Structure_ChangedEvent);
            w.Structure.SelectionEvent += new SomeEventHandler<Structure, StructureSelection>(sBrowse.Structure_SelectionEvent);
            w.Structure.ChangedEvent += new SomeEventHandler<Structure, StructureChangedEventArgs>(Structure_ChangedEvent);
            w.Structure.ChangedEvent += new SomeEventHandler<Structure, StructureChangedEventArgs>(sBrowse.Structure_ChangedEvent);
            optExplore.AttachTo(w.Structure);
            w.Structure.ChangedEvent += new SomeEventHandler<Structure, StructureChangedEventArgs>(filthMonger.structure_ChangedEvent);
        }

        void w_ModeChangeRequested(WorkModes p) {
            this.Synapse.SwitchMode(p);
        }

        /// <summary>
        /// Undoes only the Sync subscription and the batch pane attachment; the handlers added to
        /// w.Structure and to w's own events stay subscribed. Removing with a new delegate works
        /// because delegates with the same target and method compare equal.
        /// </summary>
        public void DetachWorkArea(WorkArea w) {
            Sync -= new DeSyncedHandeler(w.SyncGui);
            optExplore.Detach();
        }

        /// <summary>
        /// Marks the solution dirty only for changes that StructureProcessor.PermanentChange
        /// accepts.
        /// </summary>
        void Structure_ChangedEvent(Structure sender, StructureChangedEventArgs e) {
            if (StructureProcessor.PermanentChange(e))
                dirty = true;

        }

        #region ActiveWorkArea

        /// <summary>
        /// Last work area passed to OnActiveWorkAreaChanged; it is read through ActiveWorkArea.
        /// </summary>
        WorkArea aw;
        /// <summary>
        /// aw is updated only when at least one handler is subscribed. It is updated before the
        /// handlers run, so they see the new value through ActiveWorkArea. The catch rethrows
        /// unchanged, so a handler exception reaches the caller.
        /// </summary>
        internal void OnActiveWorkAreaChanged(WorkArea nowActive) {
            if (activeWorkAreaChangedHandler != null) {
                try {
                    aw = nowActive;
                    activeWorkAreaChangedHandler(nowActive);
                } catch (System.Exception) {
                    throw;
                }
            }
        }

        internal WorkArea ActiveWorkArea {
            get { return aw; }
        }

        #endregion


        #region Accessors
        public Synapse Synapse {
            get {
                return dad;
            }
        }

        public PostProcessBank PostProcessBank {
            get {
                return ppbank;
            }
            set {
                ppbank = value;
            }
        }


        public BatchPane OptExplorer {
            get {
                return optExplore;
            }
            // value must not be null, because its SyncGui is subscribed right after the
            // assignment. The previous pane is unsubscribed first, so a swap leaves only the new
            // pane on Sync.
            set {
                if (optExplore != null) {
                    Sync -= new DeSyncedHandeler(optExplore.SyncGui);
                }
                optExplore = value;
                Sync += new DeSyncedHandeler(optExplore.SyncGui);
            }
        }

        public StatisticsPane StatPane {
            get {
                return stats;
            }
            // Same swap as OptExplorer: the old pane leaves Sync and the new, non-null pane joins
            // it.
            set {
                if (stats != null) {
                    Sync -= new DeSyncedHandeler(stats.SyncGui);
                }
                stats = value;
                Sync += new DeSyncedHandeler(stats.SyncGui);
            }
        }

        public FilterBonk FilterBank {
            get {
                return fib;
            }
            set {
                fib = value;
            }
        }


        public FilterStackManager FilterStack {
            get {
                return fis;
            }
            set {
                fis = value;
            }
        }
        public PropertyBrowser PropertyViewer {
            get { return propViewer; }
            set { propViewer = value; }
        }

        public ProgressViewer ProgressViewer {
            get { return progressView; }
            // Swaps the viewer on both ActiveWorkAreaChanged and Sync; value must not be null.
            set {
                if (progressView != null) {
                    ActiveWorkAreaChanged -= new ActiveWorkAreaChangedHandler(progressView.ActiveWorkAreaChanged);
                    Sync -= new DeSyncedHandeler(progressView.SyncGui);
                }

                progressView = value;

                ActiveWorkAreaChanged += new ActiveWorkAreaChangedHandler(progressView.ActiveWorkAreaChanged);
                Sync += new DeSyncedHandeler(progressView.SyncGui);
            }
        }


        public ComponentSidebar ComponentSidebar {
            get { return theSideBar; }
            set { theSideBar = value; }
        }


        public ValidationList ValidationList {
            get { return theBottomBar; }
            set { theBottomBar = value; }
        }

         public ErrorHandler ErrorHandler {
            get { return tErrorHandler; }
            set { tErrorHandler = value; }
        }

        public InputManager InputManager {
            get { return inpman; }
            set { inpman = value; }
        }

        public SolutionIntruder SolutionIntruder {
            get { return sin; }
            set { sin = value; }
        }


        public Solution Solution {
            get { return sol; }
            set { sol = value; }
        }
        #endregion
    

        #region MyRegion
        /// <summary>
        /// Repaints the components of every work area.
        /// </summary>
        public void ReDraw() {
            foreach (WorkArea w in sol.GetWorkAreas())
                w.ReDrawComponents();
        }

        bool ocupied;
        /// <summary>
        /// Runs every Sync subscriber once. ocupied blocks re-entry, so a SyncGui call made from
        /// inside a handler returns at once. An exception stops the remaining handlers of that call
        /// and is discarded. ocupied is cleared afterwards either way, so later calls still run.
        /// </summary>
        public void SyncGui() {
            if (syncHandler != null && !ocupied) {
                ocupied = true;
                try {
                    syncHandler();
                } catch (System.Exception) { }
                ocupied = false;
            }
        }
        #endregion

        /// <summary>
        /// Forwards the chosen type to the Synapse's active work area, not to the aw tracked here.
        /// </summary>
        private void ppbank_PreprocessModeChanged(SideBar sender, System.Type e) {
            dad.ActiveWorkArea.ReceiveTypeFromBar(e);
        }
    }
}
