/*
 * Exception type that reports fuzzy grammar errors, such as unknown variable names.
 */
using System;

namespace Jaltavan.Fuzzy
{
    public class FuzzyGrammarException : System.Exception
    {
        public FuzzyGrammarException(string message)
            : base(message) { }
    }

}
