/*
 * Runs one exemplar of an optimization per StepExemplar call. Each call reads the selected
 * parameters out of a structure as a population, lets the optimizer propose a new one and writes
 * it back. It then trains the structure's control system and hands the resulting fitness and
 * population to the optimizer. Pimp finds the parameters, filtered by PimpFilter, along with a
 * translator for each. cex counts exemplars within a run and goes back to 0 after the last one,
 * when the best population is loaded into the structure. exemplarDone reports progress and
 * optimizationDone reports the end of a run.
 */
using System;
using System.Collections.Generic;
using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.Settings;

namespace Jaltavan.Plugins.Optimization {
    public class OptimaCore<T> : Atom, ExemplarStepper, SettingProvider, Validatable {
        BasicOptimizer<T> bo;
        PimpFilter pf;
        int cex;

        Pimp<T> daPimp = new Pimp<T>();

        /// <summary>
        /// Defaults: 10 exemplars per run and 100 training epochs for each.
        /// </summary>
        int exemplars = 10;
        int epex = 100;

        public event SomeEventHandler<bool, object> optimizationDone;
        public event SomeEventHandler<int, double> exemplarDone;

        public OptimaCore(BasicOptimizer<T> bo) {
            this.bo = bo;
        }

        #region Setters & Getters
        public int Exemplars {
            get { return exemplars; }
            set { exemplars = value; }
        }

        public int EpochsPerExemplar {
            get { return epex; }
            set { epex = value; }
        }

        /// <summary>
        /// Exceptions from handlers are swallowed so a failing listener does not abort the step.
        /// </summary>
        protected virtual void OnExemplarDone(double fitness) {
            if (exemplarDone != null) {
                try {
                    exemplarDone(cex, fitness);
                }
                catch {
                }
            }
        }

        public PimpFilter PimpFilter {
            get { return pf; }
            set { pf = value; }
        }
        #endregion

        #region ExemplarStepper Members


        public void StepExemplar(Structure s, FitnessProvider fp) {
            // Extract the current population
            OptimRef[] refs;
            T[] fromStruct = PopFromStruct(s, out refs, daPimp);

            // The first exemplar of a run seeds the best pair with the starting population and the
            // lowest double, so any later value compares above it.
            if (cex == 0) {
                bo.BestPopulation = fromStruct;
                bo.BestFitness = double.MinValue;
            }

            #region // Run optimizer
            T[] next = bo.GetPopulation(fromStruct);

            // The proposed values are written into the structure before training, so training runs
            // with them.
            PopToStruct(refs, next);
            #endregion

            try {
                // Training uses the CopyBest repair policy and stops after EpochsPerExemplar
                // epochs.
                s.ControlSystem.RepairPolicy = RepairPolicy.CopyBest;
                s.ControlSystem.MaxEpochs = EpochsPerExemplar;
                s.ControlSystem.Validate();
                s.ControlSystem.Run();

            }
            catch { 
                // If training throws, the step ends with no result: the optimizer is not told, no
                // event is raised, and cex is unchanged for the next call.
                return; 
            }
            // The population is read again so the values reported match the structure after
            // training.
            fromStruct = PopFromStruct(s, out refs, daPimp);
            
            // Extract the new fitness
            double f = fp.Fitness;
            // A non-finite fitness is replaced by the stored best pair; the best fitness is kept
            // inverted, so it is turned back into the error SetResult takes.
            if (double.IsNaN(f) || double.IsInfinity(f)) {
                fromStruct = bo.BestPopulation;
                f = FitnessInverter.Revert(bo.BestFitness);
            }

            // Report the result to the optimizer
            bo.SetResult(f, fromStruct);
            // The event carries cex before it is advanced.
            OnExemplarDone(f);

            #region Did we do it all yet?...
            // cex runs from 0 up to exemplars, so a run takes exemplars + 1 steps: with the
            // default 10, the step that finds cex at 10 ends the run, loads the best population
            // and starts again at 0.
            if (cex < exemplars) {
                cex++;
            }
            else {
                OnOptimizationDone();
                SetBest(s);
                cex = 0;
            }
            #endregion
        }

        private static void PopToStruct(OptimRef[] refs, T[] newpop) {
            // nextify all OptSettings in the correct OptimizationTable...
            for (int i = 0; i < refs.Length; i++) {
                // Each translator turns its element of newpop back into its setting; newpop needs
                // at least as many elements as refs, in the order PopFromStruct produced.
                refs[i].setting = refs[i].translator.ToSetting(newpop[i]);
            }

            // Now from this, insert them all into the tables...
            for (int i = 0; i < refs.Length; i++) {
                // Each ref's table then gets a one-element settings array holding that ref's
                // setting.
                refs[i].origin.OptSettings = new OptimizationSetting[] { refs[i].setting };
            }
        }

        private T[] PopFromStruct(Structure s, out OptimRef[] refs, Pimp<T> p) {
            // pf decides which settings are included; a null filter admits every setting that has
            // a translator.
            refs = p.MapTranslation(s, pf);
            List<T> nl = new List<T>();

            // First, extract the values from the tables...
            foreach (OptimRef o in refs) {
                // The cast needs T to match what the translator returns; both translators here
                // return a boxed double.
                nl.Add((T)o.translator.FromSetting(o.setting));
            }

            // Next, convert them to nice population
            return nl.ToArray();
        }

        public virtual void OnOptimizationDone() {
            if (optimizationDone != null) {
                try {
                    optimizationDone(true, this);
                }
                catch (Exception) {
                    // A handler exception is reported as a user-facing warning and does not
                    // propagate.
                    OnErrorDetected(new ReportErrorEventArgs("Optimization", "Optimization could not be terminated.", ErrorAlert.Warning, ErrorReportStyle.UserFriendly));
                }
            }
        }

        public BasicOptimizer<T> Optimizer {
            get { return bo; }
            set { bo = value; }
        }

        /// <summary>
        /// The current exemplar being tested (zero if none).
        /// </summary>
        public int CurrentExemplar {
            get { return cex; }
            set {
                cex = value;
                // Setting the exemplar raises exemplarDone with NaN, which OptProgress takes as a
                // reset.
                OnExemplarDone(double.NaN);
            }
        }
        #endregion

        internal void SetBest(Structure s) {
            #region Loads the best population
            OptimRef[] refs;
            // Only the refs are needed here, to know where the best values go.
            PopFromStruct(s, out refs, daPimp);

            if (bo.BestPopulation != null) {
                OptimaCore<T>.PopToStruct(refs, bo.BestPopulation);
                s.Validate();
            }
            else {
                // Without a stored best, nothing is written and a developer warning is reported.
                OnErrorDetected("Optimization", "Could not set best population.", ErrorAlert.Warning, ErrorReportStyle.Developer);
            }
            #endregion
        }

        #region Validatable Members

        public bool Validate() {
            // A run needs at least one selected parameter; this reads PimpFilter, so a filter has
            // to be set first.
            if (this.PimpFilter.PimpFilterCount > 0) {
                return true;
            }
            else {
                OnErrorDetected("No selection", "At least one parameter needs to be selected for optimization", Jaltavan.Core.ErrorAlert.Trivial, Jaltavan.Core.ErrorReportStyle.UserFriendly);
                return false;
            }
        }
        #endregion

        #region SettingProvider Members

        public SettingTable GetSettings() {
            return new CoreSettings<T>(this).GetSettings();
        }
        #endregion
    }
}
