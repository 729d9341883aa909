using System;

namespace Jaltavan.Maths
{
    /// <summary>
    /// Constants that describe the types of tokens that may occur in an expression.
    /// </summary>
    public enum TokenType : int { Operator = 0, Operand }

    /// <summary>
    /// Constants that describe the types of tokens that may occur in an expression.
    /// </summary>
    [Flags]
    public enum ExpressionType : int { Arithmetic = 1, Comparison = 2, Logical = 4, AllOperators = Arithmetic | Comparison | Logical }
}
