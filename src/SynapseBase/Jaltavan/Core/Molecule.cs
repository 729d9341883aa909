/*
 * Holds a graph of atoms joined by port-to-port links, and pairs each atom with a forward update
 * rule, a propagator and a backward rule, all kept in one record per atom in construct. Each link
 * is indexed twice, once at the emitting atom and once at the receiving atom, so it can be looked
 * up directly from either end. Add and Remove keep both copies in step, and their public forms
 * also raise MoleculeChanged. A control system is attached through ControlSystem, and its errors
 * are routed through this molecule. TryRepairLinks spreads port widths across links until the
 * links are valid, and ToXml/FromXml persist the graph, with FromXml loading atoms first, then
 * links, then the control system.
 */
using System;

#region Using directives

using System.Collections.Generic;
using System.Xml;


#endregion

namespace Jaltavan.Core
{
    public class Molecule : Atom, NamedItem, XmlSerializable, ErrorReportHub, ErrorReportProvider
    {



        #region static members

        /// <summary>
        /// Returns a new array of length nwLn with src copied to its start; the extra slots stay at
        /// their default value (null for reference types). Add(Link) uses it to grow per-port
        /// arrays when an atom has gained ports since its record was made: a 2-slot array becomes 3
        /// slots, and slot 2 is null. A nwLn smaller than src.Length makes CopyTo throw.
        /// </summary>
        public static A[] Lengthen<A>(A[] src, int nwLn)
        {
            A[] array = new A[nwLn];
            src.CopyTo(array, 0);
            return array;
        }

        #endregion




        #region

        /// <summary>
        /// These are bit values, so GetIncompatible can OR together several failing parts of one
        /// atom; a bad propagator plus a bad backward rule give Propagator|BackUpdate = 5.
        /// </summary>
        public enum kind : int { None = 0, Propagator = 1, ForwardUpdate = 2, BackUpdate = 4,
            // The names the control systems use.
            Prop = Propagator, FRule = ForwardUpdate, BRule = BackUpdate }


        /// <summary>
        /// Flags that tell what a MoleculeChanged event reports, and they can be combined:
        /// Remove(manipulator, Atom) sends AtomRemoved|LinkRemoved = 0x0C when the atom had links.
        /// </summary>
        public enum Change : int
        {
            Nothing = 0x00,
            AtomAdded = 0x01,
            LinkPlaced = 0x02,
            AtomRemoved = 0x04,
            LinkRemoved = 0x08,
            LinkZToggled = 0x010,
            ControlSystemChanged = 0x40,
            Unknown = 0x080,
            /// <summary>
            /// Covers every bit of the low byte, 0x01 through 0x80.
            /// </summary>
            Structural = 0x0FF,
            Propagator = 0x100,
            ForwardUpdate = 0x200,
            BackwardUpdate = 0x400,
            /// <summary>
            /// The three rule and propagator bits 0x100, 0x200 and 0x400 fall inside this 0xF00
            /// mask.
            /// </summary>
            lesser = 0xF00,
            // The other names the listeners use for these changes.
            LinkAdded = LinkPlaced,
            WhatMask = Structural,
            Prop = Propagator,
            FRule = ForwardUpdate,
            BRule = BackwardUpdate,
            /// <summary>
            /// 0x0FF | 0xF00 = 0xFFF, every bit defined above.
            /// </summary>
            All = Structural | lesser,
        }


        /// <summary>
        /// Payload of MoleculeChanged: which control system made the change, which flags apply, and
        /// the atom and/or links affected. Any member a constructor doesn't set stays null.
        /// </summary>
        public class MoleculeArgs
        {

            public readonly Jaltavan.Learning.ControlSystem Manipulator;
            public readonly Change Change;
            public readonly Link[] Link;
            public readonly Atom Atom;


            public MoleculeArgs(Jaltavan.Learning.ControlSystem Manipulator, Change ch) {
                this.Manipulator = Manipulator;
                Change = ch;
            }

            public MoleculeArgs(Jaltavan.Learning.ControlSystem Manipulator, Change ch, Atom a)
                : this(Manipulator, ch)
            {
                Atom = a;
            }

            /// <summary>
            /// params wraps a single link into a one-element array, so Link is always an array
            /// here.
            /// </summary>
            public MoleculeArgs(Jaltavan.Learning.ControlSystem Manipulator, Change ch, params Link[] link)
                : this(Manipulator, ch)
            {
                Link = link;
            }

            public MoleculeArgs(Jaltavan.Learning.ControlSystem Manipulator, Change ch, Atom a, params Link[] link)
                : this(Manipulator, ch, a)
            {
                Link = link;
            }
        }
        #endregion






        #region declarative

        private const PortDependences defaultDependency = PortDependences.AllIndependent;

        /// <summary>
        /// Backing delegate for MoleculeChanged; the OnMoleculeChanged overloads invoke it after a
        /// null check.
        /// </summary>
        private SomeEventHandler<Molecule, MoleculeArgs> bg;
        /// <summary>
        /// Current control system. It is null until ControlSystem is first assigned, and
        /// ProgressInfo and the compatibility checks read it without a check.
        /// </summary>
        protected Jaltavan.Learning.ControlSystem consys;
        protected string name;
        /// <summary>
        /// Forced settings applied to each control system when it is assigned: frcNUP sets NoUpdate
        /// and frcPrev sets RepairPolicy.Preserve. FromXml reads them and ToXml writes them.
        /// </summary>
        private bool frcNUP = false, frcPrev = false;
        /// <summary>
        /// add and remove are marked Synchronized, so they lock on this instance while combining
        /// delegates. Raising the event reads bg without that lock.
        /// </summary>
        public event SomeEventHandler<Molecule, MoleculeArgs> MoleculeChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { bg += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { bg -= value; }
        }

        #endregion






        #region construct elements

        /// <summary>
        /// Per-atom record: the atom, its three learning components and its two port indexes.
        /// LinksFromOnPort[toPort][sourceAtom][sourcePort] holds incoming links and
        /// LinksToOnPort[fromPort][targetAtom][targetPort] holds outgoing ones. Because this is a
        /// struct, a copy taken from construct must be stored back after a field is replaced.
        /// Changes made inside the arrays or dictionaries it points to are seen without storing it
        /// back.
        /// </summary>
        protected struct Attrib
        {
            public Atom atom;
            public Dictionary<Atom, Link[]>[] LinksFromOnPort;
            public Dictionary<Atom, Link[]>[] LinksToOnPort;
            public Jaltavan.Learning.Propagator prop;
            public Jaltavan.Learning.UpdateRule fRule, bRule;

            /// <summary>
            /// Sizes each port array from the atom's port count. A side the atom doesn't have (no
            /// receiver, or no emitter) gets null. The per-port dictionaries are created later, on
            /// demand, by Add(Link).
            /// </summary>
            public Attrib(Atom a, Jaltavan.Learning.UpdateRule fr, Jaltavan.Learning.Propagator p, Jaltavan.Learning.UpdateRule pr)
            {
                atom = a;
                fRule = fr;
                prop = p;
                bRule = pr;
                if (a is SignalReciever)
                    LinksFromOnPort = new Dictionary<Atom, Link[]>[((SignalReciever)a).Inputs.Length];
                else
                    LinksFromOnPort = null;
                if (a is SignalEmitter)
                    LinksToOnPort = new Dictionary<Atom, Link[]>[((SignalEmitter)a).Outputs.Length];
                else
                    LinksToOnPort = null;
            }

            /// <summary>
            /// Re-creates both port arrays from the current port counts, which drops any links
            /// already recorded. FromXml calls it after an atom is loaded and before any link is
            /// added.
            /// </summary>
            internal void HookUp()
            {
                if (atom is SignalReciever)
                    LinksFromOnPort = new Dictionary<Atom, Link[]>[((SignalReciever)atom).Inputs.Length];
                else
                    LinksFromOnPort = null;
                if (atom is SignalEmitter)
                    LinksToOnPort = new Dictionary<Atom, Link[]>[((SignalEmitter)atom).Outputs.Length];
                else
                    LinksToOnPort = null;
            }

            /// <summary>
            /// Pushes a context into the atom and into whichever of its three components are
            /// Atomic. It is set-only and stores no value of its own.
            /// </summary>
            internal Context Context { set { atom.Context = value; if (fRule is Atomic) ((Atomic)fRule).Context = value; if (prop is Atomic) ((Atomic)prop).Context = value; if (bRule is Atomic) ((Atomic)bRule).Context = value; } }
        }

