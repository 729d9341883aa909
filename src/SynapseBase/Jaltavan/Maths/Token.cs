/*
 * Breaks an expression into Token objects by splitting it on an operator pattern from
 * OperatorManger. The split happens once in the constructor, and each GetEnumerator call starts a
 * new TokenEnumerator at the first piece of that same array.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text.RegularExpressions;

namespace Jaltavan.Maths {
	public class Token {
		private string val;
		public Token(string value) {
			val = value;
		}

		public string Value {
			get { return val; }
		}
	}

	public class Tokenizer : IEnumerable {
		private ExpressionType type;
		private string expression;
		private string[] tokens;
		private Regex roger;
		public Tokenizer(string expression) : this(expression, ExpressionType.AllOperators) { }
		public Tokenizer(string exp, ExpressionType exType) {
			expression = exp;
			type = exType;
			roger = new Regex(OperatorManger.GetOperatorsRegEx(type));
			tokens = SplitExpression(exp);
		}

		//----------------
		#region IEnumerable Members

		public IEnumerator GetEnumerator() {
			return new TokenEnumerator(tokens);
		}

		#endregion
		//----------------

		public string[] SplitExpression(string szExpression) {
			// Regex.Split puts captured groups into the result, so operators come back as tokens
			// only if the pattern captures them; neighbouring matches leave empty strings.
			return roger.Split(szExpression);
		}


	}

	public class TokenEnumerator : IEnumerator {
		private Token token;
		private int idx;
		private string[] startTokens;
		public TokenEnumerator(string[] strarrTokens) {
			this.startTokens = strarrTokens;
			Reset();
		}
		#region IEnumerator Members

		/// <summary>
		/// Null before the first MoveNext; after MoveNext returns false it still holds the last
		/// token.
		/// </summary>
		public object Current {
			get { return token; }
		}

		public bool MoveNext() {
			if (this.idx >= this.startTokens.Length) //exceded upper bound
				return false;

			this.token = new Token(startTokens[idx++]);
			return true;
		}

		public void Reset() {
			this.idx = 0;
		}

		#endregion
	}
}
