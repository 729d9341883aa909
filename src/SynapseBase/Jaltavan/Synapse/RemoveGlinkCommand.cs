/*
 * Computes the edits needed when a batch of links is deleted and the hidden plug boxes they fed
 * lose their purpose. Only links into hidden boxes are examined: once a port will have no
 * surviving feeders, the hidden box and its link to the host are deleted, and any feeders of the
 * box that stay are rebuilt straight onto the host port or onto a new no-interpolator box. The
 * results go into the same five sets as the add command, and Execute deletes the batch first while
 * UnExecute restores it last.
 */
using System;
using System.Collections.Generic;
using Jaltavan.Core;

namespace Jaltavan.Synapse
{
    public class RemoveGlinkCommand : StructureCommand
    {
        protected GLink[] links;
        protected GLink[] ties;
        protected GLink[] stunts;
        protected GLink[] leashes;
        protected GPlugBox[] hidden;
        protected GPlugBox[] obstacles;

        public RemoveGlinkCommand(Structure s, params GLink[] links) : base(s)
        {
            this.links = links;
            List<GLink> t = new List<GLink>(); // ties
            List<GLink> j = new List<GLink>(); // stunts
            List<GLink> l = new List<GLink>(); // leashes
            List<GPlugBox> o = new List<GPlugBox>(); // obstacles
            SortedDictionary<int, GPlugBox> h = new SortedDictionary<int, GPlugBox>(); // hidden
            Predicate<GLink> exists = new Predicate<GLink>(this.exists);

            if (links.Length > 1)
                Array.Sort(links);

            // Caches GetAllLinksTo per port hash so each port is read from the structure once for
            // the whole batch.
            SortedDictionary<int, GLink[]> ileash = new SortedDictionary<int, GLink[]>();
            for (int i = 0; i < links.Length; i++)
                if (links[i].To.IsHidden)
                {
                    // Link from the host box into its own hidden box.
                    if (links[i].To.Host.Box == links[i].From)
                    {
                        bool other = false;
                        if (!ileash.ContainsKey(new PortRef(links[i].To, links[i].ToPort).GetHashCode()))
                            ileash[new PortRef(links[i].To, links[i].ToPort).GetHashCode()] = structure.GetAllLinksTo(links[i].To, links[i].ToPort);
                        GLink[] ls = ileash[new PortRef(links[i].To, links[i].ToPort).GetHashCode()];
                        // The port is free when it has fewer than two links, that is at most the
                        // one being removed, or when every link into it is in the batch.
                        if (ls.Length < 2 || Array.TrueForAll(ls, exists))
                        {
                            other = true;
                            // Several removed links can reach the same box, so its obstacle entry
                            // and host link are recorded once.
                            if (!o.Contains(links[i].To))
                            { // this is it, mark an obstacle that it doesnt need the path anymore
                                o.Add(links[i].To);
                                t.Add(structure.GetLinks(links[i].To, links[i].To.Host.Box)[0]);
                            }
                        }
                        if (links[i].To.Component is Interpolator)
                        {
                            if (!ileash.ContainsKey(new PortRef(links[i].To, 0).GetHashCode()))
                                ileash[new PortRef(links[i].To, 0).GetHashCode()] = structure.GetAllLinksTo(links[i].To, 0);
                            ls = ileash[new PortRef(links[i].To, 0).GetHashCode()];
                            // If the removed box is an interpolator whose port 0 has feeders that
                            // stay, those feeders are rebuilt to reach the host port directly,
                            // keeping their lined memory order.
                            if (ls.Length != 0 && !Array.TrueForAll(ls, exists))
                            {
                                if (other)
                                {
                                    foreach (GLink z in ls)
                                        if (!exists(z))
                                        {
                                            if (!t.Contains(z))
                                                t.Add(z); // these link needs to remove the path
                                            GLink z2 = new GLink(z.From, z.FromPort, links[i].To.Host.Box, links[i].To.Host.P);
                                            if (z.Z != null)
                                                z2.AddMemory(((LinedMemory)z.Z).Order);

                                            if (!j.Contains(z2))
                                                j.Add(z2);
                                        }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (!ileash.ContainsKey(new PortRef(links[i].To, links[i].ToPort).GetHashCode()))
                            ileash[new PortRef(links[i].To, links[i].ToPort).GetHashCode()] = structure.GetAllLinksTo(links[i].To, links[i].ToPort);
                        GLink[] ls = ileash[new PortRef(links[i].To, links[i].ToPort).GetHashCode()];
                        // Link from another box: once this port has no surviving feeder, the box's
                        // alpha port 1 is checked for feeders that stay.
                        if (ls.Length < 2 || Array.TrueForAll(ls, exists))
                        {
                            if (!ileash.ContainsKey(new PortRef(links[i].To, 1).GetHashCode()))
                                ileash[new PortRef(links[i].To, 1).GetHashCode()] = structure.GetAllLinksTo(links[i].To, 1 /* alpha */);
                            ls = ileash[new PortRef(links[i].To, 1).GetHashCode()];
                            // An empty alpha port makes TrueForAll true, so nothing is replaced
                            // when port 1 has no links.
                            if (!Array.TrueForAll(ls, this.exists))
                            {
                                if (!o.Contains(links[i].To))
                                { // this is it, mark an obstacle that it needs a layer in the path
                                    o.Add(links[i].To);
                                    t.Add(structure.GetLinks(links[i].To, links[i].To.Host.Box)[0]);
                                }
                                GPlugBox box;
                                if (!h.ContainsKey(links[i].To.Host.GetHashCode()))
                                {
                                    // Surviving alpha feeders still need a path to the host port,
                                    // so a no-interpolator box keyed by the host's hash takes the
                                    // deleted box's place, is leashed to the host port and is
                                    // shared by later links into the same host.
                                    box = new GPlugBox(
                                        new GNoInterpolator(new InPortRef((SignalReciever)links[i].To.Host.Box.Component, links[i].To.Host.P)), s);
                                    box.Defaultify();
                                    if (!(box.Propagator is NoInterpolatorPropagator) && !(box.Propagator is Learning.BlockPropagator))
                                        box.Propagator = new GNoInterpolatorPropagator();
                                    h[links[i].To.Host.GetHashCode()] = box;
                                    l.Add(new GLink(box, 0, links[i].To.Host.Box, links[i].To.Host.P));
                                }
                                else
                                    box = h[links[i].To.Host.GetHashCode()];
                                // Surviving feeders are deleted and rebuilt on port 0 of that box;
                                // feeders already in the batch are skipped.
                                foreach (GLink z in ls)
                                    if (!exists(z))
                                    {
                                        if (!t.Contains(z))
                                            t.Add(z);
                                        GLink z2 = new GLink(z.From, z.FromPort, box, 0);
                                        if (z.Z != null)
                                            z2.AddMemory(((LinedMemory)z.Z).Order);

                                        if (!j.Contains(z2))
                                            j.Add(z2);
                                    }
                            }
                        }
                    }
                }

            ties = t.ToArray();
            stunts = j.ToArray();
            obstacles = o.ToArray();
            leashes = l.ToArray();
            hidden = new GPlugBox[h.Count];

            h.Values.CopyTo(hidden, 0);
        }

        /// <summary>
        /// Binary search over links, valid because the array is sorted in the constructor and never
        /// rewritten; it decides which feeders are being removed.
        /// </summary>
        public bool exists(GLink g)
        {
            return Array.BinarySearch(links, g) >= 0;
        }

        /// <summary>
        /// The batch goes before ties and obstacles, and replacement boxes are added before the
        /// leashes and stunts that point at them.
        /// </summary>
        public override void Execute()
        {
            if (links.Length > 0)
                structure.Remove(links);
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
        }

        /// <summary>
        /// Reverses Execute, deleting stunts and leashes before their boxes and restoring the
        /// original links last, after the boxes they target.
        /// </summary>
        public override void UnExecute()
        {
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
            if (links.Length > 0)
                structure.Add(links);
        }
    }
}
