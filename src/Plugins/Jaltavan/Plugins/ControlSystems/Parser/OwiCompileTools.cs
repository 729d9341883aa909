/*
 * Orders a set of linked components into an execution sequence. It starts from source components
 * and appends a component only once every active component feeding it is already in the list.
 * Links that close a feedback loop are marked Z so they stop blocking the order. The constructors
 * seed a queue through NChain, then chain() drains it, holding back components whose inputs are
 * not ready and calling NewTraceForFeedback to find loops. Components never reached are returned
 * as lost, and the second constructor can order them from their own unfed roots.
 */
using System;
using System.Collections.Generic;
using Jaltavan.Core;
using Jaltavan.Learning;

namespace Jaltavan.Plugins.ControlSystems.Parser {
    /// <summary>
    /// The list itself is the result: its order is the order in which NChain appended components.
    /// </summary>
    public class Chain<C> : List<C> where C : Class, Capsule<C>, new() {

        /// <summary>
        /// Incoming links keyed by the receiving component; each link's From.Target is a
        /// predecessor.
        /// </summary>
        private Dictionary<C, List<Link<C, C>>> linksTo;
        /// <summary>
        /// Outgoing links keyed by the sending component; NChain follows link.To.Target through
        /// these to find what to queue next.
        /// </summary>
        private Dictionary<C, List<Link<C, C>>> linksFrom;

        /// <summary>
        /// Only the second constructor iterates this copy; the first reads its caps argument, which
        /// shadows the field.
        /// </summary>
        private C[] caps;

        /// <summary>
        /// Components waiting to be placed; NChain never queues one that is already queued or
        /// placed.
        /// </summary>
        private Queue<C> q = new Queue<C>(17);
        
        /// <summary>
        /// Components held back since the last progress. If one comes round again while still here,
        /// nothing was placed in between, and chain() breaks the stall by marking a link Z.
        /// </summary>
        private List<C> hold = new List<C>(17);

        /// <summary>
        /// lost stays null when every component was placed; otherwise it holds the unplaced ones in
        /// their order in caps.
        /// </summary>
        public Chain(List<C> caps, Dictionary<C, List<Link<C, C>>> linksTo, Dictionary<C, List<Link<C, C>>> linksFrom, out List<C> lost) {
            this.caps = caps.ToArray();
            this.linksTo = linksTo;
            this.linksFrom = linksFrom;

            // Only components whose Kernel is a Source start the order; every other component must
            // be reached through outgoing links.
            for (int i = 0; i < caps.Count; i++) {
                if(caps[i].Kernel is Source){
                    NChain(caps[i]);
                }
            }

            chain();

            lost = null;
            // The scan runs only when fewer components were placed than were given.
            if (caps.Count - this.Count > 0) {
                lost = new List<C>(caps.Count - this.Count);
                foreach (C cap in caps) {
                    if (!Contains(cap)) {
                        lost.Add(cap);
                    }
                }
            }

            cleen();   
        }

        /// <summary>
        /// Orders leftover components, seeding from those with no entry in linksTo, so nothing is
        /// recorded as feeding them; nothing is reported as lost here.
        /// </summary>
        public Chain(List<C> lost, Dictionary<C, List<Link<C, C>>> linksTo, Dictionary<C, List<Link<C, C>>> linksFrom) {
            caps = lost.ToArray();
            this.linksTo = linksTo;
            this.linksFrom = linksFrom;

            for (int i = 0; i < caps.Length; i++) {
                if (!linksTo.ContainsKey(caps[i])) {
                    NChain(caps[i]);
                }
            }

            chain();
            cleen();
        }

        /// <summary>
        /// After this the queue, hold list and link maps are null, so NChain, chain() and the trace
        /// methods cannot be used on the finished list.
        /// </summary>
        private void cleen() {
            q = null;
            hold = null;

            linksTo = null;
            linksFrom = null;
            caps = null;
        }

        /// <summary>
        /// Appends c without checking its inputs, so callers decide readiness, then queues each
        /// component c feeds that is neither queued nor placed.
        /// </summary>
        protected void NChain(C c) {
            Add(c);
            List<Link<C, C>> links;
            if (linksFrom.TryGetValue(c, out links)) {
                Link<C, C> link;
                foreach (Link<C, C> l in links) {
                    link = l;
                    if (!q.Contains(link.To.Target) && !Contains(link.To.Target)) {
                            q.Enqueue(link.To.Target);
                    }
                }
            }
        }
               
