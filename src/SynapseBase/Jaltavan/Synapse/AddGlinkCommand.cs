/*
 * Builds the edits needed to add a batch of links to a structure so that an input port fed by more
 * than one link is fed through an inserted interpolator plug box. The constructor sorts the given
 * array and walks it once, rewriting entries in place and collecting five extra sets: ties
 * (existing links to delete), obstacles (hidden boxes to delete), hidden (boxes to add), leashes
 * (box-to-target links) and stunts (rebuilt copies of existing links now aimed at a box). Execute
 * applies these sets and the rewritten links, and UnExecute undoes them in exact reverse order, so
 * both replay only what the constructor fixed.
 */
using System;
using System.Collections.Generic;
using Jaltavan.Core;

namespace Jaltavan.Synapse
{
    public class AddGlinkCommand : StructureCommand
    {
        /// <summary>
        /// Holds the caller's params array itself, sorted and with entries replaced by redirected
        /// links, so a caller that passes an array sees it changed.
        /// </summary>
        protected GLink[] links;
        protected GLink[] ties;
        protected GLink[] stunts;
        protected GLink[] leashes;
        /// <summary>
        /// Filled from the per-port map in ascending key order; besides new boxes this can hold an
        /// existing hidden box that was recorded so later links reuse it.
        /// </summary>
        protected GPlugBox[] hidden;
        protected GPlugBox[] obstacles;

