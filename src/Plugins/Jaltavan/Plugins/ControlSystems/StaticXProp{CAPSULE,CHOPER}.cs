/*
 * Loads a topology into a forward execution chain and a backward chain built from it, then runs
 * samples batch by batch through both. Load runs its stages in order: validate, parse the forward
 * chain, check it, build and check the backward pass, then collect the back capsules that need
 * epoch information. A stage runs only while valid stays true. RunSample readies the sources and
 * propagates forward. When the back pass is active, it also feeds fitness, flips buffers,
 * propagates backward and applies the batch update. The sample counter moves by batchLength, and
 * epoch completion sets it to -1. Grounding and bootstrap settings round-trip through ToXml and
 * FromXml.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Threading;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Learning;
using Jaltavan.Plugins.ControlSystems.Parser;
using Jaltavan.Util;


namespace Jaltavan.Plugins.ControlSystems
{
  public class StaticXProp<CAPSULE,CHOPER> : XProp<CAPSULE,CHOPER>
    where CAPSULE : MidCap<CAPSULE,CHOPER>, new()
    where CHOPER  : MidChoper<CAPSULE,CHOPER>, new()
  {
    /// <summary>
    /// Added to verificationRestrictions in both validateMolecule and CheckChain during Load.
    /// </summary>
    protected Restrictions RecouverRestrictions = Restrictions.RequireStatic | Restrictions.DisableMems;
 
    /// <summary>
    /// Null after a failed chain check; Reset and GroundFreeOutPorts skip it while it is null.
    /// </summary>
    protected ExecutionChain<CAPSULE> backChain;
    /// <summary>
    /// Null rather than empty when no back capsule exposes AsRequireEpochInfo; the batch and epoch
    /// handlers test for null first.
    /// </summary>
    protected RequireEpochInfo[] backInfoCravers;

    public StaticXProp()
    {
      // Adds LiveOutsInChopChopsOnly on top of the base restrictions for every instance.
      verificationRestrictions |= Restrictions.LiveOutsInChopChopsOnly;
    }
    
    /// <summary>
    /// Reaches the back chain capsules only through the GroundFreeOutPorts setter.
    /// </summary>
    protected bool groundBack = true;
    private string name = "Static XProp";
    public override string Name
    {
      get { return name; }
    }
    private string Neme
    {
      set { name = value; }
    }
    
    /// <summary>
    /// Each stage runs only if the one before it kept valid set; a thrown exception is reported and
    /// clears valid.
    /// </summary>
    protected override void Load()
    {
      // Cleared first so parsing starts only if validateMolecule leaves valid true.
      valid = false;
 
      validateMolecule(verificationRestrictions | RecouverRestrictions);
      
      if (valid)
      
        try {
          chain = MoleculeParser<CAPSULE,CHOPER>.Parse(molly, autoAddZ, this, out lost);

          // Lost capsules only raise warnings; loading goes on without them.
          if (lost != null && lost.Count > 0) {
            foreach (CAPSULE c in lost) OnErrorDetected(c.Kernel, new ReportErrorEventArgs(
                  "Lost in load",
                  "The component is not connected to the execution chain.",
                  ErrorAlert.Warning, ErrorReportStyle.Warning));
            SendValidationMsg(
              "Unconnected components",
              "There are components that are not connected to the execution chain. These will not be run.",
              ErrorAlert.Warning);
          }

          try {
            CheckChain(verificationRestrictions | RecouverRestrictions);
              
            if (!valid) {
              SendValidationMsg("Topology Not Valid", "",ErrorAlert.Fatal);
              // Dropped so no back pass from an earlier load stays in use.
              backChain = null;
            }
            else
              try {             
                LoadDynLists();
                // LoadDynLists runs before the backward pass is built from the forward chain.
                backChain = MoleculeParser<CAPSULE,CHOPER>.BuildBackPass(chain, molly, this);

                try {
                  CheckBackChain();

                  List<RequireEpochInfo> infs = new List<RequireEpochInfo>();
                  foreach(CAPSULE c in backChain) 
                    if(c.AsRequireEpochInfo != null) infs.Add(c.AsRequireEpochInfo);
                  backInfoCravers = infs.Count > 0 ? infs.ToArray() : null;
                }
                catch(Exception ex) { 
                  SendValidationMsg("Validation failed.", 
                      "Error validating backward pass",
                      ErrorAlert.Error);
                  valid = false;
                  OnErrorDetected(
                      "Died validating back pass.", ex.ToString(), 
                      ErrorAlert.Error, ErrorReportStyle.Normal);
                } 
              }
              catch(Exception ex) { 
                SendValidationMsg("Loading failed.", 
                    "Cannot construct backward pass.",
                    ErrorAlert.Error);                
                OnErrorDetected(
                    "Died constructing back pass.", ex.ToString(), 
                    ErrorAlert.Error, ErrorReportStyle.Normal);
                valid = false;
              }
          }
          catch(Exception ex) { 
            SendValidationMsg("Validation failed.", 
                "Error validating forvard pass", ErrorAlert.Error);
            OnErrorDetected
                ("Died validating forward pass.", ex.ToString(), 
                 ErrorAlert.Error, ErrorReportStyle.Normal);
            valid = false;
          }
        } 
        catch(Exception ex) { 
          SendValidationMsg("Loading failed.", 
              "Could not load forward pass. If persistant, email support@vendor.example and attach the logfile.",
              ErrorAlert.Error);
          OnErrorDetected
              ("Died parsing forward pass.", ex.ToString(), 
               ErrorAlert.Error, ErrorReportStyle.Normal);
          valid = false;
        } 

      // Both outcomes are reported at Info level; the specific failures were reported by the stage
      // that cleared valid.
      if (valid)
        OnErrorDetected("Load Topology",
            "Topology passed loading.",
            ErrorAlert.Info, ErrorReportStyle.Normal);
      else
        OnErrorDetected("Load Topology",
            "Topology failed loading.",
            ErrorAlert.Info, ErrorReportStyle.Normal);
    }

    protected override void RunSample() {
      startTime = Environment.TickCount;
      // sample is -1 after an epoch completes, so the first batch of each epoch advances the epoch
      // count.
      if (sample == -1) IncEpoch();
      if (lengthError) calcLengths(false);

      // Learning needs updates on and the training set. With lockBackLerning, the back pass also
      // needs learning; otherwise doBackPass alone decides. For example, with lockBackLerning set,
      // the validation set and doBackPass true, both flags are false.
      bool leadv = update && set == SetType.Training;
      bool backleadv = lockBackLerning ? leadv && doBackPass : doBackPass;

      foreach(CAPSULE cap in chain) cap.HeedTwinRequirements = backleadv;

      try {
        // Bootstrap picks a random batch start in [0, samplesInEpoch - batchLength], so a full
        // batch fits; e.g. 100 samples and batch 10 give a start from 0 to 90.
        int rs = bootStrap ? rand.Next(0, samplesInEpoch - batchLength + 1) : sample;
        // Thread aborts are rethrown untouched. Any other failure recomputes the lengths and
        // retries once, and a second failure propagates.
        try { ReadyTheSources(rs); } 
        catch (ThreadAbortException) { throw; }
        catch(Exception) { 
          calcLengths(false);
          ReadyTheSources(rs);
        }
        
        // Forward chops always get the learning flag; back chops get it only when the back pass
        // runs.
        foreach(ChopChop<CAPSULE> b in chain.Chops) b.LearningOn = leadv;
        foreach(ChopChop<CAPSULE> b in chain.SingChops) b.LearningOn = leadv;
        if (backleadv) {  
          foreach(ChopChop<CAPSULE> b in backChain.Chops) b.LearningOn = leadv;
          foreach(ChopChop<CAPSULE> b in backChain.SingChops) b.LearningOn = leadv;
        }
        
        propagate(chain, leadv, !backleadv);

        if (backleadv) {


          // Epoch information is set before fitness is served and before the buffers are flipped
          // and the back pass propagates.
          if(backInfoCravers != null)
            foreach(RequireEpochInfo rei in backInfoCravers) {
              rei.SetType = set;
              rei.EpochLength = samplesInEpoch;
            }

          ServFitness();
          foreach (CHOPER choi in chain.Chops) 
            choi.FlipBuffers();
          propagate(backChain, leadv, true);

          // Weights change only when learning, even if the back pass ran.
          if (leadv) batchUpdate (chain);
        }
        OnBatchCompleted();
        // With 100 samples and batch 10, the tenth batch brings sample to 100, which completes the
        // epoch and resets it to -1.
        sample = sample + batchLength; 
        if (sample >= samplesInEpoch) OnEpochCompleted();
	totalTime+=Environment.TickCount-startTime;
      }
      catch (Exception ex) {throw ex;}
    }

    protected override void OnBatchCompleted()   {
      base.OnBatchCompleted();
      if (backInfoCravers == null) return;
      // Recomputes the same condition RunSample uses for running the back pass.
      if(lockBackLerning ? update && set == SetType.Training && doBackPass : doBackPass)
        foreach(RequireEpochInfo rei in backInfoCravers) rei.WindowTerminated();     
    }

    protected override void OnEpochCompleted()   {
      base.OnEpochCompleted();
      if(backInfoCravers != null)
      if(lockBackLerning ? update && set == SetType.Training && doBackPass : doBackPass)
        foreach(RequireEpochInfo rei in backInfoCravers) rei.EpochTerminated();     
      // With resetMems set, the mems are flushed at each epoch end.
      if(resetMems) FlushMems();
      sample = -1;
    }
      
    protected void CheckBackChain() {
      List<KeyValuePair<RequireFitness,FitnessProvider[]>> 
        list = new List<KeyValuePair<RequireFitness,FitnessProvider[]>>();

      for (int i = 0; i < backChain.Count; i++) {
        // Pos holds the index in the back chain; focus compares these indexes to move only
        // forward.
        backChain[i].Pos = i;
        if (backChain[i].Rule is RequireFitness) {
          RequireFitness rf = (RequireFitness)backChain[i].Rule;
          List<FitnessProvider> fps = new List<FitnessProvider>();
          // traceFProviders follows each Prev end. It takes the target's twin kernel when that
          // kernel is a FitnessProvider, and otherwise recurses into the target.
          traceFProviders(backChain[i], ref fps);
          if (fps.Count > 0) 
            list.Add(new KeyValuePair<RequireFitness,FitnessProvider[]>(rf, fps.ToArray()));
          else {
            // Each rule without a provider is reported and clears valid, but the loop continues so
            // all of them are reported.
            OnErrorDetected(this, new ReportErrorEventArgs("topology", 
                         "No fitness provider found. Add a Delta Terminator to topology.",
                         ErrorAlert.Fatal, ErrorReportStyle.None));
            valid = false;
          }
        }
      }

      fitnessCravers = list.Count > 0 ? list.ToArray() : null;

      // Runs only with DetectUnfocussedPasses, starting from the twins of the forward chain's
      // mems.
      if ( (verificationRestrictions & Restrictions.DetectUnfocussedPasses) > 0) {
        Blomfilter<CAPSULE> blom = new Blomfilter<CAPSULE>(backChain.Count);

        foreach (CAPSULE c in chain.Mems) 
          focus(c.Twin, blom);
      }
    }

    protected void traceFProviders(CAPSULE c, ref List<FitnessProvider> fps) {
      if (c.Prev != null && c.Prev.Length > 0) 
      foreach (End<CAPSULE>[] ies in c.Prev) 
      if (ies != null)
      foreach (End<CAPSULE> ie in ies) {
	if (ie.Target.Twin.Kernel is FitnessProvider) 
          fps.Add((FitnessProvider)ie.Target.Twin.Kernel); 
        else 
          traceFProviders(ie.Target,ref fps); 
      }
    }

    protected void CheckFocus() {
      
    }

    private void focus(CAPSULE c, Blomfilter<CAPSULE> filter) {
      // Stops at block propagators and follows Next ends only to targets with a higher Pos. A
      // learning target not yet in the filter gets a warning, then is added and explored.
      if (c.AsBlockPropagator == null && c.Next != null && c.Next.Length > 0) 
      foreach (End<CAPSULE>[] o in c.Next) 
      foreach (End<CAPSULE> oe in o) {
	if (oe.Target.Pos > c.Pos) {
	  if(oe.Target.Rule != null && oe.Target.Rule.LearningOn && !filter[oe.Target])
            SendValidationMsg("Not Focused", oe.Target.Kernel.IDTag+
		              " has learning on but data will be desynched over time.",
			      ErrorAlert.Warning);
	  filter.Add(oe.Target);
	  focus(oe.Target, filter);
	}
      }
    } 

    public override void Reset() {
      base.Reset();
      if(backChain != null)
      foreach (CAPSULE c in backChain) c.Reset();
    }

    public bool GroundFreeOutPorts {
      get {
        return groundBack;
      }
      // Kernels of type CHOPER take the grounding themselves; every other capsule takes it
      // directly.
      set {
        groundBack = value;
        if(backChain != null)
        foreach (CAPSULE c in backChain) 
          if(c.Kernel is CHOPER) {
            CHOPER c1 = (CHOPER)c.Kernel;
            c1.Ground = groundBack;
          } else 
            c.Ground = groundBack;
      }
    }

    public bool BootStrap
    {
      get { return bootStrap; }
      set { bootStrap = value; }
    }

    public override XmlDocument ToXml() {
      XMLProducer p = new XMLProducer(guid, typeof(StaticXProp<CAPSULE,CHOPER>));

      // The base XML is enclosed first, so FromXml can extract it before reading the two flags.
      p.EncloseBaseXML(base.ToXml());

      p.WriteElementString("BootStrap", XmlConvert.ToString(bootStrap));
      p.WriteElementString("GroundBack", XmlConvert.ToString(groundBack));

      return p.Close(); 
    }

    public override void FromXml(XmlDocument xml) {
      // A null document leaves every setting unchanged.
      if (xml == null) return;
      
      base.FromXml(XMLProducer.ExtractBaseXML(xml));

      XmlNode root = XMLProducer.RootNode(xml);
      base.RecoverBool(root, "BootStrap", ref bootStrap);
      base.RecoverBool(root, "GroundBack", ref groundBack);

      // Assigned through the property so a loaded back chain picks up the recovered grounding.
      GroundFreeOutPorts = groundBack;
    }
  }
}