        #endregion






        #region construct
        
        /// <summary>
        /// Two slots: [0] is written as "In" and [1] as "Out". FromXml fills them, and ToXml writes
        /// them only when [0] is non-null.
        /// </summary>
        protected Atom[] inOut = new Atom[2];
       

        /// <summary>
        /// Maps every atom of the molecule to its record. All link and rule lookups go through it,
        /// and looking up an atom that isn't here throws KeyNotFoundException.
        /// </summary>
        protected Dictionary<Atom, Attrib> construct = new Dictionary<Atom, Attrib>();
        #endregion






        #region Constructor and destructor

        

        protected Molecule(Context ctx)
            : this(ctx, (ReportErrorEventHandler)null)
        {
           
        }

        /// <summary>
        /// Sets Context and subscribes the error handler before anything is loaded, so errors
        /// reported by FromXml in the derived constructors already reach asError.
        /// </summary>
        protected Molecule(Context ctx, ReportErrorEventHandler asError)
        {
            Context = ctx;
            if (asError != null)
                ErrorDetected += asError;
        }

        public Molecule(Context ctx, XmlDocument xml, ReportErrorEventHandler asError) : this(ctx, asError) {
            FromXml(xml);
        }
        public Molecule(Context ctx, string xml)
            : this(ctx, xml, null)
        { }
        /// <summary>
        /// LoadXml throws XmlException for malformed text before FromXml is reached.
        /// </summary>
        public Molecule(Context ctx, string xml, ReportErrorEventHandler asError)
            : this(ctx, asError)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            FromXml(doc);
        }

        #endregion






        #region Jaltavan.Learning.ControlSystem management

        public Jaltavan.Learning.ControlSystem ControlSystem
        {

            get { return consys; }

            // Swaps the control system. The old one is detached (a failure is reported, not
            // thrown) and unhooked from error routing. The new one then gets routing, the forced
            // flags and finally Attach. If Attach throws, consys already holds the new system and
            // its routing stays hooked.
            protected set
            {

                if (value == null)
                    throw new ArgumentNullException("Null Control System. Use NoControlSys instead");

                //Detach
                if (consys != null) {
                    try { consys.Detach(); } catch (Exception e) { OnErrorDetected("Control System change", "Control System could not be detached."+e.ToString(), ErrorAlert.Guarded, ErrorReportStyle.Message); };
                    consys.ErrorDetected -= this.HandleErrorRouting;
                }

                consys = value;

                //Attach
                consys.ErrorDetected += this.HandleErrorRouting;
                // The forced flags are applied before Attach, so the control system already has
                // them when it attaches.
                if (this.frcNUP) consys.NoUpdate = true;
                if (this.frcPrev) consys.RepairPolicy = Jaltavan.Learning.RepairPolicy.Preserve;
                try { consys.Attach(this); } catch (Exception e) { throw new Exception("Control System could not be attached.", e); }

            }

        }

        #endregion


        #region mollecule on change EventHandler

        /// <summary>
        /// Each overload first sends a report through OnErrorDetected, then raises MoleculeChanged
        /// with arguments built from the values it was given.
        /// </summary>
        protected void OnMoleculeChanged(Jaltavan.Learning.ControlSystem manipulator, Change ch, Link link) {
            OnErrorDetected(new ReportErrorEventArgs("Clear List", "List is being cleared", ErrorAlert.Low, ErrorReportStyle.Log));
            if (bg != null) bg(this, new MoleculeArgs(manipulator, ch, link));
        }
        protected void OnMoleculeChanged(Jaltavan.Learning.ControlSystem manipulator, Change ch, Atom a) {
            OnErrorDetected(new ReportErrorEventArgs("Clear List", "List is being cleared", ErrorAlert.Low, ErrorReportStyle.Log));
            if (bg != null) bg(this, new MoleculeArgs(manipulator, ch, a));
        }

        protected void OnMoleculeChanged(Jaltavan.Learning.ControlSystem manipulator, Change ch) {
            OnErrorDetected((ReportErrorEventArgs)null);
            if (bg != null) bg(this, new MoleculeArgs(manipulator, ch));
        }


        #endregion


        #region HandleErrorRouting

        /// <summary>
        /// Stamps the report with this molecule's GUID before passing it on, so listeners see the
        /// molecule as its origin. The ControlSystem setter hooks this method to the control
        /// system's ErrorDetected.
        /// </summary>
        public virtual void HandleErrorRouting(object sender, ReportErrorEventArgs args) {
            args.Origin = this.GUID;
            OnErrorDetected(sender, args);
        }
        #endregion


        #region  providing, Ins, Outs, ProgressInfo, Attach - Detach, Reset

        /// <summary>
        /// Returns the live inOut array, not a copy.
        /// </summary>
        public Atom[] InOut { get { return inOut; } }
        public ProgressInfo ProgressInfo {
            // Built fresh on every read from five values of the control system; it throws
            // NullReferenceException while no control system is set.
            get { return new ProgressInfo(consys.Time, consys.MaxEpochs, consys.CurrentEpoch, consys.SamplesInEpoch, consys.CurrentSample); }
        }
        /// <summary>
        /// Resets each atom, and each rule or propagator that is itself an Atom. Link storage is
        /// not touched.
        /// </summary>
        public override void Reset() {
            foreach (Attrib at in construct.Values) {
                at.atom.Reset();
                if (at.fRule is Atom) ((Atom)at.fRule).Reset();
                if (at.prop is Atom) ((Atom)at.prop).Reset();
                if (at.bRule is Atom) ((Atom)at.bRule).Reset();
            }
        }
        #endregion
        

        #region Manage

        /// <summary>
        /// Stores the link at both ends through Add(Link), then raises LinkPlaced. The event is
        /// raised even when Add reported the link as already present.
        /// </summary>
        public void AddLink(Jaltavan.Learning.ControlSystem manipulator, Link link) {


            if (link == null)
                throw new ArgumentNullException("link", "link can not be null");

            Add(link);

            OnMoleculeChanged(manipulator, Change.LinkPlaced, link);

        }

        /// <summary>
        /// Stores the link twice: at the emitter under LinksToOnPort[FromPort][To][ToPort], and at
        /// the receiver under LinksFromOnPort[ToPort][From][FromPort]. Missing dictionaries and
        /// slot arrays are created on demand. Arrays are grown with Lengthen when the atom now has
        /// more ports than when its record was made. Both atoms must already be in construct.
        /// </summary>
        protected void Add(Link link) {

            Atom from = (Atom)link.From;
            Atom to = (Atom)link.To;
            Attrib at_from = construct[from];
            Attrib at_to = construct[to];

            // Grows the array only when the port is past its end but is still a real port. For
            // example, with array length 2, FromPort 2 and Outputs.Length 3, the array grows to 3
            // slots. The record is then written back, because the array itself was replaced in the
            // struct copy.
            if (at_from.LinksToOnPort.Length <= link.FromPort && link.FromPort < link.From.Outputs.Length) {
                at_from.LinksToOnPort = Lengthen<Dictionary<Atom, Link[]>>(at_from.LinksToOnPort, link.From.Outputs.Length);
                construct[from] = at_from;
            }

            // The new dictionary goes into the shared array, so at_from needs no write-back here.
            if (at_from.LinksToOnPort[link.FromPort] == null) {
                at_from.LinksToOnPort[link.FromPort] = new Dictionary<Atom, Link[]>();
            }

            at_from.LinksToOnPort[link.FromPort].TryGetValue(to, out Link[] targetsLinks);

            if (targetsLinks == null) {
                // The slot array has one entry per input port of the target atom.
                at_from.LinksToOnPort[link.FromPort][to] = targetsLinks = new Link[link.To.Inputs.Length];
            }

            if (targetsLinks.Length <= link.ToPort && link.ToPort < link.To.Inputs.Length) {
                at_from.LinksToOnPort[link.FromPort][to] = targetsLinks = Lengthen<Link>(targetsLinks, link.To.Inputs.Length);
            }

            // Same growth rule as above, applied to the receiver's input-port array.
            if (at_to.LinksFromOnPort.Length <= link.ToPort && link.ToPort < link.To.Inputs.Length) {
                at_to.LinksFromOnPort = Lengthen<Dictionary<Atom, Link[]>>(at_to.LinksFromOnPort, link.To.Inputs.Length);
                construct[to] = at_to;
            }

            if (at_to.LinksFromOnPort[link.ToPort] == null) {
                at_to.LinksFromOnPort[link.ToPort] = new Dictionary<Atom, Link[]>();
            }


            at_to.LinksFromOnPort[link.ToPort].TryGetValue(from, out Link[] sourceLinks);

            if (sourceLinks == null) {
                // The slot array has one entry per output port of the source atom.
                at_to.LinksFromOnPort[link.ToPort][from] = sourceLinks = new Link[link.From.Outputs.Length];
            }


            if (sourceLinks.Length <= link.FromPort && link.FromPort < link.From.Outputs.Length) {
                at_to.LinksFromOnPort[link.ToPort][from] = sourceLinks = Lengthen<Link>(sourceLinks, link.From.Outputs.Length);
            }

            // The existing entries are compared with each other, not with the new link. If both
            // slots hold the same object, the call reports "already in place" and returns without
            // storing the new link. If only one slot is filled, or the two hold different links,
            // both are overwritten.
            if (targetsLinks[link.ToPort] != null || sourceLinks[link.FromPort] != null) {
                if (targetsLinks[link.ToPort] == sourceLinks[link.FromPort]) {
                    OnErrorDetected("Place Link", "Link already in place.", ErrorAlert.Low, ErrorReportStyle.Message);
                    return;
                }
                else {
                    OnErrorDetected("Place Link", "Link was found already partially in place. Molecule corrected.", ErrorAlert.Elevated, ErrorReportStyle.Message);
                    targetsLinks[link.ToPort] = sourceLinks[link.FromPort] = link;
                }

            }

            //all is OK
            targetsLinks[link.ToPort] = sourceLinks[link.FromPort] = link;

        }


