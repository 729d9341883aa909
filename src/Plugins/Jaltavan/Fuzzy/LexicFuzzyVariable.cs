/*
 * Keeps a name-only copy of a fuzzy variable: its name, whether it is an output, and the names of
 * its sets. FromFuzzyVariable fills it from a real variable in lowercase, and ToFuzzyVariable maps
 * it back to a variable of a given system by name. Grammar code can work with plain text this way
 * and then go back to live objects.
 */
using System;
using System.Collections.Generic;

namespace Jaltavan.Fuzzy
{
    public class LexicFuzzyVariable
    {

        string name;
        bool output;
        List<string> memberFuns = new List<string>();

        public LexicFuzzyVariable(String name)
        {
            this.name = name;
        }

        public LexicFuzzyVariable(FuzzyVariable var)
        {
            FromFuzzyVariable(var);
        }

        public bool Output
        {
            set { output = value; }
            get { return output; }
        }

        public string Name
        {
            set { name = value; }
            get { return name; }
        }

        public void Add(params string[] memberFunctionName)
        {
            // Names are appended in order with no duplicate check, so the same name can appear
            // twice.
            memberFuns.AddRange(memberFunctionName);
        }

        public bool this[string memberFunctionName]
        {
            get
            {
                // Matching is exact and case-sensitive, and names filled in by FromFuzzyVariable
                // are lowercase, so a query with capitals will not find them.
                if (memberFuns.Contains(memberFunctionName))
                    return true;
                return false;
            }
        }

        public List<string> MemberFuns
        {
            // The setter swaps in the caller's list object, so later changes to that list show up
            // here.
            set { memberFuns = value; }
            get { return memberFuns; }
        }

        /// <summary>
        /// Matching uses the stored name against the system's names as they are, ignoring case,
        /// so a lowercased name still finds a variable declared with capitals.
        /// </summary>
        public FuzzyVariable ToFuzzyVariable(FuzzySystem sys)
        {
            FuzzyVariable var;
            foreach (FuzzyVariable v in sys.Variables)
                if (string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    var = v;
                    return var;
                }
            // Reached only when nothing matches; if several names differ only in case, the first
            // one found wins.
            throw new FuzzyGrammarException("Variable " + name + " not found");
        }

        public void FromFuzzyVariable(FuzzyVariable var)
        {
            // Clearing first means a repeat call replaces the set names rather than adding to
            // them.
            memberFuns.Clear();
            foreach (FuzzySet fuzzySetObj in var.Sets)
                memberFuns.Add(fuzzySetObj.Name.ToLower());
            name = var.Name.ToLower();
            output = var.Output;
        }
    }
}
