using System;
using System.Threading;
using Jaltavan.Core;
using Jaltavan.Learning;

namespace Jaltavan.Plugins.Optimization {
    /// <summary>
    /// Runs a batch optimization: steps the core through its exemplars on the structure, in a
    /// thread of its own, until it is paused or halted or the core has done its exemplars.
    /// </summary>
    public class BasicOptimaHelmsman : Helmsman {
        ExemplarStepper core;
        Structure host;
        FitnessProvider fp;
        Thread runner;
        volatile bool stop;

        /// <summary>
        /// How long Halt waits for the running exemplar to end, in milliseconds.
        /// </summary>
        int patience = 3000;

        public BasicOptimaHelmsman(ExemplarStepper core, Structure host, FitnessProvider fp) {
            this.core = core;
            this.host = host;
            this.fp = fp;
        }

        #region Helmsman Members

        /// <summary>
        /// Starts stepping the exemplars; does nothing while already running.
        /// </summary>
        public void Run() {
            if (runner != null) {
                return;
            }
            stop = false;
            runner = new Thread(Steps);
            runner.IsBackground = true;
            runner.Start();
        }

        private void Steps() {
            try {
                while (!stop) {
                    core.StepExemplar(host, fp);
                }
            }
            catch (Exception e) {
                host.OnErrorDetected("Optimization", e.Message, ErrorAlert.Error);
            }
            finally {
                runner = null;
            }
        }

        /// <summary>
        /// Stops after the exemplar that is running.
        /// </summary>
        public void Pause() {
            stop = true;
        }

        /// <summary>
        /// Stops the training of the running exemplar too and waits for the thread to end.
        /// </summary>
        public void Halt() {
            stop = true;
            Thread t = runner;
            if (t == null || t == Thread.CurrentThread) {
                return;
            }
            host.ControlSystem.Pause();
            t.Join(patience);
        }

        public void StepEpoch() {
            core.StepExemplar(host, fp);
        }

        public void StepSample() {
            StepEpoch();
        }

        #endregion

        /// <summary>
        /// Starts the exemplars over.
        /// </summary>
        public void Reset() {
            Halt();
            core.CurrentExemplar = 0;
        }

        /// <summary>
        /// The core has done its exemplars and loaded the best: the run ends there.
        /// </summary>
        public void HandleOptimizationDone(bool done, object sender) {
            stop = true;
        }
    }
}
