using System.Collections.Generic;

using Jaltavan.Core;

namespace Jaltavan.Plugins.Plots
{
    /// <summary>
    /// A named item wrapping a key/value pair, known by its value.
    /// </summary>
    internal class NamedGuid : NamedItem
    {
        public KeyValuePair<string, string> Data;

        public NamedGuid(KeyValuePair<string, string> data)
        {
            this.Data = data;
        }

        public string Name
        {
            get { return Data.Value; }
        }

        public override bool Equals(object obj)
        {
            // Comparing with null or an object of another type returns false.
            NamedGuid other = obj as NamedGuid;
            if (other == null) return false;
            return Data.Key == other.Data.Key && Data.Value == other.Data.Value;
        }

        /// <summary>
        /// Wraps each pair in a named item.
        /// </summary>
        internal static NamedItem[] ToNICol(params KeyValuePair<string, string>[] data)
        {
            // An empty argument list yields an empty array, and each pair becomes its own wrapper.
            NamedItem[] items = new NamedItem[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                items[i] = new NamedGuid(data[i]);
            }
            return items;
        }
    }
}
