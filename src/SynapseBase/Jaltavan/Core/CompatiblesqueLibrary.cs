using System;
using System.Collections.Generic;
using Jaltavan.Learning;

namespace Jaltavan.Core
{
    /// <summary>
    /// A library with pre-knowledge about the compatibility between atoms in the library and a string.
    /// </summary>
    public class CompatiblesqueLibrary<T> : 
        BasicLibrary<T>
        where T : NamedItem, Compatiblesque
    {
        /// <summary>
        /// Creates an empty library.
        /// </summary>
        public CompatiblesqueLibrary()
            : base()
        {

        }

        /// <summary>
        /// Cretes a library with a bunch of atoms from an array of types.
        /// </summary>
        /// <param name="types">the types to extract for the library</param>
        public CompatiblesqueLibrary(Type[] types)
            : base(types, "")
        {

        }

        /// <summary>
        /// A new instance of a library with a bunch of atoms from a predefined array of atoms.
        /// The atoms in the library will all be clones of the given atoms.
        /// </summary>
        /// <param name="instances">the instances from which to make a library</param>
        public CompatiblesqueLibrary(T[] instances)
            : base(instances, "")
        {
        }

        /// <summary>
        /// A new instance of a library with a bunch of atoms from a predefined array of atoms.
        /// The atoms in the library will all be clones of the given atoms.
        /// </summary>
        /// <param name="instances">the instances from which to make a library</param>
        /// <param name="defaultClassName">the default class name</param>
        public CompatiblesqueLibrary(T[] instances, string defaultClassName)
            : base(instances, defaultClassName)
        {

        }

        /// <summary>
        /// Cretes a library with a bunch of atoms from an array of types.
        /// </summary>
        /// <param name="types">the types to extract for the library</param>
        /// <param name="defaultClassName">the name of the default atom</param>
        public CompatiblesqueLibrary(Type[] types, string defaultClassName)
            : base(types, defaultClassName)
        {

        }

        /// <summary>
        /// Creates a new instance of a library with a bunch of atoms from the given array of types.
        /// </summary>
        /// <param name="types">the types from which to make a library</param>
        /// <param name="defaultType">the default atom <see cref="Type"/></param>
        public CompatiblesqueLibrary(Type[] types, Type defaultType)
            : base(types, defaultType)
        {

        }

        /// <summary>
        /// Gets the first atom found in the library that is a compatible atom
        /// for the given reference atom in a given control system.
        /// </summary>
        /// <param name="reference">the freferenced atom</param>
        /// <param name="cs">the control system</param>
        /// <returns></returns>
        public T GetCompatible(Atom reference, ControlSystem cs)
        {
            // Scans in library order and stops at the first match, so when several atoms are
            // compatible the earliest one wins.
            foreach (T instance in library)
            {
                // A match returns a fresh instance from GetInstance for that type, not the stored
                // atom.
                if (instance.IsCompatible(reference, cs))
                    return GetInstance(instance.GetType());
            }
            // Null means no atom in the library is compatible with the reference in this control
            // system.
            return default(T);
        }

        /// <summary>
        /// Returns the runtime type of every compatible atom in library order, and an empty array
        /// when none match.
        /// </summary>
        public Type[] GetAllCompatibleTypes(Atom reference, ControlSystem cs)
        {
            List<Type> types = new List<Type>();
            foreach (T instance in library)
            {
                if (instance.IsCompatible(reference, cs))
                    types.Add(instance.GetType());
            }
            return types.ToArray();
        }


        /// <summary>
        /// Gets an array of all atoms that are compatible with the given atom
        /// in the given control system.
        /// </summary>
        /// <param name="reference">the referenced atom</param>
        /// <param name="cs">the control system</param>
        /// <returns>an array of compatible atoms</returns>
        public T[] GetAllCompatible(Atom reference, ControlSystem cs)
        {
            List<T> l = new List<T>();

            // Each match adds a new instance from GetInstance, so callers may change the results
            // without touching the library.
            foreach (T instance in library)
            {
                if (instance.IsCompatible(reference, cs))
                    l.Add(GetInstance(instance.GetType()));
            }
            return l.ToArray();
        }

        /// <summary>
        /// Unlike GetAllCompatible, this returns the stored atoms themselves, so changes made
        /// through the result show up in the library.
        /// </summary>
        public T[] GetAllCompatibleByRef(Atom reference, ControlSystem cs)
        {
            List<T> l = new List<T>();

            foreach (T instance in library)
            {
                if (instance.IsCompatible(reference, cs))
                    l.Add(instance);
            }
            return l.ToArray();
        }
    }
}
