/*
 * Checks that the expression parser turns infix text into reverse Polish token lists ordered by
 * operator precedence, rejecting unbalanced brackets, and that the inverse DFT gives back a real
 * signal from its DFT.
 */
using System.Collections.Generic;
using Jaltavan.Maths;
using Xunit;

namespace Jaltavan.Tests.Maths
{
    public class ExpressionTests
    {
        [Fact]
        public void ExpressionsAreParsedToReversePolishByPrecedence()
        {
            Expressionist e = new Expressionist();
            // Multiplication binds tighter than addition, which binds tighter than >=, so 2*3 is
            // emitted before the + and the comparison comes last.
            Assert.Equal(new List<string> { "a", "2", "3", "*", "+", "4", ">=" }, e.ParseToRPN("a+2*3 >= 4"));
            // The brackets override precedence, so the sum is emitted before the product.
            Assert.Equal(new List<string> { "a", "2", "+", "3", "*" }, e.ParseToRPN("(a+2)*3"));
            // Comparisons bind tighter than &&, so both comparisons are emitted before it.
            Assert.Equal(new List<string> { "x", "1", "<", "y", "0", "==", "&&" }, e.ParseToRPN("x<1 && y==0"));
            // An open bracket with no close and a close with no open both throw.
            Assert.Throws<ExpressionistException>(() => e.ParseToRPN("(a+2"));
            Assert.Throws<ExpressionistException>(() => e.ParseToRPN("a+2)"));
        }

        [Fact]
        public void InverseDftGivesTheSignalBack()
        {
            Complex[] x = { new Complex(1, 0), new Complex(2, 0), new Complex(0, 0), new Complex(-1, 0) };
            Complex[] f = Fourier.DFT(x);
            // The first coefficient is the sum of the samples.
            Assert.Equal(2, f[0].Re, 9);
            Complex[] back = Fourier.IDFT(f);
            for (int i = 0; i < x.Length; i++)
            {
                Assert.Equal(x[i].Re, back[i].Re, 9);
                // The input is purely real, so the imaginary parts must come back as zero to nine
                // places.
                Assert.Equal(0, back[i].Im, 9);
            }
        }
    }
}
