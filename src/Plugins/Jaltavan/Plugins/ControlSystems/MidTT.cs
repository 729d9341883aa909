/*
 * Capsules and choppers for a chain whose backward pass runs back in time. Once its twin is set, a
 * capsule creates a Store if the twin is a terminator and an OutBuffer if the twin needs buffered
 * output. Feed then pushes reversed inputs and outputs for the twin and takes what its own kernel
 * needs from the twin's stacks, while RoleBack and Clear undo or empty them. The chopper runs its
 * inner capsules over a signal in chunks of its size, one output row per chunk, collecting rule
 * updates when learning.
 */
using System;
using System.Collections.Generic;
using Jaltavan.Core;
using Jaltavan.Util;
using Jaltavan.Plugins.ControlSystems.Parser;

namespace Jaltavan.Plugins.ControlSystems
{
    public class MidCapTT<C, CHP> : LoCap<C, CHP>
        where C : MidCapTT<C, CHP>, new()
        where CHP : MidChoperTT<C, CHP>, new()
    {
        /// <summary>
        /// Reversed outputs kept when the twin is a terminator; created in Cap_TwinSet.
        /// </summary>
        public TransaprentStack<Signal[]> Store;
        /// <summary>
        /// Reversed outputs kept for a twin that needs buffered output; created in Cap_TwinSet.
        /// </summary>
        public TransaprentStack<Signal[]> OutBuffer;
        /// <summary>
        /// The handlers are attached here so the stacks exist as soon as a twin is assigned.
        /// </summary>
        public MidCapTT()
        {
            KernelSet +=
                new EmptyEventHandler(Cap_KernelSet);
            TwinSet +=
                new EmptyEventHandler(Cap_TwinSet);
        }
        /// <summary>
        /// Undoes one Feed step: pops the reversed signal pushed for the twin and, if this kernel
        /// took a buffered signal, undoes that QPop on the twin's buffer.
        /// </summary>
        public override void RoleBack()
        {
            if (twin != null && twin.AsRequiresBufferedSignal != null) Buffer.Pop();
            if (AsRequiresBufferedSignal != null) twin.Buffer.TryUndoQPop();
        }
        public override void Clear()
        {
            // After the base clear, FakeClear empties whichever stacks this capsule has.
            base.Clear();
            if (OutBuffer != null) OutBuffer.FakeClear();
            if (Store != null) Store.FakeClear();

        }
        /// <summary>
        /// Runs the kernel on the signals of the capsules before it. The backward pass runs back
        /// in time: inputs and outputs are kept time reversed in Buffer and OutBuffer for a twin
        /// that needs them, a terminator's twin reverses its output (StoreOut) even with no
        /// signal of its own (the error it hands back is the terminator's), and a kernel that
        /// needs the buffered signals or outputs of its twin gets them first; a kernel that wants
        /// epoch information learns the number of the first sample.
        /// </summary>
        public override void Feed(int sample)
        {
            // A capsule with no receiver has nothing to run and counts as executed.
            if (AsReceiver == null)
            {
                Executed = true;
                return;
            }
            Signal[] signals = GatherSignal();
            // With no input, Executed takes AlwaysExecuted, yet the Store of a terminator's twin
            // still receives its current output.
            if (signals == null)
            {
                Executed = AlwaysExecuted;
                if (Store != null && AsEmitter != null)
                    StoreOut();
                return;
            }
            // The input is pushed before the kernel runs; the output is pushed only after
            // SetKernelSignal, so it is the result for these signals.
            if (HeedTwinRequirements && Buffer != null && twin != null && twin.AsRequiresBufferedSignal != null)
                Buffer.Push(Signal.ReverseOf(signals));
            if (twin != null)
            {
                if (AsRequiresBufferedSignal != null && twin.Buffer != null)
                    AsRequiresBufferedSignal.BufferedSignal = twin.Buffer.QPop();
                if (AsRequiresBufferedOutput != null && twin.OutBuffer != null)
                    AsRequiresBufferedOutput.BufferedOutput = twin.OutBuffer.QPop();
            }
            // sample is the number of the first sample of the current chunk.
            if (AsRequireEpochInfo != null) AsRequireEpochInfo.SampleNumber = sample;
            SetKernelSignal(signals);
            if (HeedTwinRequirements && OutBuffer != null && AsEmitter != null)
                OutBuffer.Push(Signal.ReverseOf(AsEmitter.GetSignal()));
            if (Store != null && AsEmitter != null)
                StoreOut();
            Executed = true;
        }
        private void Cap_KernelSet()
        {
        }
        private void Cap_TwinSet()
        {
            if (twin.AsTerminator != null)
            {
                Store = new TransaprentStack<Signal[]>(1, 2);
            }
            if (twin.AsRequiresBufferedOutput != null)
            {
                OutBuffer = new TransaprentStack<Signal[]>(1, 1.3);
            }
        }
        /// <summary>
        /// Needs Store and AsEmitter non-null, as both callers check; block propagators store
        /// nothing.
        /// </summary>
        public void StoreOut()
        {
            if (AsBlockPropagator == null)
                Store.Push(Signal.Reverse(AsEmitter.GetSignal()));
        }

        /// <summary>
        /// Example: a source emulator over a source of type X gives "X(s) - " followed by the
        /// source's IDTag.
        /// </summary>
        public override string ToString()
        {
            if (kernel is ChopChop<C>)
            {
                return kernel.ToString();
            }
            if (kernel is SourceEmulator)
            {
                Atom at = ((SourceEmulator)kernel).Source;
                return at.GetType().Name + "(s) - " + at.IDTag;
            }

            return kernel.GetType().Name + " - " + kernel.IDTag;
        }
    }
    public class TopCapTT : MidCapTT<TopCapTT, TopChopTT>
    {
    }

