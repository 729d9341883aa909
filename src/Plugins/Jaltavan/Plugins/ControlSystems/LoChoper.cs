/*
 * Bundles a chain of capsules into one atom so the control system can run it as a single block.
 * The capsule array has a OneLiner-fed first slot, the core capsules in the middle, and a
 * Gatherer-fed last slot. Populate fills the core, and SetIO must follow to create the two end
 * slots and the block's port sizes. AttachTo builds the backward block from a forward template: it
 * makes one twin capsule per template capsule, mirrors the links between them, and turns links
 * leaving the template into port maps for SetIO. Memory state, resets, grounding and updates are
 * passed on to the capsules by slot.
 */
#region Using directives

using System;

using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.Util;
using Jaltavan.Plugins.ControlSystems.Parser;
using System.Collections.Generic;
using Jaltavan.Data;

#endregion

namespace Jaltavan.Plugins.ControlSystems
{
	/// <summary>
	/// This class saves us from creating a new calss for ChopChop for each combination of spesialized
	/// LoCap and LoChoper since it eliminates all calls to LoCap. The problem is that C# and MS's base lib
	/// is so poorly written that we can not compile at runtime and link to dll.
	/// </summary>
	abstract public partial class LoChoper<CAPSULE, CHOPER> : Atom, ChopChop<CAPSULE>, Propagator, SignalReciever, SignalEmitter, UpdateRule, NamedItem, Compatiblesque, CompatibleTwo<Atom, ControlSystem>, Attachable<Atom>, HasMemory, RequireEpochInfo, RequireSetType, Validatable
		where CAPSULE :  LoCap<CAPSULE,CHOPER>, new()
		where CHOPER : LoChoper<CAPSULE,CHOPER>, new()
	{
		protected CAPSULE[] caps;
		protected List<Object>[] updates;
		protected OneLiner src;
		protected Gatherer emt;

		protected int[] inputs;
		protected int[] outputs;
		protected int size;
		protected int sampleBse;

		protected SignalLengthSensitive[] sens;
		protected Validatable[] vals;

		public abstract void SetSignal(params Signal[] signal);
		public abstract bool Validate();

		#region Capsule

		protected LoChoper() {}

		#region HasMemory Members

		public object GetState()
		{
			// Only capsules that themselves implement HasMemory add an entry, in slot order;
			// SetState relies on that same order.
			List<Object> memstate = new List<Object>();
			foreach (CAPSULE cap in caps)
				if (cap is HasMemory)
					memstate.Add(((HasMemory)cap).GetState());
			return memstate;
		}

		public void SetState(object state)
		{
			// The state must be a list built by GetState over the same slots; i moves on only when
			// a slot implements HasMemory, so it stays in step with the list.
			List<Object> memstate = (List<Object>)state;
			for (int i = 0, j = 0; j < caps.Length; j++)
				if (caps[j] is HasMemory)
					((HasMemory)caps[j]).SetState(memstate[i++]);
		}

		public void Flush()
		{
			foreach (CAPSULE cap in caps)
				if (cap is HasMemory)
					((HasMemory)cap).Flush();
		}

		public void Clear()
		{
			// Walks every slot, including the first and last slots that SetIO fills.
			foreach (CAPSULE cap in caps)
				cap.Clear();
		}

		#endregion

		#region RequireSetType Members

		public SetType SetType
		{
			// The set type, epoch length and window length are accepted and ignored; only the
			// sample number is kept.
			set {;}
		}

		#endregion

		#region RequireEpochInfo Members

		public int EpochLength
		{
			set {;}
		}

		public int WindowLength
		{
			set {;}
		}

		public int SampleNumber
		{
			// Kept as the base sample number for this block.
			set { sampleBse = value; }
		}

		public void EpochTerminated() {;}
		public void WindowTerminated() {;}

		#endregion

		#region Attachable Members

		public new void AttachTo(Atom atom)
		{
			// A twin block also needs a Molecule for propagators and backward rules, so this form
			// always throws.
			throw new Exception("Use AttachTo(Atom atom, Molecule m)");
		}

		public new void Detach() {;}

		public void AttachTo(Atom atom, Molecule m)
		{
			// The template must be a block of the same kind, because its core capsules are read
			// and get twins.
			if (!(atom is CHOPER))
				throw new ArgumentException("Only ChopChop<" + typeof(CAPSULE).Name + "> allowed. You tried " + atom.GetType().Name);

			CHOPER temple = (CHOPER)atom;
			// Core returns a copy of the middle slots, so later changes to other do not touch the
			// template's slots.
			CAPSULE[] other = temple.Core;
			CAPSULE[] twins = new CAPSULE[other.Length];
			int k = 0;
			// Records which template capsules have an out-of-line kernel; the loop below keeps
			// those at their own index.
			bool[] held = new bool[other.Length];
			for (int i = 0; i < other.Length; ++i)
				held[i] = other[i].Kernel is OutOfLine ? ((OutOfLine)other[i].Kernel).IsOutOfLine : false;
			// Walks the template capsules backwards so the reverse pass sees them in reverse
			// order. Out-of-line capsules keep their original index; the rest are packed from 0
			// into the slots left free. With three capsules where index 1 is out of line,
			// template 2 lands at 0, 1 stays at 1, and 0 goes to 2.
			for (int i = other.Length; --i >= 0; ) {
				bool OOL = held[i];
				int j;
				if (OOL) j = i;
				else {
					while (held[k]) ++k;
					j = k++;
				}
				twins[j] = new CAPSULE();
				if (twins[j] != null) twins[j].ErrorDetected += new ReportErrorEventHandler(OnErrorDetected);
				Atom k_prop;
				// A memory link's twin runs the host link's ZPropagator and gets a NoUpdateRule.
				// Any other kernel gets its propagator and backward rule from the molecule.
				if (other[i].Kernel is Link.Memory) {
					k_prop = ((Link.Memory)other[i].Kernel).HostLink.ZPropagator;
					twins[j].Rule = new NoUpdateRule();
				} else {
					k_prop = (Atom)m.GetPropagator(other[i].Kernel);
					twins[j].Rule = m.GetBackwardRule(other[i].Kernel);
				}
				// This must come before the Kernel assignment, because the Kernel setter reads
				// IsOutOfLine to mark the capsule as always executed.
				if (OOL) ((OutOfLine)k_prop).IsOutOfLine = true;
				twins[j].Kernel = k_prop;
				// Linking both ways lets the Twin setter give each capsule a buffer when its twin
				// requires buffered signals, and mark it executed when its twin is a terminator.
				other[i].Twin = twins[j];
				twins[j].Twin = other[i];
			}
			// Sets each twin's Pos to its packed index and collects the length-sensitive and
			// validatable kernels.
			Populate(twins);

			// Keyed by twin, these map a twin port to the port on the other side for links that
			// leave the template. The outputs map later serves as the backward block's inputs, and
			// the inputs map as its outputs.
			Dictionary<CAPSULE,SortedTable<int, int>> pOutsBse = new Dictionary<CAPSULE,SortedTable<int,int>>();
			Dictionary<CAPSULE,SortedTable<int, int>> pInsBse = new Dictionary<CAPSULE,SortedTable<int,int>>();
			SortedTable<int, int> pinsOuts;
			foreach (CAPSULE old in other) {
				CAPSULE twin = old.Twin;

				// The links are reversed: a forward input port becomes the twin's output port, and
				// it leads to the twins of the forward sources.
				twin.Next = new End<CAPSULE>[old.Prev.Length][];
				for (int i = 0; i < old.Prev.Length; ++i) {
					List<End<CAPSULE>> l = new List<End<CAPSULE>>(old.Prev[i].Length);
					foreach (End<CAPSULE> end in old.Prev[i]) {
						if (Contains(other, end.Target))
							l.Add(new End<CAPSULE>(end.Target.Twin, end.Port));
						else {
							if (!pInsBse.TryGetValue(old.Twin, out pinsOuts)) {
								pInsBse[old.Twin] = pinsOuts = new SortedTable<int, int>();
							}
							// When several outside links share a port, only the first one's port
							// number is kept.
							if (!pinsOuts.ContainsKey(i)) pinsOuts[i] = end.Port;
						}
					}
					// A port whose links all leave the template stays null here; SetIO adds the
					// end to the last slot.
					if (l.Count > 0) twin.Next[i] = l.ToArray();
				}

				// Without forward outputs the twin gets no Prev here; SetIO creates one if the
				// capsule appears in its input map.
				if (old.Next != null)
				{
					twin.Prev = new End<CAPSULE>[old.Next.Length][];
					for (int i = 0; i < old.Next.Length; ++i) {
						List<End<CAPSULE>> l = new List<End<CAPSULE>>(old.Next[i].Length);
						foreach (End<CAPSULE> end in old.Next[i]) {
							if (Contains(other, end.Target))
								l.Add(new End<CAPSULE>(end.Target.Twin, end.Port));
							else {
								if (!pOutsBse.TryGetValue(old.Twin, out pinsOuts)) {
									pOutsBse[old.Twin] = pinsOuts = new SortedTable<int, int>();
								}
								if (!pinsOuts.ContainsKey(i)) pinsOuts[i] = end.Port;
							}
						}
						if (l.Count > 0) twin.Prev[i] = l.ToArray();
					}
				}
			}

			// The argument order is swapped on purpose: where the forward block gave signal out,
			// the backward block takes it in. For example, forward A output 1 going to an outside
			// port 4 makes block input 4 feed twin A' on port 1.
			SetIO(pOutsBse, pInsBse);
		}

		protected bool Contains(CAPSULE[] cs, CAPSULE c)
		{
			// Compares references only, with a linear scan.
			foreach (CAPSULE c1 in cs)
				if (c1 == c) return true;
			return false;
		}
		#endregion
		#endregion

		#region ChopChop<CAPSULE> Members

		public Atom BaseAtom
		{
			get { throw new NotImplementedException(); }
		}

		#endregion

		#region NamedItem Members

		public string Name
		{
			get { return "Choped bit"; }
		}

		#endregion

		#region SignalReciever Members

		public int[] Inputs
		{
			get { return inputs; }
			set {;}
		}

		public Signal[] GetSignal()
		{
			// This is the Gatherer's last Done result; it stays null until SetIO and a completed
			// gather have run.
			return emt.OutSignal;
		}
	

		#endregion

		#region SignalEmitter Members

		public int[] Outputs
		{
			get { return outputs; }
			set {;}
		}

		#endregion

		#region Compatiblesque Members

		public bool IsCompatible(Atom cand1, ControlSystem cand2)
		{
			// Only the atom is checked; the control system argument is not used.
			return cand1 is CHOPER;
		}

		public override void Reset()
		{
			base.Reset();
			// Resets every slot, first and last included, after the atom's own reset.
			foreach (CAPSULE cap in caps) cap.Reset();
		}

		#endregion

		#region Populate
		public void Populate(params CAPSULE[] cs)
		{
			// Two extra slots are kept for the first and last capsules. They stay null until SetIO
			// fills them.
			caps = new CAPSULE[cs.Length + 2];
			cs.CopyTo(caps, 1);

			List<SignalLengthSensitive> tempSens = new List<SignalLengthSensitive>();
			List<Validatable> tempVals = new List<Validatable>();
			for (int i = 0; i < cs.Length; ++i) {
				// Pos is the index among the core capsules, so the capsule in slot i + 1 has Pos
				// i.
				cs[i].Pos = i;
				if (cs[i].Kernel is SignalLengthSensitive)
					tempSens.Add(cs[i].Kernel as SignalLengthSensitive);
				if (cs[i].Kernel is Validatable)
					tempVals.Add(cs[i].Kernel as Validatable);
			}
			// Rebuilt from scratch on each call, so a repeated Populate drops the old kernels.
			sens = tempSens.ToArray();
			vals = tempVals.ToArray();
		}
		#endregion

		#region SetIO
		/// <summary>
		/// Makes the ports of the block: a port of a core capsule named in InMap (its port to the
		/// block's input port) is fed from the block's inputs through the OneLiner in the first
		/// slot, one named in OutMap gives its signal to the block's outputs through the Gatherer
		/// in the last slot. Links between core capsules stay as they are; the maps may name
		/// capsules of other blocks, which are passed over. Can be called again as the maps grow.
		/// </summary>
		public void SetIO(Dictionary<CAPSULE, SortedTable<int, int>> InMap, Dictionary<CAPSULE, SortedTable<int, int>> OutMap)
		{
			CAPSULE[] core = Core;
			// The block's port counts come from the highest block port named in the maps. Map
			// values {0, 3} give 4 ports, and ports 1 and 2 keep width 0 and get no links.
			int nIn = 0, nOut = 0;
			SortedTable<int, int> map;
			foreach (CAPSULE c in core) {
				if (InMap.TryGetValue(c, out map))
					foreach (int k in map.Values) nIn = Math.Max(nIn, k + 1);
				if (OutMap.TryGetValue(c, out map))
					foreach (int k in map.Values) nOut = Math.Max(nOut, k + 1);
			}
			inputs = new int[nIn];
			outputs = new int[nOut];
			CAPSULE first = new CAPSULE();
			CAPSULE last = new CAPSULE();
			first.ErrorDetected += new ReportErrorEventHandler(OnErrorDetected);
			last.ErrorDetected += new ReportErrorEventHandler(OnErrorDetected);
			List<End<CAPSULE>>[] fromFirst = new List<End<CAPSULE>>[nIn];
			End<CAPSULE>[][] toLast = new End<CAPSULE>[nOut][];
			foreach (CAPSULE c in core) {
				if (InMap.TryGetValue(c, out map)) {
					int[] ins = ((SignalReciever)c.Kernel).Inputs;
					if (c.Prev == null) c.Prev = new End<CAPSULE>[ins.Length][];
					foreach (KeyValuePair<int, int> pk in map) {
						// The block input takes the width of the capsule port it feeds.
						inputs[pk.Value] = ins[pk.Key];
						// Links to the end slots of an earlier call are dropped before the new end
						// is added, so repeating SetIO does not pile up stale ends.
						c.Prev[pk.Key] = Append(Inner(c.Prev[pk.Key], core), new End<CAPSULE>(first, pk.Value));
						// Several capsule ports may hang on one block input; the first slot fans
						// out to all of them.
						if (fromFirst[pk.Value] == null) fromFirst[pk.Value] = new List<End<CAPSULE>>(1);
						fromFirst[pk.Value].Add(new End<CAPSULE>(c, pk.Key));
					}
				}
				if (OutMap.TryGetValue(c, out map)) {
					int[] outs = ((SignalEmitter)c.Kernel).Outputs;
					if (c.Next == null) c.Next = new End<CAPSULE>[outs.Length][];
					foreach (KeyValuePair<int, int> pk in map) {
						outputs[pk.Value] = outs[pk.Key];
						c.Next[pk.Key] = Append(Inner(c.Next[pk.Key], core), new End<CAPSULE>(last, pk.Value));
						// Each block output reads from a single capsule port, so a later mapping
						// to the same block output replaces the earlier one.
						toLast[pk.Value] = new End<CAPSULE>[] { new End<CAPSULE>(c, pk.Key) };
					}
				}
			}
			// The block's input widths become the OneLiner's output widths, and its output widths
			// become the Gatherer's input widths.
			src = new OneLiner(inputs);
			emt = new Gatherer(outputs);
			// The OneLiner is a source but not a receiver, so the Kernel setter marks the first
			// capsule as always executed.
			first.Kernel = src;
			last.Kernel = emt;
			// Block inputs that no capsule uses keep a null entry.
			first.Next = new End<CAPSULE>[nIn][];
			for (int i = 0; i < nIn; ++i)
				if (fromFirst[i] != null) first.Next[i] = fromFirst[i].ToArray();
			last.Prev = toLast;
			caps[0] = first;
			caps[caps.Length - 1] = last;
		}

		/// <summary>
		/// Every port of the one core capsule is a port of the block, by the same number.
		/// </summary>
		public void SetIO()
		{
			// With two core capsules, both would be fed from block input 0, and the later one
			// alone would reach block output 0.
			Dictionary<CAPSULE, SortedTable<int, int>> inMap = new Dictionary<CAPSULE, SortedTable<int, int>>();
			Dictionary<CAPSULE, SortedTable<int, int>> outMap = new Dictionary<CAPSULE, SortedTable<int, int>>();
			foreach (CAPSULE c in Core) {
				SortedTable<int, int> map = new SortedTable<int, int>();
				if (c.AsReceiver != null)
					for (int i = 0; i < c.AsReceiver.Inputs.Length; ++i) map[i] = i;
				inMap[c] = map;
				map = new SortedTable<int, int>();
				if (c.AsEmitter != null)
					for (int i = 0; i < c.AsEmitter.Outputs.Length; ++i) map[i] = i;
				outMap[c] = map;
			}
			SetIO(inMap, outMap);
		}

		/// <summary>
		/// The ends that lead to core capsules; ends to the first or last slot of an earlier SetIO
		/// are dropped.
		/// </summary>
		private static List<End<CAPSULE>> Inner(End<CAPSULE>[] ends, CAPSULE[] core)
		{
			List<End<CAPSULE>> l = new List<End<CAPSULE>>();
			if (ends != null)
				foreach (End<CAPSULE> e in ends)
					if (Array.IndexOf(core, e.Target) >= 0) l.Add(e);
			return l;
		}

		private static End<CAPSULE>[] Append(List<End<CAPSULE>> ends, End<CAPSULE> end)
		{
			// The list is extended in place, then copied into a new array for the capsule.
			ends.Add(end);
			return ends.ToArray();
		}
		#endregion

		#region ChahopChop<CAPSULE> Members

		public int ChunkSize
		{
			get { return size; }
			set { size = value; }
		}

		public CAPSULE[] Core
		{
			get {
				// Returns a fresh array each call; the capsules in it are the same objects as in
				// the slots.
				CAPSULE[] temp = new CAPSULE[caps.Length - 2];
				Array.Copy(caps, 1, temp, 0, temp.Length);
				return temp;
			}
		}
		#endregion

		#region Propagator
		protected bool learningOn = true;
		public bool LearningOn 
		{
			get { return learningOn; }
			set { learningOn = value; }
		}
		#endregion

		#region UpdateRule Members

		public Object Update(bool update)
		{
			// Only the core slots are visited; the updates list for a slot is applied through that
			// capsule's own rule. A null entry is skipped.
			if (update) {
				for (int i = 1; i < caps.Length - 1; ++i)
					if (updates[i] != null)
						caps[i].Rule.Update(updates[i].ToArray());
			}
			// Returns the field itself, not a copy, whether or not the updates were applied.
			return updates;
		}

		public void Update(object[] updates)
		{
			// Each element must be a per-slot array of update lists. It replaces the field before
			// it is applied, so afterwards the field holds the last element.
			foreach (List<Object>[] objs in updates) {
				this.updates = objs;
				Update(true);
			}
		}

		#endregion

		public bool Ground
		{
			set {
				// Grounds every slot, the first and last slots included.
				foreach (CAPSULE cap in caps)
					cap.Ground = value;
			}
		}


		#region OneLiner anonymous atom

		public class OneLiner : Atom, Source, SignalEmitter
		{
			private Signal[] source;
			private Signal[] sOut;
			private int[] outputs;

			public OneLiner(int[] outputs)
			{
				this.outputs = outputs;
			}

			public Signal[] Source
			{
				set {
					// A new source drops the windowed view, so SetActiveRange rebuilds it.
					source = value;
					sOut = null;
				}
			}

			#region Source Members

			public void SetActiveRange(SetType set, int index, int count)
			{
				// The shallow clone is made only once per source. Each call then swaps in the
				// single row at index, so index 5 emits only row 5; set and count are ignored.
				if (sOut == null) sOut = Signal.ShallowClone(source);
				for (int i = 0; i < source.Length; ++i)
					sOut[i].Data = source[i].Data.MultipleRows(index, 1);
			}

			public int StepToNextEpoch(SetType set)
			{
				throw new NotImplementedException();
			}

			public int GetEpochLength(SetType set)
			{
				// The epoch length is the row count of the first source signal, or 0 when there is
				// none.
				if (source == null || source.Length <= 0) return 0;
				return source[0].Rows;
			}

			public Signal[] GetSignal()
			{
				// Stays null until SetActiveRange runs after a Source is set.
				return sOut;
			}

			public int[] Outputs
			{
				get { return outputs; }
				set { outputs = value; }
			}

			#endregion
		}

		#endregion

		#region Gatherer anonymous atom

		public class Gatherer : Atom, SignalReciever
		{
			private Signal[][] sIns;
			private Signal[] sOut;
			private int[] inputs;
			private int row;

			public Gatherer(int[] inputs)
			{
				this.inputs = inputs;
			}


			#region SignalReciever Members

			public void Ready(int rows)
			{
				// Makes one slot per row for each input; this must run before Row and SetSignal.
				sIns = new Signal[inputs.Length][];
				for (int i = 0; i < sIns.Length; ++i)
					sIns[i] = new Signal[rows];
			}

			public int Row
			{
				set { row = value; }
			}

			public void Done()
			{
				// A single row is passed through. If any row is missing, that output is null.
				// Otherwise the rows are joined with Concat on the first signal, so three filled
				// rows give one signal made of all three.
				sOut = new Signal[inputs.Length];
				for (int i = 0; i < sOut.Length; ++i) {
					if (sIns[i].Length == 1) {
						sOut[i] = sIns[i][0];
						continue;
					}
					bool inc = false;
					for (int j = 0; j < sIns[i].Length; ++j)
						if (sIns[i][j] == null) {
							inc = true;
							break;
						}
					sOut[i] = inc ? null : sIns[i][0].Concat(Signal.Dir.Auto, sIns[i]);
				}
				// The per-row store is dropped, so another Ready is needed before the next gather.
				sIns = null;
			}

			public Signal[] OutSignal
			{
				get { return sOut; }
			}

			public void SetSignal(params Signal[] signal)
			{
				// The given signals are stored in the current row, one per input. There must be at
				// least as many signals as inputs.
				for (int i = 0; i < sIns.Length; ++i) {
					sIns[i][row] = signal[i];
				}
			}

			public int[] Inputs
			{
				get { return inputs; }
				set { inputs = value; }
			}

			#endregion
		}
		#endregion
	}
}
