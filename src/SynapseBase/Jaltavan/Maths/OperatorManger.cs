using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Jaltavan.Maths
{
    /// <summary>
    /// The operators of expressions, their kinds and their precedence, for <see cref="Tokenizer"/>
    /// and <see cref="Expressionist"/>. From the tightest binding: int, then * / %, + -, the
    /// comparisons (== != &gt; &lt; &gt;= &lt;= and the percentage comparisons &gt;&gt; &lt;&lt;), &amp; &amp;&amp;,
    /// ^, and | ||. Parentheses are operators too, without a precedence.
    /// </summary>
    public static class OperatorManger
    {
        private static readonly string[] arithmetic = { "int", "*", "/", "%", "+", "-" };
        private static readonly string[] comparison = { "==", "!=", ">=", "<=", ">>", "<<", ">", "<" };
        private static readonly string[] logical = { "&&", "||", "&", "|", "^" };
        private static readonly string[] braces = { "(", ")" };

        private static readonly Dictionary<string, int> precedence = new Dictionary<string, int>
        {
            { "int", 7 },
            { "*", 6 }, { "/", 6 }, { "%", 6 },
            { "+", 5 }, { "-", 5 },
            { "==", 4 }, { "!=", 4 }, { ">=", 4 }, { "<=", 4 }, { ">>", 4 }, { "<<", 4 }, { ">", 4 }, { "<", 4 },
            { "&&", 3 }, { "&", 3 },
            { "^", 2 },
            { "||", 1 }, { "|", 1 }
        };

        /// <summary>
        /// Every operator, parentheses included.
        /// </summary>
        public static readonly string[] AllOperators = Join(ExpressionType.AllOperators);

        private static string[] Join(ExpressionType type)
        {
            List<string> ops = new List<string>();
            if ((type & ExpressionType.Comparison) != 0)
                ops.AddRange(comparison);
            if ((type & ExpressionType.Logical) != 0)
                ops.AddRange(logical);
            if ((type & ExpressionType.Arithmetic) != 0)
                ops.AddRange(arithmetic);
            ops.AddRange(braces);
            return ops.ToArray();
        }

        public static bool IsOperator(string token)
        {
            return Array.IndexOf(AllOperators, token) >= 0;
        }

        /// <summary>
        /// A pattern that matches the operators of the given kinds and captures them, so that
        /// Regex.Split keeps them between the operands. Longer operators come first, so "&lt;=" is not
        /// read as "&lt;" and "=", and int is matched as a whole word only.
        /// </summary>
        public static string GetOperatorsRegEx(ExpressionType type)
        {
            List<string> parts = new List<string>();
            foreach (string op in Join(type))
                parts.Add(op == "int" ? @"\bint\b" : Regex.Escape(op));
            return "(" + string.Join("|", parts.ToArray()) + ")";
        }

        public static bool IsHigherPrecOperator(string op1, string op2)
        {
            return Prec(op1) > Prec(op2);
        }

        public static bool IsLowerPrecOperator(string op1, string op2)
        {
            return Prec(op1) < Prec(op2);
        }

        public static bool IsEqualPrecOperator(string op1, string op2)
        {
            return Prec(op1) == Prec(op2);
        }

        private static int Prec(string op)
        {
            int p;
            return precedence.TryGetValue(op, out p) ? p : 0;
        }
    }
}
