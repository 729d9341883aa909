#region Using directives

using System;

using Jaltavan.Util;
using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.Plugins.ControlSystems.Parser;
using System.Collections.Generic;

#endregion

namespace Jaltavan.Plugins.ControlSystems
{
	/// <summary>
	/// This class saves us from creating a new calss for ChopChop for each combination of spesialized
	/// LoCap and LoChoper since it eliminates all calls to LoCap. The problem is that C# and MS's base lib
	/// is so poorly written that we can not compile at runtime and link to dll.
	/// </summary>
	abstract public class LoCap<CAP, CHP> : Class, Capsule<CAP>, ErrorReportProvider
		where CAP :  LoCap<CAP,CHP>, new()
		where CHP : LoChoper<CAP,CHP>, new()
	{
		#region Fields
		private EmptyEventHandler kernelSet;
		private EmptyEventHandler twinSet;
		public SignalEmitter AsEmitter;
		public SignalReciever AsReceiver;
		public Source AsSource;
		public Terminator AsTerminator;
		public RequireEpochInfo AsRequireEpochInfo;
		public RequiresBufferedSignal AsRequiresBufferedSignal;
		public RequiresBufferedOutput AsRequiresBufferedOutput;
		public RequireSetType AsRequireSetType;
		public HasMemory AsHasMemory;
		public OutOfLine AsOutOfLine;
		public SignalLengthSensitive AsSignalLengthSensitive;
		public ConditionalEmitter AsConditionalEmitter;
		public BlockPropagator AsBlockPropagator;
		public Validatable AsValidatable;

		public CHP AsChopper;

		public bool Executed = false;
		public bool AlwaysExecuted = false;
		public bool Ground = false;

		public TransaprentStack<Signal[]> Buffer;
		protected Object memState;

		// My Position in bigger context
		public int Pos;

		protected End<CAP>[][] next, prev;
		protected CAP twin;
		protected Queue<Object> updates = new Queue<object>(64);
		#endregion

		#region Constructors

		protected LoCap() {}

		#endregion

		#region Confining

		protected event EmptyEventHandler KernelSet {
			add { kernelSet += value; }
			remove { kernelSet -= value; }
		}

		protected event EmptyEventHandler TwinSet {
			add { twinSet += value; }
			remove { twinSet -= value; }
		}

		#endregion

		#region LoCap Specifik
		public void Update(bool update)
		{
			if (Executed && rule != null) {
				try {
					Object upd = rule.Update(update);
					// When not applying now, the update result is queued so ApplyUpdates can apply
					// it later as a batch.
					if (!update)
						updates.Enqueue(upd);
				} catch (Exception e) {
					OnErrorDetected(kernel, new ReportErrorEventArgs("Update failed.", e.ToString(), ErrorAlert.Error, ErrorReportStyle.Combined));
				}
			}
		}

		public void ApplyUpdates()
		{
			if (rule != null) {
				try {
					if (updates.Count > 0)
						rule.Update(updates.ToArray());
				} catch (Exception e) {
					OnErrorDetected(kernel, new ReportErrorEventArgs("Update failed.", e.ToString(), ErrorAlert.Error, ErrorReportStyle.Combined));
				}
				// The queue is emptied even when applying fails, so a bad batch is not retried.
				updates.Clear();
			}
		}

		public void StoreState()
		{
			if (AsHasMemory != null)
				memState = AsHasMemory.GetState();
		}
		public void RecallState()
		{
			// Recall relies on StoreState having run with a memory kernel; memState is only set
			// when AsHasMemory is non-null.
			if (memState != null)
				AsHasMemory.SetState(memState);
		}

		public void Reset()
		{
			kernel.Reset();
			updates.Clear();
			if (Buffer != null)
				Buffer.Clear();
			if (rule != null && rule is Resettable) 
				((Resettable)rule).Reset();
		}

		public void FlushUpdates()
		{
			updates.Clear();
		}
		public void FlushBuffer()
		{
			// Buffer exists only when the twin requires a buffered signal; this call assumes it
			// does.
			Buffer.FakeClear();
		}

		public virtual void Clear()
		{
			updates.Clear();
			if (Buffer != null)
				Buffer.FakeClear();
			if (AsChopper != null) AsChopper.Clear();
		}

		public End<CAP>[][] Next
		{
			get { return next; }
			set { next = value; }
		}

		public End<CAP>[][] Prev
		{
			get { return prev; }
			set { prev = value; }
		}

		public bool HeedTwinRequirements = true;

		public CAP Twin
		{
			get { return twin; }
			set {
				twin = value;
				// A capsule buffers its signals when its twin needs them, since the reverse pass
				// reads the forward results back.
				if (twin.AsRequiresBufferedSignal != null)
					Buffer = new TransaprentStack<Signal[]>(1, 1.3);
				// A terminator twin makes this capsule run on every pass, whether or not it was
				// triggered.
				if (twin.AsTerminator != null)
					Executed = AlwaysExecuted = true;
				if (twinSet != null)
					twinSet();
			}
		}

		protected Atom kernel;
		public Atom Kernel {
			get { return kernel; }
			set {
				if (value == null) throw new ArgumentNullException();
				kernel = value;
				AsEmitter = kernel as SignalEmitter;
				AsReceiver = kernel as SignalReciever;
				AsSource = kernel as Source;
				AsTerminator = kernel as Terminator;
				AsRequireEpochInfo = kernel as RequireEpochInfo;
				AsRequiresBufferedSignal = kernel as RequiresBufferedSignal;
				AsRequiresBufferedOutput = kernel as RequiresBufferedOutput;
				AsRequireSetType = kernel as RequireSetType;
				AsHasMemory = kernel as HasMemory;
				AsOutOfLine = kernel as OutOfLine;
				AsSignalLengthSensitive = kernel as SignalLengthSensitive;
				AsConditionalEmitter = kernel as ConditionalEmitter;
				AsBlockPropagator = kernel as BlockPropagator;
				AsValidatable = kernel as Validatable;
				AsChopper = kernel as CHP;
				// A kernel with no receiver has no inputs to wait for, and an out-of-line kernel
				// is run regardless, so both are marked always executed.
				if (AsReceiver == null || (AsOutOfLine != null && AsOutOfLine.IsOutOfLine)) // The cap is a slave or is OutOfLine
					Executed = AlwaysExecuted = true; // make it go
				// A pure emitter is wrapped in a Soucerer so it can act as a source. After this,
				// Kernel returns the wrapper, not the value that was assigned.
				if (AsReceiver == null && AsSource == null && AsEmitter != null) { // We can not emmit without input!, hang on there!
					Soucerer src = new Soucerer();
					src.Source = kernel;
					src.ErrorDetected += new ReportErrorEventHandler(OnErrorDetected);
					kernel = src as Atom;
					AsSource = src;
					AsEmitter = src;
				}
				// The subscriber runs after the wrapping, so it sees the final kernel.
				if (kernelSet != null)
					kernelSet();
			}
		}

		private UpdateRule rule;
		public UpdateRule Rule {
			get { return rule; }
			set { rule = value; }
		}
		#endregion

		#region Executional forward & backward

		abstract public void Feed(int sample);
		abstract public void RoleBack();

		/// <summary>
		/// The signals for the input ports, read from the outputs that Prev names; the signals of
		/// several links on one port are added. A port without links stays null, or gets zeros
		/// when the capsule is grounded. Null when a linked port got no signal, as when its
		/// emitter did not run or is disabled, or when no port got one, as at the end of a
		/// backward pass with no terminator: the capsule is then not triggered.
		/// </summary>
		protected Signal[] GatherSignal()
		{
			int n = AsReceiver.Inputs != null ? AsReceiver.Inputs.Length : (prev == null ? 0 : prev.Length);
			Signal[] signals = new Signal[n];
			int rows = 0;
			for (int p = 0; p < n; ++p) {
				if (prev == null || p >= prev.Length || prev[p] == null || prev[p].Length == 0)
					continue;
				foreach (End<CAP> end in prev[p]) {
					CAP from = end.Target;
					if (!from.Executed || from.AsEmitter == null)
						continue;
					if (from.AsConditionalEmitter != null && !from.AsConditionalEmitter.EmitterEnabled)
						continue;
					Signal[] outs = from.AsEmitter.GetSignal();
					Signal s = outs != null && end.Port < outs.Length ? outs[end.Port] : null;
					if (s != null)
						signals[p] = signals[p] == null ? s : signals[p] + s;
				}
				if (signals[p] == null)
					return null;
				rows = signals[p].Rows;
			}
			if (rows == 0 && n > 0)
				return null;
			if (Ground && rows > 0)
				for (int p = 0; p < n; ++p)
					if (signals[p] == null)
						signals[p] = new Signal(rows, AsReceiver.Inputs[p]);
			return signals;
		}

		/// <summary>
		/// Gives the signals to the kernel; a failure comes back as a ControlSystemRuntimeException,
		/// which the control system rolls back on.
		/// </summary>
		protected void SetKernelSignal(Signal[] signals)
		{
			try {
				AsReceiver.SetSignal(signals);
			} catch (ControlSystemRuntimeException) {
				throw;
			} catch (Exception e) {
				throw new ControlSystemRuntimeException(kernel.IDTag + " could not take its signals.", e, Status.PropagationFailure);
			}
		}

		#endregion

		#region ErrorReportProvider Members

		private ReportErrorEventHandler errorDetected;
		public event ReportErrorEventHandler ErrorDetected {
			add {
				errorDetected += value;
			}
			remove { errorDetected -= value; }
		}

		/// <summary>
		/// Call this to raise the ErrorDetected event
		/// </summary>
		/// <param name="sender">Object detecting the error</param>
		/// <param name="e">Details of the error</param>
		public void OnErrorDetected(Object sender, ReportErrorEventArgs e)
		{
			if (errorDetected != null) {
				try {
					errorDetected(sender, e);
				} catch (Exception) {
					throw;
				}
			}
		}

		public void OnErrorDetected(string errortype, string description, ErrorAlert alertlevel, ErrorReportStyle reportstyle)
		{
			OnErrorDetected(kernel, new ReportErrorEventArgs(errortype, description, alertlevel, reportstyle));
		}


		#endregion

		#region Linking checker

		public bool HasUnUsedInPorts()
		{
			// Grounded capsules and capsules with no receiver are never reported as having unused
			// inputs.
			if (Ground || AsReceiver == null)
				return false;
			if (prev == null) {
				// Ground is false here, so open ports are reported only as suggestions.
				OnErrorDetected("Unused inports", kernel.IDTag + " never gets any signal.", Ground ? ErrorAlert.Warning : ErrorAlert.Suggestion, ErrorReportStyle.StaticAnalysis);
				return true;
			}
			bool error = false;
			for (int i = 0; i < prev.Length; ++i)
				if (prev[i] == null || prev[i].Length == 0) {
					error = true;
					OnErrorDetected("Unused inports", kernel.IDTag + " never gets any signal on port " + i + ".", Ground ? ErrorAlert.Warning : ErrorAlert.Suggestion, ErrorReportStyle.StaticAnalysis);
				}
			return error;
		}

		public bool UnUsedOutPorts()
		{
			// Ground does not exempt a capsule from this check; only kernels without an emitter
			// are skipped.
			if (AsEmitter == null)
				return false;
			if (next == null) {
				OnErrorDetected("Unused outports", kernel.IDTag + " is left leaking.", Ground ? ErrorAlert.Warning : ErrorAlert.Suggestion, ErrorReportStyle.StaticAnalysis);
				return true;
			}
			bool error = false;
			for (int i = 0; i < next.Length; ++i)
				if (next[i] == null || next[i].Length == 0) {
					error = true;
					OnErrorDetected("Unused outports", kernel.IDTag + " is leaking on port " + i + ".", Ground ? ErrorAlert.Warning : ErrorAlert.Suggestion, ErrorReportStyle.StaticAnalysis);
				}
			return error;
		}
		#endregion
	}
}
