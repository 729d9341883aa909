/*
 * Merges several member data units into one input format and keeps a pending flag that tells when
 * the merged data must be rebuilt. Any change reported by a member, and any change of membership,
 * sets the flag and raises NewDataPending with this format as sender. Subclasses implement
 * FillData and call ReCalcUnits to bring members up to date in dependency order before reading
 * them. When loaded from XML, members are first held as id strings and resolved against Context,
 * either at once or on the next read of DataPending.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Jaltavan.Core;

namespace Jaltavan.Data
{
	public abstract class MultiUnitInputFormat
        : ADataUnitCollection,
        InputFormat
    {
        #region InputFormat Members

        public abstract void FillData(DataUnit d);

        /// <summary>
        /// Backing delegate for NewDataPending; the add and remove accessors are synchronized,
        /// which locks on this instance.
        /// </summary>
        private SingleEventHandler<InputFormat> inputPendingEvent;
        public event SingleEventHandler<InputFormat> NewDataPending
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                inputPendingEvent = (SingleEventHandler<InputFormat>)
                    Delegate.Combine(inputPendingEvent, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                inputPendingEvent = (SingleEventHandler<InputFormat>)
                    Delegate.Remove(inputPendingEvent, value);
            }
        }

        /// <summary>
        /// Set by OnDataPending and cleared by a subclass once FillData has rebuilt the data.
        /// </summary>
        private bool dataPending;

        private bool active = true;
        #endregion

        /// <summary>
        /// Member ids read by FromXml, kept until Context is available; Load clears the field once
        /// they are resolved.
        /// </summary>
        private string[] refs;

        #region Constructors
        public MultiUnitInputFormat()
        {
            dataUnits = new List<DataUnit>(2);
        }

        public MultiUnitInputFormat(params DataUnit[] units)
        {
            dataUnits = new List<DataUnit>(units);
        }
        #endregion

        // Make certain that all units are recalculated in correct order
        protected void ReCalcUnits()
        {
            // Sorting a copy leaves the list's own order unchanged, and that order decides
            // concatenation and the saved pos values.
            DataUnit[] units = dataUnits.ToArray();
            Array.Sort<DataUnit>(units, new UnitSorter());
            foreach (DataUnit unit in units)
            {
                if (unit.DataPending || unit.Dirty)
                {
                    // A unit with new data pending is recalculated with true, one that is only
                    // dirty with false.
                    unit.ReCalc(unit.DataPending);
                }
            }
        }

        #region internals
        protected struct UnitSorter : IComparer<DataUnit>
        {
            #region IComparer<DataUnit> Members

            /// <summary>
            /// Orders a unit after any unit it depends on, directly or through other dependencies.
            /// Example: if B's dependencies contain A, trace(B, A) returns 1, so B sorts after A;
            /// trace(A, B), where A has no dependencies and B has some, returns -1, so both
            /// directions agree.
            /// </summary>
            public int Compare(DataUnit x, DataUnit y)
            {
                int result = trace(x, y);
                // A zero from trace is checked again from y's side, so that y depending on x gives
                // -1.
                if (result == 0 && y.Dependencies != null)
                    result = -trace(y, x);
                return result;
            }

            private int trace(DataUnit x, DataUnit y)
            {
                if (x.Dependencies == null)
                {
                    if (y.Dependencies != null)
                        return -1;
                    return 0;
                }
                // Searches depth first through x's dependencies for y; any path that reaches y
                // places x later.
                foreach (DataUnit xSub in x.Dependencies)
                {
                    if (object.ReferenceEquals(xSub, y) || trace(xSub, y) > 0)
                        return 1;
                }
                // x does not reach y: this is a tie when y has dependencies too; otherwise x,
                // which has some, sorts after y, which has none.
                if (y.Dependencies != null)
                    return 0;
                return 1;
            }

            #endregion
        }
        #endregion
        #region InputFormat Members

        public bool DataPending
        {
            get
            {
                // Reading the flag first resolves any ids left by FromXml; Load adds the units
                // through AddRange, which sets the flag, so this read then returns true.
                if (refs != null && Context != null)
                    Load(ref refs);

                return dataPending;
            }
            protected set
            {
                dataPending = value;
            }
        }

        public bool Active
        {
            get
            {
                return active;
            }
            set
            {
                active = value;
            }
        }

        public string Description
        {
            get
            {
                return "Multiple Data Unit Input Format. This format can be used to merge multiple data units into a new, data unit.";
            }
        }

        public virtual IEnumerable<DataUnit> Dependencies
        {
            get
            {
                return dataUnits;
            }
        }
        #endregion

        /// <summary>
        /// The base collection also calls this on every membership change, so adding or removing
        /// units marks the format pending.
        /// </summary>
        protected override void OnDataPending()
        {
            dataPending = true;
            if (inputPendingEvent != null)
            {
                try
                {
                    inputPendingEvent(this);
                }
                catch
                {
                    throw;
                }
            }
        }

        #region INamedItem Members
        private string name = "Imported";
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        #endregion

        /// <summary>
        /// Each member event handler ignores its arguments and only marks the format pending.
        /// </summary>
        protected override void AsDataPending(DataUnit unit)
        {
            OnDataPending();
        }

        protected override void FiltersChanged()
        {
            OnDataPending();
        }

        protected override void DataUnitChanged(DataUnit sender, DataUnitChangedEventArgs e)
        {
            OnDataPending();
        }

        protected override void FiltersModified(DataUnit p)
        {
            OnDataPending();
        }

        #region XMLSerializable Members

        /// <summary>
        /// The parameter hides the field; DataPending and FromXml pass the field by ref, so the
        /// null assignments below also clear the field and stop later reads from loading again.
        /// </summary>
        void Load(ref string[] refs)
        {
            if (refs == null)
                return;

            DataUnit[] units = new DataUnit[refs.Length];
            bool error = false;
            for (int i = 0; i < refs.Length; i++)
            {
                units[i] = Context.DataUnits[refs[i]];
                // An unresolved id is reported as a critical error, and the loop goes on with the
                // remaining ids.
                if (units[i] == null)
                {
                    OnErrorDetected("XML Error", "Could not find DataUnit with id " + refs[i] + ".", ErrorAlert.Critical, ErrorReportStyle.Default);
                    error = true;
                }
            }
            if (!error)
            {
                refs = null;
                AddRange(units);
            }
            else
            {
                // Only the resolved units are added; the missing ids are dropped together with
                // refs.
                Stack<DataUnit> okUnits = new Stack<DataUnit>();
                for (int i = 0; i < units.Length; i++)
                {
                    if (units[i] != null)
                        okUnits.Push(units[i]);
                }
                refs = null;
                AddRange(okUnits);
            }
        }

        public override void FromXml(System.Xml.XmlDocument xml)
        {
            // Clear detaches the current members and raises NewDataPending before the saved state
            // is read.
            Clear();
            base.FromXml(XMLProducer.ExtractBaseXML(xml));

            System.Xml.XmlNodeList list = XMLProducer.RootNode(xml).SelectNodes("Dependency");
            refs = new string[list.Count];
            int index;
            foreach (System.Xml.XmlNode node in list)
            {
                // Each id goes to the slot named by its pos attribute, so the saved member order
                // is restored whatever the node order; a pos outside 0 to count minus one throws.
                index = Int32.Parse(node.Attributes["pos"].Value);
                refs[index] = node.InnerText;
            }

            // Without a Context the ids stay in refs until DataPending is read while one is set.
            if (Context != null)
            {
                Load(ref refs);
            }
        }

        public override System.Xml.XmlDocument ToXml()
        {
            XMLProducer producer = new XMLProducer(guid, typeof(MultiUnitInputFormat), false);
            producer.EncloseBaseXML(base.ToXml());
            for (int i = 0; i < Count; i++)
            {
                // pos is the member's current list index, which FromXml uses to put the member
                // back in place.
                producer.WriteElementStringWithAtrib("Dependency", this[i].GUID, new string[] { "pos", i.ToString() });
            }
            return producer.Close();
        }
        #endregion

        #region AutoLoad Members

        public bool Autoload
        {
            get
            {
                // Always reports true; any value assigned is discarded.
                return true;
            }
            set
            {
                // do nothing
            }
        }
        #endregion
    }
}