        /// <summary>
        /// Clears both stored copies through Remove(Link), then raises LinkRemoved even if nothing
        /// was found.
        /// </summary>
        public void RemoveLink(Jaltavan.Learning.ControlSystem manipulator, Link link) {


            if (link == null)
                throw new ArgumentNullException("link", "link can not be null");



            Remove(link);

            //raise event
            OnMoleculeChanged(manipulator, Change.LinkRemoved, link);

        }

        /// <summary>
        /// Clears whatever occupies the link's slot at each end, found by atoms and ports rather
        /// than by link identity. Emptied dictionaries and slot arrays stay in place. Reports Low
        /// when neither end held a link and Elevated when only one did.
        /// </summary>
        protected void Remove(Link link) {
            Atom from = (Atom)link.From;
            Atom to = (Atom)link.To;
            Attrib at_from = construct[from];
            Attrib at_to = construct[to];

            Link[] t;
            bool couldFromRemove = false, couldToRemove = false;

            // Per-port dictionaries are created on demand, so a null one means no link was ever
            // placed on this port.
            if (at_from.LinksToOnPort[link.FromPort] != null) {
                at_from.LinksToOnPort[link.FromPort].TryGetValue(to, out t);
                couldFromRemove = t != null && t[link.ToPort] != null;
                if (couldFromRemove)
                    t[link.ToPort] = null;
                
            }

            if (at_to.LinksFromOnPort[link.ToPort] != null) {
                at_to.LinksFromOnPort[link.ToPort].TryGetValue(from, out t);
                couldToRemove = t != null && t[link.FromPort] != null;
                if (couldToRemove)
                    t[link.FromPort] = null;
            }

            // Nothing is reported when both ends were cleared.
            if(!couldFromRemove|| !couldToRemove){
                if (couldFromRemove == couldToRemove) {
                    OnErrorDetected("Remove link.", "Link was not found.", ErrorAlert.Low, ErrorReportStyle.Message);
                }
                else {
                    OnErrorDetected("Remove link.", "Only half the link was found. This part was removed.", ErrorAlert.Elevated, ErrorReportStyle.Message);
                }
            }
        }
        /// <summary>
        /// Registers an atom with only a forward rule. prop and bRule stay null, so the
        /// compatibility checks flag this atom until they are set. The port arrays are sized from
        /// the atom's current port counts.
        /// </summary>
        public void Add(Jaltavan.Learning.ControlSystem manipulator, Atom a, Jaltavan.Learning.UpdateRule r)
        {
            Attrib at = new Attrib();
            at.atom = a;
            at.fRule = r;

            at.LinksFromOnPort = a is SignalReciever ? new Dictionary<Atom, Link[]>[((SignalReciever)a).Inputs.Length] : null;
            at.LinksToOnPort = a is SignalEmitter ? new Dictionary<Atom, Link[]>[((SignalEmitter)a).Outputs.Length] : null;



            Add(a, at);
            OnMoleculeChanged(manipulator, Change.AtomAdded, a);
        }
        /// <summary>
        /// Throws ArgumentException for an atom already present. Otherwise it stores the record and
        /// pushes the molecule's context into the atom and its Atomic components.
        /// </summary>
        protected void Add(Atom atom, Attrib at)
        {
            if (construct.ContainsKey(atom)) throw new ArgumentException("Atom already exist", "atom");
           
            construct[atom] = at;

            at.Context = this.Context;
        }

        /// <summary>
        /// LinkRemoved is added to the flags only when the atom had links. The removed links are
        /// returned so a caller can restore them.
        /// </summary>
        public Link[] Remove(Learning.ControlSystem manipulator, Atom a) {
            Link[] links = Remove(a);
            OnMoleculeChanged(manipulator, Change.AtomRemoved | (links.Length>0?Change.LinkRemoved:0), a);
            return links;
        }
        /// <summary>
        /// Collects incoming links, then outgoing ones, removes each from both ends, and only then
        /// drops the atom from construct. If a removal throws, links up to and including the
        /// failing index are re-added, and the error is wrapped in ArgumentException; the atom
        /// stays registered.
        /// </summary>
        protected Link[] Remove(Atom atom) {
            Link[][] connections = GetAllLinks(atom);
            Link[] links = new Link[connections[0].Length + connections[1].Length];
            connections[0].CopyTo(links, 0);
            connections[1].CopyTo(links, connections[0].Length);

            int i = 0;
            try {

                
                for (; i < links.Length; i++) {
                    Remove(links[i]);
                }

                construct.Remove(atom);
                
                return links;
            }
            catch (Exception e) {
                for (int y = 0; y <= i; y++) {
                    Add(links[y]);
                }
                throw new ArgumentException("Error removing links for atom.", e);
            }
           
            
        }

        #endregion






        #region links access

        /// <summary>
        /// Gathers every incoming link across all input ports and all source atoms, skipping empty
        /// slots. An atom that is not a receiver gives an empty array.
        /// </summary>
        public Link[] GetAllLinksTo(Atom atom) {
            Attrib at = construct[atom];
            if (at.LinksFromOnPort != null) {
                List<Link> list = new List<Link>();
                for (int p = 0; p < at.LinksFromOnPort.Length; p++) {

                    if (at.LinksFromOnPort[p] != null)
                    {
                        foreach (Link[] girls in at.LinksFromOnPort[p].Values) {
                            for (int subp = 0; subp < girls.Length; subp++) {
                                if (girls[subp] != null)
                                    list.Add(girls[subp]);
                            }
                        }
                    }
                }
                return list.ToArray();
            }
            else return new Link[0];

        }
        /// <summary>
        /// port must lie within the atom's input-port array; unlike GetLink, it is not range
        /// checked here.
        /// </summary>
        public Link[] GetAllLinksTo(Atom atom, int port) {
            Attrib at = construct[atom];
            if (at.LinksFromOnPort != null && at.LinksFromOnPort[port] != null && at.LinksFromOnPort[port].Count > 0) {
                List<Link> list = new List<Link>();

                foreach (Link[] girls in at.LinksFromOnPort[port].Values) {
                    for (int subp = 0; subp < girls.Length; subp++) {
                        if (girls[subp] != null)
                            list.Add(girls[subp]);
                    }
                }

                return list.ToArray();
            }
            else return new Link[0];
        }

