/*
 * Runs a control system as a forward execution chain plus a backward chain built from it, with
 * learning on the backward side. Load validates the molecule, parses the forward chain and checks
 * its topology, then builds and checks the back chain and collects the kernels that need fitness
 * or epoch information. Each RunSample readies the sources and propagates the forward chain. When
 * the back pass is on, it then hands out epoch data and fitness, propagates the back chain and
 * applies batch updates. Batch and epoch completion clear back-chain state and reset the sample
 * counter, while GroundFreeOutPorts and the XML methods keep the grounding flag in step with the
 * back chain.
 */
using System;
using System.Collections.Generic;
using Jaltavan.Learning;
using Jaltavan.Plugins.ControlSystems.Parser;
using Jaltavan.Plugins.ControlSystems;
using Jaltavan.Util;
using Jaltavan.Core;
using Jaltavan.Data;
using System.Xml;

namespace Jaltavan.Plugins.ControlSystems
{
    /// <summary>
    /// Capsule and chopper types refer to each other, so the parser can build chains of the
    /// concrete pair; DynamicXProp below closes it over TopCapTT and TopChopTT.
    /// </summary>
    public class DynamicXProp<CAPSULE,CHOPER>
        :
        XProp<CAPSULE,CHOPER>, BufferedSignalProvider, BufferedOutputProvider
                where CAPSULE : MidCapTT<CAPSULE,CHOPER>, new()
                where CHOPER : MidChoperTT<CAPSULE,CHOPER>, new()
    {
        #region XProp OVERRIDES
        /// <summary>
        /// Sets the public read only property Name to
        /// overiddng value Dynamic  XProp.
        /// </summary>
        public override string Name
        {
            get
            {
                return
                    name;
            }
        }
        #endregion
        #region NAMED OVERRIDES
        #endregion
        #region ATOM OVERRIDES
        #endregion

        #region constructors
        public DynamicXProp()
        { }
        #endregion

        #region  XML

        #endregion

        #region INTERNALS
        /// <summary>
        /// Backward chain built from chain during Load; it is null before Load and after a topology
        /// failure or a failed build, which GroundFreeOutPorts and Reset check for.
        /// </summary>
        protected ExecutionChain<CAPSULE> backChain;
        /// <summary>
        /// Back-chain kernels that need epoch information, or null when there are none; RunSample
        /// gives them the set type and epoch length, and batch and epoch completion tell them when
        /// a window or an epoch ends.
        /// </summary>
        protected RequireEpochInfo[] backInfoCravers;
        /// <summary>
        /// ORed with verificationRestrictions in both the molecule check and the chain check of
        /// Load.
        /// </summary>
        protected Restrictions RecouverRestrictions = Restrictions.noConstLoop ;
        /// <summary>
        /// Backing value of GroundFreeOutPorts, saved as the GroundBack XML element.
        /// </summary>
        protected bool groundBack = true;

        private string name = "Dynamic XProp";
        /// <summary>
        /// Write-only private setter for the value Name returns.
        /// </summary>
        private string Neme
        {
            set { name = value; }
        }

        /// <summary>
        /// Clears valid and derives it again; each stage runs only if the one before it succeeded,
        /// and each stage has its own catch so the logged message names the stage that threw. Lost
        /// capsules only raise a warning: they are left out of the chain but do not fail loading.
        /// </summary>
        protected override void Load()
        {
            valid = false;
            validateMolecule(verificationRestrictions | RecouverRestrictions);
            if (valid)
            {
                try
                {
                    // lost receives the capsules the parser could not connect; each is reported
                    // against its kernel, followed by one summary message.
                    chain = MoleculeParser<CAPSULE, CHOPER>.Parse(molly, autoAddZ, this, out lost);
                    if (lost != null && lost.Count > 0)
                    {
                        foreach (CAPSULE cie in lost)
                        {
                            OnErrorDetected(cie.Kernel,
                                new ReportErrorEventArgs("Lost in load",
                                    "The component is not connected to the execution chain.",
                                    ErrorAlert.ErrorLevel2, ErrorReportStyle.Popup));
                        }
                        SendValidationMsg("Unconnected components", "There are components that are not connected to the execution chain. These will not be run.", ErrorAlert.ErrorLevel2);
                    }

                    try
                    {
                        //check for topology loops, disconnected receptors and loop receptors
                        CheckChain(verificationRestrictions | RecouverRestrictions);
                        // CheckChain clears valid on loops or bad receptors; the back chain is
                        // then set to null so none from an earlier load survives.
                        if (!valid)
                        {
                            SendValidationMsg("Topology Not Valid", "", ErrorAlert.MildError);
                            backChain = null;
                        }
                        else
                        {
                            try
                            {
                                LoadDynLists();
                                // The back chain is built from the forward chain only after that
                                // chain passed CheckChain.
                                backChain = MoleculeParser<CAPSULE, CHOPER>.BuildBackPass(chain, molly, this);
                                try
                                {
                                    // CheckBackChain can clear valid without throwing, when a rule
                                    // that needs fitness has no provider.
                                    CheckBackChain();
                                    List<RequireEpochInfo> levels = new List<RequireEpochInfo>();
                                    foreach (CAPSULE c in backChain)
                                    {
                                        if (c.AsRequireEpochInfo != null)
                                        {
                                            levels.Add(c.AsRequireEpochInfo);
                                        }
                                    }
                                    // Null instead of an empty array, so RunSample and the
                                    // completion handlers skip the loop with one null check.
                                    backInfoCravers = levels.Count > 0 ? levels.ToArray() : null;
                                }
                                catch (Exception e)
                                {
                                    valid = false;
                                    SendValidationMsg("Validation failed.", "Error validating backward pass", ErrorAlert.Panic);
                                    OnErrorDetected("Died validating back pass.", e.ToString(),
                                        ErrorAlert.Panic, ErrorReportStyle.Log);
                                }
                            }
                            catch (Exception e)
                            {
                                valid = false;
                                backChain = null;
                                SendValidationMsg("Loading failed.", "Cannot construct backward pass.", ErrorAlert.Panic);
                                OnErrorDetected("Died constructing back pass.", e.ToString(),
                                    ErrorAlert.Panic, ErrorReportStyle.Log);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        SendValidationMsg("Validation failed.", "Error validating forvard pass", ErrorAlert.Panic);
                        OnErrorDetected("Died validating forward pass.", e.ToString(),
                            ErrorAlert.Panic, ErrorReportStyle.Log);
                    }
                }
                catch (Exception e)
                {
                    SendValidationMsg("Loading failed.", "Could not load forward pass. If persistant, email support@vendor.example and attach the logfile.", ErrorAlert.Panic);
                    OnErrorDetected("Died parsing forward pass.", e.ToString(),
                        ErrorAlert.Panic, ErrorReportStyle.Log);
                }
            }
            // The outcome is logged at Info level whichever stage set valid.
            if (valid)
                OnErrorDetected("Load Topology", "Topology passed loading.",
                    ErrorAlert.Info, ErrorReportStyle.Log);
            else
                OnErrorDetected("Load Topology", "Topology failed loading.",
                    ErrorAlert.Info, ErrorReportStyle.Log);
        }


        /// <summary>
        /// Numbers each back capsule by its position (Pos) and, for each whose rule needs fitness,
        /// collects the fitness providers feeding it; the pairs go to fitnessCravers, or null if
        /// there are none. A rule with no provider is reported and fails validation, but the scan
        /// goes on, so every such rule is reported.
        /// </summary>
        protected void CheckBackChain()
        {
            List<KeyValuePair<RequireFitness, FitnessProvider[]>> levels = new List<KeyValuePair<RequireFitness, FitnessProvider[]>>();
            for (int i = 0; i < backChain.Count; i++)
            {
                backChain[i].Pos = i;
                if (backChain[i].Rule is RequireFitness)
                {
                    RequireFitness cic = (RequireFitness)backChain[i].Rule;
                    List<FitnessProvider> fps = new List<FitnessProvider>();
                    traceFProviders(backChain[i], ref fps);
                    if (fps.Count > 0)
                    {
                        levels.Add(new KeyValuePair<RequireFitness, FitnessProvider[]>(cic, fps.ToArray()));
                    }
                    else
                    {
                        OnErrorDetected(this, new ReportErrorEventArgs("topology", "No fitness provider found. Add a Delta Terminator.", ErrorAlert.Panic, ErrorReportStyle.Api));
                        valid = false;
                    }
                }
            }
            fitnessCravers = levels.Count > 0 ? levels.ToArray() : null;
        }

        /// <summary>
        /// Depth-first walk back through the Prev ends of c: a target whose twin has a
        /// FitnessProvider kernel adds that kernel and ends that path, any other target is walked
        /// further. A provider reached by two paths is added twice; a capsule with null Prev ends
        /// the walk.
        /// </summary>
        protected void traceFProviders(CAPSULE c, ref List<FitnessProvider> fps)
        {
            if (c.Prev != null)
            {
                foreach (End<CAPSULE>[] ecs in c.Prev)
                    if (ecs != null)
                        foreach (End<CAPSULE> e in ecs)
                        {
                            if (e.Target.Twin.Kernel is FitnessProvider)
                                fps.Add((FitnessProvider)e.Target.Twin.Kernel);
                            else
                                traceFProviders(e.Target, ref fps);
                        }
            }
        }
        #region RUNTIME
        protected override void RunSample()
        {
            // sample == -1 marks the first batch of an epoch (OnEpochCompleted sets it), so the
            // epoch advances before anything runs.
            startTime = Environment.TickCount;
            if (sample == -1) IncEpoch();
            if (lengthError)
                calcLengths(false);
            // Learning needs updates on and the learning set. With lockBackLerning the back pass
            // also needs that; without it the back pass runs whenever doBackPass is set, for
            // example on another set, where its choppers then learn nothing.
            bool training = update && set == SetType.Learn;
            bool trainingBack = lockBackLerning ?
                                  training && doBackPass :
                                  doBackPass;
            // If readying the sources fails, lengths are recomputed and the call is retried once,
            // and a second failure propagates; a thread abort is rethrown at once.
            try
            {
                ReadyTheSources(sample);
            }
            catch (System.Threading.ThreadAbortException) { throw; }
            catch (Exception)
            {
                calcLengths(false);
                ReadyTheSources(sample);
            }
            foreach (ChopChop<CAPSULE> cie in chain.Chops) cie.LearningOn = training;
            foreach (ChopChop<CAPSULE> cie in chain.SingChops) cie.LearningOn = training;
            if (trainingBack)
            {
                foreach (ChopChop<CAPSULE> cie in backChain.Chops) cie.LearningOn = training;
                foreach (ChopChop<CAPSULE> cie in backChain.SingChops) cie.LearningOn = training;
            }

            // The third argument is true only when no back pass follows.
            propagate(chain, training, !trainingBack);
            if (trainingBack)
            {
                // Epoch-info kernels get the current set and epoch length before the back chain
                // runs.
                if (backInfoCravers != null)
                {
                    foreach (RequireEpochInfo tlr in backInfoCravers)
                    {
                        tlr.SetType = set;
                        tlr.EpochLength = samplesInEpoch;
                    }

                }
                // Fitness is served between the forward and the back propagation.
                ServFitness();
                propagate(backChain, training, false);
                // Batch updates need training, not just an active back pass.
                if (training) batchUpdate(backChain, chain);
            }
            OnBatchCompleted();
            // Example: with batchLength 4 and samplesInEpoch 10, batches starting at 0, 4 and 8
            // leave sample at 12, which completes the epoch.
            sample += batchLength;
            if (sample >= samplesInEpoch) OnEpochCompleted();
            // Adds this batch's elapsed milliseconds from Environment.TickCount.
            totalTime += (Environment.TickCount - startTime);
        }
        /// <summary>
        /// Uses the same condition as trainingBack: after a back pass, epoch-info kernels are told
        /// the window ended and every back capsule is cleared; otherwise only the twins of forward
        /// terminators are cleared, since their Store holds output even when nothing learns.
        /// </summary>
        protected override void OnBatchCompleted()
        {
            base.OnBatchCompleted();
            bool clear = lockBackLerning ? doBackPass && update && set == SetType.Learn : doBackPass;
            if (clear)
            {
                if (backInfoCravers != null)
                {
                    foreach (RequireEpochInfo reif in backInfoCravers)
                        reif.WindowTerminated();
                }
                foreach (CAPSULE b in backChain)
                    b.Clear();
            }
            else
            { //owtput needed even without learning
                foreach (CAPSULE cie in chain.Terminators)
                {
                    CAPSULE twin = cie.Twin;
                    twin.Clear();
                }
            }
        }

        /// <summary>
        /// EpochTerminated follows the same back-pass condition, memories flush only if resetMems
        /// is set, and sample -1 makes the next RunSample open a new epoch.
        /// </summary>
        protected override void OnEpochCompleted()
        {
            base.OnEpochCompleted();

            if (backInfoCravers != null)
            {
                if ((lockBackLerning ?
                        update && set == SetType.Learn && doBackPass :
                        doBackPass))
                {
                    foreach (RequireEpochInfo lni in backInfoCravers)
                        lni.EpochTerminated();
                }
            }

            if (resetMems)
                FlushMems();
            sample = -1;
        }
        /// <summary>
        /// Setting the flag pushes it into the back chain at once: chopper kernels get it on the
        /// kernel, other capsules on themselves. Before Load builds the back chain only the flag is
        /// stored, which is why FromXml applies it again through this setter.
        /// </summary>
        public bool GroundFreeOutPorts
        {
            get { return groundBack; }
            set
            {
                groundBack = value;
                if (backChain != null)
                {
                    foreach (CAPSULE c in backChain)
                        if (c.Kernel is CHOPER)
                        {
                            CHOPER choper = (CHOPER)c.Kernel;
                            choper.Ground = groundBack;
                        }
                        else c.Ground = groundBack;

                }
            }
        }

        /// <summary>
        /// Also resets the back-chain capsules when a back chain exists.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            if (backChain != null)
            {
                foreach (CAPSULE c in backChain)
                    c.Reset();
            }
        }
        #endregion

        /// <summary>
        /// Wraps the base XML and adds the grounding flag as GroundBack.
        /// </summary>
        public override XmlDocument ToXml()
        {
            XMLProducer producer = new XMLProducer(guid, typeof(DynamicXProp<CAPSULE, CHOPER>), false);
            producer.EncloseBaseXML(base.ToXml());
            producer.WriteElementString("GroundBack", XmlConvert.ToString(groundBack));
            return producer.Close();
        }
        /// <summary>
        /// Restores the base state first, then reads GroundBack and applies it through
        /// GroundFreeOutPorts so an already built back chain follows it.
        /// </summary>
        public override void FromXml(XmlDocument xml)
        {
            if (xml != null)
            {
                base.FromXml(XMLProducer.ExtractBaseXML(xml));
                XmlNode root = XMLProducer.RootNode(xml);
                base.RecoverBool(root, "GroundBack", ref groundBack);
                GroundFreeOutPorts = groundBack;
            }
        }
        #endregion

    }

    /// <summary>
    /// Concrete form over TopCapTT and TopChopTT; its XML wraps the generic class's XML under its
    /// own type, and FromXml unwraps one level before passing the rest on.
    /// </summary>
    public class DynamicXProp : DynamicXProp<TopCapTT, TopChopTT>
    {
        public override XmlDocument ToXml()
        {
            XMLProducer producer = new XMLProducer(guid, typeof(DynamicXProp), true);
            producer.EncloseBaseXML(base.ToXml());
            return producer.Close();
        }
        public override void FromXml(XmlDocument xml)
        {
            if (xml != null)
            {
                base.FromXml(XMLProducer.ExtractBaseXML(xml));
            }
        }
    }
}
