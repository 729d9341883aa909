using System;
using Jaltavan.Maths;
using Xunit;

namespace Jaltavan.Tests.Maths
{
    public class MatrixTests
    {
        static Matrix M(int rows, params double[] d)
        {
            return new Matrix(rows, d.Length / rows, d, false);
        }

        [Fact]
        public void ProductTransposeAndCovariance()
        {
            Matrix a = M(2, 1, 2, 3, 4, 5, 6);
            Matrix p = a * Matrix.TransposeOf(a);
            Assert.Equal(new double[] { 14, 32, 32, 77 }, p.data);
            Assert.Equal(new double[] { 1, 4, 2, 5, 3, 6 }, a.Transpose().data);

            // Columns 1,2,3 and 2,4,6: variances 1 and 4, covariance 2.
            Matrix c = Stats.Cov(M(3, 1, 2, 2, 4, 3, 6));
            Assert.Equal(new double[] { 1, 2, 2, 4 }, c.data);
            Assert.Equal(new double[] { 2, 4 }, Stats.Mean(M(3, 1, 2, 2, 4, 3, 6)).data);
        }

        [Fact]
        public void BlocksJoinsAndRowDivision()
        {
            Matrix a = M(3, 1, 2, 3, 4, 5, 6);
            // [row, rows, column, columns], End running to the last one.
            Assert.Equal(new double[] { 3, 5 }, a[1, Matrix.End, 0, 1].data);
            Assert.Equal(new double[] { 2, 4, 6 }, a[false, 1].data);

            Matrix wide = Matrix.Concat(true, a, a);
            Assert.Equal(new[] { 3, 4 }, new[] { wide.Rows, wide.Columns });
            Assert.Equal(a.data, wide.Split(true, 2)[1].data);
            Assert.Equal(6, (a | a).Rows);

            // A column with one value a row divides each row, as the error plots normalise.
            Assert.Equal(new double[] { 1, 2, 1, 4.0 / 3, 1, 1.2 }, a.MClone().DivideBy(M(3, 1, 3, 5)).data);
            Assert.Equal(new double[] { 3, 7, 11 }, a.Sum(false).data);
        }

        [Fact]
        public void SelectorsTakeRowsOrColumnsAndARowMadeOfAnArrayIsThatArray()
        {
            Matrix a = M(3, 1, 2, 3, 4, 5, 6);
            // true takes rows, false columns, in the order listed: a layer's samples are rows, its
            // units weight columns.
            Assert.Equal(new double[] { 3, 4 }, a[true, 1].data);
            Assert.Equal(new double[] { 5, 6, 1, 2 }, a[true, new[] { 2, 0 }].data);
            Assert.Equal(new double[] { 2, 1, 4, 3, 6, 5 }, a[false, new[] { 1, 0 }].data);
            a[false, 0] = M(3, 7, 8, 9);
            Assert.Equal(new double[] { 7, 2, 8, 4, 9, 6 }, a.data);

            // The wavelet layer fills its translations and scales through such a row.
            double[] d = new double[2];
            new Matrix(d).Fill(1.2);
            Assert.Equal(new[] { 1.2, 1.2 }, d);
        }

        [Fact]
        public void MismatchedSizesThrow()
        {
            Matrix a = M(2, 1, 2, 3, 4, 5, 6);
            Assert.Throws<ArgumentException>(() => a * a);
            Assert.Throws<ArgumentException>(() => a + Matrix.TransposeOf(a));
            Assert.Throws<ArgumentException>(() => a.Split(true, 2));
        }

        [Fact]
        public void VectorLengthDirectionAndOrder()
        {
            Vector v = new Vector(3, 4);
            Assert.Equal(5f, ~v);
            Assert.Equal(new Vector(0.6f, 0.8f), !v);
            Assert.Equal(0f, v * v.Perpundicuular);
            Assert.True(v > Vector.One && !(new Vector(0, 9) > Vector.One));
        }
    }
}
