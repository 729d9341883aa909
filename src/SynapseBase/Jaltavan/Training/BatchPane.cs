using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Jaltavan.Core;
using System.Xml;
using Jaltavan.Learning;
using DevComponents.DotNetBar;
using System.Runtime.CompilerServices;


namespace Jaltavan.Training
{
    public partial class BatchPane : UserControl, Attachable<Structure>, DeSynced, UniqueItem
    {
        public BatchPane()
        {
            InitializeComponent();
        }

        public BatchPane(Nexus nex)
        {
            InitializeComponent();
            this.nex = nex;
            batchList.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(batchList_ItemSelectionChanged);
            nex.Solution.SolutionChanged += new SomeEventHandler<Solution, SolutionChangedEventArgs>(Solution_SolutionChanged);

            LoadOptimizers();
        }


        protected Structure host;
        protected Nexus nex;
        protected Bar activeBar;
        BatchProcessor active;
        #region Events

        /// <summary>
        /// Only a closed solution is handled. It drops the active processor and rebuilds the list
        /// from fresh instances.
        /// </summary>
        void Solution_SolutionChanged(Solution sender, SolutionChangedEventArgs e)
        {
            if (e.Reason == SolutionChangedReason.SolutionClosed)
            {
                Disable();
                LoadOptimizers();
            }
        }
        private void batchList_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
        }



        #endregion

        #region Attachable<Structure> Members

        public void AttachTo(Structure host)
        {
            this.host = host;
            host.ChangedEvent += new SomeEventHandler<Structure, StructureChangedEventArgs>(host_ChangedEvent);
        }

        void host_ChangedEvent(Structure sender, StructureChangedEventArgs e)
        {
        }


        /// <summary>
        /// Does nothing when not attached: a closing solution detaches each of its work areas, and
        /// the pane is attached to the last one only. A new delegate removes the earlier one
        /// because delegates compare equal by target and method.
        /// </summary>
        public void Detach()
        {
            if (host == null)
                return;
            host.ChangedEvent -= new SomeEventHandler<Structure, StructureChangedEventArgs>(host_ChangedEvent);
            host = null;
            return;
        }

        public void Reload()
        {
            LoadOptimizers();
        }

        #endregion

        public event SingleEventHandler<bool> BPActivationChanged;
        protected void OnBPActivationChanged(bool bpa)
        {
            // Subscriber exceptions are swallowed so that Disable still finishes and resets the
            // button text.
            if (BPActivationChanged != null)
                try
                {
                    BPActivationChanged(bpa);
                }
                catch
                {
                }
        }

        /// <summary>
        /// Hides every content control except the list, then rebuilds the list. Each call creates
        /// new processor instances and a new 32x32 image list.
        /// </summary>
        protected void LoadOptimizers()
        {
            foreach (Control c in mainContainer.ContentPanel.Controls)
            {
                if (c != batchList)
                {
                    c.Visible = false;
                }
            }
            batchList.Items.Clear();
            batchList.View = View.LargeIcon;
            {
                ImageList il = new ImageList();
                il.ImageSize = new Size(32, 32);
                batchList.LargeImageList = il;

                {

                    {
                        for (int i = 0; i < GSysLib.BatchProcessorLib.Length; i++)
                        {
                            BatchProcessor bp = (BatchProcessor)GSysLib.BatchProcessorLib.GetNewInstance(GSysLib.BatchProcessorLib[i]);
                            il.Images.Add(bp.GetMediumIcon());
                            // Image index i matches processor i because exactly one icon is added
                            // per processor, in the same order.
                            ListViewItem lvi = new ListViewItem(bp.Name, i);
                            lvi.Tag = bp;
                            batchList.Items.Add(lvi);
                        }
                        batchList.Visible = true;
                    }
                }
            }
        }

        private void batchList_DoubleClick(object sender, EventArgs e)
        {
            LoadSelected();
        }

        XmlDocument cs;

        /// <summary>
        /// Acts as a toggle. With a processor active, it disables it, restores the control system
        /// from the saved XML if there is one, and clears the saved copy. Otherwise it loads the
        /// selected processor, but only while the list is showing.
        /// </summary>
        private void enableButton_Click(object sender, EventArgs e)
        {
            if (active != null)
            {
                Disable();
                if (cs != null)
                    nex.ActiveWorkArea.Structure.ControlSystem.FromXml(cs);
                cs = null;
                return;
            }
            if (batchList.Visible) LoadSelected();

        }

        /// <summary>
        /// Activates the processor selected in the list: the structure's control system is saved
        /// so that disabling restores it, the processor is attached to the active work area's
        /// structure and its control replaces the list. Nothing happens without a selection.
        /// </summary>
        private void LoadSelected()
        {
            if (active != null || batchList.SelectedItems.Count == 0)
                return;
            BatchProcessor bp = (BatchProcessor)batchList.SelectedItems[0].Tag;
            Structure s = nex.ActiveWorkArea.Structure;
            cs = s.ControlSystem.ToXml();
            bp.AttachTo(s);
            // The processor's view shoots its settings when clicked; they go to the settings browser.
            if (bp is SettingsDischarger)
                (bp as SettingsDischarger).SettingsShot += nex.SettingBrowser.DirectSet;
            active = bp;
            batchList.Visible = false;
            active.Control.Dock = DockStyle.Fill;
            this.mainContainer.ContentPanel.Controls.Add(active.Control);
            active.Control.Visible = true;
            // The processor's view lists the structure's settings to optimize.
            if (active.Control is Activatable<Structure>)
                (active.Control as Activatable<Structure>).Activate(s);
            OnBPActivationChanged(true);
            enableButton.Text = "Disable";
        }

        /// <summary>
        /// Does nothing when no processor is active. The processor is terminated before its control
        /// is removed, and the list gets fresh processors: one is attached once, its view keeping
        /// the helmsman and core of that attachment. The event is raised after active is cleared,
        /// so handlers see no active processor.
        /// </summary>
        private void Disable()
        {
            if (active == null)
                return;
            active.Terminate();
            if (active is SettingsDischarger)
                (active as SettingsDischarger).SettingsShot -= nex.SettingBrowser.DirectSet;
            active.Control.Visible = false;
            this.mainContainer.ContentPanel.Controls.Remove(active.Control);
            LoadOptimizers();
            active = null;
            OnBPActivationChanged(false);
            enableButton.Text = "Enable";
        }


        #region DeSynced Members

        public void ReDraw()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void SyncGui()
        {
            // Forwards only when the active processor's control is itself DeSynced.
            if (active != null && active.Control is DeSynced)
                (active.Control as DeSynced).SyncGui();
        }

        #endregion

        #region UniqueItem Members

        /// <summary>
        /// Fixed once per instance, so GUID returns the same string for the life of the pane.
        /// </summary>
        Guid guid = Guid.NewGuid();
        public string GUID
        {
            get { return guid.ToString(); }
        }

        #endregion
    }
}
