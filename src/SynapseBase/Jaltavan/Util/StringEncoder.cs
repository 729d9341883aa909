using System;
using System.Collections.Generic;

namespace Jaltavan.Util
{
    /// <summary>
    /// Writes an array as text between an opening and a closing mark, e.g. "[1 2 3]", and reads
    /// it back with a parser for the elements.
    /// </summary>
    public static class StringEncoder<T>
    {
        /// <summary>
        /// No array (the data source's playlist when every unit is played) is written as an empty
        /// one.
        /// </summary>
        public static string Encode(T[] values, string open, string close, string separator)
        {
            string[] parts = new string[values == null ? 0 : values.Length];
            for (int i = 0; i < parts.Length; i++)
                parts[i] = Convert.ToString(values[i], System.Globalization.CultureInfo.InvariantCulture);
            return open + string.Join(separator, parts) + close;
        }

        /// <summary>
        /// False when the marks are missing or an element does not parse; values is then null.
        /// </summary>
        public static bool TryParse(string s, Parser<T> parser, out T[] values, string open, string close, params string[] separators)
        {
            values = null;
            if (s == null)
                return false;
            s = s.Trim();
            if (!s.StartsWith(open) || !s.EndsWith(close) || s.Length < open.Length + close.Length)
                return false;
            string[] parts = s.Substring(open.Length, s.Length - open.Length - close.Length).Split(separators, StringSplitOptions.RemoveEmptyEntries);
            List<T> ret = new List<T>(parts.Length);
            T v;
            foreach (string part in parts)
            {
                if (!parser(part, out v))
                    return false;
                ret.Add(v);
            }
            values = ret.ToArray();
            return true;
        }
    }
}