        /// <summary>
        /// A dequeued component is placed when every active incoming link comes from a placed
        /// component. Links marked Z, and predecessors whose OutOfLine kernel is flagged out of
        /// line, do not count. Otherwise the component returns to the back of the queue and into
        /// hold.
        /// </summary>
        private void chain() {
            C c;
            List<Link<C, C>> chins;
                     
            // Its first entry is always the dequeued component, so a trace that returns c shows a
            // loop through c.
            List<C> tracer = new List<C>(17);

            while (q.Count > 0) {
                bool notfb = true;

                c = q.Dequeue();                
                
                if (linksTo.TryGetValue(c, out chins)) {
                    Link<C, C> link;
                    for (int i = 0; i < chins.Count; i++) {
                        if (!(link = chins[i]).Z) {
                            if (link.From.Target.Kernel is OutOfLine) {
                                if ((link.From.Target.Kernel as OutOfLine).IsOutOfLine) {
                                    continue;
                                }
                            }

                            // An unplaced predecessor blocks c; if it is not queued yet it may sit
                            // upstream of c on a loop, so the search starts from it with tracer =
                            // [c].
                            if (!Contains(link.From.Target)) {
                                notfb = false;
                                if (!q.Contains(link.From.Target)) {

                                    /////////Gather Feedback Loop Trace
                                    tracer.Clear();
                                    tracer.Add(c);
                                    // Example: c is fed by p and p is fed by c. The trace from p
                                    // becomes [c, p]; p's input c is unplaced at index 0, so c
                                    // comes back, the link p→c is marked Z, and c is placed on its
                                    // next turn.
                                    if (NewTraceForFeedback(link.From.Target, tracer) == c) {
                                        //We've made a complete loop - it must be a feedback connection.
                                        if (link.From.Target is OutOfLine) {
                                            ((OutOfLine)link.From.Target).IsOutOfLine = true;
                                        } else {
                                            link.Z = true;
                                            // Stored back at index i so the list holds the updated
                                            // Z.
                                            chins[i] = link;
                                        }
                                        hold.Clear();

                                    } else {

                                        //Otherwise add the components from the feedback loop to the queue to go first.
                                        for (int t = tracer.Count; --t > 0; ) {
                                            if (!q.Contains(tracer[t]) && !Contains(tracer[t]) && tracer[t] != c) {
                                                q.Enqueue(tracer[t]);

                                                hold.Clear();
                                            }
                                        }
                                    } /////
                                } else if (hold.Contains(c)) {
                                    link.Z = true;
                                    chins[i] = link;

                                    hold.Clear();
                                }
                            }
                        }
                    }
                }

                // Placing c is progress, so hold is cleared; a held-back c goes to the back of the
                // queue.
                if (notfb) {
                    NChain(c);
                    hold.Clear();
                } else {
                    q.Enqueue(c);
                    hold.Add(c);
                }
            }
        }

        
        /// <summary>
        /// Walks backwards from c over unplaced, active inputs and returns the earliest trace entry
        /// any input path loops back to, or default when there is none. When a deeper walk returns
        /// c itself, that input link is marked Z. If c has an OutOfLine kernel, a loop instead
        /// flags it out of line and drops the last trace entry. Each branch recurses on a copy of
        /// trace; a branch that finds nothing appends its newly visited entries back, so later
        /// branches treat them as seen.
        /// </summary>
        protected C NewTraceForFeedback(C c, List<C> trace) {
            List<C> nt;
            C returner = default(C);
            C ret;
            int index;
            // Lowest trace index found so far; only a loop to an earlier entry replaces returner.
            int depth = int.MaxValue;

            trace.Add(c);

            List<Link<C, C>> chins;
            
            if (linksTo.TryGetValue(c, out chins)) {
                for (int i = 0; i < chins.Count; i++) {
                    if (!Contains(chins[i].From.Target)) {
                        Link<C, C> link;
                        if (!(link = chins[i]).Z) {
                            if (link.From.Target.Kernel is OutOfLine) {
                                if ((link.From.Target.Kernel as OutOfLine).IsOutOfLine) {
                                    continue;
                                }
                            }

                            if ((index = trace.IndexOf(chins[i].From.Target)) >= 0 && index < depth) {

                                //It's a loop!

                                if (c.Kernel is OutOfLine) {
                                    ((OutOfLine)c.Kernel).IsOutOfLine = true;
                                    trace.RemoveAt(trace.Count - 1);
                                } else {
                                    depth = index;
                                    returner = chins[i].From.Target;
                                }

                            } else {
                                nt = new List<C>(trace);

                                // The loop closes at c, so this input of c is the link marked Z.
                                if ((ret = NewTraceForFeedback(chins[i].From.Target, nt)) == c) {
                                    link = chins[i];
                                    link.Z = true;
                                    chins[i] = link;
                                }  else if (ret != null){
                                    if (c.Kernel is OutOfLine) {
                                        ((OutOfLine)c.Kernel).IsOutOfLine = true;
                                        trace.RemoveAt(trace.Count - 1);
                                    } else if ((index = trace.IndexOf(ret)) < depth) {
                                        depth = index;
                                        returner = ret;
                                    }
                                } else {
                                    // Start just past c in the copy: the entries after it are
                                    // those the fruitless branch visited.
                                    trace.AddRange(nt.GetRange(index = nt.IndexOf(c) + 1, nt.Count - index));
                                }
                            }
                        }
                    }
                }
            }

            return returner;
        }



