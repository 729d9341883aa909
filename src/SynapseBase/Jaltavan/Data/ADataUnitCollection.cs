/*
 * Keeps an ordered list of data units and ties each member's change notifications to hooks that a
 * subclass implements. Add, AddRange and the indexer setter subscribe four handlers to each unit
 * they put in. Remove, Clear and the indexer setter unsubscribe them from each unit they take out,
 * so only current members can call back. OnDataPending is called after each membership change, so
 * the subclass can mark itself as needing new data. The list itself is created by subclasses.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Jaltavan.Core;

namespace Jaltavan.Data
{
	public abstract class ADataUnitCollection : Atom,
        DataUnitCollection
	{
		/// <summary>
		/// Never created here; a subclass constructor must assign it before any member is used, or
		/// every call fails on a null list.
		/// </summary>
		protected List<DataUnit> dataUnits;

        /// <summary>
        /// Called after each change of membership: once per Add, AddRange, Clear or indexer set,
        /// and once per Remove that finds the unit.
        /// </summary>
        protected abstract void OnDataPending();
        /// <summary>
        /// This hook and the three below are wired to each member's own events, so they fire only
        /// while the unit belongs to the collection.
        /// </summary>
        protected abstract void AsDataPending(DataUnit unit);
        protected abstract void FiltersChanged();
        protected abstract void DataUnitChanged(DataUnit sender, DataUnitChangedEventArgs e);
        protected abstract void FiltersModified(DataUnit p);

        #region ICollection<DataUnit> Members

        public void Add(DataUnit item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "item cannot be null.");
            }
            // A null item has already thrown above, before any handler is attached, so the list is
            // left unchanged in that case.
            item.DataUnitChangedEvent += new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(DataUnitChanged);
            item.FiltersChanged += new EmptyEventHandler(FiltersChanged);
            item.FiltersModified += new SingleEventHandler<DataUnit>(FiltersModified);
            item.NewDataPending += new SingleEventHandler<DataUnit>(AsDataPending);

            dataUnits.Add(item);
            OnDataPending();
        }

        public void Clear()
        {
            foreach (DataUnit unit in dataUnits)
            {
                // Removing a newly built delegate works because delegate removal matches on target
                // and method, not on the delegate instance.
                unit.NewDataPending -= new SingleEventHandler<DataUnit>(AsDataPending);
                unit.DataUnitChangedEvent -= new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(DataUnitChanged);
                unit.FiltersChanged -= new EmptyEventHandler(FiltersChanged);
                unit.FiltersModified -= new SingleEventHandler<DataUnit>(FiltersModified);
            }
            dataUnits.Clear();
            // Raised even when the list was already empty.
            OnDataPending();
        }

        public bool Contains(DataUnit item)
        {
            return dataUnits.Contains(item);
        }

        public void CopyTo(DataUnit[] array, int arrayIndex)
        {
            dataUnits.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return dataUnits.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public bool Remove(DataUnit item)
        {
            // A unit that is not a member returns false without touching its handlers or raising
            // OnDataPending; if the unit is present more than once, only its first occurrence is
            // removed.
            if (!dataUnits.Remove(item))
            {
                return false;
            }
            item.NewDataPending -= new SingleEventHandler<DataUnit>(AsDataPending);
            item.DataUnitChangedEvent -= new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(DataUnitChanged);
            item.FiltersChanged -= new EmptyEventHandler(FiltersChanged);
            item.FiltersModified -= new SingleEventHandler<DataUnit>(FiltersModified);
            OnDataPending();
            return true;
        }
        
        #endregion

        public void AddRange(IEnumerable<DataUnit> collection)
        {
            // Every element is checked before any is subscribed, so a null anywhere throws with no
            // unit added and no handler attached.
            foreach (DataUnit unit in collection)
            {
                if (unit == null)
                {
                    throw new ArgumentException("DataUnit was null.");
                }
            }
            foreach (DataUnit unit in collection)
            {
                unit.DataUnitChangedEvent += new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(DataUnitChanged);
                unit.FiltersChanged += new EmptyEventHandler(FiltersChanged);
                unit.FiltersModified += new SingleEventHandler<DataUnit>(FiltersModified);
                unit.NewDataPending += new SingleEventHandler<DataUnit>(AsDataPending);
            }
            dataUnits.AddRange(collection);
            // One OnDataPending for the whole batch, not one per unit.
            OnDataPending();
        }

        public DataUnit this[int idx]
        {
            get
            {
                return dataUnits[idx];
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentException("DataUnit was Null.");
                }
                // The replaced unit loses its handlers and the new unit gets them, as in Add and
                // Remove.
                DataUnit old = dataUnits[idx];
                // The old unit was read first, so an out-of-range idx has already thrown before
                // any handler is detached or attached.
                old.NewDataPending -= new SingleEventHandler<DataUnit>(AsDataPending);
                old.DataUnitChangedEvent -= new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(DataUnitChanged);
                old.FiltersChanged -= new EmptyEventHandler(FiltersChanged);
                old.FiltersModified -= new SingleEventHandler<DataUnit>(FiltersModified);
                value.DataUnitChangedEvent += new SomeEventHandler<DataUnit, DataUnitChangedEventArgs>(DataUnitChanged);
                value.FiltersChanged += new EmptyEventHandler(FiltersChanged);
                value.FiltersModified += new SingleEventHandler<DataUnit>(FiltersModified);
                value.NewDataPending += new SingleEventHandler<DataUnit>(AsDataPending);
                dataUnits[idx] = value;
                OnDataPending();
            }
        }

        /// <summary>
        /// The member units are what the collection draws on.
        /// </summary>
        IEnumerable<DataUnit> DataUnitCollection.Dependencies
        {
            get { return dataUnits; }
        }

        #region IEnumerable<DataUnit> Members

        /// <summary>
        /// Enumerates the live list, so changing membership during a foreach makes the enumerator
        /// throw on its next step.
        /// </summary>
        public IEnumerator<DataUnit> GetEnumerator()
        {
            return dataUnits.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)dataUnits).GetEnumerator();
        }

        #endregion
    }
}
