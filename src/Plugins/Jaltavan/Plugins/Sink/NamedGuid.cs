/*
 * Wraps a string key/value pair as a NamedItem whose name is the pair's Value, so entries such as
 * scale suppliers can be listed by name while their Key stays reachable through Data.
 */
using System.Collections.Generic;
using Jaltavan.Core;

namespace Jaltavan.Plugins.Sink
{
    class NamedGuid : NamedItem
    {
        public KeyValuePair<string,string> Data;
        public NamedGuid(KeyValuePair<string,string> data)
        {
            Data = data;
        }

        public string Name
        {
            get { return Data.Value; }
        }

        public override bool Equals(object obj)
        {
            NamedGuid a = (NamedGuid)obj;
            return Data.Key == a.Data.Key && Data.Value == a.Data.Value;
        }


        /// <summary>
        /// Wraps each pair in argument order; an empty argument list yields an empty array.
        /// </summary>
        internal static NamedItem[] ToNICol(params KeyValuePair<string, string>[] data)
        {
            NamedItem[] ret = new NamedItem[data.Length];
            for (int ix = 0; ix < data.Length; ix++)
                ret[ix] = new NamedGuid(data[ix]);
            return ret;
        }
    }
}