        /// <summary>
        /// Gathers every outgoing link across all output ports and all target atoms. An atom that
        /// is not an emitter gives an empty array.
        /// </summary>
        public Link[] GetAllLinksFrom(Atom atom) {
            Attrib at = construct[atom];
            if (at.LinksToOnPort != null) {
                List<Link> list = new List<Link>();
                for (int p = 0; p < at.LinksToOnPort.Length; p++) {

                    if (at.LinksToOnPort[p] != null)
                    {
                        foreach (Link[] girls in at.LinksToOnPort[p].Values) {
                            for (int subp = 0; subp < girls.Length; subp++) {
                                if (girls[subp] != null)
                                    list.Add(girls[subp]);
                            }
                        }
                    }
                }
                return list.ToArray();
            }
            else return new Link[0];

        }
        public Link[] GetAllLinksFrom(Atom atom, int port) {
            Attrib at = construct[atom];
            if (at.LinksToOnPort != null && at.LinksToOnPort[port] != null && at.LinksToOnPort[port].Count > 0) {
                List<Link> list = new List<Link>();

                foreach (Link[] girls in at.LinksToOnPort[port].Values) {
                    for (int subp = 0; subp < girls.Length; subp++) {
                        if (girls[subp] != null)
                            list.Add(girls[subp]);
                    }
                }

                return list.ToArray();
            }
            else return new Link[0];
        }

        /// <summary>
        /// [0] holds incoming links and [1] outgoing ones; Remove(Atom) relies on this order.
        /// </summary>
        public Link[][] GetAllLinks(Atom atom) {
            Link[][] links = new Link[2][];
            links[0] = GetAllLinksTo(atom);
            links[1] = GetAllLinksFrom(atom);
            return links;
        }

        /// <summary>
        /// Walks only the receiver-side index, so each link is returned once even though it is
        /// stored at both ends.
        /// </summary>
        public Link[] GetAllLinks() {
            List<Link> links = new List<Link>();
            foreach (Attrib at in construct.Values) {
                if (at.LinksFromOnPort != null) {
                    for (int p = 0; p < at.LinksFromOnPort.Length; p++) {
                        if (at.LinksFromOnPort[p] != null) {
                            foreach (Link[] girls in at.LinksFromOnPort[p].Values) {
                                for (int subp = 0; subp < girls.Length; subp++) {

                                    if (girls[subp] != null) links.Add(girls[subp]);
                                }
                            }
                        }
                    }
                }
            }

            return links.ToArray();
        }

        /// <summary>
        /// Returns the links from a1 into a2, found through a2's receiver-side index. If a2 is not
        /// a receiver, the result is empty.
        /// </summary>
        public Link[] GetLinks(Atom a1, Atom a2) {
            Attrib at = construct[a2];

            if (at.LinksFromOnPort != null)
            {
                List<Link> list = new List<Link>();
                for (int p = 0; p < at.LinksFromOnPort.Length; p++) {

                    if (at.LinksFromOnPort[p] != null) {
                        at.LinksFromOnPort[p].TryGetValue(a1, out Link[] girls);
                        if (girls != null) {
                            for (int subp = 0; subp < girls.Length; subp++) {
                                if (girls[subp] != null) list.Add(girls[subp]);
                            }
                        }
                    }
                }
                return list.ToArray();
            }
            else return new Link[0];
        }

        /// <summary>
        /// Looks up through a1's emitter-side index. p1 is checked against that array's length and
        /// p2 against the slot array's length; null is returned when nothing matches.
        /// </summary>
        public Link GetLink(Atom a1, int p1, Atom a2, int p2) {
            Attrib at = construct[a1];
            Link[] girls;
            if (at.LinksToOnPort != null && at.LinksToOnPort.Length > p1 && at.LinksToOnPort[p1] != null) {
                at.LinksToOnPort[p1].TryGetValue(a2, out girls);
                if (girls != null && p2 < girls.Length)
                    return girls[p2];
            }
            return null;
        }

        #endregion






        #region Updates and Propagators

        public Jaltavan.Learning.UpdateRule GetForwardRule(Atom a)
        {
            return construct[a].fRule;
        }

        /// <summary>
        /// Attrib is a struct, so the changed copy is stored back before the event is raised;
        /// SetBackwardRule and SetPropagator follow the same steps.
        /// </summary>
        public void SetForwardRule(Jaltavan.Learning.ControlSystem manipulator, Atom a, Jaltavan.Learning.UpdateRule r)
        {
            Attrib at = construct[a];
            at.fRule = r;
            construct[a] = at;
            OnMoleculeChanged(manipulator, Change.ForwardUpdate, a);
        }

        public Jaltavan.Learning.UpdateRule GetBackwardRule(Atom a)
        {
            return construct[a].bRule;
        }

        public void SetBackwardRule(Jaltavan.Learning.ControlSystem manipulator, Atom a, Jaltavan.Learning.UpdateRule r)
        {
            Attrib at = construct[a];
            at.bRule = r;
            construct[a] = at;
            OnMoleculeChanged(manipulator, Change.BackwardUpdate, a);
        }

        public Jaltavan.Learning.Propagator GetPropagator(Atom a)
        {
            return construct[a].prop;
        }

        public void SetPropagator(Jaltavan.Learning.ControlSystem manipulator, Atom a, Jaltavan.Learning.Propagator p)
        {
            Attrib at = construct[a];
            at.prop = p;
            construct[a] = at;
            OnMoleculeChanged(manipulator, Change.Propagator, a);
        }

        #endregion






        #region Misc object operations

        /// <summary>
        /// Returns a new array on each call, taken from Atoms.
        /// </summary>
        public Atom[] GetAllAtoms()
        {
            return Atoms;
        }

        public bool Contains(Atom key)
        {
            return construct.ContainsKey(key);
        }

        /// <summary>
        /// Checks only the emitter-side copy. It returns true when that slot holds any link, not
        /// necessarily this object.
        /// </summary>
        public bool Contains(Link link)
        {
            Atom from = (Atom)link.From;
            Atom to = (Atom)link.To;
            if (construct.ContainsKey(from) && construct.ContainsKey(to))
            {

                Molecule.Attrib at_from = construct[from];
                if (at_from.LinksToOnPort.Length > link.FromPort && at_from.LinksToOnPort[link.FromPort] != null)
                {
                    Link[] sisters;
                    at_from.LinksToOnPort[link.FromPort].TryGetValue(to, out sisters);
                    return sisters != null && sisters.Length > link.ToPort && sisters[link.ToPort] != null;//links are linked
                }


            }
            return false;//don't know about the atom
        }

        #endregion






        #region Validity

        /// <summary>
        /// Stops at the first link whose Valid is false; TryRepairLinks returns the negation of
        /// this.
        /// </summary>
        public bool HasInvalidLinks()
        {
            foreach (Link link in GetAllLinks())
            {
                if (!link.Valid) return true;
            }
            return false;
        }

        public Link[] InvalidLinks()
        {
            List<Link> ll = new List<Link>();
            foreach (Link link in GetAllLinks())
            {
                if (!link.Valid) ll.Add(link);
            }
            return ll.ToArray();
        }

