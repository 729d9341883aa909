/*
 * Splits strings on character or string delimiters and drops the empty pieces.
 */
using System;
using System.Collections.Generic;

namespace Jaltavan.Util
{
    public class Strings
    {
        public static List<string> Cleanse(IEnumerable<string> strs)
        {
            List<string> ss = new List<string>();
            foreach (string s in strs)
                if (s.Length > 0)
                    ss.Add(s);
            return ss;
        }

        public static string[] SplitAndRemoveEmptyEntries(string s,params char[] delims)
        {
            return Cleanse(s.Split(delims)).ToArray();
        }

        public static string[] SplitAndRemoveEmptyEntries(string s, params string[] delims)
        {
            List<string> sp = new List<string>();
            while (s != null)
            {
                // Finds the earliest delimiter in s. When two match at the same position, the
                // shorter one wins.
                int dn=Int32.MaxValue;
                int dz = -1;
                int idx;
                foreach (string d in delims)
                    if ((idx = s.IndexOf(d)) >= 0)
                        if (idx<dn || (idx==dn && d.Length<dz))
                            {
                                dn = idx;
                                dz = d.Length;
                            }
                if (dn < Int32.MaxValue)
                {
                    // Text before the delimiter is kept only if it is non-empty, and a delimiter
                    // at the very end sets s to null and ends the loop. For "a--b" with delimiter
                    // "-" the pieces are a and b.
                    if (dn > 0) sp.Add(s.Substring(0, dn));
                    s = dn + dz < s.Length ? s.Substring(dn + dz) : null;
                }
                else
                {
                    sp.Add(s);
                    s = null;
                }                
            }
            return sp.ToArray();
        }
    }
}
