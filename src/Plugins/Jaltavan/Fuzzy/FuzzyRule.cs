using System;
using System.Collections.Generic;

namespace Jaltavan.Fuzzy
{
    /// <summary>
    /// A rule as the user writes it, parsed against a system:
    ///   rule      := "if" condition "then" clause ("and" clause)*
    ///   condition := term ("or" term)*
    ///   term      := factor ("and" factor)*
    ///   factor    := "(" condition ")" | clause
    ///   clause    := variable "is" ["not"] [hedge] set
    /// The condition names input variables and the conclusion output variables. Keywords,
    /// operators, hedges and sets match whatever their case, variables exactly; "and" and "or"
    /// may also be written as the system's operator tokens.
    /// </summary>
    public class FuzzyRule
    {
        string rule;
        string error = "";
        /// <summary>
        /// The condition in postfix order: statements, each operator after its two operands.
        /// </summary>
        List<object> condition = new List<object>();
        List<FuzzyStatement> conclusion = new List<FuzzyStatement>();

        FuzzySystem sys;
        string[] tokens;
        int pos;

        public FuzzyRule(string rule)
        {
            this.rule = rule;
        }

        public string RuleString
        {
            get { return rule; }
        }

        /// <summary>
        /// Why the rule failed its last validation, or "" when it passed.
        /// </summary>
        public string Error
        {
            get { return error; }
        }

        public bool Validate(FuzzySystem sys)
        {
            try
            {
                Parse(sys);
                error = "";
                return true;
            }
            catch (FuzzyGrammarException e)
            {
                error = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Parses the rule against the system's variables, hedges and operators; a rule that
        /// breaks the grammar raises a FuzzyGrammarException.
        /// </summary>
        internal void Parse(FuzzySystem sys)
        {
            this.sys = sys;
            tokens = rule.Replace("(", " ( ").Replace(")", " ) ").Split(
                new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            pos = 0;
            List<object> cond = new List<object>();
            List<FuzzyStatement> concl = new List<FuzzyStatement>();

            Expect("if");
            Condition(cond);
            Expect("then");
            concl.Add(Clause(true));
            while (pos < tokens.Length && Operator(tokens[pos]) == sys.AND)
            {
                pos++;
                concl.Add(Clause(true));
            }
            if (pos < tokens.Length)
                throw new FuzzyGrammarException("Unexpected \"" + tokens[pos] + "\" after the conclusion");

            condition = cond;
            conclusion = concl;
        }

        /// <summary>
        /// Fires the parsed rule: the condition's degree is the rule's strength, each concluded
        /// set is clipped at the degree its statement gives for that strength, and a set concluded
        /// by several rules keeps the largest (the system's or).
        /// </summary>
        internal void Fire(FuzzySystem sys)
        {
            Stack<double> stack = new Stack<double>();
            foreach (object item in condition)
            {
                FuzzyOperator op = item as FuzzyOperator;
                if (op == null)
                {
                    stack.Push((item as FuzzyStatement).Evaluate());
                }
                else
                {
                    double b = stack.Pop();
                    double a = stack.Pop();
                    stack.Push(op.Operate(a, b));
                }
            }
            double strength = stack.Pop();
            foreach (FuzzyStatement st in conclusion)
            {
                st.Noun[st.Adjective].Membership = strength;
                MembershipFunction fun = st.Adjective.MFunction;
                fun.Cutoff = sys.OR.Operate(fun.Cutoff, st.Evaluate());
            }
        }

        void Condition(List<object> cond)
        {
            Term(cond);
            while (pos < tokens.Length && Operator(tokens[pos]) == sys.OR)
            {
                pos++;
                Term(cond);
                cond.Add(sys.OR);
            }
        }

        void Term(List<object> cond)
        {
            Factor(cond);
            while (pos < tokens.Length && Operator(tokens[pos]) == sys.AND)
            {
                pos++;
                Factor(cond);
                cond.Add(sys.AND);
            }
        }

        void Factor(List<object> cond)
        {
            if (pos < tokens.Length && tokens[pos] == "(")
            {
                pos++;
                Condition(cond);
                Expect(")");
            }
            else
            {
                cond.Add(Clause(false));
            }
        }

        FuzzyStatement Clause(bool output)
        {
            int start = pos;
            if (pos >= tokens.Length)
                throw new FuzzyGrammarException("A variable is missing at the end of the rule");
            FuzzyVariable var = new LexicFuzzyVariable(tokens[pos++]).ToFuzzyVariable(sys);
            if (var.Output != output)
                throw new FuzzyGrammarException("Variable " + var.Name + (output
                    ? " is an input and cannot follow \"then\""
                    : " is an output and must follow \"then\""));
            Expect("is");

            FuzzyStatement st = new FuzzyStatement();
            st.Noun = var;
            if (pos < tokens.Length && tokens[pos].ToLower() == "not")
            {
                st.Negation = true;
                pos++;
            }
            // The words up to the next operator, parenthesis or "then" are an optional hedge
            // followed by the set.
            int end = pos;
            while (end < tokens.Length && tokens[end] != "(" && tokens[end] != ")"
                && Operator(tokens[end]) == null && tokens[end].ToLower() != "then")
                end++;
            if (end == pos)
                throw new FuzzyGrammarException("A set of " + var.Name + " is missing after \"is\"");
            if (end - 1 > pos)
                st.Hedge = Hedge(String.Join(" ", tokens, pos, end - 1 - pos));
            st.Adjective = Set(var, tokens[end - 1]);
            st.Name = String.Join(" ", tokens, start, end - start);
            pos = end;
            return st;
        }

        void Expect(string keyword)
        {
            if (pos >= tokens.Length)
                throw new FuzzyGrammarException("\"" + keyword + "\" is missing at the end of the rule");
            if (tokens[pos].ToLower() != keyword)
                throw new FuzzyGrammarException("\"" + keyword + "\" expected instead of \"" + tokens[pos] + "\"");
            pos++;
        }

        FuzzyOperator Operator(string token)
        {
            string t = token.ToLower();
            if (t == "and" || t == sys.AND.Token)
                return sys.AND;
            if (t == "or" || t == sys.OR.Token)
                return sys.OR;
            return null;
        }

        FuzzyHedge Hedge(string name)
        {
            foreach (FuzzyHedge h in sys.Hedges)
                if (h.LinguisticName.ToLower() == name.ToLower())
                    return h;
            throw new FuzzyGrammarException("Hedge " + name + " not found");
        }

        static FuzzySet Set(FuzzyVariable var, string name)
        {
            foreach (FuzzySet s in var.Sets)
                if (s.Name.ToLower() == name.ToLower())
                    return s;
            throw new FuzzyGrammarException("Set " + name + " not found in variable " + var.Name);
        }
    }
}