        /// <summary>
        /// Depth-first search on one shared trace that returns true when an active input path from
        /// c leads back to trace[0]; loops to later entries are ignored. When a path goes through a
        /// predecessor with an OutOfLine kernel, that kernel is flagged out of line and the search
        /// moves to the next input instead of returning.
        /// </summary>
        protected bool DumTraceForFeedback(C c, List<C> trace) {
            trace.Add(c);
            int index;

            List<Link<C, C>> chins;

            if (linksTo.TryGetValue(c, out chins)) {
                for (int i = 0; i < chins.Count; i++) {
                    if (!Contains(chins[i].From.Target)) {
                        if (!chins[i].Z) {
                            if (chins[i].From.Target.Kernel is OutOfLine) {
                                if ((chins[i].From.Target.Kernel as OutOfLine).IsOutOfLine) {
                                    continue;
                                }
                            }

                            if ((index = trace.IndexOf(chins[i].From.Target)) >= 0) {

                                //It's a loop!

                                //Check if it's a feedback before we deal with it.
                                if (index == 0) {
                                    return true;
                                }

                            } else if (DumTraceForFeedback(chins[i].From.Target, trace)) {

                                if (chins[i].From.Target.Kernel is OutOfLine) {
                                    ((OutOfLine)chins[i].From.Target.Kernel).IsOutOfLine = true;
                                } else {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same search and result as NewTraceForFeedback, except that any predecessor with an
        /// OutOfLine kernel is skipped whether flagged or not, and nothing is flagged here.
        /// </summary>
        protected C TraceForFeedback(C c, List<C> trace) {
            List<C> nt;
            C returner = default(C);
            C ret;
            int index;
            int depth = int.MaxValue;

            trace.Add(c);

            List<Link<C, C>> chins;

            if (linksTo.TryGetValue(c, out chins)) {
                for (int i = 0; i < chins.Count; i++) {
                    if (!Contains(chins[i].From.Target)) {
                        Link<C, C> link;
                        if (!(link = chins[i]).Z) {
                            if (chins[i].From.Target.Kernel is OutOfLine) {
                                continue;
                            }

                            if ((index = trace.IndexOf(chins[i].From.Target)) >= 0 && index < depth) {

                                //It's a loop!

                                depth = index;
                                returner = chins[i].From.Target;
                            } else {
                                nt = new List<C>(trace);

                                if ((ret = TraceForFeedback(chins[i].From.Target, nt)) == c) {
                                    link = chins[i];
                                    link.Z = true;
                                    chins[i] = link;
                                } else if (ret != null) {
                                    if ((index = trace.IndexOf(ret)) < depth) {
                                        depth = index;
                                        returner = ret;
                                    }
                                } else {
                                    trace.AddRange(nt.GetRange(index = nt.IndexOf(c) + 1, nt.Count - index));
                                }
                            }
                        }
                    }
                }
            }

            return returner;
        }

    }

    /// <summary>
    /// Component contract the chain is built over; C refers back to the implementing type, so Twin
    /// and the End&lt;C&gt; arrays are typed to it, and Kernel is what the chain tests for Source
    /// and OutOfLine.
    /// </summary>
    public interface Capsule<C> where C : Class, Capsule<C> {
        End<C>[][] Next { get; set; }
        End<C>[][] Prev { get; set; }
        C Twin { get; set; }
        void Feed(int sample);

        Atom Kernel { get; set; }
        UpdateRule Rule { get; set; }
    }

    public interface SourceEmulator : Source, SignalEmitter {
        Atom Source { get; set; }
    }

    /// <summary>
    /// Both a Propagator and an UpdateRule over the array Core; SetIO takes per-component
    /// SortedTable&lt;int, int&gt; maps for inputs and outputs, or no arguments.
    /// </summary>
    public interface ChopChop<C> : Propagator, UpdateRule {
        C[] Core { get; }

        void Populate(params C[] cs);

        int ChunkSize { get; set; }

        void SetIO(Dictionary<C, SortedTable<int, int>> InMap, Dictionary<C, SortedTable<int, int>> OutMap);
        void SetIO();

        void AttachTo(Atom atom, Molecule m);
    }

    /// <summary>
    /// Values up to Aborted that are powers of two act as single flags; the others are sums of
    /// bits, e.g. NotEnoughSamples 384 = 256 + 128, so a bit test for GeneralError also matches it.
    /// </summary>
    public enum Status {
        Void = 0,
        Ok = 1,
        Error = 2,
        Paused = 4,
        InvalidSystem = 8,
        SourceFailure = 16,
        UpdateFailure = 32,
        PropagationFailure = 64,
        GeneralError = 128,
        FeaturesInterupt = 328,
        PortInterupt = 584,
        BadSignalLength = 832,
        SetSignalError = 1090,
        SetActiveRangeError = 274,
        NotEnoughSamples = 384,
        EpochInfoWeak = 2048,
        Aborted = 4096,
        // The names the control systems use: a topology error is an invalid system (so the
        // feature and port interrupts are too), a wrong length a bad signal length.
        TopologyError = InvalidSystem,
        /// <summary>
        /// Each alias shares its value, so a Status compares equal to both names and cannot show
        /// which one was used.
        /// </summary>
        LengthWrong = BadSignalLength,
        NoEpochData = SourceFailure,
        CantLetmeHaveIt = GeneralError,
        OutOfData = NotEnoughSamples,
    }

    /// <summary>
    /// Each wider channel option contains the bits of the narrower one (0x010, 0x030, 0x070), so a
    /// bit test for MatchedChannels also matches both automatic options.
    /// </summary>
    public enum Restrictions : ushort {
        Termination = 0x001,
        SourceRequired = 0x002,
        AllAttached = 0x004,
        Focused = 0x008,
        MatchedChannels = 0x010,
        AutoMatchChannels = 0x030,
        AutoMatchChannelsForced = 0x070,
        MatchingPropagators = 0x100,
        MatchingUpdateRules = 0x200,
        TestValidatable = 0x400,
        NoUnusedInPorts = 0x1000,
        NoUnusedOutPorts = 0x2000,
        RequireStatic = 0x0040,
        DisableMems = 0x0080,
        LiveOutsInChopChopsOnly = 0x0800,
        noConstLoop = 0x4000,
        /// <summary>
        /// The channel bits, as ChannelPolicy has them.
        /// </summary>
        ChannelsMask = AutoMatchChannelsForced,
        // The names the control systems use: what is reported, and (no bit) what is kept quiet.
        // The chain's components are tested quietly: they report their own errors, and only a
        // failing update rule makes the system invalid.
        DetectUnfocussedPasses = Focused,
        ReportLooseReceiver = NoUnusedInPorts,
        ReportLooseEmitter = NoUnusedOutPorts,
        ReportExecutionChainErrors = TestValidatable,
        /// <summary>
        /// Same value as ReportExecutionChainErrors, so setting one sets the other.
        /// </summary>
        QuietChainErrors = TestValidatable,
        /// <summary>
        /// With a value of zero, OR-ing these in changes nothing, and a test such as (r &amp;
        /// QuietLooseEmitter) != 0 is never true.
        /// </summary>
        QuietImageCorruption = 0,
        QuietLooseEmitter = 0
    }
}
