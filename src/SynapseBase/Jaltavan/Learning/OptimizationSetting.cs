/*
 * Describes one tunable value of an Optimizable owner. The abstract base keeps the owner, a name,
 * an enabled flag and whether the value is discrete. OptSetting<T> adds the current value and its
 * candidate set, and reports T as the setting type. GetHashKey joins the owner's GUID and the name
 * into a lookup key.
 */
using System;

using System.Windows.Forms;
using System.Resources;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using Jaltavan;
using Jaltavan.Core;
using Jaltavan.GLib;


namespace Jaltavan.Learning
{
    public abstract class OptimizationSetting : NamedItem
    {
        public OptimizationSetting(Optimizable origin)
        {
            this.origin = origin;
        }

        public virtual bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        //The owner of this setting
        public Optimizable Origin
        {
            get { return origin; }
            set { origin = value; }
        }

        //Marks wether the underlying member represents a discreete class type
        public virtual bool Discreete
        {
            get { return disc; }
            set { disc = value; }
        }

        /// <summary>
        /// Read-only here; subclasses fill the protected name field.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Origin must be set; the key is the owner's GUID followed directly by the name.
        /// </summary>
        public string GetHashKey()
        {
            return Origin.GUID + Name;
        }

        private static string guid = System.Guid.NewGuid().ToString();

        public abstract Type GetSettingType();

        protected string name;
        protected bool disc;
        /// <summary>
        /// False unless the six-argument OptSetting constructor sets it.
        /// </summary>
        protected bool enabled;
        protected Optimizable origin;
    }

    public class OptSetting<T> : OptimizationSetting
    {
        public OptSetting(string name, T cVal, T[] set, bool discreete, Optimizable dad)
            : base(dad)
        {
            // The candidate set is stored as given and is not checked to contain cVal.
            this.set = set;
            this.name = name;
            this.cVal = cVal;
            this.disc = discreete;
        }

        public OptSetting(string name, T cVal, T[] set, bool discreete, bool enabled, Optimizable dad)
            : this(name, cVal, set, discreete, dad)
        {
            this.enabled = enabled;
        }
               
        public T Value
        {
            get { return cVal; }
            set { cVal = value; }
        }

        public T[] Set
        {
            get { return set; }
            set { set = value; }
        }

        public override Type GetSettingType()
        {
            return typeof(T);
        }

        protected T[] set;
        protected T cVal;

    }

}
