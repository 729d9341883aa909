using System;

namespace Jaltavan.Fuzzy
{
    /// <summary>
    /// A named fuzzy set of a variable: its membership function and the degree last worked out
    /// for it.
    /// </summary>
    public class FuzzySet : Jaltavan.Core.NamedItem
    {
        string name;
        MembershipFunction mfunction;
        double membership;

        public FuzzySet(string name, MembershipFunction mfunction)
        {
            this.name = name;
            this.mfunction = mfunction;
        }

        public string Name
        {
            set { name = value; }
            get { return name; }
        }

        public MembershipFunction MFunction
        {
            set { mfunction = value; }
            get { return mfunction; }
        }

        /// <summary>
        /// For a set of an input variable, the degree of the variable's value in the set; for a
        /// set of an output variable, the firing strength a rule gives the set.
        /// </summary>
        public double Membership
        {
            set { membership = value; }
            get { return membership; }
        }
    }
}