        public AddGlinkCommand(Structure s, params GLink[] links) : base(s)
        {
            this.links = links;
            List<GLink> t = new List<GLink>(); // ties
            List<GLink> j = new List<GLink>(); // stunts
            List<GLink> l = new List<GLink>(); // leashes
            List<GPlugBox> o = new List<GPlugBox>(); // obstacles
            // Keyed by the hash of the port a box feeds, so every link in the batch aimed at that
            // port finds the same box.
            SortedDictionary<int, GPlugBox> h = new SortedDictionary<int, GPlugBox>(); // hidden
            // Caches GetAllLinksTo results per loop target so the structure is queried once per
            // port.
            SortedDictionary<int, GLink[]> ileash = new SortedDictionary<int, GLink[]>();
            Predicate<GLink> exists = new Predicate<GLink>(this.exists);

            // exists depends on this order for its binary search.
            if (links.Length > 1)
                Array.Sort(links);

            for (int i = 0; i < links.Length; i++)
            {
                GLink a = links[i]; // go through teh links

                // A link from a box back into itself is not wired to the port directly; it goes
                // through a plug box whose port 0 output is leashed to the real port.
                if (a.To == a.From)
                {
                    // loop link
                    int hash = new PortRef(a.To, a.ToPort).GetHashCode();

                    InPortRef p = new InPortRef((SignalReciever)a.To.Component, a.ToPort);
                    GLink[] ls;

                    if (!ileash.TryGetValue(hash, out ls))
                        ileash[hash] = ls = structure.GetAllLinksTo(a.To, a.ToPort);

                    // Another source counts if the port already has links or a later batch link
                    // targets it from a different box; Pending starting at i passes over the loop
                    // link itself because its source is its target.
                    if (ls.Length > 0 || Pending(new PortRef(a.To, a.ToPort), i))
                    { // links to the same location
                        if (!h.TryGetValue(hash, out GPlugBox old))
                        { // insert interpolator
                            h[hash] = old = new GPlugBox(new GInterpolator(p), s);
                            old.Defaultify();
                            // The propagator is replaced only when Defaultify left one that is
                            // neither interpolating nor a block propagator.
                            if (!(old.Propagator is InterpolatorPropagator) && !(old.Propagator is Learning.BlockPropagator))
                                old.Propagator = new GInterpolatorPropagator();
                            l.Add(new GLink(old, 0, a.To, a.ToPort));
                            // Existing feeders are deleted and rebuilt against port 0 of the new
                            // box, keeping the order of any lined memory they carry.
                            foreach (GLink g in ls)
                            { // go through hostile links
                                t.Add(g); // these links are not loops

                                GLink j2 = new GLink(g.From, g.FromPort, old, 0); // redirect stunt to hidden
                                if (g.Z != null)
                                    j2.AddMemory(((LinedMemory)g.Z).Order);
                                j.Add(j2); // stunt these links
                            }
                        }

                        // redirect old link
                        a = new GLink(a.From, a.FromPort, old, 1);
                        if (links[i].Z != null)
                            a.AddMemory(((LinedMemory)links[i].Z).Order);

                        // The rewritten link is what Execute will add: the loop enters the
                        // interpolator at port 1 while ordinary feeders use port 0.
                        links[i] = a;
                    }
                    else
                    { // no other links to the same location, replace with nointerpolator
                        // With no competing source a no-interpolator box still sits between the
                        // loop and the port, and the loop enters it at port 0.
                        if (!h.TryGetValue(hash, out GPlugBox old))
                        {
                            h[hash] = old = new GPlugBox(new GNoInterpolator(p), s);
                            old.Defaultify();
                            if (!(old.Propagator is NoInterpolatorPropagator) && !(old.Propagator is Learning.BlockPropagator))
                                old.Propagator = new GNoInterpolatorPropagator();
                            l.Add(new GLink(old, 0, a.To, a.ToPort));
                        }

                        a = new GLink(a.From, a.FromPort, old, 0);
                        if (links[i].Z != null)
                            a.AddMemory(((LinedMemory)links[i].Z).Order);

                        links[i] = a;
                    }
                }
                else if (a.To.IsHidden)
                { // exsiting glink
                    // A link from a hidden interpolator's own host box is moved onto port 1 of the
                    // interpolator instead of connecting directly.
                    if (a.To.Component is Interpolator)
                    { // an interpolators
                        if (a.From == a.To.Host.Box)
                        { // is illegal direct connection
                            links[i] = new GLink(a.From, a.FromPort, a.To, 1); // connect to alpha of interpolator
                            if (a.Z != null)
                                links[i].AddMemory(((LinedMemory)a.Z).Order);

                            a = links[i];
                        }
                    }
                    else
                    { // hidden glink
                        // Keyed by the host box and port the hidden box serves, so all links
                        // reaching that host port through any hidden box share one entry.
                        int hash = new PortRef(a.To.Host.Box, a.To.Host.P).GetHashCode(); // this is the unique port

                        if (!h.TryGetValue(hash, out GPlugBox old))
                        { // no previous interpolator
                            // When another batch link still targets this hidden box, it is
                            // replaced by a fresh interpolator on the host port: the hidden box
                            // and its link to the host are deleted, and each existing feeder is
                            // rebuilt on the interpolator, on port 1 if it comes from the host box
                            // and port 0 otherwise.
                            if (Pending(new PortRef(a.To, a.ToPort), i))
                            {
                                InPortRef p = new InPortRef((SignalReciever)a.To.Host.Box.Component, a.To.Host.P);

                                h[hash] = old = new GPlugBox(new GInterpolator(p), s);
                                old.Defaultify();
                                if (!(old.Propagator is InterpolatorPropagator) && !(old.Propagator is Learning.BlockPropagator))
                                    old.Propagator = new GInterpolatorPropagator();
                                l.Add(new GLink(old, 0, a.To.Host.Box, a.To.Host.P));

                                o.Add(a.To); // this layer has an obstacle to the target
                                t.Add(s.GetLinks(a.To, a.To.Host.Box)[0]); // this link needs to be removed from the path

                                // other links need to be redirected and stunted
                                GLink[] ls = structure.GetAllLinksTo(a.To, a.ToPort);
                                foreach (GLink g in ls)
                                {
                                    t.Add(g); // these links need to be removed

                                    GLink g2 = new GLink(g.From, g.FromPort, old, (g.From == a.To.Host.Box) ? 1 : 0); // stunted link
                                    if (g.Z != null)
                                        g2.AddMemory(((LinedMemory)g.Z).Order);

                                    j.Add(g2);
                                }

                                links[i] = new GLink(a.From, a.FromPort, old, 0); // redirect original link
                                if (a.Z != null)
                                    links[i].AddMemory(((LinedMemory)a.Z).Order);

                                a = links[i];
                            }
                            else 
                            { // no interpolator as no one else connects to that port
                                // The existing hidden box is recorded so a later link that holds a
                                // different box reference for the same host port is redirected to
                                // this one.
                                h[hash] = a.To; // ensure references are identical in this layer
                            }
                        }
                        else if (!ReferenceEquals(old, a.To))
                        { // exsisting interpolator and different references
                            links[i] = new GLink(a.From, a.FromPort, old, 0);
                            if (a.Z != null)
                                links[i].AddMemory(((LinedMemory)a.Z).Order);

                            a = links[i];
                        }
                    }
                }
                else
                { // all other glinks
                    // For an ordinary target, a box already made for this port earlier in the
                    // batch takes the link at port 0.
                    int hash = new PortRef(a.To, a.ToPort).GetHashCode();
                    if (h.TryGetValue(hash, out GPlugBox old))
                    { // redirect the link to the interpolator
                        links[i] = new GLink(a.From, a.FromPort, old, 0);
                        if (a.Z != null)
                            links[i].AddMemory(((LinedMemory)a.Z).Order);

                        a = links[i];
                    }
                    else
                    { // check for other links
                        bool conflict = false;
                        int j2 = i;
                        // Any existing link counts, as do later links from a box other than the
                        // target.
                        conflict = structure.GetAllLinksTo(a.To, a.ToPort).Length > 0;
                        // Pre-increment scans only later links. Example: new links A to X:0 and B
                        // to X:0 with none existing; at A the scan finds B, a box is made and A
                        // redirected to it, and at B the map lookup sends B to the same box at
                        // port 0.
                        while (!conflict && ++j2 < links.Length)
                            conflict = links[j2].To == a.To && links[j2].ToPort == a.ToPort && links[j2].From != a.To;

                        if (conflict)
                        {
                            InPortRef p = new InPortRef((SignalReciever)a.To.Component, a.ToPort);
                            h[hash] = old = new GPlugBox(new GInterpolator(p), s);
                            old.Defaultify();
                            if (!(old.Propagator is InterpolatorPropagator) && !(old.Propagator is Learning.BlockPropagator))
                                old.Propagator = new GInterpolatorPropagator();
                            l.Add(new GLink(old, 0, a.To, a.ToPort));

                            GLink[] ls = structure.GetAllLinksTo(a.To, a.ToPort);
                            foreach (GLink g in ls)
                            {
                                // other links must have no interpolator, but need redirection to the interpolator
                                t.Add(g);

                                GLink k = new GLink(g.From, g.FromPort, old, 0);
                                if (g.Z != null)
                                    k.AddMemory(((LinedMemory)g.Z).Order);

                                j.Add(k);
                            }

                            // need redirection of existing link and nointerpolation
                            links[i] = new GLink(a.From, a.FromPort, old, 0);
                            if (a.Z != null)
                                links[i].AddMemory(((LinedMemory)a.Z).Order); 

                            a = links[i];
                        }
                    }
                }
            }

            // The lists become arrays fixed for the life of the command.
            ties = t.ToArray();
            stunts = j.ToArray();
            obstacles = o.ToArray();
            leashes = l.ToArray();
            hidden = new GPlugBox[h.Count];

            h.Values.CopyTo(hidden, 0);
        }