        /// <summary>
        /// Copies the emitter's output widths, replaces the width of one port with the receiver's
        /// input width, and assigns the whole array back, since the change takes effect through the
        /// Outputs setter. Only the first width seen for an end is kept in old, so later calls on
        /// the same end don't overwrite it. A failing setter is reported Low, not thrown. Returns
        /// the width from before this call.
        /// </summary>
        private int setFeaturesOnEmitter(Core.End<Core.SignalEmitter> sem, Core.End<Core.SignalReciever> src, Dictionary<End<SignalEmitter>, int> old) {
            int[] outp = (int[])sem.Target.Outputs.Clone();
            int old_val = outp[sem.Port];
            if (!old.ContainsKey(sem))
                old[sem]=old_val;
            outp[sem.Port] = src.Target.Inputs[src.Port];
            try { sem.Target.Outputs = outp; } catch { OnErrorDetected("Set port width", "Seting " + src.Target.Inputs[src.Port] + " features on output port " + sem.Port + " of " + (sem.Target is Atom ? ((Atom)sem.Target).IDTag : "emitter") + " failed.", ErrorAlert.Low, ErrorReportStyle.Message); }
            return old_val;
        }
        /// <summary>
        /// Same as setFeaturesOnEmitter, but the receiver's input port takes the emitter's output
        /// width, through the Inputs setter.
        /// </summary>
        private int setFeaturesOnReceiver(Core.End<Core.SignalEmitter> sem, Core.End<Core.SignalReciever> src, Dictionary<End<SignalReciever>, int> old) {
            int[] inp = (int[])src.Target.Inputs.Clone();
            int old_val = inp[src.Port];
            if(!old.ContainsKey(src))
                old[src]=old_val;
            inp[src.Port] = sem.Target.Outputs[sem.Port];
            try { src.Target.Inputs = inp; } catch { OnErrorDetected("Set port width", "Seting " + sem.Target.Outputs[sem.Port] + " features on input port " + src.Port + " of " + (src.Target is Atom ? ((Atom)src.Target).IDTag : "receiver") + " failed.", ErrorAlert.Low, ErrorReportStyle.Message); }
            return old_val;
        }
        /// <summary>
        /// Queues emitter-side work for each link whose source accepts new output widths and whose
        /// output side is neither settled as a whole (slot 0) nor settled on the link's port.
        /// One-element status arrays always hold true in slot 0, so the &amp;&amp; stops before
        /// indexing a port slot that doesn't exist.
        /// </summary>
        private void nqPrev(Queue<Keeper> q, Link[] links, Dictionary<Atom, bool[]> ht) {
            if (links != null) {
                bool[] b;
                foreach (Link lk in links) {
                    if ((new DynAt((Atom)lk.From).PDep & (PortDependences.OutputsCanNotbeSet)) == 0)
                    {
                        ht.TryGetValue((Atom)lk.From, out b);
                        if (b == null || !b[0] && !b[lk.FromPort + 1])
                            q.Enqueue(new Keeper(lk, false));

                    }
                }
            }
        }
        /// <summary>
        /// Same as nqPrev, but queues receiver-side work, checking the target's InputsCanNotBeSet
        /// flag and its input status.
        /// </summary>
        private void nqNext(Queue<Keeper> q, Link[] links, Dictionary<Atom, bool[]> ht) {
            if (links != null) {
                bool[] b;
                foreach (Link lk in links) {
                    if ((new DynAt((Atom)lk.To).PDep & (PortDependences.InputsCanNotBeSet)) == 0)
                    {
                        ht.TryGetValue((Atom)lk.To, out b);
                        if (b == null || !b[0] && !b[lk.ToPort + 1])
                            q.Enqueue(new Keeper(lk, true));
                    }
                }
            }
        }

        /// <summary>
        /// Snapshot of an atom's feature dynamics and port-dependence flags. They default to Fixed
        /// and 0 when the atom does not implement FeatureAdaptive or HasPortDependences.
        /// </summary>
        internal struct DynAt {
            public readonly Atom Atom;
            public readonly FeatureDynamics Dyn;
            public readonly PortDependences PDep;
            public DynAt(Atom a) {
                this.Atom = a;
                this.Dyn = dynamics(a);
                this.PDep = (PortDependences)(a is HasPortDependences ? ((HasPortDependences)a).PortDependences : 0);
            }
        }
        private static FeatureDynamics dynamics(Atom a)
        {
            return (!(a is FeatureAdaptive) ? FeatureDynamics.Fixed : ((FeatureAdaptive)a).FeatureDynamics);
        }

        public struct Interpol
        {
            public bool interpolate;
            public Jaltavan.Maths.Matrix w;
            public Jaltavan.Learning.UpdateRule fRule, bRule;
        }

        /// <summary>
        /// Strictness passed to TryRepairLinks. It is compared by exact value, so any value other
        /// than Resistant or Reluctant behaves like Fluid.
        /// </summary>
        public enum Match : ushort
        {
            Fluid = 0,
            Reluctant = 1,
            Resistant = 3,
            // Every constraint bit: the strictest match.
            All = Resistant,
        }

        /// <summary>
        /// Original widths of the ends changed during a repair, recorded once per end by the
        /// setFeatures helpers.
        /// </summary>
        public struct OldInOut
        {
            public Dictionary<End<SignalReciever>, int> OldIn;
            public Dictionary<End<SignalEmitter>, int> OldOut;
        }

