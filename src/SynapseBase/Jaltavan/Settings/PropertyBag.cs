/*
 * Lets a property grid edit values that live outside the object: each PropertySpec in Properties
 * becomes a descriptor built anew on every GetProperties call. A read or write through a
 * descriptor only raises the bag's GetValue or SetValue event with its spec, so the handler is
 * what actually holds and stores the data. Every ICustomTypeDescriptor member except the property
 * ones hands back to TypeDescriptor's default lookup for the bag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jaltavan.Settings
{
    /// <summary>
    /// An object whose properties, as a property grid shows them, are the <see cref="PropertySpec"/>s
    /// in <see cref="Properties"/>. Reading a property raises GetValue, writing one raises SetValue.
    /// </summary>
    public class PropertyBag : ICustomTypeDescriptor
    {
        /// <summary>
        /// Specs are read only when descriptors are built, so adding or removing one shows up the
        /// next time the grid asks for properties.
        /// </summary>
        private List<PropertySpec> properties = new List<PropertySpec>();

        public event PropertySpecEventHandler GetValue;
        public event PropertySpecEventHandler SetValue;

        public List<PropertySpec> Properties
        {
            get { return properties; }
        }

        /// <summary>
        /// Both raisers are internal so the nested descriptor can call them, and a null check skips
        /// the raise when no handler is attached.
        /// </summary>
        internal virtual void OnGetValue(PropertySpecEventArgs e)
        {
            if (GetValue != null)
                GetValue(this, e);
        }

        internal virtual void OnSetValue(PropertySpecEventArgs e)
        {
            if (SetValue != null)
                SetValue(this, e);
        }

        /// <summary>
        /// Shows a spec to the property grid and passes reads and writes to the bag.
        /// </summary>
        private class PropertySpecDescriptor : PropertyDescriptor
        {
            private PropertyBag bag;
            private PropertySpec spec;

            public PropertySpecDescriptor(PropertySpec spec, PropertyBag bag, string name, Attribute[] attrs)
                : base(name, attrs)
            {
                this.bag = bag;
                this.spec = spec;
            }

            public override Type ComponentType
            {
                get { return spec.GetType(); }
            }

            public override bool IsReadOnly
            {
                // AttributeCollection.Matches is true only when a ReadOnlyAttribute(true) is in
                // the list, which can only come from spec.Attributes; otherwise the property is
                // editable.
                get { return Attributes.Matches(ReadOnlyAttribute.Yes); }
            }

            public override Type PropertyType
            {
                get
            {
                // The type may sit in any loaded assembly, a plug-in's too.
                foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // Assembly.GetType gives null for a name that assembly lacks, so the loop
                    // takes the first loaded assembly that knows spec.TypeName; the scan runs
                    // again on each access.
                    Type t = a.GetType(spec.TypeName);
                    if (t != null)
                        return t;
                }
                // A name no loaded assembly resolves, for example a plug-in type whose assembly is
                // not loaded yet, shows as a string property.
                return typeof(string);
            }
            }

            /// <summary>
            /// Reset is never offered, which is why ResetValue can do nothing.
            /// </summary>
            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override object GetValue(object component)
            {
                // The spec travels in the args so one GetValue handler can serve every property;
                // the handler is expected to put the value into e.Value before this returns it.
                PropertySpecEventArgs e = new PropertySpecEventArgs(spec, null);
                bag.OnGetValue(e);
                return e.Value;
            }

            public override void ResetValue(object component)
            {
            }

            public override void SetValue(object component, object value)
            {
                // The component argument is ignored: the value goes only to the bag's SetValue
                // handlers, together with its spec.
                bag.OnSetValue(new PropertySpecEventArgs(spec, value));
            }

            public override bool ShouldSerializeValue(object component)
            {
                // Returning false tells designers never to persist these values themselves.
                return false;
            }
        }

        #region ICustomTypeDescriptor Members

        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            // Passing true makes TypeDescriptor skip this ICustomTypeDescriptor implementation;
            // without it the call would land back in this method and recurse endlessly.
            return TypeDescriptor.GetAttributes(this, true);
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            // The default property is the descriptor of the first spec in the list, and null when
            // the bag has no specs.
            return properties.Count > 0 ? ((ICustomTypeDescriptor)this).GetProperties()[0] : null;
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return ((ICustomTypeDescriptor)this).GetProperties(new Attribute[0]);
        }

        /// <summary>
        /// Every spec becomes a descriptor whatever attributes are passed; its attributes are built
        /// in order category, description, editor, converter, then the spec's own, and each
        /// optional one is added only when its value is not null.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            List<PropertyDescriptor> props = new List<PropertyDescriptor>();
            foreach (PropertySpec spec in properties)
            {
                List<Attribute> attrs = new List<Attribute>();
                if (spec.Category != null)
                    attrs.Add(new CategoryAttribute(spec.Category));
                if (spec.Description != null)
                    attrs.Add(new DescriptionAttribute(spec.Description));
                if (spec.EditorTypeName != null)
                    attrs.Add(new EditorAttribute(spec.EditorTypeName, typeof(System.Drawing.Design.UITypeEditor)));
                if (spec.ConverterTypeName != null)
                    attrs.Add(new TypeConverterAttribute(spec.ConverterTypeName));
                if (spec.Attributes != null)
                    attrs.AddRange(spec.Attributes);
                props.Add(new PropertySpecDescriptor(spec, this, spec.Name, attrs.ToArray()));
            }
            return new PropertyDescriptorCollection(props.ToArray());
        }

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            // Returning the bag makes the grid pass the bag as component, though the descriptors
            // never use that argument.
            return this;
        }

        #endregion
    }
}
