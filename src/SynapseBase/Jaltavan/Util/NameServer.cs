using System;
using System.Collections.Generic;
using Jaltavan.Core;

namespace Jaltavan.Util
{
    /// <summary>
    /// Hands out unique names. A name is acceptable when it is not empty, has no leading or trailing
    /// white space and holds none of the invalid characters. A name that is taken or not acceptable
    /// is numbered: "Column " gives "Column 1", "Column 2", and so on.
    /// </summary>
    public class NameServer : GClonable<NameServer>
    {
        private Dictionary<string, bool> taken = new Dictionary<string, bool>();
        private char[] invalid;

        public NameServer() : this(new char[0]) { }

        public NameServer(char[] invalidChars)
        {
            invalid = invalidChars;
        }

        /// <summary>
        /// True if the name is handed out.
        /// </summary>
        public bool Contains(string name)
        {
            return name != null && taken.ContainsKey(name);
        }

        /// <summary>
        /// True if the name could be handed out as it is, taken or not.
        /// </summary>
        public bool Accepts(string name)
        {
            return !string.IsNullOrEmpty(name) && name.Trim() == name && name.IndexOfAny(invalid) < 0;
        }

        public string GetNextName(string name)
        {
            return GetNextName(name, null);
        }

        /// <summary>
        /// Hands out name, or defaultName when name is not acceptable, numbering it if it is taken or
        /// not acceptable either. The name returned is taken until it is cleared.
        /// </summary>
        public string GetNextName(string name, string defaultName)
        {
            string b = Accepts(name) || defaultName == null ? name : defaultName;
            if (b == null)
                b = string.Empty;
            foreach (char c in invalid)
                b = b.Replace(c.ToString(), string.Empty);
            if (!Accepts(b) || Contains(b))
            {
                // The stem is the name without its number, so "Unit 2" goes on as "Unit 3".
                string stem = b.TrimStart().TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
                int n = 1;
                while (Contains(stem + n))
                    n++;
                b = stem + n;
            }
            taken[b] = true;
            return b;
        }

        /// <summary>
        /// Gives a name back so it can be handed out again.
        /// </summary>
        public void ClearName(string name)
        {
            if (name != null)
                taken.Remove(name);
        }

        /// <summary>
        /// Gives all names back.
        /// </summary>
        public void Reset()
        {
            taken.Clear();
        }

        public NameServer GClone()
        {
            NameServer ns = new NameServer(invalid);
            ns.taken = new Dictionary<string, bool>(taken);
            return ns;
        }
    }
}
