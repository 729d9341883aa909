using System;
using System.Collections.Generic;

namespace Jaltavan.Fuzzy
{
    /// <summary>
    /// A linguistic variable: a crisp value on the range Min to Max and the fuzzy sets that
    /// describe it. The membership functions of the sets work on the range scaled to 0..1.
    /// </summary>
    public class FuzzyVariable : Jaltavan.Core.NamedItem
    {
        string name;
        double min;
        double max;
        bool output;
        double value;
        List<FuzzySet> sets = new List<FuzzySet>();

        public FuzzyVariable(string name, double min, double max)
        {
            this.name = name;
            this.min = min;
            this.max = max;
        }

        public string Name
        {
            set { name = value; }
            get { return name; }
        }

        public double Min
        {
            set { min = value; }
            get { return min; }
        }

        public double Max
        {
            set { max = value; }
            get { return max; }
        }

        /// <summary>
        /// An output variable takes its value from the rules; an input variable is given one.
        /// </summary>
        public bool Output
        {
            set { output = value; }
            get { return output; }
        }

        /// <summary>
        /// The crisp value: set on an input before evaluation, the defuzzified result on an
        /// output after it.
        /// </summary>
        public double Value
        {
            set { this.value = value; }
            get { return value; }
        }

        public List<FuzzySet> Sets
        {
            set { sets = value; }
            get { return sets; }
        }

        /// <summary>
        /// Gives one of this variable's sets. For an input variable its Membership is first set
        /// to the degree of the current value, e.g. 0.5 for the value 2.5 on a 0..10 range in a
        /// triangle rising from 0 to 0.5 of the range.
        /// </summary>
        public FuzzySet this[FuzzySet set]
        {
            get
            {
                if (!sets.Contains(set))
                    throw new FuzzyGrammarException("Set " + set.Name + " is not a set of " + name);
                if (!output)
                    set.Membership = set.MFunction.Evaluate((value - min) / (max - min));
                return set;
            }
        }
    }
}
