/*
 * Drives training and evaluation of a component graph (the attached Molecule) compiled into an
 * ExecutionChain of capsules, processing source data sample by sample in batches and epochs.
 * Subclasses supply Load, which builds the chain and its lists, and RunSample, which advances one
 * step; Run, StepEpoch and StepSample wrap RunSample in loops that recover from length and
 * topology errors. IncEpoch picks the data set for each epoch from the mode and any pinned set,
 * then calcLengths agrees an epoch length and batch length across all sources. Validation, repair
 * and runtime problems are all reported through OnErrorDetected, and settings round-trip through
 * ToXml and FromXml.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Threading;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Learning;
using Jaltavan.Plugins.ControlSystems.Parser;

namespace Jaltavan.Plugins.ControlSystems {
	/// <summary>
	/// Generic over a capsule type and a choper type that name each other, so chain entries and
	/// grounded kernels keep their concrete types without casts.
	/// </summary>
	public abstract class XProp<CAPSULE, CHOPER>
		:Atom, ControlSystem, Helmsman, ErrorReportHub
		where CAPSULE:LoCap<CAPSULE,CHOPER>, new()
		where CHOPER:LoChoper<CAPSULE,CHOPER>, new() {
		

		#region VARIABLES

		// management
		protected  Molecule molly;
		protected Boolean 
			valid =false,
			groundForward= false,
			pause=false, paused=true, update=true,
			resetMems = false,
			autoAdjust=true, autoReplace, autoAddZ=true, stEp=false, doBackPass=true, lengthError,
			lockBackLerning =true, bootStrap,
			criterianReached,
			nextIsPinned;

		protected ExecutionChain<CAPSULE> chain;
		protected List<CAPSULE> lost;
		protected SetType
			set=SetType.Free,
			nextSet=SetType.Free;
		protected ModusOperandi mode = ModusOperandi.TrainingAndValidation;

		protected Restrictions verificationRestrictions = Restrictions.QuietChainErrors
		   | Restrictions.QuietImageCorruption | Restrictions.QuietLooseEmitter;
		

		protected int pos,
			sample=-1, epoch, samplesAtOnce, batchLength=1, userBatchLength, maxEpochs=-1, samplesInEpoch,
			startTime, totalTime;
		protected int xFrec=5;

		protected  Random rand= new Random();

		protected DynamicSignalLengthSensitive[] DynLenSens;
		protected FeatureDynamic[] fDyns;
		protected RequireEpochInfo[] infoCravers;
		protected KeyValuePair<RequireFitness, FitnessProvider[]>[] fitnessCravers;

		#endregion

		protected abstract void RunSample();
		protected abstract void Load();
		private Thread thread;

		public XProp() { 
			// The hub exposed through ErrorHub forwards reports into this instance's own
			// OnErrorDetected; nextSet starts equal to set, so both are Free until an epoch is
			// pinned.
			errorHub= new ReportErrorEventHandler(OnErrorDetected);
			nextSet=set;
		}


		protected void LoadDynLists(){
			// Sorts the chain's kernels into the three capability lists by scanning every capsule
			// once; a capsule may land in several lists.
			List<DynamicSignalLengthSensitive> dynLenSens= new List<DynamicSignalLengthSensitive>();
			List<FeatureDynamic> fDyns= new List<FeatureDynamic>();
			List<RequireEpochInfo> infoCravers= new List<RequireEpochInfo>();
			foreach(CAPSULE cap in chain){
				if(cap.Kernel is DynamicSignalLengthSensitive)
					dynLenSens.Add(cap.Kernel as DynamicSignalLengthSensitive);
				if(cap.Kernel is FeatureDynamic)
					fDyns.Add(cap.Kernel as FeatureDynamic);
				if(cap.AsRequireEpochInfo!=null)
					infoCravers.Add(cap.AsRequireEpochInfo);
			}
			// Empty lists become null rather than empty arrays, so OnBatchCompleted tests for null
			// before iterating.
			DynLenSens= dynLenSens.Count>0? dynLenSens.ToArray() : null;
			this.fDyns= fDyns.Count>0? fDyns.ToArray() : null;
			this.infoCravers= infoCravers.Count>0? infoCravers.ToArray() : null;
		}


		#region IMAGE
        protected enum Condition:byte {
			/// <summary>
			/// Bit flags combined with |; CheckMolly sets only Incompatible and InvalidLinks, and
			/// RepairMolly clears a bit only when its repair reports success.
			/// </summary>
			Healthy=0, Incompatible=1, InvalidLinks=2, CorruptLinks=4
		}

		protected virtual Condition CheckMolly(){
			Condition rs=Condition.Healthy;
			if(molly.HasNonCompatibles()) rs|= Condition.Incompatible;			
			if(molly.HasInvalidLinks()) rs|= Condition.InvalidLinks;
			return rs;
		}

		protected virtual Condition RepairMolly(Condition c, bool replace, bool adjust) {
			bool repla = false;
			// The caller's replace flag only counts under Autocomplete; Suggest never replaces and
			// Always or CopyBest always try.
			switch (repairPolicy) {
				case RepairPolicy.Suggest: repla = false; break;
				case RepairPolicy.Autocomplete: repla = replace; break;
				case RepairPolicy.Always: case RepairPolicy.CopyBest: repla = true; break;
			}
			if (repla && (((byte)c & (byte)Condition.Incompatible) > 0) && molly.ReplaceWithCompatible(this))
				c = (Condition)((byte)c & (byte)~Condition.Incompatible);
			if (((byte)c & (byte)Condition.InvalidLinks) > 0) {
				bool ad = false;
				switch (repairPolicy) {
					case RepairPolicy.Suggest: break;
					case RepairPolicy.Autocomplete: {
							// Autocomplete repairs links only when adjusting is allowed and some
							// channel bits are set in the restrictions; those bits are shifted
							// right by five to form the Match value passed on.
							ushort channelRestrictions = (ushort)(verificationRestrictions & Restrictions.ChannelsMask);
							ad = adjust && channelRestrictions > 0 ? molly.TryRepairLinks((Molecule.Match)(ushort)(channelRestrictions >>5), this) : false;
							break;
						}
					// The Always policy, and CopyBest that the optimizers set, repair links on every match.
					case RepairPolicy.Always: case RepairPolicy.CopyBest: ad = molly.TryRepairLinks(Molecule.Match.All, this); break;
				}
				if (ad) c = (Condition)((byte)c & (byte)~Condition.InvalidLinks);
			}
			return c;
		}



		protected virtual void validateMolecule(Restrictions rest) {
			// Repair is attempted only when a problem was found, and valid is assigned from the
			// result inside the if, so every caller sees the flag updated before any messages are
			// sent.
			Condition c =CheckMolly();
			if(c!=Condition.Healthy)
				c=RepairMolly(c, autoReplace, autoAdjust);
			if(!(valid=c==Condition.Healthy)){
				// Only problems that survived repair are reported, one message per incompatible
				// atom or invalid link.
				if(((byte)c & (byte)Condition.Incompatible) >0)
					foreach(KeyValuePair<Atom, Molecule.kind> k in molly.GetIncompatible())
						SendValidationMsg("Incompatible", k.Key.IDTag +" has incompatible "+ ExpandKind(k.Value), ErrorAlert.Error);

				if(((byte)c & (byte)Condition.InvalidLinks) >0)
					foreach(Link ln in  molly.InvalidLinks())
						SendValidationMsg("Feature mismatched", "Link "+ln.ToString()+" is invalid.", ErrorAlert.Error);
			}
		}

		private static string ExpandKind(Molecule.kind k) {
			// Builds a comma list from the set flags, e.g. FRule|BRule gives "Forward update rule,
			// Back update rule."; with no flag set the result is just ".".
			string s=null;
			if((k & Molecule.kind.FRule)>0) s+=(s==null?"":", ")+"Forward update rule";
			if((k & Molecule.kind.Prop)>0) s+=(s==null?"":", ")+"Propagator";
			if((k & Molecule.kind.BRule)>0) s+=(s==null?"":", ")+"Back update rule";
			s+=(".");
			return s;
		}

		protected virtual void CheckChain(Restrictions r) {
			// Pos is refreshed from the list index first; propagate relies on Pos to know how many
			// earlier capsules to roll back.
			for(int i=0; i<chain.Count; i++)
				chain[i].Pos=i;
			// Each check is gated by its own Restrictions bit, and a failing loose-port check
			// clears valid even though it is sent as a warning.
			if((r & Restrictions.ReportLooseReceiver) >0)
				foreach(CAPSULE cap in chain) 
					if(cap.HasUnUsedInPorts()){
						valid=false;
						SendValidationMsg("Loose Receiver", cap.Kernel.IDTag +" has got unconnected input ports.", ErrorAlert.Warning);
					}

			if((r & Restrictions.ReportLooseEmitter) >0)
				foreach(CAPSULE cap in chain) 
					if(cap.UnUsedOutPorts()){
						valid=false;
						SendValidationMsg("Loose Emitter", cap.Kernel.IDTag +" has got unconnected output ports.", ErrorAlert.Warning);
					}
			if((r & Restrictions.ReportExecutionChainErrors) >0){
				bool valA=true;
				// Validate is called on every validatable capsule for its reports, but only the
				// rule's Validate result decides validity here.
				foreach(CAPSULE cap in chain){
					if(cap.AsValidatable!=null)
						cap.AsValidatable.Validate();
					if(cap.Rule is Validatable && !((Validatable)cap.Rule).Validate()) valA=valid=false;
				}
				if(!valA) SendValidationMsg("Invalid component", "The system is not valid since not all components are valid.", ErrorAlert.Warning);
			}

			// This check is not gated by any restriction: a source that also receives signals
			// always invalidates the system.
			foreach(Source src in chain.srcs)
				if(src is SignalReciever){
					SendValidationMsg("Source AND SignalReceiver", "A source is not allowed to ask for inputs, as "+((Atom)src).IDTag +" does.", ErrorAlert.Error);
					valid=false;
				}
		}
		#endregion


		#region DATA & EXECUTION

		protected void ReadyTheSources(int next){
			// Every source is told the same window: the current set, starting at next, spanning
			// batchLength samples.
			foreach(Source src in chain.srcs){
				try {
					src.SetActiveRange(set, next, batchLength);
				} catch (ThreadAbortException){
					throw;
				} catch (Exception x) {
					// Any other failure resets sample to -1, the value EpochCompleted and the Run
					// loop treat as an epoch boundary; an emulated source's range error is
					// rethrown as is, everything else is wrapped with the failing call's
					// arguments.
					sample=-1;
					if(src is SourceEmulator && x is ArgumentOutOfRangeException) throw x;
					string mgs="Source "+((Atom)src).IDTag+"couldn't handle src.SetActiveRange("+set+", "+next+", "+batchLength+")";
					throw new ControlSystemRuntimeException(mgs, x, Status.Error);
				}
			}
		}


		protected void propagate(ExecutionChain<CAPSULE> chain, bool callUpdate, bool update){
			// The parameter shadows the chain field, so subclasses can propagate through a
			// different chain with the same current sample.
			for(int i=0; i<=chain.Count-1; i++) {
				try {chain[i].Feed(sample);}
				catch(ControlSystemRuntimeException) {
					// On failure every capsule before the failing one (by Pos) is rolled back,
					// leaving the chain as it was before this sample, and the exception continues
					// up.
					for(int j=0; j<chain[i].Pos; j++) { CAPSULE cap = chain[j]; cap.RoleBack(); }
					throw;
				}
				// When requested, each capsule updates right after it is fed, before the next
				// capsule runs.
				if(callUpdate) chain[i].Update(update);
			}
		}
		
		protected void batchUpdate(params ExecutionChain<CAPSULE>[] cc){
			// Accepts several chains at once and skips null entries, so callers can pass an
			// optional chain without checking it.
			for(int j=0; j<cc.Length; j++)
				if(cc[j]!=null)
					foreach(CAPSULE cap in cc[j])
						cap.ApplyUpdates();
		}

		protected void ServFitness() {
			if(fitnessCravers!=null){
				double fit;
				foreach(KeyValuePair<RequireFitness, FitnessProvider[]> kvp in fitnessCravers){
					// Each consumer receives the mean fitness of its providers, e.g. providers at
					// 0.2 and 0.4 give 0.3; each array needs at least one provider, as element 0
					// is read unconditionally.
					fit=kvp.Value[0].Fitness;
					if(kvp.Value.Length>1){
						for(int i=1; i<kvp.Value.Length; i++)
							fit+=kvp.Value[i].Fitness;
						fit/=kvp.Value.Length;
					}
					kvp.Key.Fitness=	fit;
				}
			}
		}

		#endregion

		#region STATE

		protected virtual void IncEpoch(){
			bool b;
			// Sets marked Pinned in a mode run for one epoch without advancing the epoch counter;
			// only the mode's own default set counts an epoch.
			switch(mode){
				case ModusOperandi.Training:
					if(nextIsPinned && nextSet!=SetType.Free)
						set=	nextSet;
					else{
						set=SetType.Free;
						epoch++;
					}
					break;

				case ModusOperandi.TrainingAndValidation:
					// Every xFrec-th epoch is run twice: first on the validation set without
					// counting, then on the free set. With xFrec 5, epoch 0 gives Validation
					// (epoch stays 0), the next call sees nextSet already Validation so it gives
					// Free and epoch 1.
					b =	epoch%xFrec==0;
					// nextSet is overwritten with the chosen set, which is what stops the
					// validation pass repeating on the following call.
					nextSet=set= nextIsPinned? nextSet: b && nextSet!=SetType.Validation ? SetType.Validation : SetType.Free;
					if(set!=SetType.Validation) epoch++;
					break;

				case ModusOperandi.Validation:
					if(nextIsPinned && nextSet!=SetType.Validation)
						set=	nextSet;
					else{
						set=SetType.Validation;
						epoch++;
					}
					break;
				case ModusOperandi.Testing:
					if(nextIsPinned && nextSet!=SetType.Testing)
						set=	nextSet;
					else{
						set=SetType.Testing;
						epoch++;
					}
					break;
			}
			// A pin lasts one epoch; sample restarts at 0 and calcLengths(true) steps every source
			// into the new epoch with the new set.
			nextIsPinned=false;
			sample = 0;
			calcLengths(true);
		}

		protected static int GSM(int value, int devider){return (value/devider) *devider;}


		protected virtual void calcLengths(bool step){
			// lost marks differing source lengths, lostEnough marks a source shorter than the
			// minimum batch; lengthI holds the shortest usable length or -1 if none, lengthIError
			// the most negative length.
			bool lost=false,  lostEnough=false;
			int lengthI=-1;
			int lengthIError=0;
			List<RequireEpochInfo> unresolved=null;
			
			for(int i=0; i<chain.srcs.Length; i++){
				Source src = chain.srcs[i];
				try{
					int l ;
					// step advances each source into its next epoch of the current set; without it
					// the length is only queried, as the BatchLength setter does.
					if(step){
						l=src.StepToNextEpoch(set);
					}else l= src.GetEpochLength(set);
					
					// A negative length is kept as a magnitude hint; with sources of -23 and -10,
					// lengthIError ends at -23.
					if(l<0){
						if(l<lengthIError) lengthIError=l;
						RequireEpochInfo rei = src is SourceEmulator? ((SourceEmulator)src).Source as RequireEpochInfo : src as RequireEpochInfo;
						if(rei!=null){
							if(unresolved==null)
								unresolved= new List<RequireEpochInfo>();
							unresolved.Add(rei);
						}
					}
					else if(l<chain.MinBatchLength) {
						SendValidationMsg("Not enough samples", "Not enough samples ("+ l +") to sustain minimum batch length required ("+chain.MinBatchLength+")", ErrorAlert.Error);
						lostEnough=true;
					} else {
						// The shortest non-negative length wins, so with sources of 103 and 100
						// the epoch is 100 and a Lost samples info is sent.
						if(lengthI==-1) lengthI= l;
						else if(l!=lengthI) lost=true;
						if(l<lengthI) lengthI=l;
					}
				}catch(ControlSystemRuntimeException){ throw;}catch(ThreadAbortException){ throw;}catch(Exception x){throw new ControlSystemRuntimeException(step?"Error steping epoch.": "Can't get epoch length.", x, Status.NoEpochData);
				}
			}
			if(lost) SendValidationMsg("Lost samples", "Not all sources has the same epoch length.", ErrorAlert.Info);
			if(lostEnough) throw new ControlSystemRuntimeException("Not enough samples to sustain minimum required batch length", Status.CantLetmeHaveIt | Status.OutOfData);
			// Only negative lengths were seen (or there are no sources, giving 0). With
			// MinBatchLength 4 and -23, the epoch becomes 20; a magnitude of 4 or less falls back
			// to 4.
			if(lengthI==-1){
				lengthIError= -lengthIError;
				lengthI = lengthIError>chain.MinBatchLength? GSM(lengthIError, chain.MinBatchLength) : chain.MinBatchLength;
				// No user batch length means one batch per epoch; a user value of 10 with minimum
				// 4 becomes 8 and also shortens the epoch to 8.
				if(userBatchLength<1) 
					batchLength=lengthI;
				else if(userBatchLength<=chain.MinBatchLength) 
					batchLength=chain.MinBatchLength;
				else 
					lengthI=batchLength=userBatchLength %chain.MinBatchLength==0? userBatchLength : GSM(userBatchLength,chain.MinBatchLength);
			}
			else {
				// The epoch is first trimmed to a multiple of the minimum batch, e.g. 102 with
				// minimum 4 becomes 100 after a notice that 2 samples are dropped.
				if(lengthI %chain.MinBatchLength !=0){
					SendValidationMsg("Lost samples", "Epoch length is not a multiple of batch length, "+(lengthI %chain.MinBatchLength)+" samples will not be run", ErrorAlert.Notice);
					lengthI=GSM(lengthI,chain.MinBatchLength);
				}
				
				// A missing or too large user value yields one batch per epoch; otherwise it is
				// raised to the minimum or rounded down, e.g. 3 becomes 4 and 30 becomes 28.
				if(userBatchLength <1 ||  userBatchLength>lengthI)
					batchLength=GSM(lengthI,chain.MinBatchLength);
				else 
					batchLength=userBatchLength<chain.MinBatchLength ? chain.MinBatchLength : GSM(userBatchLength,chain.MinBatchLength);
				
				// Unless bootStrap is set, the epoch is trimmed to whole batches: 100 with batch
				// 28 becomes 84.
				if(!bootStrap && lengthI %batchLength!=0) lengthI=GSM(lengthI,batchLength);
			}					
			samplesInEpoch=lengthI;
			// Every capsule that needs epoch information is told the chosen set and final length;
			// a kernel that throws NotImplementedException only earns a warning.
			foreach(CAPSULE cap in chain){
				if(cap.AsRequireEpochInfo!=null){
					try{
						cap.AsRequireEpochInfo.SetType=set;
						cap.AsRequireEpochInfo.EpochLength=samplesInEpoch;
					}catch(NotImplementedException){
						SendValidationMsg("Not implemented", cap.Kernel.IDTag +" claims not to implement EpochLength property of RequireEpochInfo", ErrorAlert.Warning);
					}catch (ThreadAbortException){
						throw;
					}catch(Exception x){
						throw new  ControlSystemRuntimeException("EpochLength couldn't be set on RequireEpochInfo "+ cap.Kernel, x, Status.EpochInfoWeak);
					}
				}
			}
			// Cleared only after a full pass; any throw above leaves lengthError set so the
			// lengths are recalculated later.
			lengthError=false;
		}


		protected void FlushMems() {
			// Flushes every memory-holding capsule; as with epoch info, NotImplementedException
			// downgrades to a warning while any other error is wrapped.
			foreach(CAPSULE cap in chain.mems)
				try{
					cap.AsHasMemory.Flush();
				}catch(NotImplementedException){
					SendValidationMsg("Not implemented", cap.Kernel.IDTag +" claims not to implement Flush method of HasMemory", ErrorAlert.Warning);
				}catch (ThreadAbortException){
					throw;
				}catch(Exception x){
					throw new  ControlSystemRuntimeException("Flush couldn't be called on HasMemory "+ cap.Kernel, x, Status.EpochInfoWeak);
				}
		}


		protected void ClearCaps() {
			for(int i=0; i<chain.Count; i++) chain[i].Clear();
		}

		protected void ResetCaps() {
			// The first failing capsule stops the loop, leaving later capsules not reset.
			for(int i=0; i<chain.Count; i++)
				try{chain[i].Reset();}					
				catch (ThreadAbortException){
					throw;
				}catch(Exception x){throw new  ControlSystemRuntimeException("EpochLength couldn't be set on RequireEpochInfo "+ chain[i].Kernel, x, Status.EpochInfoWeak);}
		}
		#endregion

		#region PROPERTIES


		public  ModusOperandi Mode { get { return mode; } set { mode=value; }  }
		public int CrossValidationIntervall {
			// Values below 2 are rejected; the message points to Validation mode for
			// validation-only runs.
			get { return xFrec; } set { if(value<2) throw new ArgumentException("Can't be less than 2, you tried "+value+". If you want only validation change mode."); xFrec=value; }
		}
		
		protected virtual void OnBatchCompleted() {
			// Capsules are cleared and window consumers notified before the dynamic kernels are
			// asked about changes.
			foreach(CAPSULE cap in chain)
				cap.Clear();
			if(infoCravers!=null)
				foreach(RequireEpochInfo rei in infoCravers)
					rei.WindowTerminated();
			bool re=false;
			if(fDyns!=null)
				foreach(FeatureDynamic featDyn in fDyns)
					re= featDyn.ChangeFeatureCount() || re;

			if(re) Load();
			re=false;
			if(DynLenSens!=null)
				foreach(DynamicSignalLengthSensitive lenSens in DynLenSens)
					re= lenSens.ChangeRequiredLength() || re;
			// Length changes are not handled here; lengthError records them for a later length
			// recalculation.
			if(re) lengthError=true;
		}

		protected virtual void OnEpochCompleted() {

			if(infoCravers!=null)
				foreach(RequireEpochInfo rei in infoCravers)
					rei.EpochTerminated();
			// StepEpoch sets stEp, so finishing an epoch there sets pause and ends its loop.
			if(stEp) pause=true;
		}

		protected void SendValidationMsg(string type, string desc, ErrorAlert level) {
			// Validation messages always carry a stack trace, unlike the Default style used by
			// Attach and Detach.
			OnErrorDetected(type, desc, level, ErrorReportStyle.UseStackTrace);
		}
		
		protected void validation_ErrorDetected(object sender, ReportErrorEventArgs e) {
			OnErrorDetected(e);
		}


		#endregion

		#region ListeningTowers
		/// <summary>
		/// Listens to changes of the controlled molecule.
		/// </summary>
		public void MoleculeChangedListener(Molecule sender, Molecule.MoleculeArgs args) {
			// Changes whose Manipulator is this instance, such as those RepairMolly makes by
			// passing this, are ignored so repairs do not trigger another reload.
			if(!object.ReferenceEquals(args.Manipulator, this))
				if((args.Change & Molecule.Change.WhatMask) > 0){
					// A structural change stops the run, rechecks and repairs with adjusting but
					// without replacing, and reloads only if healthy; otherwise valid stays false
					// and the next Run, StepEpoch or StepSample calls Load.
					Halt();
					if(valid= (RepairMolly(CheckMolly(), false, true)==Condition.Healthy)){
						Load(); 
						return;		
					}
				}else switch(args.Change){
					case Molecule.Change.FRule :
						ReloadForwardRules(args.Atom);						
						break;
					case Molecule.Change.Prop:
						ReloadPropagators(args.Atom);
						break;
					case Molecule.Change.BRule:
						ReloadBackRules(args.Atom);
						break;
				}
		}

		protected virtual void ReloadForwardRules(Atom a) {
			// A given atom updates only capsules whose kernel is that atom; a null atom refreshes
			// every capsule.
			if(a!=null){
				if(chain!=null)
					foreach(CAPSULE cap in chain)
						if(cap.Kernel==a){
							cap.Rule=molly.GetForwardRule(a);
							// Updates accumulated under the replaced rule are discarded so they
							// are not applied through the new one.
							cap.FlushUpdates();
						}
			}else
				foreach(CAPSULE cap in chain){
					cap.Rule=molly.GetForwardRule(cap.Kernel);
					cap.FlushUpdates();
				}
		}
		
		protected virtual void ReloadPropagators(Atom a) {
			// Propagators live on the capsule's twin, so capsules without a twin are left as they
			// are.
			if(a!=null){
				if(chain!=null)
					foreach(CAPSULE cap in chain)
						if(cap.Kernel==a)
							if(cap.Twin!=null)
								cap.Twin.Kernel=(Atom)molly.GetPropagator(a);
			}else
				foreach(CAPSULE cap in chain)
					if(cap.Twin!=null)
						cap.Twin.Kernel=(Atom)molly.GetPropagator(cap.Kernel);
		}


		protected virtual void ReloadBackRules(Atom a) {
			if(a!=null){
				if(chain!=null)
					foreach(CAPSULE cap in chain)
						if(cap.Kernel==a)
							if(cap.Twin!=null){
								// The back rule also sits on the twin; the twin's pending updates
								// and the capsule's buffer are both flushed after the swap.
								cap.Twin.Rule=molly.GetBackwardRule(a);
								cap.Twin.FlushUpdates();
								cap.FlushBuffer();
							}
			}else
				foreach(CAPSULE cap in chain)
					if(cap.Twin!=null){
						cap.Twin.Rule=molly.GetBackwardRule(cap.Kernel);
						cap.Twin.FlushUpdates();
						cap.FlushBuffer();
					}
		}

		#endregion

		#region whatever

		public bool ResetMemories { get{ return resetMems;} set { resetMems=value; }}

		public bool GroundFreeInPorts { get { return groundForward; } set {
				// The flag is stored even without a chain and pushed into it when one exists:
				// choper kernels are grounded on the kernel, other kernels on their capsule.
				groundForward = value;
				if( chain!=null)
					foreach(CAPSULE cap in chain)
						if(cap.Kernel is CHOPER)((CHOPER)cap.Kernel).Ground = groundForward;
						else cap.Ground = groundForward;
			} }

		public bool DisableBackPassOnNoLearing { get { return lockBackLerning; } set { lockBackLerning = value; } }

		public  int BatchLength {
			get { return batchLength; }
			// Only the user's request is stored; the effective batchLength is recomputed at once
			// only while paused with a chain, using the non-stepping query, and failures become
			// info messages.
			set { userBatchLength=value;  if(paused && chain!=null) try {calcLengths(false);} catch(Exception e){ SendValidationMsg("Batch length", e.Message, ErrorAlert.Info);}}
		}
		public bool DisableBackPass { get { return !doBackPass; } set { doBackPass=!value;} }
		public int MinBatchLength {
			// Without a chain the minimum batch length is 1.
			get { return chain==null? 1 : chain.MinBatchLength; }
		}
		#endregion


		#region MOLECULE

		public void Attach(Molecule m) {
			// Subscribes to changes before the first Load, so edits made during or after loading
			// are heard.
			molly=m;
			m.MoleculeChanged += new SomeEventHandler<Molecule, Molecule.MoleculeArgs>(MoleculeChangedListener);
			OnErrorDetected("Attaching molecule", "Controlsystem \""+Name+"\" was attached to molecule "+molly.Name, ErrorAlert.Info, ErrorReportStyle.Default); 
			Load();
		}

		public void Detach() {
			// Removal works with a new delegate instance because delegates compare equal by target
			// and method.
			molly.MoleculeChanged -= new SomeEventHandler<Molecule, Molecule.MoleculeArgs>(MoleculeChangedListener);
			OnErrorDetected("Detaching from molecule", "Controlsystem \""+Name+"\" was set to detach from molecule "+molly.Name, ErrorAlert.Info, ErrorReportStyle.Default); 
			molly=null;
		}
		#endregion

		/// <summary>
		///  Not implemented.
		/// </summary>
		public void Benchmark() { throw new NotImplementedException(); }

		public string[] RequiredInterfaces {
			// Returns a new array on each call, so callers may modify it freely.
			get { return new string[]{"LearningRule"}; }
		}
		
		#region HELMSMAN




		public int Time { get { return totalTime; } }
		public int CurrentSample { get { return sample; } }
		public int CurrentEpoch { get { return epoch; } }
		public int SamplesInEpoch { get { return samplesInEpoch; } }
		public int MaxEpochs { get { return maxEpochs; } set { if(value>=-1) maxEpochs=value; else throw new ArgumentOutOfRangeException("MaxEpochs. Value must be >= -1 where -1 means infinity. You tried: "+value+".");} }

		public bool NoUpdate { get { return !update; } set { update=!value; } }

		public void PinnNextEpochAs(SetType set) {
			// The pin is consumed by the next IncEpoch, which then clears nextIsPinned.
			nextSet=set;
			nextIsPinned=true;
		}

		public bool EpochCompleted { get { return sample==-1 && epoch!=0; } }


		public bool Paused { get { return paused; } }

		/// <summary>
		/// Main loop. The system will run until MaxEpochs is reached or Pause() is called.
		/// </summary>
		public void Run() {
			if(paused){
				// pause is cleared on entry so a Pause issued while stopped does not end the new
				// run at once.
				paused=pause=false;
				// An invalid system gets one Load attempt; only if that leaves it valid does the
				// loop start.
				if(!valid){
				    Load(); 
				}
				if(valid){
					int curEp = epoch;
					try{
						// A maxEpochs of 0 or -1 runs without limit. Otherwise the loop stops at
						// the end of the next epoch that is a multiple of maxEpochs, and the
						// epoch == curEp test lets a run that starts on such a multiple still proceed.
						while((maxEpochs<=0 || epoch % maxEpochs !=0 || epoch==curEp || sample!=-1)&& !criterianReached && !pause){
							try{
								RunSample();
							}catch(ThreadAbortException){
								throw new ControlSystemRuntimeException("Aborted", Status.Aborted);
							}catch(ControlSystemRuntimeException ee) {
								// A length error needs all LengthWrong bits; it flags lengthError
								// and retries the loop rather than failing.
								if((ee.Status & Status.LengthWrong) == Status.LengthWrong){
									lengthError=true;
									continue;
								}
								// A topology error reloads the chain and continues only if the
								// reload made the system valid.
								if((ee.Status & Status.TopologyError) >0){
									Load();
									if(!valid)
										throw new ControlSystemRuntimeException("Topology not valid for execution. Errors could not be amended with current settings.", ee, Status.TopologyError);
									continue;
								}
								throw ee;
							}
						}
					} finally{
						// paused is restored on every exit, including exceptions, so the next Run
						// is allowed.
						paused=true;
					}
				}else{
					paused=true;
					throw new ControlSystemRuntimeException("System not valid for execution.", Status.TopologyError);
				}
			}
			else throw new System.InvalidOperationException("System already running");
		}

		/// <summary>
		/// see Pause().
		/// </summary>
		public void Halt() {
			Pause();
		}

		/// <summary>
		/// Makes the Run() method halt at next sample.
		/// </summary>
		public  void Pause() {
			pause=true;
		}

		/// <summary>
		/// This method runs until EpochCompleted. It does so be seting the pause flag.
		/// </summary>
		public void StepEpoch() {
			if(paused){
				paused=pause=false;
				if(!valid){
				    Load(); 
				}
				if(valid){
					try{
						// This loop ignores MaxEpochs and ends when OnEpochCompleted sets pause,
						// when the criterion is reached, or on Pause.
						stEp=true;
						while(!criterianReached && !pause){
							try{
								RunSample();
							}catch(ThreadAbortException e1){
								throw new ControlSystemRuntimeException("Aborted", e1, Status.Aborted);
							}catch(ControlSystemRuntimeException ee) {
								if((ee.Status & Status.LengthWrong) == Status.LengthWrong){
									lengthError=true;
									continue;
								}
								if((ee.Status & Status.TopologyError) >0){
									Load();
									if(!valid)
										throw new ControlSystemRuntimeException("Topology not valid for execution. Errors could not be amended with current settings.", ee, Status.TopologyError);
									continue;
								}
								throw ee;
							}
						}
					} finally{
						// stEp is cleared on exit so later Run calls do not pause at epoch ends.
						stEp=false;
						paused=true;
					}
				}else{
					paused = true;
					throw new ControlSystemRuntimeException("System not valid for execution.", Status.TopologyError);
				}
			}
			else throw new System.InvalidOperationException("System already running");
		}
		public void StepSample() {
			if(paused){
				paused = pause=false;
				if(!valid){ 
				    Load(); 
				}
				if(valid){
					try{
						
						try{
							// Exactly one RunSample call; unlike the loops, length and topology
							// errors are still rethrown after lengthError or Load has run.
							RunSample();
						}catch(ThreadAbortException){
							throw new ControlSystemRuntimeException("Aborted", Status.Aborted);
						}catch(ControlSystemRuntimeException ee) {
							// Any LengthWrong bit counts here, while Run and StepEpoch require all
							// of them.
							if((ee.Status & Status.LengthWrong) >0){
								lengthError=true;
							}
							if((ee.Status & Status.TopologyError) >0){
								Load();
								if(!valid)
									throw new ControlSystemRuntimeException("Topology not valid for execution. Errors could not be amended with current settings.", ee, Status.TopologyError);
							}
							throw ee;
						}
					} finally{
						paused = true;
					}
				}else{
					paused = true;
					throw new ControlSystemRuntimeException("System not valid for execution.", Status.TopologyError);
				}
			}
			else throw new InvalidOperationException("System already running");
		}

		public override void Reset() {
			// Resetting is refused while a loop is active, since it rewrites counters the loop
			// reads.
			if(!paused) 
				throw new InvalidOperationException("Can not reset a running system.");

			ResetCaps();
			molly.Reset();
			// sample -1 with epoch 0 makes EpochCompleted false and starts the next run from a
			// clean boundary.
			sample = -1;
			epoch=0;
			totalTime=0;
		}

		public virtual bool Validate() {
			// Load runs only while paused; during a run the last computed flag is returned.
			if(paused) Load();
			return valid;
		}


		#region XML
		public override void FromXml(XmlDocument xml) {
			// Each tag is read on its own, so a missing or malformed tag keeps the current value
			// and only writes a note to standard error.
			if(xml!=null){
				XmlNode root=XMLProducer.RootNode(xml);

				RecoverBool(root, "Update", ref update);
				RecoverBool(root, "PerformeBackPass", ref doBackPass);
				RecoverBool(root, "ResetMemories", ref resetMems);
				RecoverBool(root, "GroundForward", ref groundForward);
				// Assigning through the property pushes the loaded flag into an existing chain.
				GroundFreeInPorts =	groundForward;

				RecoverBool(root, "AutoAdjust", ref autoAdjust);
				RecoverBool(root, "AutoReplace", ref autoReplace);
				RecoverBool(root, "AutoAddZ", ref autoAddZ);
				RecoverBool(root, "DisableBackPassOnLearningOff", ref lockBackLerning);
				RecoverBool(root, "CriterianReached", ref criterianReached);
				RecoverInt(root, "MaxEpochs", ref maxEpochs);
				RecoverInt(root, "Sample", ref sample);
				// The stored sample is read but then discarded, so a loaded system always resumes
				// at an epoch boundary.
				sample=-1;
				RecoverInt(root, "Epoch", ref epoch);
				RecoverInt(root, "BatchLength", ref userBatchLength);
				RecoverInt(root, "ValidationIntervall", ref xFrec);
				// Enum values are matched without regard to case; a missing node fails on
				// InnerText and keeps the default.
				try{Mode = XMLProducer.ParseEnum<ModusOperandi>(root.SelectSingleNode("Mode").InnerText);}catch{Console.Error.WriteLine("Can't find \"Mode\" in XML so using default: \""+Mode +"\".");}
				try{verificationRestrictions = (Restrictions)Enum.Parse(typeof(Restrictions), root.SelectSingleNode("Restrictions").InnerText, true);}catch{Console.Error.WriteLine("Can't find \"Restrictions\" in XML so using default: \""+verificationRestrictions +"\".");}
				// Both policies share one try, so a missing RepairPolicy also skips reading
				// ChannelPolicy.
				try{
					repairPolicy = (RepairPolicy)Enum.Parse(typeof(RepairPolicy), root.SelectSingleNode("RepairPolicy").InnerText, true);
					ChannelPolicy = (ChannelPolicy)Enum.Parse(typeof(ChannelPolicy), root.SelectSingleNode("ChannelPolicy").InnerText, true);
				}catch{Console.Error.WriteLine("Can't find \"Restrictions\" in XML so using default: \""+repairPolicy+"\".");}
			}
		}

		protected void RecoverBool(XmlNode root, string tag, ref bool flag) {
			// A missing tag makes SelectSingleNode return null, and the resulting exception is
			// caught like a parse failure, leaving flag as it was.
			try{flag= XmlConvert.ToBoolean(root.SelectSingleNode(tag).InnerText);}
			catch{Console.Error.WriteLine("Can't find \""+tag+"\" in XML so using default: \""+flag+"\".");}
		}
		protected void RecoverInt(XmlNode root, string tag, ref int flag) {
			try{flag= XmlConvert.ToInt32(root.SelectSingleNode(tag).InnerText);}
			catch{Console.Error.WriteLine("Can't find \""+tag+"\" in XML so using default: \""+flag+"\".");}
		}



		public override XmlDocument ToXml() {
			// Writes the same tags FromXml reads; BatchLength stores the user's request, not the
			// computed batch length.
			XMLProducer data = new XMLProducer(guid, typeof(XProp<CAPSULE,CHOPER>), false);
			data.WriteElementString("Update", XmlConvert.ToString(update));
			data.WriteElementString("PerformeBackPass", XmlConvert.ToString(doBackPass));
			data.WriteElementString("ResetMemories", XmlConvert.ToString(resetMems));
			data.WriteElementString("GroundForward", XmlConvert.ToString(groundForward));
			data.WriteElementString("AutoAdjust", XmlConvert.ToString(autoAdjust));
			data.WriteElementString("AutoReplace", XmlConvert.ToString(autoReplace));
			data.WriteElementString("AutoAddZ", XmlConvert.ToString(autoAddZ));
			data.WriteElementString("DisableBackPassOnLearningOff", XmlConvert.ToString(lockBackLerning));
			data.WriteElementString("CriterianReached", XmlConvert.ToString(criterianReached));
			data.WriteElementString("MaxEpochs", XmlConvert.ToString(maxEpochs));
			data.WriteElementString("Sample", XmlConvert.ToString(sample));
			data.WriteElementString("Epoch", XmlConvert.ToString(epoch));
			data.WriteElementString("BatchLength", XmlConvert.ToString(userBatchLength));
			data.WriteElementString("Restrictions", verificationRestrictions.ToString());
			data.WriteElementString("Mode", Mode.ToString());
			data.WriteElementString("ValidationIntervall", CrossValidationIntervall.ToString());
			data.WriteElementString("RepairPolicy", repairPolicy.ToString());
			data.WriteElementString("ChannelPolicy", ChannelPolicy.ToString());

			return data.Close();
		}
		#endregion
		#endregion

		#region Jaltavan.Core.XComponent Members

		public Version RequiredVersion {
			get { return new Version(2,31);}
		}

		#endregion

		#region Jaltavan.Core.ErrorReportHub Members

		private ReportErrorEventHandler errorHub;
		public ReportErrorEventHandler ErrorHub {
			get { return errorHub; }
		}

		private RepairPolicy repairPolicy;
		public RepairPolicy RepairPolicy {
			get { return repairPolicy; }
			set { repairPolicy = value; }
		}

		public ChannelPolicy ChannelPolicy {
			// The channel policy has no field of its own; it lives in the ChannelsMask bits of
			// verificationRestrictions.
			get { return (ChannelPolicy)(verificationRestrictions & Restrictions.ChannelsMask); }
			// Clears the channel bits and ORs in the new value, leaving the other restriction
			// flags untouched.
			set {verificationRestrictions= (Restrictions) ( ((ushort)verificationRestrictions & ~(ushort)Restrictions.ChannelsMask) | (ushort)value); }
		}

		#endregion




		public abstract string Name { get; }
	}
}
