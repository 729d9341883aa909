/*
 * Turns a Molecule's graph of atoms and links into an ExecutionChain of caps (C) for a forward
 * pass, and builds the matching backward chain. The public Parse wraps each atom in a cap and
 * indexes enabled links by destination (linksTo) and by source (linksFrom). It then hands off to a
 * private Parse that splits memory links into their own caps, moves feedback out-of-line caps to
 * the tail, folds each set of caps joined by cycles into one CHOP twin, and wraps
 * signal-length-sensitive kernels. Last, it writes each cap's Prev and Next port tables. The two
 * link dictionaries are mutable state that the later steps rewrite in place, so the steps must run
 * in this order. BuildBackPass takes a finished forward chain, reads its Prev tables and creates a
 * twin per cap with the edges reversed.
 */
using System;
using System.Collections.Generic;
using Jaltavan.Core;
using Jaltavan.Learning;
namespace Jaltavan.Plugins.ControlSystems.Parser
{
    /// <summary>
    /// C is instantiated with new C() for every cap and CHOP with new CHOP() for every composite
    /// kernel, hence both parameterless constructors.
    /// </summary>
    public class MoleculeParser<C, CHOP> where C : Class, Capsule<C>, new()
                                         where CHOP : Atom, ChopChop<C>, new()
    {
        PortDependences defaultDependency;

        /// <summary>
        /// Each atom gets one cap, kept in table so that links can be translated from atoms to
        /// caps. Disabled links are skipped, so they produce no edge in either dictionary. lost
        /// receives whatever the Chain constructor reports.
        /// </summary>
        public static ExecutionChain<C> Parse(Molecule m, bool addZ, ErrorReportHub errorHub, out List<C> lost)
        {
            #region 1 chain caps from atoms
            Atom[] atoms = m.Atoms;
            List<C> caps = new List<C>(m.Count);
            Dictionary<Atom, C> table = new Dictionary<Atom, C>(m.Count);
            int cnt = m.Count;
            for (int i = 0; i < cnt; i++)
            {
                C c = new C();
		// Only caps that implement ErrorReportProvider are wired to the hub; the same check is
		// repeated for every C created below.
		if(c is ErrorReportProvider)
		   ((ErrorReportProvider)(object)c).ErrorDetected += errorHub.OnErrorDetected;
                c.Kernel = atoms[i];
                // Every out-of-line kernel starts flagged; the private Parse clears the flag and
                // sets it again only for caps that feed back to an earlier cap.
                if (c.Kernel is OutOfLine)
                {
                    ((OutOfLine)(object)c.Kernel).IsOutOfLine = true;
                }
                c.Rule = m.GetForwardRule(atoms[i]);
                table[atoms[i]] = c;
                caps.Add(c);
            }
            #endregion

            #region 2 chain links from firts links
            Dictionary<C, List<Link<C, C>>> linksTo = new Dictionary<C, List<Link<C, C>>>();
            Dictionary<C, List<Link<C, C>>> linksFrom = new Dictionary<C, List<Link<C, C>>>();
            foreach (Link l in m.GetAllLinks())
            {
                if (l.Enabled)
                {
                    Link<C, C> link =
                        new Link<C, C>(table[l.From as Atom], l.FromPort
                                     , table[l.To as Atom], l.ToPort, l);
                    List<Link<C, C>> temp;
                    // Each enabled link is stored twice, under its destination and under its
                    // source, as the same object. Later rewrites rely on this identity to find and
                    // replace the partner entry with ==.
                    if (!linksTo.TryGetValue(link.To.Target, out temp))
                    {
                        linksTo[link.To.Target] = temp = new List<Link<C, C>>(3);
                    }
                    temp.Add(link);
                    if (!linksFrom.TryGetValue(link.From.Target, out temp))
                    {
                        linksFrom[link.From.Target] = temp = new List<Link<C, C>>(3);
                    }
                    temp.Add(link);
                }
            }
            // Memory links are split into their own caps before the Chain is built, so those caps
            // take part in its ordering. addZ is false here, so no memory is created at this
            // point.
            EncapZ(caps, linksTo, linksFrom, errorHub, false);
            #endregion

            Chain<C> chain = new Chain<C>(caps, linksTo, linksFrom, out lost);
            return Parse(chain, linksTo, linksFrom, errorHub, addZ);
        }
        
        private static ExecutionChain<C>
        Parse(Chain<C> chain
            , Dictionary<C, List<Link<C, C>>> linksTo
            , Dictionary<C, List<Link<C, C>>> linksFrom
            , ErrorReportHub errorHub
            , bool addZ)
        {
            // 1
            EncapZ(chain, linksTo, linksFrom, errorHub, addZ);

            #region 2 caps
            // brunchStarter ends as the index of the first cap moved to the tail below; everything
            // before it keeps its order.
            int brunchStarter = chain.Count; //locking first part of the chain
            // Walks backward, so moving the current cap to the end only shifts caps already
            // visited. For example, in a chain of 5 where the out-of-line cap at index 3 links to
            // index 1, that cap moves to index 4 and brunchStarter drops from 5 to 4.
            for (int i = chain.Count; --i >= 0; )   // getting rid of dangling lines
            {
                C c = chain[i];
                if (c.Kernel is OutOfLine)
                {
                    ((OutOfLine)(object)chain[i].Kernel).IsOutOfLine = false; 
                    // This lookup requires every out-of-line cap to have an entry in linksFrom.
                    foreach (Link<C, C> l in linksFrom[chain[i]])
                    {
                        if (chain.IndexOf(l.To.Target) < i)
                        {
                            ((OutOfLine)(object)chain[i].Kernel).IsOutOfLine = true;
                            chain.Add(chain[i]);
                            chain.RemoveAt(i);
                            brunchStarter--;
                            break;
                        }
                    }
                }
            }
            ////////////////////////////////////////////////////////////////////////////
            // 2i build brunch table - EqCaps, Brunches
            Dictionary<C, List<C>> table = new Dictionary<C, List<C>>(); // not needed outside of this bracket
            // For each moved cap, seek collects every cycle that starts and ends at it, stored in
            // table under that cap.
            for (int i = brunchStarter; i < chain.Count; i++)
            {
                List<C> caps = new List<C>();
                caps.Add(chain[i]);
                seek(caps, linksFrom, table);
            }
            List<List<C>> temp = new List<List<C>>(table.Values);
            table = null; // not needed outside of this bracket

            ////////////////////////////////////////////////////////////////////////////
            //2ii eqcaps check
            for (int i = 0; i < temp.Count; i++)
            {
                // Groups that share any cap are merged into the earlier group. j is stepped back
                // so the group that slides into slot j is still checked. Two cycles through a
                // common cap thus become one group, folded together below.
                for (int j = i + 1; j < temp.Count; j++)
                {
                    foreach (C cap in temp[i])
                    {
                        if (temp[j].Contains(cap))
                        {
                            temp[i].AddRange(temp[j]);
                            temp.RemoveAt(j--);
                            break;
                        }
                    }
                }
            }
            #endregion
            ////////////////////////////////////////////////////////////////////////////
            
            #region 3 paralelize caps
            // 3.1 i
            List<List<Link<C, C>>[]> ioLinks = new List<List<Link<C, C>>[]>(temp.Count);
            // twins maps each cap of a folded group to the single new cap that replaces it.
            Dictionary<C, C> twins = new Dictionary<C, C>();
            // 3.1 ii
            #region ii make paralel caps
            Dictionary<C, SortedTable<int, int>>
                ios = new Dictionary<C, SortedTable<int, int>>();
            // ios and os map each group member's own input or output port to the port number it
            // gets on the group's twin. Both are shared by all groups and are filled as each group
            // is processed.
            Dictionary<C, SortedTable<int, int>>
                os = new Dictionary<C, SortedTable<int, int>>();
            foreach (List<C> trace in temp)
            {
                C twin = new C();
		if(twin is ErrorReportProvider)
                   ((ErrorReportProvider)(object)twin).ErrorDetected += errorHub.OnErrorDetected;
                // A cap gathered from several cycles has one chain index, so sorting by position
                // puts its copies next to each other. The loop keeps one copy, records its twin
                // and removes it from the chain.
                trace.Sort(new cmp(chain));
                for (int i = 0; i < trace.Count; i++)
                {
                    if (i + 1 == trace.Count || trace[i] != trace[i + 1])
                    {
                        twins[trace[i]] = twin;
                        chain.Remove(trace[i]);
                    }
                    else
                    {
                        trace.RemoveAt(i + 1);
                        i--;
                    }
                }
                // The CHOP holds the members in chain order with a chunk size of 1 and serves as
                // both kernel and rule of the twin, which is appended at the end of the chain.
                CHOP propy = new CHOP();
                propy.Populate(trace.ToArray());
                propy.ChunkSize = 1;
                twin.Kernel = propy;
                twin.Rule = propy;
                chain.Add(twin);
                // eIn and eOut keep only links that cross the group's boundary; links between two
                // members stay inside the CHOP.
                List<Link<C, C>> eIn = new List<Link<C, C>>();
                List<Link<C, C>> eOut = new List<Link<C, C>>();
                for (int i = 0; i < trace.Count; i++)
                {
                    foreach (Link<C, C> l in linksTo[trace[i]])
                        if (!trace.Contains(l.From.Target))
                            eIn.Add(l);
                    foreach (Link<C, C> l in linksFrom[trace[i]])
                        if (!trace.Contains(l.To.Target))
                            eOut.Add(l);
                }
                ioLinks.Add(new List<Link<C, C>>[] {eIn,eOut});
                // Boundary inputs are numbered densely in the order they are met. eIn holds each
                // member's links together, so one run per destination covers it, and a repeated
                // port keeps its first number. For example, member A with inputs on ports 0 and 2
                // and member B on port 0 gives A {0→0, 2→1} and B {0→2}.
                int lambda = 0;
                for (int i = 0; i < eIn.Count;)
                {
                    SortedTable<int, int> m = new SortedTable<int, int>();
                    C dest = eIn[i].To.Target;
                    ios[dest] = m;
                    for (; i < eIn.Count
                        && dest == eIn[i].To.Target; i++)
                        if (!m.ContainsKey(eIn[i].To.Port))
                            m[eIn[i].To.Port] = lambda++;
                }
                // Outputs are numbered the same way with mu, per source member.
                int mu = 0;
                for (int i = 0; i < eOut.Count;)
                {
                    SortedTable<int, int> m = new SortedTable<int, int>();
                    C dest = eOut[i].From.Target;
                    os[dest] = m;
                    for (; i < eOut.Count
                        && dest == eOut[i].From.Target; i++)
                        if (!m.ContainsKey(eOut[i].From.Port))
                            m[eOut[i].From.Port] = mu++;
                }
                // Here ios and os hold only the groups processed so far; SetIO is called again in
                // section 5 once every group is in.
                propy.SetIO(ios, os);
            }

            #endregion
            // 3.2 iii
            #region iii parallelized links
            for (int ii = 0; ii < temp.Count; ii++)
            {
                // Each boundary input link is removed from its member's linksTo list and replaced
                // by a link into the twin at the renumbered port. When the source is also inside a
                // group, only the twin's linksTo side is added here. The matching linksFrom entry
                // is added when that group's outputs are processed below.
                foreach (Link<C, C> l in ioLinks[ii][0])
                {
                    C twin = twins[l.To.Target];
                    List<Link<C, C>> tl;
                    if (!linksTo.TryGetValue(twin, out tl))
                        linksTo[twin] = tl = new List<Link<C,C>>(8);

                    List<Link<C, C>> old = linksTo[l.To.Target];

                    for (int i = 0; i < old.Count; i++)
                        if (old[i] == l)
                        {
                            old.RemoveAt(i);
                            End<C> to = new End<C>(twin, ios[l.To.Target][l.To.Port]);
                            C from;
                            if(twins.TryGetValue(l.From.Target, out from))
                            {
                                tl.Add(new Link<C, C>(new End<C>(from, os[l.From.Target][l.From.Port])
                                                    , to
                                                    , null));
                                break;
                            }
                            // Otherwise the same new link object replaces l in the source's
                            // linksFrom list, so both dictionaries keep pointing at one object.
                            List<Link<C, C>> l2 = linksFrom[l.From.Target];
                            for (int j = 0; j < l2.Count; j++)
                                if (l2[j] == l)
                                {
                                    tl.Add(l2[j] = new Link<C, C>(l.From, to, null));
                                    break;
                                }

                            break;
                        }
                }
                // Mirror of the loop above for boundary outputs: links now leave the twin at the
                // port given by os.
                foreach (Link<C, C> l in ioLinks[ii][1])
                {
                    C twin = twins[l.From.Target];
                    List<Link<C, C>> tl;
                    if (!linksFrom.TryGetValue(twin, out tl))
                        linksFrom[twin] = tl = new List<Link<C,C>>(8);

                    List<Link<C, C>> old = linksFrom[l.From.Target];

                    for (int i = 0; i < old.Count; i++)
                        if (old[i] == l)
                        {
                            old.RemoveAt(i);
                            End<C> from = new End<C>(twin, os[l.From.Target][l.From.Port]);
                            C to;
                            if(twins.TryGetValue(l.To.Target, out to))
                            {
                                tl.Add(new Link<C, C>(from 
                                                    , new End<C>(to, ios[l.To.Target][l.To.Port]) 
                                                    , null));
                                break;
                            }

                            List<Link<C,C>> l1 = linksTo[l.To.Target];
                            for (int j = 0; j < l1.Count; j++)
                                if (l1[j] == l)
                                {
                                    tl.Add(l1[j] = new Link<C, C>(from
                                                                , l.To 
                                                                , null));
                                    break;
                                }
                            break;
                        }
                }
            }
            #endregion
            #endregion

            List<C> lost;
            // The chain is rebuilt from the rewritten links; this lost list is not passed back to
            // the caller.
            chain = new Chain<C>(chain, linksTo, linksFrom, out lost);
            /////////////////////////////////////////////////////////////////////////////
            #region 4 SignalLengthSensitive 
            // 4.1 i desterminate common signal length
            int commonSignalLength = 1;
            // Folds every positive RequiredSignalLength into one length that each of them divides.
            // If the larger of the two values is a multiple of the smaller, it is kept; otherwise
            // the two are multiplied. Starting from 1, lengths 4 then 6 give 4 and then 24.
            foreach (C cap in chain)
            {
                SignalLengthSensitive control = cap.Kernel as SignalLengthSensitive;
                if (control != null)
                {
                    int req = control.RequiredSignalLength;
                    if (req > 0)
                    {
                        commonSignalLength =
                            Math.Max(req, commonSignalLength) % Math.Min(req, commonSignalLength) == 0
                            ? Math.Max(req, commonSignalLength)
                            : req * commonSignalLength;
                    }
                }
            }
            // 4.2
            for (int i = 0; i < chain.Count; i++)
            {
                Atom atom = chain[i].Kernel;
                SignalLengthSensitive control = atom as SignalLengthSensitive;
                // A kernel passing this test is wrapped in a new cap whose CHOP holds only the
                // original cap and works in chunks of the required length; the original cap's
                // links are moved onto the wrapper.
                if (control != null && control.RequiredSignalLength > 0
                    && control.RequiredSignalLength <= commonSignalLength)
                {
                    #region becasion full split
                    C frag = new C();
		    if(frag is ErrorReportProvider)
		       ((ErrorReportProvider)(object)frag).ErrorDetected += errorHub.OnErrorDetected;

                    List<Link<C, C>>[] links = new List<Link<C, C>>[2];
                    // Each incoming link is recreated to end at frag on the same port. The
                    // source's linksFrom entry is swapped for it by identity, so both dictionaries
                    // still share one object, and then the old cap's entry is dropped.
                    if(linksTo.TryGetValue(chain[i], out links[0]))
                    {
                        linksTo[frag] = links[1] = new List<Link<C, C>>(links[0].Count);
                        for (int j = 0; j < links[0].Count; j++)
                        {
                            Link<C, C> link
                                = new Link<C, C>(links[0][j].From
                                               , new End<C>(frag, links[0][j].To.Port)
                                               , null);
                            links[1].Add(link);
                            List<Link<C, C>> lll = linksFrom[links[0][j].From.Target];
                            for (int k = 0; k < lll.Count; k++)
                                if (lll[k] == links[0][j])
                                    lll[k] = link;
                        }
                        linksTo.Remove(chain[i]);
                    }
                    // Outgoing links are moved the same way, patching the destination's linksTo
                    // entries.
                    if(linksFrom.TryGetValue(chain[i], out links[0]))
                    {
                        linksFrom[frag] = links[1] = new List<Link<C, C>>(links[0].Count);
                        for (int j = 0; j < links[0].Count; j++)
                        {
                            Link<C, C> link
                                = new Link<C, C>(new End<C>(frag, links[0][j].From.Port)
                                               , links[0][j].To
                                               , null);
                            links[1].Add(link);
                            List<Link<C, C>> lll = linksTo[links[0][j].To.Target];
                            for (int k = 0; k < lll.Count; k++)
                                if (lll[k] == links[0][j])
                                    lll[k] = link;
                        }
                        linksFrom.Remove(chain[i]);
                    }
                    CHOP propy = new CHOP();
                    propy.Populate(chain[i]);
                    propy.ChunkSize = control.RequiredSignalLength;
                    frag.Kernel = propy;
                    // frag takes the original's slot, so the chain order is unchanged.
                    chain[i] = frag;
                    propy.SetIO();
                    #endregion
                }
            }
            #endregion
            #region 5 connectivity and io pock tables
            // Builds each cap's Prev table: one array per input port, sized by the kernel's
            // Inputs, listing the output ends that feed that port; ports with no link stay null.
            // Each key's Kernel must be a SignalReciever, and each port must be below its Inputs
            // length. Keys also include group members already removed from the chain.
            foreach (C key in linksTo.Keys)
            {
                Dictionary<int, List<End<C>>> inputs = new Dictionary<int, List<End<C>>>();
                foreach (Link<C, C> input in linksTo[key])
                {
                    List<End<C>> eL;
                    if (!inputs.TryGetValue(input.To.Port, out eL))
                        inputs[input.To.Port] = eL = new List<End<C>>(8);
                    eL.Add(input.From);
                }
                End<C>[][] inputPock = new End<C>[((SignalReciever)key.Kernel).Inputs.Length][];
                foreach (int prt in inputs.Keys)
                    inputPock[prt] = inputs[prt].ToArray();
                key.Prev = inputPock;
            }
            // Same for Next, sized by the kernel's Outputs and listing the input ends each output
            // port drives.
            foreach (C key in linksFrom.Keys)
            {
                Dictionary<int, List<End<C>>> outputs = new Dictionary<int, List<End<C>>>();
                foreach (Link<C, C> output in linksFrom[key])
                {
                    List<End<C>> eL;
                    if (!outputs.TryGetValue(output.From.Port, out eL))
                        outputs[output.From.Port] = eL = new List<End<C>>(8);
                    eL.Add(output.To);
                }
                End<C>[][] outputPock = new End<C>[((SignalEmitter)key.Kernel).Outputs.Length][];
                foreach (int prt in outputs.Keys)
                    outputPock[prt] = outputs[prt].ToArray();
                key.Next = outputPock;
            }
            // Runs SetIO again on each group's CHOP, now that ios and os hold the port maps of
            // every group.
            foreach (List<C> caps in temp)
            {
                C c = twins[caps[0]];
                ((ChopChop<C>)(object)c.Kernel).SetIO(ios, os);
            }
            #endregion

            // MinBatchLength carries the common signal length worked out in section 4.
            return new ExecutionChain<C>(chain) { MinBatchLength = commonSignalLength};
        }

        /// <summary>
        /// Depth-first walk along linksFrom from the last cap in trace. Reaching trace[0] closes a
        /// cycle, and the whole path is appended to table[trace[0]]. Caps already on the path are
        /// not revisited, and each cap is popped after its branch, so trace is restored on return.
        /// With links S→A, A→S, A→B and B→S, starting from [S] gives table[S] = [S,A,S,A,B].
        /// </summary>
        private static void seek(List<C> trace, Dictionary<C, List<Link<C, C>>> linksFrom, Dictionary<C, List<C>> table)
        {
            List<Link<C, C>> out1;
            if(!linksFrom.TryGetValue(trace[trace.Count - 1], out out1)) return;

            foreach(Link<C,C> l in out1)
            {
                if (l.To.Target == trace[0])
                {
                    List<C> eqCaps;
                    if (!table.TryGetValue(l.To.Target, out eqCaps))
                        table[l.To.Target] = eqCaps = new List<C>();
                    eqCaps.AddRange(trace);
                }
                else if(!trace.Contains(l.To.Target))
                {
                    trace.Add(l.To.Target);
                    seek(trace, linksFrom, table);
                    trace.RemoveAt(trace.Count - 1);
                }
            }
        }

        /// <summary>
        /// Splits each link flagged Z through a new cap whose kernel is the molecule link's memory.
        /// A→B becomes A→z on port 0 and then z→B; z is appended to caps and gets its own
        /// single-link lists in both dictionaries. When addZ is set, a link with no memory yet gets
        /// one first.
        /// </summary>
        private static void EncapZ(List<C> caps
                                 , Dictionary<C, List<Link<C, C>>> linksTo
                                 , Dictionary<C, List<Link<C, C>>> linksFrom, ErrorReportHub errorHub, bool addZ)
        {
            // Works on a snapshot of linksTo's lists, because entries for the new z caps are added
            // to linksTo during the loop.
            List<Link<C, C>>[] toList = new List<Link<C, C>>[linksTo.Values.Count];
            linksTo.Values.CopyTo(toList, 0);
            for (int p = 0; p < toList.Length; p++)
            {
                List<Link<C, C>> l = toList[p];
                for (int i = 0; i < l.Count; i++)
                    if (l[i].Z)
                    {
                        Link<C, C> link = l[i];
                        if (addZ && link.McLink.Z == null)
                        {
                            link.McLink.AddMemory();
                        }
                        C z = new C();
			if(z is ErrorReportProvider)
                           ((ErrorReportProvider)(object)z).ErrorDetected += errorHub.OnErrorDetected;

                        z.Kernel = link.McLink.Z;
                        caps.Add(z);
                        // The old link is replaced in place in the destination's list, then found
                        // by identity in the source's list and redirected to z.
                        l[i] = new Link<C, C>(new End<C>(z, 0), link.To, null);
                        List<Link<C, C>> newList;
                        linksFrom[z] = newList = new List<Link<C, C>>(1);
                        newList.Add(l[i]);
                        List<Link<C, C>> prevlist = linksFrom[link.From.Target];
                        for (int j = 0; j < prevlist.Count; j++)
                            if (prevlist[j] == link)
                            {
                                prevlist[j] = new Link<C, C>(link.From, new End<C>(z, 0), null);
                                linksTo[z] = newList = new List<Link<C, C>>(1);
                                newList.Add(prevlist[j]);
                                break;
                            }
                    }
            }
        }

        /// <summary>
        /// Creates the backward-pass counterpart of a forward cap and links the two through Twin. A
        /// SourceEmulator is looked through to its Source. A ChopChop gets a new CHOP of the same
        /// chunk size attached to it, and a link memory uses its host link's ZPropagator with a
        /// NoUpdateRule. Any other atom takes its propagator and backward rule from the molecule.
        /// </summary>
        private static C SpawnTwin(C ci, Molecule m, ErrorReportHub errorHub)
        {
            C co = new C();
	    if(co is ErrorReportProvider)
                ((ErrorReportProvider)(object)co).ErrorDetected += errorHub.OnErrorDetected;

            Atom atom = (ci.Kernel is SourceEmulator)
                      ? ((SourceEmulator)(object)ci.Kernel).Source : ci.Kernel; 
            ChopChop<C> chop = (atom as ChopChop<C>);
            if (chop != null)
            {
                CHOP rop = new CHOP();
                rop.ChunkSize = chop.ChunkSize;
                rop.AttachTo(atom, m);
                co.Kernel = rop;
                co.Rule = rop;
            }
            else if (atom as Link.Memory != null)
            {
                co.Kernel = ((Link.Memory)(object)atom).HostLink.ZPropagator;
                co.Rule = new NoUpdateRule();
            }
            else
            {
                co.Kernel = (Atom)m.GetPropagator(atom);
                co.Rule = m.GetBackwardRule(atom);
            }
            ci.Twin = co;
            co.Twin = ci;
            return co;
        }

        public static ExecutionChain<C> BuildBackPass(ExecutionChain<C> chain, Molecule molly, ErrorReportHub errorHub)
        {
            if (chain == null)
            {
                throw new ArgumentException("ExecutionChain == null");
            }

            int breakstart = chain.Count; //locking first part of the chain
            Atom atom;
            OutOfLine ool;
            ChopChop<C> chop;
            // breakstart moves down past trailing caps whose kernel, or the only core of a
            // ChopChop kernel, is out of line and still flagged, and stops at the first cap that
            // is not.
            for (; breakstart > 0; breakstart--)   // getting rid of dangling lines
            {
                C c = chain[breakstart - 1];
                if (!((ool = (atom = c.Kernel) as OutOfLine) != null
                     || (chop = atom as ChopChop<C>) != null && chop.Core.Length == 1
                            && (ool = chop.Core[0] as OutOfLine) != null)
                 || !ool.IsOutOfLine)
                {
                    break;
                }
            }
            // Twins are added in reverse, first the main part and then the tail. For [a, b, c, d]
            // with only d trailing, breakstart is 3 and the back pass is [c', b', a', d'].
            List<C> backPass = new List<C>(chain.Count);
            for (int i = breakstart; --i >= 0; )
            {
                backPass.Add(SpawnTwin(chain[i], molly, errorHub));
            }

            for (int i = chain.Count; --i >= breakstart; )
            {
                backPass.Add(SpawnTwin(chain[i], molly, errorHub));
            }

            // stich prev twices and nexts together
            for (int i = 0; i < chain.Count; i++)
            {
                // A forward edge from output e.Port of e.Target into input j of chain[i] becomes a
                // backward edge from output j of chain[i].Twin into input e.Port of e.Target.Twin.
                // A cap whose twin is a BlockPropagator contributes no backward edges. Port tables
                // are allocated on first use from the twin kernels' Inputs and Outputs lengths and
                // grown by one slot per added end.
                if (chain[i].Prev != null)
                {
                    if (!((Atom)chain[i].Twin.Kernel is BlockPropagator))
                    {
                        for (int j = 0; j < chain[i].Prev.Length; j++)
                        {
                            foreach (End<C> e in chain[i].Prev[j])
                            {
                                if (e.Target.Twin.Prev == null)
                                {
                                    e.Target.Twin.Prev = new End<C>[((SignalReciever)e.Target.Twin.Kernel).Inputs.Length][];
                                }
                                if (e.Target.Twin.Prev[e.Port] == null)
                                {
                                    e.Target.Twin.Prev[e.Port] = new End<C>[] { new End<C>(chain[i].Twin, j) };
                                }
                                else
                                {
                                    Util.Arrays.ReSize<End<C>>(ref e.Target.Twin.Prev[e.Port], e.Target.Twin.Prev[e.Port].Length + 1);
                                    e.Target.Twin.Prev[e.Port][e.Target.Twin.Prev[e.Port].Length - 1] = new End<C>(chain[i].Twin, j);
                                }

                                if (chain[i].Twin.Next == null)
                                {
                                    chain[i].Twin.Next = new End<C>[((SignalEmitter)chain[i].Twin.Kernel).Outputs.Length][];
                                }
                                if (chain[i].Twin.Next[j] == null)
                                {
                                    chain[i].Twin.Next[j] = new End<C>[] { new End<C>(e.Target.Twin, e.Port) };
                                }
                                else
                                {
                                    Util.Arrays.ReSize<End<C>>(ref chain[i].Twin.Next[j], chain[i].Twin.Next[j].Length + 1);
                                    chain[i].Twin.Next[j][chain[i].Twin.Next[j].Length - 1] = new End<C>(e.Target.Twin, e.Port);
                                }
                            }
                        }
                    }
                }
            }

            return new ExecutionChain<C>(backPass);
        }

        /// <summary>
        /// Orders caps by their position in the list captured at construction; each comparison is a
        /// linear IndexOf search, and Sort uses only Compare.
        /// </summary>
        protected struct cmp : IComparer<C>
        {
            List<C> ch;

            public cmp(List<C> chain)
            { ch = chain; }
            public int Compare(C x, C y)
            {
                return ch.IndexOf(x) - ch.IndexOf(y);
            }
            public bool Equals(C x, C y)
            {
                return x == y;
            }
            public int GetHashCode(C obj)
            {
                return obj.GetHashCode();
            }
        }
        //ErrorReporter stash
        private void OnErrorDetected(string type, string desc, ErrorAlert level)
        {
            // Forwards with a null source to the overload below, whose body is empty.
            this.OnErrorDetected(null, type, desc, level);
        }

        private void OnErrorDetected(UniqueItem source, string type, string desc, ErrorAlert level)
        {
        }

        #region Porbably Obsolete

        #region moved to Atom zoo
        /// <summary>
        /// Atoms that are not FeatureAdaptive are reported as STATIC.
        /// </summary>
        private static FeatureDynamics dynamics(Atom a)
        {
            if (!(a is FeatureAdaptive))
            {
                return FeatureDynamics.STATIC;
            }
            return ((FeatureAdaptive)(object)a).FeatureDynamics;
        }
        #endregion

        #endregion
    }
}