        /// <summary>
        /// Membership test by binary search over links, meaningful only while the array keeps the
        /// order set by the constructor's sort.
        /// </summary>
        public bool exists(GLink g)
        {
            return Array.BinarySearch(links, g) >= 0;
        }

        /// <summary>
        /// True if any link from index i onward, index i included, targets the given box and port
        /// from a different box.
        /// </summary>
        private bool Pending(PortRef port, int i)
        {
            for (; i < links.Length; i++)
                if (links[i].To == port.Box && links[i].ToPort == port.P && links[i].From != port.Box)
                    return true;
            return false;
        }

        /// <summary>
        /// Links to delete go before the boxes to delete, and boxes are added before the leashes,
        /// stunts and links that point at them.
        /// </summary>
        public override void Execute()
        {
            if (ties.Length > 0)
                structure.Remove(ties);
            if (obstacles.Length > 0)
                structure.Remove(obstacles);
            if (hidden.Length > 0)
                structure.Add(hidden);
            if (leashes.Length > 0)
                structure.Add(leashes);
            if (stunts.Length > 0)
                structure.Add(stunts);
            if (links.Length > 0)
                structure.Add(links);
        }

        /// <summary>
        /// Reverses Execute step for step: added links leave before the boxes they target, and
        /// deleted boxes return before their links.
        /// </summary>
        public override void UnExecute()
        {
            if (links.Length > 0)
                structure.Remove(links);
            if (stunts.Length > 0)
                structure.Remove(stunts);
            if (leashes.Length > 0)
                structure.Remove(leashes);
            if (hidden.Length > 0)
                structure.Remove(hidden);
            if (obstacles.Length > 0)
                structure.Add(obstacles);
            if (ties.Length > 0)
                structure.Add(ties);
        }
    }
}
