using System.Collections;
using System.Collections.Generic;
using Jaltavan.Core;

namespace Jaltavan.Data
{
    /// <summary>
    /// The chain of filters of a <see cref="DataUnit"/>. Filters added are attached to the unit the
    /// collection is attached to. CollectionChanged is raised when filters are added or removed,
    /// FilterModified when a filter in the chain reports a change.
    /// </summary>
    public class FilterCollection : IList<UnitFilter>
    {
        public event SingleEventHandler<FilterCollection> CollectionChanged;
        public event SomeEventHandler<FilterCollection, UnitFilter> FilterModified;

        private List<UnitFilter> filters = new List<UnitFilter>();
        private DataUnit unit;

        /// <summary>
        /// Attaches the collection and every filter in it to a unit.
        /// </summary>
        public void AttachTo(DataUnit unit)
        {
            this.unit = unit;
            foreach (UnitFilter f in filters)
                f.AttachTo(unit);
        }

        /// <summary>
        /// Gives the context of the unit to the filters that work within one.
        /// </summary>
        public void ContextChanged()
        {
            foreach (UnitFilter f in filters)
                if (f is Atomic && unit != null)
                    ((Atomic)f).Context = unit.Context;
        }

        /// <summary>
        /// Passes the info through the active filters without applying them, so each filter knows
        /// what it will get and give.
        /// </summary>
        public void Eval(FilterInfo info)
        {
            foreach (UnitFilter f in filters)
            {
                CoreUnitFilter cf = f as CoreUnitFilter;
                if (cf != null && cf.Active && info != null)
                {
                    cf.Info = info;
                    info = cf.Info;
                }
            }
        }

        /// <summary>
        /// True if any filter has errors.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                foreach (UnitFilter f in filters)
                    if (f.HasErrors)
                        return true;
                return false;
            }
        }

        private void Hook(UnitFilter f)
        {
            if (unit != null)
            {
                if (f is Atomic)
                    ((Atomic)f).Context = unit.Context;
                f.AttachTo(unit);
            }
            CoreUnitFilter cf = f as CoreUnitFilter;
            if (cf != null)
                cf.FilterChanged += FilterChangedListener;
        }

        private void Unhook(UnitFilter f)
        {
            CoreUnitFilter cf = f as CoreUnitFilter;
            if (cf != null)
                cf.FilterChanged -= FilterChangedListener;
            f.Detach();
        }

        private void FilterChangedListener(CoreUnitFilter f)
        {
            if (FilterModified != null)
                FilterModified(this, f);
        }

        protected void OnCollectionChanged()
        {
            if (CollectionChanged != null)
                CollectionChanged(this);
        }

        public UnitFilter this[int index]
        {
            get { return filters[index]; }
            set
            {
                Unhook(filters[index]);
                filters[index] = value;
                Hook(value);
                OnCollectionChanged();
            }
        }

        public int Count
        {
            get { return filters.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(UnitFilter item)
        {
            filters.Add(item);
            Hook(item);
            OnCollectionChanged();
        }

        public void Insert(int index, UnitFilter item)
        {
            filters.Insert(index, item);
            Hook(item);
            OnCollectionChanged();
        }

        public bool Remove(UnitFilter item)
        {
            if (!filters.Remove(item))
                return false;
            Unhook(item);
            OnCollectionChanged();
            return true;
        }

        public void RemoveAt(int index)
        {
            Remove(filters[index]);
        }

        public void Clear()
        {
            foreach (UnitFilter f in filters)
                Unhook(f);
            filters.Clear();
            OnCollectionChanged();
        }

        public bool Contains(UnitFilter item)
        {
            return filters.Contains(item);
        }

        public int IndexOf(UnitFilter item)
        {
            return filters.IndexOf(item);
        }

        public void CopyTo(UnitFilter[] array, int arrayIndex)
        {
            filters.CopyTo(array, arrayIndex);
        }

        public IEnumerator<UnitFilter> GetEnumerator()
        {
            return filters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return filters.GetEnumerator();
        }
    }
}
