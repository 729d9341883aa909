/*
 * Collects the input-buffer containers found at the lowest level of each group in a host structure
 * and keeps one of them active. It reads output and target signals from that container by stepping
 * the paused control system through pinned training and validation epochs, with updates suppressed
 * while it does so. AttachTo stores the host, subscribes to its changes and calls Activate, which
 * rebuilds the container lists and raises Activated. FindOutputStage records the invertible column
 * operators of scale-depot sources feeding each port in info, and GetAll and UnStage use them to
 * undo scaling on copies of buffered signals. DeNormalize separately reverses a Normalizer.
 * EnsureFreshness fills the shared buffer that GetOutput, GetTarget and GetError read, and errors
 * come from the assigned ErrorMetric.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Jaltavan.Plugins;
using Jaltavan.Core;
using System.Drawing;
using Jaltavan.Plugins.Properties;
using Jaltavan.Learning;
using Jaltavan.Maths;
using Jaltavan.Data;

namespace Jaltavan.Plugins {
    public class ErrorAnalyzer : Atom, PostProcessor, PostProcessLink, IPlugin, Activatable<object>, DeSynced {

        public ErrorAnalyzer() {
        }

        #region IPlugin members
        /// <summary>
        /// Builds the control on first access and forwards its pLink selections through
        /// SelectionMade; until then eac is null, so host_ChangedEvent has nothing to mark dirty.
        /// </summary>
        public System.Windows.Forms.Control Control {
            get {
                if (eac == null) {
                    eac = new EAControl(this);
                    eac.pLink.SelectionMade +=new SomeEventHandler<Jaltavan.Data.DataUnit, Jaltavan.Data.IndexedDataUnit>(pLink_SelectionMade);
                }
                return eac;
            }
        }

        public string GUID {
            get {
                return gid.ToString();
            }
        }

        public string Description {
            get {
                return desc;
            }
        }

        public void AttachTo(Jaltavan.Core.Structure host) {
            // The host must be stored before Activate runs, because Activate walks
            // activestruct.Groups.
            activestruct = host;
			
			
            host.ChangedEvent += host_ChangedEvent;
            Activate(this);
        }

		private void host_ChangedEvent(Structure sender, StructureChangedEventArgs e)
		{
			// Only changes that StructureProcessor.PermanentChange reports as permanent mark the
			// control dirty, and only once the control exists.
			if (Jaltavan.Core.StructureProcessor.PermanentChange(e))
				if (eac != null)
					eac.dirty=true;
		}

        public void Detach() { 
           
		
        }

        public string Name {
            get { return "Error Analyzer"; }
        }

        public Image GetSmallIcon() {
            return Resources.erra16;
        }

        public Image GetMediumIcon() {
            return Resources.erra32;
        }

        public Image GetLargeIcon() {
            return Resources.erra64;
        }

        public System.Version RequiredVersion {
            get { return new Version(2, 3); }
        }
        #endregion

        #region IActivator members
        public void Activate(object activator) {
            // ibcs and boxes are cleared and refilled together, so index k in each list refers to
            // the same box and its container component.
            ibcs.Clear();
            boxes.Clear();

            GPlugBox[] all;

            foreach (Group g in activestruct.Groups) {
                all = g.GetLowestLevel();
                foreach (GPlugBox b in all) {
                    if ((b as Box).Component is InputBufferContaier) {
                        ibcs.Add((b as Box).Component as InputBufferContaier);
                        boxes.Add(b);
                    }
                }
            }

            // Keeps the previous active container and box when they are still present; otherwise
            // it falls back to the first entry, or to null when nothing was found. Example: the
            // old ac was removed from the structure and two containers remain, so ac becomes
            // ibcs[0].
            if (ibcs.Count == 0)
                ac = null;

            if (boxes.Count == 0)
                zheBox = null;


            if (ac == null && ibcs.Count > 0)
                ac = ibcs[0];

            if (ac != null && ibcs.Count > 0 && !ibcs.Contains(ac))
                ac = ibcs[0];

            if (zheBox == null && boxes.Count > 0)
                zheBox = boxes[0];
            else if (zheBox != null && boxes.Count > 0 && !boxes.Contains(zheBox))
                zheBox = boxes[0];

            // Activated fires at the end of every rebuild, including the one triggered by
            // AttachTo.
            OnActivated();
        }

        /// <summary>
        /// For each container port, gathers the link ends whose source box has an entry in the
        /// scale depot. It then sets info[p] to the operator array of the first source, kept only
        /// if each further source's array matches it element by element. Example: port 0 fed by two
        /// depot sources with identical operators gives the first array, while one differing
        /// element gives null; ports without depot sources also get null.
        /// </summary>
        internal void FindOutputStage(InputBufferContaier ibc) {


            List<End<GPlugBox>>[] temp = new List<End<GPlugBox>>[ibc.PortCount];

            ScaleDataDepot depot = this.Context.ScaleDepot;

            GPlugBox bx = this.activestruct[(ibc as Atom).GUID];

            for (int p = 0; p < ibc.PortCount; p++) {
                foreach (GLink gl in this.activestruct.GetAllLinksTo(bx, p)) {
                    if (depot.Contains((gl.From as Box).GUID)) {
                        if (temp[p] == null)
                            temp[p] = new List<End<GPlugBox>>(2);
                        temp[p].Add(gl.FromEnd);
                    }
                }
            }

            for (int p = 0; p < temp.Length; p++) {
                if (temp[p] != null) {
                    // The depot is indexed by source box GUID and then by source port, giving one
                    // operator per column.
                    info[p] = temp[p].Count <= 0 ? null : depot[(temp[p][0].Target as Box).GUID][temp[p][0].Port];

                    for (int q = 1; info[p] != null && q < temp[p].Count; q++) {
                        InvertableColumnOperatorInfo[] tmp = depot[(temp[p][q].Target as Box).GUID][temp[p][q].Port];
                        for (int i = 0; i < tmp.Length; i++) {
                            if (!info[p][i].SameAs(tmp[i])) {
                                info[p] = null;
                                break;
                            }
                        }
                    }

                } else {
                    info[p] = null;
                }
            }
            virgin = true;
        }

        /// <summary>
        /// Looks for normalizers linked directly into the container. One gives that normalizer,
        /// none gives null, and several are kept only if every neighbouring pair agrees on target
        /// range and per-column source ranges. Because equality chains through neighbours, all of
        /// them agree. Mean and Stdv are not compared.
        /// </summary>
        internal void FindNormalizer(InputBufferContaier ibc) {

            List<Normalizer> lis = new List<Normalizer>();

            foreach (GLink gl in this.activestruct.GLinks) {
                if ((gl.From as Box).Component is Normalizer && (gl.To as Box).Component == ibc) {
                    lis.Add((gl.From as Box).Component as Normalizer);
                }
            }

            if (lis.Count == 1) {
                norman = lis[0];
                return;
            } else if (lis.Count == 0) {
                norman = null;
                return;
            }


            bool ok = true;

            for (int i = 0; i < lis.Count - 1; i++) {
                ok &= lis[i].TargetMin == lis[i + 1].TargetMin;
                ok &= lis[i].TargetMax == lis[i + 1].TargetMax;
                for (int ii = 0; ii < lis[i].SourceMax.Length; ii++) {
                    ok &= lis[i].SourceMax[ii] == lis[i + 1].SourceMax[ii];
                    ok &= lis[i].SourceMin[ii] == lis[i + 1].SourceMin[ii];
                }
            }

            if (ok) {
                norman = lis[0];
            } else {
                norman = null;
            }
        }

        /// <summary>
        /// Works on a clone, so the incoming signal is left unchanged. The scaling step is undone
        /// first and the normalizing step second; both run when both flags are set.
        /// </summary>
        internal Signal DeNormalize(Normalizer nm, Signal ns) {

            Signal s = ns.SClone();
            Matrix m = s.Data;

            if (nm.IsScaling) {
                double max = nm.TargetMax;
                double min = nm.TargetMin;
                for (int i = 0; i < m.Columns; i++) {
                    double m2 = nm.SourceMax[i];
                    double m1 = nm.SourceMin[i];
                    Matrix t = m[false, i];
                    // Maps a value from the target range [min,max] back to the column's source
                    // range [m1,m2]. Example: min=-1, max=1, m1=0, m2=10 and t=0 give
                    // (0+1)*(10/2)+0 = 5. A column whose source range is a single value is filled
                    // with that value.
                    t = m1 != m2 ? (t - min) * ((m2 - m1)/(max - min)) + m1 : t.Fill(m2);
                    m[false, i] = t;
                }
                s.Data = m;
            }

            if (nm.IsNormalizing) {
                Matrix mean = nm.Mean;
                Matrix stdv = Matrix.Pow(nm.Stdv.MClone(), nm.Exponent);
                // Reverses standardisation: each row is multiplied pointwise by Stdv raised to
                // Exponent and then Mean is added, both tiled to the row count.
                m = m.Pointprod(Matrix.Tile(stdv, m.Rows, 1)) + Matrix.Tile(mean, m.Rows, 1);
                s.Data = m;
            }
            return s;
        }

        /// <summary>
        /// Runs only when the control system is paused and validates. It fills both arrays from two
        /// pinned epochs, one for training and one for validation, and returns false with null
        /// arrays otherwise.
        /// </summary>
        internal bool ReadData(InputBufferContaier ibc, out Signal[] trainingData, out Signal[] validationData) {
            trainingData = validationData = null;

            if (!activestruct.ControlSystem.Paused)
                return false;

            if (!activestruct.ControlSystem.Validate())
                return false;

            bool cond = activestruct.ControlSystem.NoUpdate;
            bool retVal;

            try {

                cond = activestruct.ControlSystem.NoUpdate;
                // NoUpdate is forced on for the steps below and put back to its prior value on
                // both the success and failure paths.
                activestruct.ControlSystem.NoUpdate = true;
                

                // An unfinished epoch is completed first, so each pinned epoch that follows starts
                // at an epoch boundary.
                if (!activestruct.ControlSystem.EpochCompleted)
                    activestruct.ControlSystem.StepEpoch();




                ibc.InputBufferingEnabled = true;



                activestruct.ControlSystem.PinnNextEpochAs(SetType.TrainingSet);
                activestruct.ControlSystem.StepEpoch();

                // Buffering was enabled before the training epoch, so this reads what the
                // container received during that epoch.
                trainingData = ibc.GetBufferedInputs();

                activestruct.ControlSystem.PinnNextEpochAs(SetType.ValidationSet);
                activestruct.ControlSystem.StepEpoch();

                validationData = ibc.GetBufferedInputs();


                activestruct.ControlSystem.NoUpdate = cond;


                retVal = true;
            }
            catch {
                trainingData = null;
                validationData = null;
                activestruct.ControlSystem.NoUpdate = cond;
                
                this.OnErrorDetected("Could not execute", "Error analysis could not be executed. Check system",
                    ErrorAlert.ExecutionFailure, ErrorReportStyle.Timeout);
                retVal = false;
            }

            return retVal;
        }


        /// <summary>
        /// Works like ReadData but keeps only the validation epoch. The training epoch runs with
        /// the container's existing buffering setting; buffering is then forced on for the
        /// validation epoch only and restored afterwards. The result is stored in the shared buffer
        /// field as well as in buf.
        /// </summary>
        internal bool EnsureFreshness(InputBufferContaier ibc, out Signal[] buf) {

            // buffer is cleared at entry, so any early return leaves GetOutput, GetTarget and
            // GetError returning null until a later successful call.
            buffer = buf = null;

            if (ibc == null) return false;

            if (!activestruct.ControlSystem.Paused)
                return false;

            if (!activestruct.ControlSystem.Validate())
                return false;

            bool cond = activestruct.ControlSystem.NoUpdate;
            bool isset = ibc.InputBufferingEnabled;
            bool retVal;

            try {

                cond = activestruct.ControlSystem.NoUpdate;
                activestruct.ControlSystem.NoUpdate = true;

                activestruct.ControlSystem.PinnNextEpochAs(SetType.TrainingSet);
                activestruct.ControlSystem.StepEpoch();

                activestruct.ControlSystem.PinnNextEpochAs(SetType.ValidationSet);

                isset = ibc.InputBufferingEnabled;

                ibc.InputBufferingEnabled = true;
                activestruct.ControlSystem.StepEpoch();


                buffer = ibc.GetBufferedInputs();

                ibc.InputBufferingEnabled = isset;
                buf = buffer;

                activestruct.ControlSystem.NoUpdate = cond;

                retVal = true;
            }
            catch {
                buf = null;
                ibc.InputBufferingEnabled = isset;
                activestruct.ControlSystem.NoUpdate = cond;
                
                this.OnErrorDetected("Could not execute", "Error analysis could not be executed. Check system",
                   ErrorAlert.ExecutionFailure, ErrorReportStyle.Timeout);
                retVal = false;
            }

            return retVal;
        }


        public Structure ActiveStruct {
            get {
                return activestruct;
            }
            set {
                activestruct = value;
            }
        }

        /// <summary>
        /// Expects exactly two signals, output then target, and works on clones with null entries
        /// replaced by empty signals. Each port's operators are inverted on its own signal; when
        /// one port has none, the other port's are used. Example: info[0] null and info[1] set
        /// means both signals are inverted with info[1].
        /// </summary>
        internal Signal[] UnStage(Signal[] s) {
            if (s.Length != 2)
                throw new ArgumentOutOfRangeException("s", "Component must have no more and no less than two ports");

            Signal[] ret = Signal.Clone(s);

            ret[0] = ret[0] == null ? new Signal() : ret[0];
            ret[1] = ret[1] == null ? new Signal() : ret[1];

            if (info[0] != null)
                MatrixOperator.InvertOperation(ret[0].Data, info[0]);
            else if (info[1] != null)
                MatrixOperator.InvertOperation(ret[0].Data, info[1]);

            if (info[1] != null)
                MatrixOperator.InvertOperation(ret[1].Data, info[1]);
            else if (info[0] != null)
                MatrixOperator.InvertOperation(ret[1].Data, info[0]);

            return ret;
        }


        /// <summary>
        /// Applies the same inversion as UnStage, but to a clone of the shared buffer. The
        /// container is used only for its port count and name in the check. A null buffer yields
        /// null output and target.
        /// </summary>
        private void GetAll(InputBufferContaier ibc, out Signal output, out Signal target) {
            if (ibc == null)
                throw new ArgumentNullException("InputBufferContainer", "Can't be null");

            if (buffer == null) {
                output = target = null;
                return;
            }

            Signal[] all = Signal.Clone(buffer);

            if (all.Length != 2 || ibc.PortCount != 2)
                throw new ArgumentOutOfRangeException(ibc.Name, "Component must have no more and no less than two ports");



            output = all[0] == null ? new Signal() : all[0];
            target = all[1] == null ? new Signal() : all[1];

            if (info[0] != null)
                MatrixOperator.InvertOperation(output.Data, info[0]);
            else if (info[1] != null)
                MatrixOperator.InvertOperation(output.Data, info[1]);

            if (info[1] != null)
                MatrixOperator.InvertOperation(target.Data, info[1]);
            else if (info[0] != null)
                MatrixOperator.InvertOperation(target.Data, info[0]);
        }

        /// <summary>
        /// Each call reruns GetAll, cloning and inverting the buffer again, so results from
        /// separate calls are independent copies.
        /// </summary>
        public Signal GetOutput() {
            if (ac == null) return null;

            Signal output;
            Signal target;

            GetAll(ac, out output, out target);
            return output;
        }

        public Signal GetTarget() {
            if (ac == null) return null;

            Signal output;
            Signal target;

            GetAll(ac, out output, out target);
            return target;
        }

        /// <summary>
        /// Returns null when no container is active or no buffer has been read; otherwise the
        /// result comes from erm, which has no value until ActiveErrorMetric is set.
        /// </summary>
        public Signal GetError() {
            if (ac == null) return null;

            Signal output;
            Signal target;

           
            GetAll(ac, out output, out target);

            if (output == null || target == null)
                return null;

            return erm.GetError(output, target);
        }

        /// <summary>
        /// This overload skips the buffer and the operator inversion and passes the given signals
        /// straight to the metric.
        /// </summary>
        public Signal GetError(Signal output, Signal target) {
            return erm.GetError(output, target);
        }

        /// <summary>
        /// Activate clears and refills whichever list is assigned here.
        /// </summary>
        public List<InputBufferContaier> ContainerList {
            get {
                return ibcs;
            }
            set {
                ibcs = value;
            }
        }

        public InputBufferContaier ActiveContainer {
            get {
                return ac;
            }
            // The assigned container is not checked against ibcs; the next Activate replaces it
            // with ibcs[0] if it is not in the list.
            set {
                ac = value;
            }
        }

        public ErrorMetric ActiveErrorMetric {
            get {
                return erm;
            }
            set {
                erm = value;
            }
        }

        public Normalizer Normalizer {
            get {
                return norman;
            }
        }

        #endregion

        public void ReDraw() {
            this.eac.ReDraw();
        }

        public void SyncGui(){
        	this.eac.SyncGui();
        }

        public event Jaltavan.Core.SomeEventHandler<Jaltavan.Data.DataUnit, Jaltavan.Data.IndexedDataUnit> SelectionMade;

        void pLink_SelectionMade(Jaltavan.Data.DataUnit sender, Jaltavan.Data.IndexedDataUnit e) {        
            this.OnSelectionMade(sender, e);
        }

        /// <summary>
        /// Exceptions thrown by subscribers are swallowed, so a failing handler does not propagate
        /// back into the control's pLink event.
        /// </summary>
        void OnSelectionMade(Jaltavan.Data.DataUnit d, Jaltavan.Data.IndexedDataUnit id) {
            try {
                if (SelectionMade != null)
                    SelectionMade(d, id);
            } catch { 
            }
        }

        #region Members
        protected static Random rr = new Random();
        protected const string desc = "Error Analysis Plugin";
        protected System.Guid gid = System.Guid.NewGuid();
        protected List<InputBufferContaier> ibcs = new List<InputBufferContaier>();
        protected List<GPlugBox> boxes = new List<GPlugBox>();
        protected EAControl eac;
        private Structure activestruct;
        protected InputBufferContaier ac;
        protected GPlugBox zheBox;
        protected ErrorMetric erm;
        private Normalizer norman;
        /// <summary>
        /// One slot per container port, filled by FindOutputStage; a null slot means no consistent
        /// operator set was found for that port.
        /// </summary>
        private Jaltavan.Maths.InvertableColumnOperatorInfo[][] info = new InvertableColumnOperatorInfo[2][];
        private bool virgin = true;



        /// <summary>
        /// Carries the container and its buffered inputs when OnDataReloaded runs.
        /// </summary>
        internal event SomeEventHandler<InputBufferContaier, Signal[]> DataReloaded;
        /// <summary>
        /// Carries the full container list and the active container after each Activate.
        /// </summary>
        internal event SomeEventHandler<List<InputBufferContaier>, InputBufferContaier> Activated;

        public void OnActivated() {
            if (Activated != null) {
                try {
                    Activated(ibcs, ac);
                }
                catch (Exception) {
                    throw;
                }
            }
        }
        /// <summary>
        /// The validation-epoch inputs last read by EnsureFreshness; GetAll clones it and never
        /// modifies it.
        /// </summary>
        private Signal[] buffer;

        /// <summary>
        /// Reads the active container's current buffered inputs directly rather than the shared
        /// buffer field, so subscribers receive data without the info inversion applied.
        /// </summary>
        public void OnDataReloaded() {
            if (ac == null)
                return;

            if (DataReloaded != null) {
                try {
                    Signal[] tmp = ac.GetBufferedInputs();
                    DataReloaded(ac, tmp);
                }
                catch (Exception) {
                    throw;
                }
            }
        }
        #endregion


    }

}
