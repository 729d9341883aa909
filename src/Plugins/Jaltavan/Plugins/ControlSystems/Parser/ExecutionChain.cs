/*
 * Sorts a list of capsules by what their kernels implement, so callers reach sources, terminators,
 * conditional emitters, stateful capsules and chop groups without rescanning. The constructor
 * makes one pass over the list and also walks one level into each ChopChop kernel's Core capsules,
 * then freezes the results into arrays. It also maps each kernel atom to its capsule for lookup by
 * atom. The int indexer, Count and enumeration cover only the top-level list.
 */
using System;
using Jaltavan.Core;
using Jaltavan.Learning;
using Signal=Jaltavan.Core.Signal;
using System.Collections.Generic;
using System.Collections;

namespace Jaltavan.Plugins.ControlSystems.Parser
{
	public class ExecutionChain<C> : IEnumerable<C>
		where C : Core.Class, Capsule<C>, new()
	{
		public int MinBatchLength;
		public C[] caps;
		public C[] terms;
		public C[] cond;
		public C[] mems;
		public ConditionalEmitter[] conds;
		public SignalLengthSensitive[] sens;
		public SignalLengthSensitive[] singSens;
		public Source[] srcs;
		public ChopChop<C>[] Chops;
		public ChopChop<C>[] SingChops;
		public Dictionary<Atom, C> at2cap;
		public ExecutionChain( List<C> caps)
		{
			this.caps = caps.ToArray();
			List<Source> srcs = new List<Source>(8);
			List<C> terminators = new List<C>(8);
			List<C> condEmiters = new List<C>(8);
			List<C> mems = new List<C>(8);
			List<ChopChop<C>> chops = new List<ChopChop<C>>(8);
			List<ChopChop<C>> singChops = new List<ChopChop<C>>(8);
			List<SignalLengthSensitive> sens = new List<SignalLengthSensitive>(8);
			List<SignalLengthSensitive> singSens = new List<SignalLengthSensitive>(8);
			this.at2cap = new Dictionary<Atom, C>(caps.Count);

			// Each test is independent, so a kernel implementing several interfaces lands in
			// several arrays.
			foreach (C cap in caps)
			{
				if(cap.Kernel is Source)
					srcs.Add(cap.Kernel as Source);
				if(cap.Kernel is Terminator)
					terminators.Add(cap);
				if(cap.Kernel is ConditionalEmitter)
					condEmiters.Add(cap);
				if(cap.Kernel is HasMemory)
					mems.Add(cap);
				if(cap.Kernel is ChopChop<C>)
				{
					// A ChopChop kernel is keyed under itself, and its inner capsules get their
					// own entries below.
					at2cap[cap.Kernel] = cap;
					bool many;
					// A chop with more than one core capsule goes to Chops and its
					// length-sensitive members to sens. A chop whose Core length is 1 goes to
					// SingChops and singSens instead.
					if(many = ((ChopChop<C>)(object)cap.Kernel).Core.Length > 1)
						chops.Add((ChopChop<C>)(object)cap.Kernel);
					else singChops.Add((ChopChop<C>)(object)cap.Kernel);
					// Only this one nested level is scanned, and Source kernels are collected from
					// top-level capsules only.
					foreach (C level1Cap in ((ChopChop<C>)(object)cap.Kernel).Core)
					{
						if(level1Cap.Kernel is Terminator)
							terminators.Add(level1Cap);
						if(level1Cap.Kernel is ConditionalEmitter)
							condEmiters.Add(level1Cap);
						if(level1Cap.Kernel is HasMemory)
							mems.Add(level1Cap);
						if(level1Cap.Kernel is SignalLengthSensitive)
						{
							if(many)
								sens.Add((SignalLengthSensitive)level1Cap.Kernel);
							else 
								singSens.Add((SignalLengthSensitive)level1Cap.Kernel);
						}
						// Map writes overwrite, so when two capsules share a kernel atom the later
						// one wins.
						at2cap[level1Cap.Kernel] = level1Cap;
					}
				}
				else at2cap[cap.Kernel is SourceEmulator ? ((SourceEmulator)cap.Kernel).Source : cap.Kernel] = cap;
			}
			this.srcs = srcs.ToArray();
			this.terms = terminators.ToArray();
			this.cond = condEmiters.ToArray();
			this.sens = sens.ToArray();
			this.singSens = singSens.ToArray();
			this.Chops = chops.ToArray();
			this.SingChops = singChops.ToArray();
			this.mems = mems.ToArray();
		}

		public Source[] Sources { get { return srcs; } }
		public C[] Terminators { get { return terms; } }
		public C[] CondEmits { get { return cond; } }
		public C[] Mems { get { return mems; } }

		#region IIndexable<Capsule> Members

		public C this[int index] 
		{
			get { return caps[index]; }
		}

		public C this[Atom a]
		{
			// Throws KeyNotFoundException for an atom not registered in the constructor.
			get { return at2cap[a]; }
		}

		#endregion

		#region ICountable Members

		public int Count
		{
			get { return caps.Length; }
		}

		public IEnumerable<Atom> Atoms { get { return at2cap.Keys; } }

		#endregion

		#region IEnumerable<Capsule> Members

		public struct Enmr : IEnumerator<C>
		{
			int i;
			C[] cs;
			public Enmr( C[] cs )
			{
				this.cs = cs;
				// Starts before the first element, so MoveNext must run before Current; otherwise
				// Current indexes -1.
				this.i = -1;
			}
			#region IEnumerator<Capsule> Members

			public C Current
			{
				get
				{
					return cs[i];
				}
			}
			#endregion

			#region IEnumerator Members

			public bool MoveNext()
			{
				return (i=i+1) < cs.Length;
			}

			object IEnumerator.Current
			{
				get { return Current; }
			}

			public void Reset()
			{
				i = -1;
			}
			#endregion

			#region IDisposable Members

			public void Dispose()
			{
				//nothing to do there...
			}

			#endregion
		}

		public IEnumerator<C> GetEnumerator()
		{
			return new Enmr(caps);
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
