/*
 * Converts an infix expression to postfix order with an operator stack, taking tokens from
 * Tokenizer and precedence rules from OperatorManger. Parentheses steer the stack and never reach
 * the output.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Jaltavan.Maths {
	public class Expressionist {
		public Expressionist() { }

		/// <summary>
		/// Convert Classic notation type expression into Reverse polish notation.
		/// </summary>
		/// <param name="expression">Classic notation expression</param>
		/// <returns>Expression in ReversePolish notation.</returns>
		public List<string> ParseToRPN(string expression) {
			Stack stack = new Stack();
			List<string> tokens = new List<string>();
			string RPolishNotation = ""; //string of tokens in rpn form

			Tokenizer tkzr = new Tokenizer(expression);
			// Blank pieces from the split are skipped; any token OperatorManger does not call an
			// operator, such as a number or name, goes straight to the output.
			foreach (Token tok in tkzr) {
				string token = tok.Value.Trim();
				if (token.Length == 0)
					continue;
				if (!OperatorManger.IsOperator(token)) {
					tokens.Add(token);
					RPolishNotation += token;
				} else {
					switch (token) {
						case "(":
							stack.Push(token);
							break;
						// Pops operators into the output until it meets '(', which is discarded;
						// emptying the stack first throws "Unmatched braces!".
						case ")": //shift ops from stack until encounter '('
							string ptoken;
							while ((ptoken = (string)stack.Pop()) != "(") {
								tokens.Add(ptoken);
								RPolishNotation += ptoken;
								if (stack.Count == 0) {
									throw new ExpressionistException("Unmatched braces!");
								}
							}
							break;
						default:
							// Pops stacked operators of equal or higher precedence, so equal ones
							// group from the left; if OperatorManger ranks * above +, "1+2*3"
							// yields 1 2 3 * + and "1*2+3" yields 1 2 * 3 +.
							while (stack.Count != 0 && (string)stack.Peek() != "(") {
								if (OperatorManger.IsHigherPrecOperator(token, (string)stack.Peek())) {
									break;
								} else if ((OperatorManger.IsLowerPrecOperator(token, (string)stack.Peek()))
									|| (OperatorManger.IsEqualPrecOperator(token, (string)stack.Peek()))) {
									string sp = (string)stack.Peek();
									if (sp == "(")
										break;
									sp = (string)stack.Pop();
									tokens.Add(sp);
									RPolishNotation += sp;
								} else {
									break;
								}
							} // end while
							stack.Push(token);
							break;
					}
				}
			}

			// Flushes remaining operators; a '(' still on the stack means it was never closed.
			while (stack.Count != 0) {
				string etoken = (string)stack.Pop();
				if (etoken == "(")
					throw new ExpressionistException("Unmatched braces");
				tokens.Add(etoken);
				RPolishNotation += etoken;
			}
			
			return tokens;
		}

	}
}
