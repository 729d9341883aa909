/*
 * Runs a chain of capsules over a training signal cut into fixed-size windows. MidChoper.SetSignal
 * gives the signal to its source and steps through it one window at a time. For each window it
 * calls Feed on every capsule after the first, and it collects learning-rule updates when learning
 * is on. Feed pushes a capsule's inputs onto its own Buffer when its twin asks for them, and it
 * takes the twin's buffered signals with QPop when its own kernel asks for them; RoleBack reverses
 * those two steps.
 */
using System;
using System.Collections.Generic;

using Jaltavan.Core;
using Jaltavan.Plugins.ControlSystems.Parser;


namespace Jaltavan.Plugins.ControlSystems
{
  public class MidCap<C,CHP> : LoCap<C,CHP>
    where C : MidCap<C,CHP>, new()
    where CHP : MidChoper<C, CHP>,  new() 
  {
    public MidCap() : base() {
      KernelSet += new EmptyEventHandler(Cap_KernelSet);
      TwinSet += new EmptyEventHandler(Cap_TwinSet);
    }    
    /// <summary>
    /// Undoes the buffer effects of Feed in two steps. It first drops the inputs this capsule last
    /// pushed for its twin, then asks the twin's buffer to undo the last QPop made for this kernel.
    /// Each step has its own try block, and a failure is reported as a warning through
    /// OnErrorDetected, so the second step still runs when the first one throws.
    /// </summary>
    public override void RoleBack() {
      try {

        if (Twin != null && Twin.AsRequiresBufferedSignal != null) { 
          if (Buffer == null) OnErrorDetected(Kernel, new 
              ReportErrorEventArgs(Kernel.IDTag, "Buffer was Null", ErrorAlert.Error, ErrorReportStyle.Warning));
          else Buffer.Pop();
        }
      }	  
      catch (Exception ex) { OnErrorDetected(Kernel, new 
              ReportErrorEventArgs(Kernel.IDTag, (twin == null ? 
	      "C# CF Inconsistency :-(   ->" : "Asreq   ->") + ex.ToString() , 
	      ErrorAlert.Error, ErrorReportStyle.Warning));  
      }
      
      try {
        if(AsRequiresBufferedSignal != null) twin.Buffer.TryUndoQPop(); 
      }
      catch (Exception ex) { OnErrorDetected(Kernel, new 
              ReportErrorEventArgs(Kernel.IDTag, (twin == null ? 
	      "twin == null" : (twin.Buffer == null ? "twin.buffy == null" 
		      	: "tryUndo?")) + "  -> " + ex.ToString() , 
	      ErrorAlert.Error, ErrorReportStyle.Warning));  
      }
    }
    /// <summary>
    /// Runs the kernel on the signals of the capsules before it. The inputs are kept in Buffer
    /// for a twin that needs them, and a kernel that needs the buffered signals of its twin gets
    /// them first; a kernel that wants epoch information learns the number of the first sample.
    /// </summary>
    public override void Feed(int sample) {
      // With no receiving kernel there is nothing to feed, so the capsule counts as executed.
      if (AsReceiver == null) {
        Executed = true;
        return;
      }
      Jaltavan.Core.Signal[] signals = GatherSignal();
      // When no signals were gathered, the executed state falls back to AlwaysExecuted.
      if (signals == null) {
        Executed = AlwaysExecuted;
        return;
      }
      if (HeedTwinRequirements && Buffer != null && twin != null && twin.AsRequiresBufferedSignal != null)
        Buffer.Push(signals);
      if (AsRequiresBufferedSignal != null && twin != null && twin.Buffer != null)
        AsRequiresBufferedSignal.BufferedSignal = twin.Buffer.QPop();
      if (AsRequireEpochInfo != null) AsRequireEpochInfo.SampleNumber = sample;
      SetKernelSignal(signals);
      Executed = true;
    }
    private void Cap_KernelSet() {
    }
    private void Cap_TwinSet() {
    }
    public override String ToString() {
      if (kernel is ChopChop<C>) 
      	return kernel.ToString();
      else if (kernel is SourceEmulator) {
	Jaltavan.Core.Atom s = ((SourceEmulator)kernel).Source;
      	return s.GetType().Name+"(s) - "+s.IDTag;
      } else
        return kernel.GetType().Name + " - " + kernel.IDTag;
    }
  }

  public class TopCap : MidCap<TopCap, TopChop>
  {
    public TopCap() { }
  }

  public class MidChoper<CAPSULE, CHOPER> : LoChoper<CAPSULE, CHOPER>
      where CAPSULE : MidCap<CAPSULE, CHOPER>, new()
      where CHOPER : MidChoper<CAPSULE, CHOPER>, new()
  {
    public override void SetSignal(params Jaltavan.Core.Signal[] signal)
    {
      src.Source = signal;
      // For example, an epoch of 12 samples with a size of 4 gives 3 rows, with windows starting
      // at 0, 4 and 8; an epoch of 10 samples throws instead.
      int li = src.GetEpochLength(Jaltavan.Data.SetType.Training);
      if (li % this.size != 0)
        throw new ArgumentException("signal length is not a multiple of chop size");
      else emt.Ready(li / this.size);

      if (learningOn)
      {
        updates = new List<object>[caps.Length - 1];
        for (int i = 1; i < updates.Length; i++) {
          if (caps[i].Rule != null) {
            updates[i] = new List<object>(li / size);
          }
        }
      }
      for (int i = 0; i < li; i += size)
      {
        src.SetActiveRange(Jaltavan.Data.SetType.Training, i, size);
        emt.Row = i / size;
        for (int o = 1; o < caps.Length; o++)
        {
          // Capsule 0 is not fed here; each later capsule gets the absolute number of the first
          // sample in the window.
          caps[o].Feed(sampleBse + i);
          if(learningOn && caps[o].Rule != null) updates[o].Add(caps[o].Rule.Update(false));
        }
      }

      emt.Done();
    }

    public override bool Validate()
    {
      bool valid = true;
      foreach (Jaltavan.Core.Validatable v in vals)
        valid = valid && v.Validate();

      foreach(Jaltavan.Core.SignalLengthSensitive sls in sens) {
        int rsl = sls.RequiredSignalLength;
	// Any required length above 1 fails validation, while 1, 0 or a negative value passes.
	if (rsl > 0 && rsl != 1) {
          valid = false;
          OnErrorDetected(sls, new ReportErrorEventArgs("Sensitivities",
              "SignalLengthSensitive within one-line bock requires larger signal Length", 
              ErrorAlert.Error, ErrorReportStyle.None));
	} 
      }

      return valid;
    } 
    public void FlipBuffers() {
      // The buffers of the first and last capsules are left unchanged.
      for (int i = 1; i < caps.Length-1; i++) 
        if (caps[i].Buffer != null) 
          caps[i].Buffer.Reverse();
    }
  }
  public class TopChop : MidChoper<TopCap,TopChop>  { public TopChop() { } }
}