    public class MidChoperTT<CAPSULE, CHOPER>
         : LoChoper<CAPSULE, CHOPER>
        where CAPSULE : MidCapTT<CAPSULE, CHOPER>, new()
        where CHOPER : MidChoperTT<CAPSULE, CHOPER>, new()
    {
        /// <summary>
        /// The learning-set epoch length must be a multiple of size. Example: epl 12 and size 4
        /// ready emt for 3 rows; chunks at 0, 4 and 8 set rows 0, 1 and 2 and feed the capsules
        /// sample sampleBse, sampleBse+4 and sampleBse+8. Within a chunk, capsules are fed in index
        /// order from 1, so caps[0] is never fed.
        /// </summary>
        public override void SetSignal(params Signal[] signal)
        {
            src.Source = signal;
            int epl = src.GetEpochLength(Jaltavan.Data.SetType.Learn);
            if (epl % size != 0)
                throw new ArgumentException("signal length is not a multiple of chop size");
            emt.Ready(epl / size);
            if (learningOn)
            {
                updates = new List<object>[caps.Length - 1];
                for (int i = 1; i < updates.Length; i++)
                    if (caps[i].Rule != null)
                        updates[i] = new List<object>(epl / size);
            }
            for (int i = 0; i < epl; i += size)
            {
                src.SetActiveRange(Jaltavan.Data.SetType.Learn, i, size);
                emt.Row = i / size;
                for (int j = 1; j < caps.Length; j++)
                {
                    caps[j].Feed(sampleBse + i);
                    if (learningOn && caps[j].Rule != null)
                        updates[j].Add(caps[j].Rule.Update(false));
                }
            }
            emt.Done();
        }
        /// <summary>
        /// The validatables are joined with &amp;&amp;, so after the first failure the rest are not
        /// called; every SignalLengthSensitive that needs a length other than 1 is reported at
        /// Panic level and fails validation.
        /// </summary>
        public override bool Validate()
        {
            //sensitivities
            bool bok = true;
            foreach (Validatable v in vals)
                bok = bok && v.Validate();
            foreach (SignalLengthSensitive ssen in sens)
                if (ssen.RequiredSignalLength != 1)
                {
                    bok = false;
                    OnErrorDetected(ssen, new ReportErrorEventArgs(
                        "Sensitivities", "SignalLengthSensitive within one-line bock requires larger signal Length",
                        ErrorAlert.Panic, ErrorReportStyle.Api));
                }
            return bok;
        }
    }
    /// <summary>
    /// Closed concrete chopper paired with TopCapTT and used by the non-generic DynamicXProp.
    /// </summary>
    public class TopChopTT : MidChoperTT<TopCapTT, TopChopTT>
    {

    }
}