        /// <summary>
        /// Makes links valid by settling some port sides and spreading their widths outward along
        /// links. hot holds per-atom status for the input side and hof for the output side: slot 0
        /// means the whole side is settled, slot p+1 means port p is. A Keeper with i true adjusts
        /// the receiving end of its link; with i false, the emitting end. When the queue drains,
        /// the best-ranked open link is queued and spreading resumes. Returns true when no invalid
        /// link remains.
        /// </summary>
        public bool TryRepairLinks(Match agressiveness, Learning.ControlSystem manipulator) {
            OldInOut oldio = new OldInOut{ OldIn = new Dictionary<End<SignalReciever>, int>(), OldOut = new Dictionary<End<SignalEmitter>, int>() };
            Dictionary<Atom, bool[]> hot = new Dictionary<Atom, bool[]>(this.Count), hof = new Dictionary<Atom, bool[]>(this.Count);

            //list with priority by coupling with the i-th first only
            List<Keeper> prTo_0 = new List<Keeper>(this.Count);
            KeeperComp stratComper = new KeeperComp();

            Queue<Keeper> qq_0 = new Queue<Keeper>();

            // Sides whose masked dynamics are non-zero and below this threshold are settled up
            // front, so the chosen Match decides which atoms keep their current widths.
            FeatureDynamics valve = agressiveness == Match.Resistant ? FeatureDynamics.StrictConstraints :
                                    agressiveness == Match.Reluctant ? FeatureDynamics.InputDominantConstraints :
                                                          FeatureDynamics.ReceiverManaged;


            //phase ground
            
            //determine depenence status + ground the ones having to / being able to
            foreach (Atom src in construct.Keys) {
                DynAt d = new DynAt(src);
                Link[] inc = GetAllLinksTo(src), outg = GetAllLinksFrom(src);

                if (inc.Length > 0) {
                    FeatureDynamics dyt = (d.Dyn & FeatureDynamics.InMask);
                    // The whole input side counts as settled, and the emitters feeding it are
                    // queued to adapt to it.
                    if (dyt<valve && dyt>0) {
                        hot[src] = new bool[] { true };
                        nqPrev(qq_0, inc, hof);
                    } else {
                        // Otherwise unlinked ports count as settled and linked ones stay open. For
                        // example, three inputs with a link on port 1 give were = [F,F,T,F] and
                        // hot = [F,T,F,T]. Slot 0 ends false, because at least one port has a
                        // link.
                        int pl = ((SignalReciever)src).Inputs.Length;
                        bool[] were = new bool[pl + 1];
                        bool first = true;
                        hot[src] = new bool[pl + 1];
                        foreach (Link lk in inc) {
                            were[lk.ToPort + 1] = true;
                        }
                        for (int i = 0; i < were.Length; i++) {
                            first = (hot[src][i] = !were[i])&&first;
                        }
                        hot[src][0] = first;
                    }


                }
                // Mirror of the input-side grounding, applied to the atom's output side and hof.
                if (outg.Length > 0) {
                    FeatureDynamics dyt = (d.Dyn & FeatureDynamics.OutMask);
                    if (dyt < valve && dyt>0) {
                        hof[src] = new bool[] { true };
                        nqNext(qq_0, outg, hot);
                    } else {
                        int pl = ((SignalEmitter)src).Outputs.Length;
                        bool[] were = new bool[pl + 1];
                        bool first = true;
                        hof[src] = new bool[pl + 1];
                        foreach (Link lk in outg) {
                            were[lk.FromPort + 1] = true;
                        }
                        for (int i = 0; i < were.Length; i++) {
                            first = (hof[src][i] =!were[i])&&first;
                        }
                        hof[src][0] = first;
                    }
                }
            }

            do {

                //loop while there is a node to evaluate
                while (qq_0.Count > 0) {
                    Keeper sample = qq_0.Dequeue();
                    End<SignalReciever> target = sample.lk.ToEnd;
                    End<SignalEmitter> src = sample.lk.FromEnd;

                    // Receiver side: the receiver port takes the emitter's width unless it is
                    // already settled. In that case a mismatch is only reported, as a Severe
                    // validation error.
                    if (sample.i) {
                        //guard
                        DynAt d_i = new DynAt((Atom)target.Target);
                        hot.TryGetValue(d_i.Atom, out bool[] ho);
                        if (ho != null) {  //have been processed once before
                            if (!sample.lk.Valid) //this link must be repaired
                            {
                                if (ho[0] || ho[target.Port + 1])
                                    OnErrorDetected(target.Target, new ReportErrorEventArgs("Verification", "Features " + src.Target.Outputs[src.Port] + " != " + target.Target.Inputs[target.Port], ErrorAlert.Severe, ErrorReportStyle.Validation));
                                else {
                                    setFeaturesOnReceiver(src, target, oldio.OldIn);
                                }
                            }


                            // With InportsLinked, one settled port settles the whole side.
                            // Otherwise slot 0 stays true only if every port slot is true.
                            if (ho.Length > 1) ho[target.Port + 1] = true;
                            ho[0] = true;
                            if ((d_i.PDep & PortDependences.InportsLinked) == 0) {
                                for (int i = 1; i < ho.Length; i++) {
                                    if (!ho[i]) {
                                        ho[0] = false;
                                    }
                                }
                            }
                        } else {// if not, any link will be enough
                            if (!sample.lk.Valid) //this link must be repaired
                                setFeaturesOnReceiver(src, target, oldio.OldIn);


                            // First visit: an interlinked or single-input receiver is settled as a
                            // whole; any other receiver settles only this port.
                            if ((d_i.PDep & PortDependences.InportsLinked) != 0 || target.Target.Inputs.Length == 1) {
                                hot[d_i.Atom] = ho = new bool[] { true };
                            } else {
                                ho = new bool[target.Target.Inputs.Length + 1];
                                ho[target.Port + 1] = true;
                                hot[d_i.Atom] = ho;
                            }
                        }

                        // Spreading: an interlinked receiver queues all of its incoming links, so
                        // the other emitters adapt to the new width. Otherwise only the other
                        // links into this same port are queued.
                        if ((d_i.PDep & PortDependences.InportsLinked) != 0) { //full port depenence
                            nqPrev(qq_0, GetAllLinksTo(d_i.Atom), hof);
                        } else {
                            //add links to same port on where this port may affect input / may not be affected by input
                            foreach (Link lk in GetAllLinksTo(d_i.Atom, target.Port)) {
                                if (((lk.From is HasPortDependences ? (((HasPortDependences)lk.From).PortDependences) : 0) & (PortDependences.OutputsCanNotbeSet)) == 0) {
                                    hof.TryGetValue((Atom)lk.From, out bool[] wo);
                                    if (wo == null || !wo[0] && !wo[lk.FromPort + 1])
                                        qq_0.Enqueue(new Keeper(lk, false));
                                }
                            }
                        }
                        //each port is validated, so this one is too
                        if (ho[0] && ((int)d_i.PDep & (int)PortDependences.BothPortsInterlinked) > 0) {
                            // Once the input side is settled and the atom ties its inputs to its
                            // outputs, the output side is marked settled too, and its outgoing
                            // links are queued receiver-side.
                            hof.TryGetValue((Atom)target.Target, out bool[] wo);
                            if (wo != null) {
                                wo[0] = true;
                            } else {
                                hof[(Atom)target.Target] = new bool[] { true };
                            }
                            nqNext(qq_0, GetAllLinksFrom(d_i.Atom), hot);
                        }
                    } else {
                        // Emitter side, mirroring the receiver branch: the emitter port takes the
                        // receiver's width unless it is already settled.
                        DynAt d_o = new DynAt((Atom)src.Target);
                        hof.TryGetValue(d_o.Atom, out bool[] wo);
                        if (wo != null) {
                            //guard
                            if (!sample.lk.Valid) {
                                if (wo[0] || wo[src.Port + 1])
                                    OnErrorDetected(src.Target, new ReportErrorEventArgs("Verification", "Features: " + src.Target.Outputs[src.Port] + " not equal to " + target.Target.Inputs[target.Port], ErrorAlert.Severe, ErrorReportStyle.Validation));
                                else {
                                    setFeaturesOnEmitter(src, target, oldio.OldOut);
                                }
                            }

                            // With OutportsLinked, one settled port settles the whole output side.
                            // Otherwise slot 0 stays true only if every port is settled.
                            if (wo.Length > 1) wo[src.Port + 1] = true;
                            wo[0] = true;
                            if ((d_o.PDep & PortDependences.OutportsLinked) == 0) {
                                for (int i = 1; i < wo.Length; i++) {
                                    if (!wo[i]) {
                                        wo[0] = false;
                                    }
                                }
                            }
                        } else {
                            //guard
                            if (!sample.lk.Valid) //this link must be repaired
                                setFeaturesOnEmitter(src, target, oldio.OldOut);

                            if ((d_o.PDep & PortDependences.OutportsLinked) != 0 || src.Target.Outputs.Length == 1) {
                                hof[d_o.Atom] = wo = new bool[] { true };
                            } else {
                                wo = new bool[src.Target.Outputs.Length + 1];
                                wo[src.Port + 1] = true;
                                hof[d_o.Atom] = wo;
                            }
                        }

                        // An interlinked emitter queues all of its outgoing links; otherwise only
                        // the links leaving this same port.
                        if ((d_o.PDep & PortDependences.OutportsLinked) != 0) { //full port depenence
                            nqNext(qq_0, GetAllLinksFrom(d_o.Atom), hot);
                        } else {
                            //add links to same port on where this port may affect input / may not be affected by input
                            foreach (Link lk in GetAllLinksFrom(d_o.Atom, src.Port)) {
                                if (((lk.To is HasPortDependences ? (((HasPortDependences)lk.To).PortDependences) : 0) & (PortDependences.InputsCanNotBeSet)) == 0) {
                                    hot.TryGetValue((Atom)lk.To, out bool[] don);
                                    if (don == null || !don[0] && !don[lk.ToPort + 1])
                                        qq_0.Enqueue(new Keeper(lk, true));
                                }
                            }
                        }
                        //each port is validated, so this one is too
                        if (wo[0] && ((int)d_o.PDep & (int)PortDependences.BothPortsInterlinked) > 0) {
                            // A settled output side on an atom with BothPortsInterlinked settles
                            // its input side, and its incoming links are queued emitter-side.
                            hot.TryGetValue(d_o.Atom, out bool[] don);
                            if (don != null) {
                                don[0] = true;
                            } else {
                                hot[d_o.Atom] = new bool[] { true };
                            }
                            nqPrev(qq_0, GetAllLinksTo(d_o.Atom), hof);
                        }
                    }

                    //if not, we're done here, go on seating the people we've got/added

                }


                // Seeding: gathers each open link side on an atom that accepts new widths, ranks
                // them with KeeperComp, and queues only the lowest-ranked one. The ! flips its
                // side, so the other end of that link is handled first and spreading continues
                // from there.
                prTo_0.Clear();
                foreach (Atom a in construct.Keys) {
                    hot.TryGetValue(a, out bool[] ho);
                    if (ho == null || !ho[0]) {
                        Link[] inc = GetAllLinksTo(a);
                        if (inc.Length > 0) {
                            foreach (Link lk in inc) {
                                if (ho == null || !ho[lk.ToPort + 1])
                                    if (((a is HasPortDependences ? (((HasPortDependences)a).PortDependences) : 0) & (PortDependences.InputsCanNotBeSet)) == 0)
                                        prTo_0.Add(new Keeper(lk, true));
                            }
                        }
                    }

                    hof.TryGetValue(a, out bool[] wo);
                    if (wo == null || !wo[0]) {
                        Link[] outg = GetAllLinksFrom(a);
                        if (outg.Length > 0) {
                            foreach (Link lk in outg) {
                                if (wo == null || !wo[lk.FromPort + 1])
                                    if (((a is HasPortDependences ? (((HasPortDependences)a).PortDependences) : 0) & (PortDependences.OutputsCanNotbeSet)) == 0)
                                        prTo_0.Add(new Keeper(lk, false));
                            }
                        }

                    }
                }
                // The outer loop ends once nothing is left to seed and the queue stays empty.
                if (prTo_0.Count > 0) {
                    prTo_0.Sort(stratComper);
                    qq_0.Enqueue(!prTo_0[0]);
                }

            } while (qq_0.Count > 0);
            //if none is found - done or fail togheter
            return !HasInvalidLinks();
        }

        #endregion restore






        #region Compatibilty

