using System;

namespace Jaltavan.Settings
{
    /// <summary>
    /// One property of a <see cref="PropertyBag"/>: its name, type, category and description, the
    /// editor and converter the property grid uses for it, and the setting it shows.
    /// </summary>
    public class PropertySpec
    {
        public readonly string Name;
        public readonly string TypeName;
        public readonly string Category;
        public readonly string Description;

        /// <summary>
        /// Attributes given to the property, such as ReadOnlyAttribute.Yes.
        /// </summary>
        public Attribute[] Attributes;
        public string EditorTypeName;
        public string ConverterTypeName;
        public Setting SourceSetting;

        public PropertySpec(string name, string typeName, string category, string description)
        {
            Name = name;
            TypeName = typeName;
            Category = category;
            Description = description;
        }
    }
}
