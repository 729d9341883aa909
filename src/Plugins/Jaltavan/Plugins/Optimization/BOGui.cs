/*
 * Hosts an optimization run in a split view. The top panel starts with an OptimaTree, which also
 * serves as the core's PimpFilter for choosing which parameters are optimized, and swaps it for a
 * progress view while a run goes on. The toolbar buttons drive the run through hsm (Run, Halt,
 * Reset) and dad (Reset, OnSettingsShot, Core.SetBest), and each handler sets the enabled state of
 * all four buttons. Per-exemplar results arrive through the core's exemplarDone event and go to
 * the progress view, which draws them when SyncGui is called. Activate supplies the structure that
 * the best button writes into.
 */
using System;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Learning;

namespace Jaltavan.Plugins.Optimization {
    public partial class BOGui<T> : UserControl, Activatable<Structure>, DeSynced {
        OptimaTree ot;
        /// <summary>
        /// Null until the first click on play, so Core_exemplarDone and SyncGui do nothing before
        /// then.
        /// </summary>
        CustomProgressUI op;

        SupervisedBatchOptimizer<T> dad;
        Helmsman hsm;
        Structure str;

        public BOGui() {
            InitializeComponent();
        }

        protected override void OnVisibleChanged(EventArgs e) {
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Subscribes to the core's per-exemplar event before any run starts, and leaves only play
        /// enabled until one does.
        /// </summary>
        public BOGui(SupervisedBatchOptimizer<T> dad, Helmsman hsm) : this() {
            this.dad = dad;
            this.hsm = hsm;
            dad.Core.exemplarDone += new SomeEventHandler<int, double>(Core_exemplarDone);
            
            ot = new OptimaTree(dad);
            this.sCont.Panel1.Controls.Add(ot);
            ot.Dock = DockStyle.Fill;
            ot.Visible = true;
            ot.Parent = this.sCont.Panel1;

            pauseButton.Enabled = false;
            stopButton.Enabled = false;
            bestButton.Enabled = false;
        }

        void Core_exemplarDone(int ex, double fitt) {
            if (op != null) {
                op.Exemplars = dad.Core.Exemplars;
                op.SetExemplar(ex);
                op.SetFitness(fitt, ex);
            }
        }

        #region Activatable<Structure> Members

        /// <summary>
        /// Stores the structure for the best button and makes the tree the core's parameter filter;
        /// the change subscription lets edits to the structure halt a running optimization.
        /// </summary>
        public void Activate(Structure activator) {
            ot.Activate(activator);
            str = activator;
            dad.Core.PimpFilter = ot;
            activator.ChangedEvent += new SomeEventHandler<Structure, StructureChangedEventArgs>(activator_ChangedEvent);
        }

        void activator_ChangedEvent(Structure sender, StructureChangedEventArgs e) {
            // An empty change list carries nothing to check.
            if (e.Info.Length < 1) {
                return;
            }
            else {
                // A permanent or property change halts the run as pause does, then brings the tree
                // back with its settings reloaded; any exception in this handler is swallowed.
                if (StructureProcessor.PermanentChange(e) || e.Info[0].Change == Structure.Change.GenericComponentPropertyChanged) {
                    try {
                        this.pauseButton_Click(this, new EventArgs());
                        if (op is Control) {
                            (op as Control).Visible = false;
                        }
                        ot.Visible = true;
                        ot.LoadSettings();
                    } catch {
                    }
                }
            }
        }
        #endregion

        private void playButton_Click(object sender, EventArgs e) {
            // A failed validation leaves the buttons and views as they are.
            if (!dad.Validate()) {
                return;
            }
            pauseButton.Enabled = true;
            stopButton.Enabled = true;
            playButton.Enabled = false;
            bestButton.Enabled = true;
            dad.Core.PimpFilter = ot;

            #region Hack to allow custom progressUIS
            // The optimizer's own progress UI is used when it offers one; otherwise a new
            // OptProgress is made for this run.
            if (dad.Core.Optimizer is CustomProgressUIHolder) {
                op = (dad.Core.Optimizer as CustomProgressUIHolder).CustomUI;
            }
            else {
                op = new OptProgress<T>(dad.Core.Optimizer);
            }

            // Only a progress UI that is a Control is shown, in place of the tree; one that is not
            // a Control still receives the event updates.
            if (op is Control) {
                var c = op as Control;
                ot.Visible = false;
                this.sCont.Panel1.Controls.Add(c);
                c.Dock = DockStyle.Fill;
                c.Visible = true;
            }
            #endregion

            hsm.Run();
        }

        private void pauseButton_Click(object sender, EventArgs e) {
            pauseButton.Enabled = true;
            stopButton.Enabled = true;
            playButton.Enabled = true;
            bestButton.Enabled = true;
            hsm.Halt();
        }

        private void stopButton_Click(object sender, EventArgs e) {
            pauseButton.Enabled = false;
            stopButton.Enabled = true;
            playButton.Enabled = true;
            bestButton.Enabled = false;
            hsm.Halt();
            // Unlike pause, stop also resets the helmsman and the optimizer, then puts the tree
            // view back.
            hsm.Reset();
            dad.Reset();
            dad.OnSettingsShot();

            #region Hack to allow custom progressUIS
            if (op is Control) {
                (op as Control).Visible = false;
            }
            ot.Visible = true;
            #endregion
        }

        private void bestButton_Click(object sender, EventArgs e) {
            pauseButton.Enabled = true;
            stopButton.Enabled = true;
            playButton.Enabled = true;
            bestButton.Enabled = true;
            // Writes the optimizer's best population into the structure from Activate, without
            // halting the run.
            dad.Core.SetBest(str);
        }

        #region DeSynced Members

        public void ReDraw() {
            throw new Exception("The method or operation is not implemented.");
        }

        public void SyncGui() {
            if (op != null) {
                op.SyncGui();
            }
        }
        #endregion

        /// <summary>
        /// Any click on the toolstrip calls OnSettingsShot.
        /// </summary>
        private void toolStrip1_MouseClick(object sender, MouseEventArgs e) {
            if (dad != null && dad != null) {
                dad.OnSettingsShot();
            }
        }
    }
}