        /// <summary>
        /// A missing component counts as incompatible. The backward rule is checked against the
        /// propagator, cast to Atom, not against the atom itself.
        /// </summary>
        public bool HasNonCompatibles()
        {
            foreach (Attrib at in construct.Values)
            {
                if (at.fRule == null || !at.fRule.IsCompatible(at.atom, consys))
                    return true;
                if (at.prop == null || !at.prop.IsCompatible(at.atom, consys))
                    return true;
                if (at.bRule == null || !at.bRule.IsCompatible((Atom)at.prop, consys))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Lists each atom that has at least one incompatible part, with kind bits saying which. A
        /// bad forward rule and a bad propagator give ForwardUpdate|Propagator = 3.
        /// </summary>
        public KeyValuePair<Atom, kind>[] GetIncompatible()
        {
            List<KeyValuePair<Atom, kind>> keePiplOfNonCompatibleKind = new List<KeyValuePair<Atom, kind>>();
            foreach (Attrib at in construct.Values) {
                kind k = kind.None;
                if (at.fRule == null || !at.fRule.IsCompatible(at.atom, consys))
                    k = kind.ForwardUpdate;
                if (at.prop == null || !at.prop.IsCompatible(at.atom, consys))
                    k |= kind.Propagator;
                if (at.bRule == null || !at.bRule.IsCompatible((Atom)at.prop, consys))
                    k |= kind.BackUpdate;

                if (k != kind.None)
                    keePiplOfNonCompatibleKind.Add(new KeyValuePair<Atom, kind>(at.atom, k));

            }
            return keePiplOfNonCompatibleKind.ToArray();
        }

        /// <summary>
        /// Iterates over a copy of the records, because writing construct[...] while enumerating
        /// its Values would throw. The propagator is replaced before the backward rule is checked,
        /// so that check sees the new propagator. No MoleculeChanged event is raised; the result
        /// tells whether everything is compatible afterwards.
        /// </summary>
        public bool ReplaceWithCompatible(Jaltavan.Learning.ControlSystem manipulator)
        {
            foreach (Attrib at in new List<Attrib>(construct.Values))
            {
                Attrib a = at;
                if (a.fRule == null || !a.fRule.IsCompatible(a.atom, consys))
                    a.fRule = SysLib.UpdateRuleLib.GetCompatible(a.atom, consys);
                if (a.prop == null || !a.prop.IsCompatible(a.atom, consys))
                    a.prop = SysLib.PropagatorLib.GetCompatible(a.atom, consys);
                if (a.bRule == null || !a.bRule.IsCompatible((Atom)a.prop, consys))
                    a.bRule = SysLib.UpdateRuleLib.GetCompatible((Atom)a.prop, consys);
                construct[a.atom] = a;
            }
            return !HasNonCompatibles();
        }

        #endregion






        /// <summary>
        /// Queue entry for TryRepairLinks: a link, plus which end to work on (i true for the
        /// receiving end, false for the emitting end).
        /// </summary>
        internal struct Keeper {
            public bool i;
            public Link lk;
            public Keeper(Link lk, bool i) {
                this.i = i;
                this.lk = lk;
            }
            /// <summary>
            /// Returns a copy with the side flipped; the parameter is a struct copy, so the
            /// caller's value is unchanged.
            /// </summary>
            public static Keeper operator !(Keeper k) {
                k.i = !k.i;
                return k;
            }
        }
        /// <summary>
        /// Orders Keepers for seeding in TryRepairLinks. Sorting is ascending, so the lowest value
        /// is taken first.
        /// </summary>
        internal class KeeperComp : IComparer<Keeper>
        {
            public int Compare(Keeper x, Keeper y) {
                // Ranks each Keeper by the feature dynamics of the atom on its side, lowered by
                // one for each of three flags: the side's "defines" flag, either can-not-be-set
                // flag, and the side's linked flag. Two atoms whose dynamics differ by one tie
                // when the higher one has InportsLinked on a receiver-side keeper. The values are
                // compared as integers.
                DynAt i = new DynAt(x.i ? (Atom)x.lk.To : (Atom)x.lk.From);
                DynAt j = new DynAt(y.i ? (Atom)y.lk.To : (Atom)y.lk.From);
                FeatureDynamics di = i.Dyn;
                FeatureDynamics dj = j.Dyn;

                if ((i.PDep & (x.i ? (PortDependences.InportsDefineOutports) : PortDependences.OutportsDefineInports)) > 0)
                    di--;

                if ((i.PDep & (PortDependences.InputsCanNotBeSet | PortDependences.OutputsCanNotbeSet)) > 0)
                    di--;

                //downpriorsing interlinked reciervers
                if ((i.PDep & (x.i ? (PortDependences.InportsLinked) : PortDependences.OutportsLinked)) > 0)
                    di--;


                if ((j.PDep & (y.i ? (PortDependences.InportsDefineOutports) : PortDependences.OutportsDefineInports)) > 0)
                    dj--;

                if ((j.PDep & (PortDependences.InputsCanNotBeSet | PortDependences.OutputsCanNotbeSet)) > 0)
                    dj--;
                
                //downpriorsing interlinked reciervers
                if ((j.PDep & (y.i ? (PortDependences.InportsLinked) : PortDependences.OutportsLinked)) > 0)
                    dj--;


                return (int)di-(int)dj;
            }
            /// <summary>
            /// Not part of IComparer&lt;Keeper&gt;; it compares the side and the link reference.
            /// </summary>
            public bool Equals(Keeper x, Keeper y) {
                return x.i == y.i && x.lk == y.lk;
            }
        }



        #region fields has

        /// <summary>
        /// Snapshot of construct's keys; later changes to the molecule don't affect the returned
        /// array.
        /// </summary>
        public Atom[] Atoms {
            get {
                Atom[] temp = new Atom[construct.Count];
                construct.Keys.CopyTo(temp,0);
                return temp;
            }
        }

        public Link[] Links {
            get {
                return GetAllLinks();
            }
        }

        public Link[][] this[Atom atom] {
            get {
                return GetAllLinks(atom);
            }
        }

        /// <summary>
        /// Linear scan by GUID; returns null when no atom matches.
        /// </summary>
        public Atom this[string guid] {
            get {
                foreach (Atom atom in construct.Keys) {
                    if (atom.GUID == guid)
                        return atom;
                }
                return null;
            }
        }

        public string Name {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Number of atoms, not links.
        /// </summary>
        public int Count {
            get { return construct.Count; }
        }

        #endregion fields






        #region write Xml
        /// <summary>
        /// Writes a root tagged with Molecule's type, then a Name attribute, optional In/Out, the
        /// Atoms, the Links, the force flags and the control system. The element names must match
        /// those FromXml reads. Links are stored by endpoint GUIDs, so FromXml can rebind them
        /// after the atoms are loaded.
        /// </summary>
        public override XmlDocument ToXml() {
            XMLProducer xmler = new XMLProducer(this.guid, typeof(Molecule), true);

            xmler.WriteAttributeString("Name", name);

            try {

                // Out is written only together with In.
                if (this.InOut[0] != null) {
                    xmler.EnclosePlugin(this.InOut[0], "In");
                    xmler.EnclosePlugin(this.InOut[1], "Out");
                }
            }catch(Exception e){
                throw new Exception("Could not store In and/or Out", e);
            }
            xmler.WriteStartElement("Atoms");
            string currentItem;
            foreach (Attrib at in construct.Values) {
                // currentItem names the component being written, so the wrapped exception says
                // which one failed.
                currentItem = "";
                try {
                    xmler.WriteStartElement("Atom");
                    xmler.WriteAttributeString("Name", at.atom.IDTag);
                    xmler.EnclosePlugin(at.atom, "Forward");
                    currentItem = "the forward update of ";
                    xmler.EnclosePlugin(at.fRule, "ForwardUpdate");
                    currentItem = "the propagator of ";
                    xmler.EnclosePlugin(at.prop, "Propagator");
                    currentItem = "the propagator update of ";
                    xmler.EnclosePlugin(at.bRule, "PropagatorUpdate");
                    xmler.WriteEndElement();//Atom
                } catch(Exception e) {
                    throw new Exception("Could not store " + currentItem + at.atom.IDTag +" with ID "+at.atom.GUID+".", e);
                }
            }
            xmler.WriteEndElement();//Atoms

            xmler.WriteStartElement("Links");
            foreach (Link link in GetAllLinks()) {
                xmler.WriteStartElement("Link");
                xmler.WriteElementString("From", ((UniqueItem)link.From).GUID);
                // XmlConvert writes the port number in the invariant XML form that FromXml reads
                // back with XmlConvert.ToInt32.
                xmler.WriteElementString("FromPort", System.Xml.XmlConvert.ToString(link.FromPort));
                xmler.WriteElementString("To", ((UniqueItem)link.To).GUID);
                xmler.WriteElementString("ToPort",System.Xml.XmlConvert.ToString(link.ToPort));

                xmler.EnclosePlugin(link, "Body");


                xmler.WriteEndElement();//Link
            }
            xmler.WriteEndElement();//Links


            try {
                // bool.ToString gives "True" or "False", which bool.Parse in FromXml accepts.
                xmler.WriteElementString("ForceNoUpdate", frcNUP.ToString());
                xmler.WriteElementString("ForcePreserv", frcPrev.ToString());
                xmler.EnclosePlugin(consys, "ControlSystem");
            }
            catch (Exception e) {
                throw new Exception("Could not store the ControlSystem.", e);
            }

            return xmler.Close();
        }
        #endregion






        #region read Xml



        private void LoadGuiXml(XmlNode x) {
        }
        /// <summary>
        /// Loads in dependency order: root check, name, In/Out, atoms with their components, links
        /// resolved by GUID, force flags, and the control system last. That way its Attach sees the
        /// complete molecule and the flags just read. Each failure is wrapped with a message naming
        /// the failing step. Atoms and links are added without MoleculeChanged events.
        /// </summary>
        public override void FromXml(XmlDocument xml) {
            OnErrorDetected("Info", "Entered Molecule.FromXML()", ErrorAlert.Low, ErrorReportStyle.Log);
            XmlNode n;
            try {
                n = XMLProducer.RootNode(xml);
                // The root must carry Molecule's own full type name, which is the name ToXml
                // writes.
                if (n.Attributes.GetNamedItem("DeclaringType").Value != typeof(Molecule).FullName)
                    throw new Exception("Wrong XML. XML was produced by some other type then " + typeof(Molecule).FullName + ". tag says: " + n.Attributes.GetNamedItem("DeclaringType").Value);
            }
            catch (Exception e) {
                throw new Exception("Could not find Root Node.", e);
            }

            name = n.Attributes.GetNamedItem("Name").Value;

            inOut[0] = XMLProducer.GetLoadedPlugin<Atom>(n.SelectSingleNode("In"));
            inOut[1] = XMLProducer.GetLoadedPlugin<Atom>(n.SelectSingleNode("Out"));

            XmlNodeList xl = n.SelectNodes("Atoms/Atom");
            string errTxtbefore;
            foreach (XmlNode subNode in xl) {
                errTxtbefore = "Loading component ";
                try {
                    Attrib atrib = new Attrib();
                    XmlNode _n = subNode.SelectSingleNode("Forward");
                    atrib.atom = XMLProducer.GetLoadedPlugin<Atom>(_n, this.Context, this.OnErrorDetected);
                    // The GUID is restored from the stored ID, so the links below can be matched
                    // to their atoms.
                    atrib.atom.GUID = _n.Attributes.GetNamedItem("ID").Value;

                    errTxtbefore = "Loading forward update rule of ";
                    atrib.fRule = XMLProducer.GetLoadedPlugin<Learning.UpdateRule>(subNode.SelectSingleNode("ForwardUpdate"));
                    errTxtbefore = "Loading propagator of ";
                    atrib.prop = XMLProducer.GetLoadedPlugin<Learning.Propagator>(subNode.SelectSingleNode("Propagator"));
                    errTxtbefore = "Loading propagator update rule of ";
                    atrib.bRule = XMLProducer.GetLoadedPlugin<Learning.UpdateRule>(subNode.SelectSingleNode("PropagatorUpdate"));

                    // All four components are required; the message lists each one that is null.
                    if (atrib.atom == null || atrib.fRule == null || atrib.prop == null || atrib.bRule == null)
                        throw new Exception("Molecule Could not be populated. Component" + subNode.Attributes.GetNamedItem("Name").Value + ". "
                            + (atrib.atom == null ? "Component is null. " : "")
                            + (atrib.fRule == null ? "Forward rule is null. " : "")
                            + (atrib.prop == null ? "Propagator is null. " : "")
                            + (atrib.bRule == null ? "Propagator rule is null. " : "")
                            );

                    //hooking up
                    errTxtbefore = "Attachment of update rule to ";
                    // The backward rule is attached to the propagator, the same pairing the
                    // compatibility checks use.
                    atrib.fRule.AttachTo(atrib.atom);
                    errTxtbefore = "Attachment of propagator to ";
                    atrib.prop.AttachTo(atrib.atom);
                    errTxtbefore = "Attachment of update rule to propagator of ";
                    atrib.bRule.AttachTo((Atom)atrib.prop);

                    errTxtbefore = "Inspection of Receiver / Emitter - capabillities of ";
                    // Sizes the port arrays from the loaded atom's port counts, before any link is
                    // added.
                    atrib.HookUp();

                    errTxtbefore = "Adding ";
                    Add(atrib.atom, atrib);
                }
                catch (Exception e) {
                    throw new Exception("Molecule Could not be populated. " + errTxtbefore + subNode.Attributes.GetNamedItem("Name").Value+" failed.", e);
                }
            }
            OnErrorDetected("Info", "Molecule.FromXML(): Done with Atoms", ErrorAlert.Low, ErrorReportStyle.Log);
            {//code block
                // Map from GUID to atom; Dictionary.Add throws on a duplicate GUID.
                Dictionary<string, Atom> dict = new Dictionary<string, Atom>();
                foreach (Atom atom in Atoms) {
                    dict.Add(atom.GUID, atom);
                }
                xl = n.SelectNodes("Links/Link");
                foreach (XmlNode subNode in xl) {
                    errTxtbefore = "Link Source not found.";
                    try {
                        // The cast throws InvalidCastException when the atom lacks the needed
                        // side. errTxtbefore is set before each step, so the wrapped message names
                        // it.
                        SignalEmitter from = (SignalEmitter)dict[subNode.SelectSingleNode("From").InnerText];
                        int fromPort = System.Xml.XmlConvert.ToInt32(subNode.SelectSingleNode("FromPort").InnerText);

                        errTxtbefore = "Link Target not found.";
                        SignalReciever to = (SignalReciever)dict[subNode.SelectSingleNode("To").InnerText];
                        int toPort = System.Xml.XmlConvert.ToInt32(subNode.SelectSingleNode("ToPort").InnerText);

                        Link lk = new Link(from, fromPort, to, toPort);
                        XmlNode plugin = subNode.SelectSingleNode("Body");
                        // The body is loaded only when present and non-empty; otherwise the link
                        // keeps the state its constructor gave it.
                        if (plugin != null && plugin.HasChildNodes) {
                            errTxtbefore = "Link Body could not be loaded.";
                            XmlDocument plugXml = new XmlDocument();
                            plugXml.LoadXml(plugin.InnerXml);
                            lk.FromXml(plugXml);
                        }

                        errTxtbefore = "Link could not be added.";
                        Add(lk);
                    }
                    catch (Exception e) {
                        throw new Exception("Molecule Could not be populated. " + errTxtbefore + " XML:" + subNode.OuterXml, e);
                    }
                }
                OnErrorDetected("Info", "Molecule.FromXML(): Done with links", ErrorAlert.Low, ErrorReportStyle.Log);
                // A missing or unparsable flag leaves the rest unset because the catch swallows
                // the error: if only the second parse fails, frcNUP keeps its parsed value and
                // frcPrev stays false.
                frcNUP = frcPrev=false;
                try
                {
                    frcNUP = bool.Parse(n.SelectSingleNode("ForceNoUpdate").InnerText);
                    frcPrev = bool.Parse(n.SelectSingleNode("ForcePreserv").InnerText);
                }
               catch{}
                OnErrorDetected("Info", "Molecule.FromXML(): consys next", ErrorAlert.Low, ErrorReportStyle.Log);
                try {
                    // Goes through the setter, which detaches any previous system and applies the
                    // flags just read.
                    this.ControlSystem = XMLProducer.GetLoadedPlugin<Jaltavan.Learning.ControlSystem>(n.SelectSingleNode("ControlSystem"));
                }
                catch (Exception e) {
                    throw new Exception("Molecule Could not be populated. Could not load ControlSystem", e);
                }
                OnErrorDetected("Info", "End of Molecule.FromXML()", ErrorAlert.Low, ErrorReportStyle.Log);
            }
        }

        #endregion


    }
}
