/*
 * Represents one fuzzy clause that ties a variable (Noun) to one of its sets (Adjective),
 * optionally hedged and negated, and computes its truth degree. Noun and Adjective must be set
 * before Evaluate is called, while Hedge may stay null.
 */
using System;

namespace Jaltavan.Fuzzy
{
    public class FuzzyStatement
    {
        String name;
        bool negation;
        FuzzyVariable noun;
        FuzzySet adjective;
        FuzzyHedge hedge;

        public FuzzyStatement()
        { }

        public FuzzyHedge Hedge
        {
            set { hedge = value; }
            get { return hedge; }
        }

        public string Name
        {
            set { name = value; }
            get { return name; }
        }

        public FuzzyVariable Noun
        {
            set { noun = value; }
            get { return noun; }
        }

        public FuzzySet Adjective
        {
            set { adjective = value; }
            get { return adjective; }
        }

        public bool Negation
        {
            set { negation = value; }
            get { return negation; }
        }

        /// <summary>
        /// Hedges apply forward for input variables and in inverse for output variables, and the
        /// complement is taken after the hedge; with no hedge, a membership of 0.8 in a negated
        /// statement gives 0.2.
        /// </summary>
        public double Evaluate()
        {
            double membership = noun[adjective].Membership;
            if (hedge != null)
                if (!noun.Output)
                    membership = hedge.Apply(membership);
                else
                    membership = hedge.Inverse(membership);
            if (negation)
                membership = 1 - membership;
            return membership;
        }
    }
}
