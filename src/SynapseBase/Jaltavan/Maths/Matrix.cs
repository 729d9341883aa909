using System;
using System.Text;

namespace Jaltavan.Maths
{
    /// <summary>
    /// A dense matrix of doubles stored row by row in data, so element (r, c) is
    /// data[r * Columns + c]. It is a value type: a copy shares the data array, so methods that
    /// only change elements (Fill, Plus, Pointprod, Randomize ...) act on every copy and return the
    /// matrix for chaining, while default(Matrix) has data == null and means "no matrix". In the
    /// range indexers a count of End (-1) means "to the end".
    /// </summary>
    public struct Matrix
    {
        /// <summary>
        /// The count that stands for everything from the start index to the end.
        /// </summary>
        public const int End = -1;

        static readonly Random random = new Random();

        /// <summary>
        /// The elements, row by row.
        /// </summary>
        public double[] data;
        int rows, cols;
        double noise;

        #region Constructors

        public Matrix(int rows, int columns)
            : this(rows, columns, new double[rows * columns], false)
        {
        }

        public Matrix(int rows, int columns, double value)
            : this(rows, columns)
        {
            Fill(value);
        }

        /// <summary>
        /// Wraps data, read row by row, as a rows by columns matrix; with copy false the matrix
        /// uses the array itself.
        /// </summary>
        public Matrix(int rows, int columns, double[] data, bool copy)
        {
            if (data.Length < rows * columns)
                throw new ArgumentException("The data holds fewer than rows * columns values.");
            this.rows = rows;
            cols = columns;
            this.data = copy ? (double[])data.Clone() : data;
            noise = 1;
        }

        /// <summary>
        /// A 1-by-n row on the array itself, so filling the matrix fills the array.
        /// </summary>
        public Matrix(double[] row)
            : this(1, row.Length, row, false)
        {
        }

        /// <summary>
        /// One row for each inner array; every inner array must have the length of the first.
        /// </summary>
        public Matrix(double[][] values)
            : this(values.Length, values.Length == 0 ? 0 : values[0].Length)
        {
            for (int r = 0; r < values.Length; r++)
            {
                if (values[r].Length != cols)
                    throw new ArgumentException("All rows must have the same length.");
                Array.Copy(values[r], 0, data, r * cols, cols);
            }
        }

        #endregion

        #region Sizes and elements

        public int Rows
        {
            get { return rows; }
        }

        public int Columns
        {
            get { return cols; }
        }

        public bool IsSquare
        {
            get { return rows == cols; }
        }

        /// <summary>
        /// The elements row by row; the array itself, not a copy.
        /// </summary>
        public double[] Data
        {
            get { return data; }
        }

        public object SyncRoot
        {
            get { return data.SyncRoot; }
        }

        /// <summary>
        /// The bound used by Randomize: values are drawn from [-NoiseLevel, NoiseLevel].
        /// </summary>
        public double NoiseLevel
        {
            get { return noise; }
            set { noise = value; }
        }

        public double this[int row, int column]
        {
            get { return data[row * cols + column]; }
            set { data[row * cols + column] = value; }
        }

        /// <summary>
        /// The element at position i counted row by row, handy for a single row or column.
        /// </summary>
        public double this[int i]
        {
            get { return data[i]; }
            set { data[i] = value; }
        }

        /// <summary>
        /// The block of rowCount rows from row and colCount columns from column; a count of End
        /// runs to the last row or column. Setting copies the value into that block.
        /// </summary>
        public Matrix this[int row, int rowCount, int column, int colCount]
        {
            get
            {
                Span(row, ref rowCount, rows);
                Span(column, ref colCount, cols);
                Matrix m = new Matrix(rowCount, colCount);
                for (int r = 0; r < rowCount; r++)
                    Array.Copy(data, (row + r) * cols + column, m.data, r * colCount, colCount);
                return m;
            }
            set
            {
                Span(row, ref rowCount, rows);
                Span(column, ref colCount, cols);
                if (value.rows != rowCount || value.cols != colCount)
                    throw new ArgumentException("The matrix does not fit the block.");
                for (int r = 0; r < rowCount; r++)
                    Array.Copy(value.data, r * colCount, data, (row + r) * cols + column, colCount);
            }
        }

        /// <summary>
        /// The rowCount rows from row, from column to the last column.
        /// </summary>
        public Matrix this[int row, int rowCount, int column]
        {
            get { return this[row, rowCount, column, End]; }
        }

        /// <summary>
        /// Row index (rows true) or column index (rows false) as a 1-by-n or n-by-1 matrix.
        /// </summary>
        public Matrix this[bool rows, int index]
        {
            get { return this[rows, new int[] { index }]; }
            set { this[rows, new int[] { index }] = value; }
        }

        /// <summary>
        /// The listed rows (rows true) or columns (rows false), in the order given.
        /// </summary>
        public Matrix this[bool rows, int[] indexes]
        {
            get
            {
                Matrix m = rows ? new Matrix(indexes.Length, cols) : new Matrix(this.rows, indexes.Length);
                for (int i = 0; i < indexes.Length; i++)
                    if (rows)
                        Array.Copy(data, indexes[i] * cols, m.data, i * cols, cols);
                    else
                        for (int r = 0; r < this.rows; r++)
                            m.data[r * m.cols + i] = data[r * cols + indexes[i]];
                return m;
            }
            set
            {
                if (rows ? value.rows != indexes.Length || value.cols != cols : value.cols != indexes.Length || value.rows != this.rows)
                    throw new ArgumentException("The matrix does not fit the rows or columns.");
                for (int i = 0; i < indexes.Length; i++)
                    if (rows)
                        Array.Copy(value.data, i * cols, data, indexes[i] * cols, cols);
                    else
                        for (int r = 0; r < this.rows; r++)
                            data[r * cols + indexes[i]] = value.data[r * value.cols + i];
            }
        }

        static void Span(int start, ref int count, int size)
        {
            if (count == End)
                count = size - start;
            if (start < 0 || count < 0 || start + count > size)
                throw new IndexOutOfRangeException();
        }

        #endregion

        #region Copies and parts

        /// <summary>
        /// A copy with its own data array.
        /// </summary>
        public Matrix MClone()
        {
            Matrix m = this;
            m.data = (double[])data.Clone();
            return m;
        }

        /// <summary>
        /// Copies every matrix of the array; an unset one stays unset.
        /// </summary>
        public static Matrix[] Clone(Matrix[] m)
        {
            Matrix[] c = new Matrix[m.Length];
            for (int i = 0; i < m.Length; i++)
                c[i] = m[i].data == null ? m[i] : m[i].MClone();
            return c;
        }

        public void CopyTo(double[] array, int index)
        {
            data.CopyTo(array, index);
        }

        public Matrix GetRows(int[] indexes)
        {
            return this[true, indexes];
        }

        public Matrix GetColumns(int[] indexes)
        {
            return this[false, indexes];
        }

        /// <summary>
        /// The listed rows in ascending index order.
        /// </summary>
        public Matrix GetSortedRows(int[] indexes)
        {
            int[] s = (int[])indexes.Clone();
            Array.Sort(s);
            return this[true, s];
        }

        public Matrix MultipleRows(int row, int count)
        {
            return this[row, count, 0, End];
        }

        public Matrix MultipleColumns(int column, int count)
        {
            return this[0, End, column, count];
        }

        /// <summary>
        /// m without the listed rows.
        /// </summary>
        public static Matrix DropRows(Matrix m, int[] rows)
        {
            int[] keep = Keep(m.rows, rows);
            return m[true, keep];
        }

        /// <summary>
        /// Drops the listed columns from this matrix and returns it.
        /// </summary>
        public Matrix RemoveColumns(int[] columns)
        {
            Matrix m = this[false, Keep(cols, columns)];
            data = m.data;
            cols = m.cols;
            return this;
        }

        static int[] Keep(int size, int[] drop)
        {
            bool[] gone = new bool[size];
            foreach (int i in drop)
                gone[i] = true;
            int[] keep = new int[size - Array.FindAll(gone, g => g).Length];
            for (int i = 0, k = 0; i < size; i++)
                if (!gone[i])
                    keep[k++] = i;
            return keep;
        }

        /// <summary>
        /// Moves column from of m to position to, shifting the columns between.
        /// </summary>
        public static void MoveCol(Matrix m, int from, int to)
        {
            int step = from < to ? 1 : -1;
            for (int r = 0; r < m.rows; r++)
            {
                int o = r * m.cols;
                double v = m.data[o + from];
                for (int c = from; c != to; c += step)
                    m.data[o + c] = m.data[o + c + step];
                m.data[o + to] = v;
            }
        }

        /// <summary>
        /// Splits into parts equal blocks of columns (columns true) or of rows (columns false).
        /// </summary>
        public Matrix[] Split(bool columns, int parts)
        {
            int size = columns ? cols : rows;
            if (parts < 1 || size % parts != 0)
                throw new ArgumentException("The matrix can't be split into " + parts + " equal parts.");
            Matrix[] m = new Matrix[parts];
            int n = size / parts;
            for (int i = 0; i < parts; i++)
                m[i] = columns ? this[0, End, i * n, n] : this[i * n, n, 0, End];
            return m;
        }

        /// <summary>
        /// Joins the matrices side by side (columns true) or one below the other (columns false).
        /// Side by side the result has the rows of the last matrix: a taller one gives its first
        /// rows, a shorter one leaves zeros below (the CSV reader joins expanded string columns,
        /// which hold only the rows read, with columns sized for every line).
        /// </summary>
        public static Matrix Concat(bool columns, params Matrix[] m)
        {
            int r = 0, c = 0;
            foreach (Matrix x in m)
            {
                if (columns)
                {
                    c += x.cols;
                    r = x.rows;
                }
                else
                {
                    r += x.rows;
                    c = x.cols;
                }
            }
            Matrix res = new Matrix(r, c);
            int at = 0;
            foreach (Matrix x in m)
            {
                if (columns)
                {
                    int n = Math.Min(x.rows, r);
                    res[0, n, at, x.cols] = x[0, n, 0, End];
                    at += x.cols;
                }
                else
                {
                    res[at, x.rows, 0, End] = x;
                    at += x.rows;
                }
            }
            return res;
        }

        /// <summary>
        /// This matrix joined with m, see the static Concat.
        /// </summary>
        public Matrix Concat(bool columns, Matrix m)
        {
            return Concat(columns, new Matrix[] { this, m });
        }

        /// <summary>
        /// m repeated rowTimes down and colTimes across.
        /// </summary>
        public static Matrix Tile(Matrix m, int rowTimes, int colTimes)
        {
            Matrix t = new Matrix(m.rows * rowTimes, m.cols * colTimes);
            for (int i = 0; i < rowTimes; i++)
                for (int j = 0; j < colTimes; j++)
                    t[i * m.rows, m.rows, j * m.cols, m.cols] = m;
            return t;
        }

        public static Matrix TransposeOf(Matrix m)
        {
            Matrix t = new Matrix(m.cols, m.rows);
            for (int r = 0; r < m.rows; r++)
                for (int c = 0; c < m.cols; c++)
                    t.data[c * m.rows + r] = m.data[r * m.cols + c];
            return t;
        }

        /// <summary>
        /// A new matrix, the transpose of this one.
        /// </summary>
        public Matrix Transpose()
        {
            return TransposeOf(this);
        }

        /// <summary>
        /// All elements, row by row, as one column.
        /// </summary>
        public Matrix ReshapeToCol()
        {
            return new Matrix(rows * cols, 1, data, true);
        }

        /// <summary>
        /// The square matrix with this row or column on its diagonal.
        /// </summary>
        public Matrix Diagonal()
        {
            int n = data.Length;
            Matrix m = new Matrix(n, n);
            for (int i = 0; i < n; i++)
                m.data[i * n + i] = data[i];
            return m;
        }

        /// <summary>
        /// The diagonal as a 1-by-n row.
        /// </summary>
        public Matrix DiagAsRow()
        {
            int n = System.Math.Min(rows, cols);
            Matrix m = new Matrix(1, n);
            for (int i = 0; i < n; i++)
                m.data[i] = data[i * cols + i];
            return m;
        }

        /// <summary>
        /// The solution x of this * x = b for a square matrix, by Gaussian elimination with
        /// partial pivoting; b may hold several columns.
        /// </summary>
        public Matrix Solve(Matrix b)
        {
            if (rows != cols || b.rows != rows)
                throw new ArgumentException("Solve needs a square matrix and a right-hand side with as many rows.");
            int n = rows, m = b.cols;
            double[] a = (double[])data.Clone();
            double[] x = (double[])b.data.Clone();
            for (int k = 0; k < n; k++)
            {
                int p = k;
                for (int r = k + 1; r < n; r++)
                    if (System.Math.Abs(a[r * n + k]) > System.Math.Abs(a[p * n + k]))
                        p = r;
                if (a[p * n + k] == 0)
                    throw new ArgumentException("The matrix is singular.");
                if (p != k)
                {
                    for (int c = 0; c < n; c++)
                    {
                        double t = a[k * n + c]; a[k * n + c] = a[p * n + c]; a[p * n + c] = t;
                    }
                    for (int c = 0; c < m; c++)
                    {
                        double t = x[k * m + c]; x[k * m + c] = x[p * m + c]; x[p * m + c] = t;
                    }
                }
                for (int r = k + 1; r < n; r++)
                {
                    double f = a[r * n + k] / a[k * n + k];
                    if (f == 0)
                        continue;
                    for (int c = k; c < n; c++)
                        a[r * n + c] -= f * a[k * n + c];
                    for (int c = 0; c < m; c++)
                        x[r * m + c] -= f * x[k * m + c];
                }
            }
            for (int k = n - 1; k >= 0; k--)
                for (int c = 0; c < m; c++)
                {
                    double v = x[k * m + c];
                    for (int j = k + 1; j < n; j++)
                        v -= a[k * n + j] * x[j * m + c];
                    x[k * m + c] = v / a[k * n + k];
                }
            return new Matrix(n, m, x, false);
        }

        /// <summary>
        /// The column 0, 1, ..., n-1.
        /// </summary>
        public static Matrix Enumerate(int n)
        {
            Matrix m = new Matrix(n, 1);
            for (int i = 0; i < n; i++)
                m.data[i] = i;
            return m;
        }

        public double[][] ToJaggedArray()
        {
            double[][] j = new double[rows][];
            for (int r = 0; r < rows; r++)
            {
                j[r] = new double[cols];
                Array.Copy(data, r * cols, j[r], 0, cols);
            }
            return j;
        }

        /// <summary>
        /// The elements row by row, eight bytes each, as MatrixSerializer stores them.
        /// </summary>
        public byte[] ToByteArray()
        {
            byte[] b = new byte[Buffer.ByteLength(data)];
            Buffer.BlockCopy(data, 0, b, 0, b.Length);
            return b;
        }

        #endregion

        #region Changes in place

        public Matrix Fill(double value)
        {
            for (int i = 0; i < data.Length; i++)
                data[i] = value;
            return this;
        }

        /// <summary>
        /// Fills with uniform values from [-NoiseLevel, NoiseLevel].
        /// </summary>
        public Matrix Randomize()
        {
            lock (random)
                return Randomize(random);
        }

        /// <summary>
        /// Randomize with a seed, so the same seed gives the same values.
        /// </summary>
        public Matrix Randomize(int seed)
        {
            return Randomize(new Random(seed));
        }

        Matrix Randomize(Random rnd)
        {
            for (int i = 0; i < data.Length; i++)
                data[i] = (rnd.NextDouble() * 2 - 1) * noise;
            return this;
        }

        /// <summary>
        /// Puts the rows (rows true) or columns (rows false) in a random order given by seed.
        /// </summary>
        public Matrix Shuffle(bool rows, int seed)
        {
            Random rnd = new Random(seed);
            int n = rows ? this.rows : cols;
            for (int i = n - 1; i > 0; i--)
            {
                int j = rnd.Next(i + 1);
                if (rows)
                    Swap(i * cols, j * cols, 1, cols);
                else
                    Swap(i, j, cols, this.rows);
            }
            return this;
        }

        /// <summary>
        /// Reverses the order of the rows.
        /// </summary>
        public Matrix FlipRows()
        {
            for (int i = 0, j = rows - 1; i < j; i++, j--)
                Swap(i * cols, j * cols, 1, cols);
            return this;
        }

        void Swap(int a, int b, int step, int count)
        {
            for (int k = 0; k < count; k++, a += step, b += step)
            {
                double t = data[a];
                data[a] = data[b];
                data[b] = t;
            }
        }

        public Matrix Abs()
        {
            for (int i = 0; i < data.Length; i++)
                data[i] = System.Math.Abs(data[i]);
            return this;
        }

        public Matrix Exp()
        {
            for (int i = 0; i < data.Length; i++)
                data[i] = System.Math.Exp(data[i]);
            return this;
        }

        public Matrix Sign()
        {
            for (int i = 0; i < data.Length; i++)
                data[i] = System.Math.Sign(data[i]);
            return this;
        }

        /// <summary>
        /// Clips every element to [min, max].
        /// </summary>
        public Matrix Limit(double min, double max)
        {
            for (int i = 0; i < data.Length; i++)
                data[i] = System.Math.Max(min, System.Math.Min(max, data[i]));
            return this;
        }

        public Matrix Plus(Matrix m)
        {
            m = Spread(m);
            for (int i = 0; i < data.Length; i++)
                data[i] += m.data[i];
            return this;
        }

        public Matrix Plus(double d)
        {
            for (int i = 0; i < data.Length; i++)
                data[i] += d;
            return this;
        }

        public Matrix Minus(Matrix m)
        {
            m = Spread(m);
            for (int i = 0; i < data.Length; i++)
                data[i] -= m.data[i];
            return this;
        }

        public Matrix Minus(double d)
        {
            return Plus(-d);
        }

        /// <summary>
        /// Replaces this matrix by m minus this matrix.
        /// </summary>
        public Matrix PreMinus(Matrix m)
        {
            SameSize(m);
            for (int i = 0; i < data.Length; i++)
                data[i] = m.data[i] - data[i];
            return this;
        }

        public Matrix Product(double d)
        {
            for (int i = 0; i < data.Length; i++)
                data[i] *= d;
            return this;
        }

        /// <summary>
        /// Multiplies element by element.
        /// </summary>
        public Matrix Pointprod(Matrix m)
        {
            m = Spread(m);
            for (int i = 0; i < data.Length; i++)
                data[i] *= m.data[i];
            return this;
        }

        public Matrix DivideBy(double d)
        {
            return Product(1 / d);
        }

        /// <summary>
        /// Divides element by element.
        /// </summary>
        public Matrix DivideBy(Matrix m)
        {
            m = Spread(m);
            for (int i = 0; i < data.Length; i++)
                data[i] /= m.data[i];
            return this;
        }

        /// <summary>
        /// Maps the values of m linearly from [fromMin, fromMax] onto [toMin, toMax].
        /// </summary>
        public static Matrix Scale(Matrix m, double fromMin, double fromMax, double toMin, double toMax)
        {
            double k = (toMax - toMin) / (fromMax - fromMin);
            for (int i = 0; i < m.data.Length; i++)
                m.data[i] = (m.data[i] - fromMin) * k + toMin;
            return m;
        }

        /// <summary>
        /// Maps this matrix's smallest value to toMin and its largest to toMax.
        /// </summary>
        public Matrix Scale(double toMin, double toMax)
        {
            return Scale(this, Min(), Max(), toMin, toMax);
        }

        /// <summary>
        /// The element-wise operations take a row for every row (one value a column, as a layer's
        /// parameters against a batch of samples) and a column for every column; m must then
        /// have this size.
        /// </summary>
        Matrix Spread(Matrix m)
        {
            if (m.rows == 1 && m.cols == cols && rows != 1)
                m = Tile(m, rows, 1);
            else if (m.cols == 1 && m.rows == rows && cols != 1)
                m = Tile(m, 1, cols);
            SameSize(m);
            return m;
        }

        void SameSize(Matrix m)
        {
            if (m.rows != rows || m.cols != cols)
                throw new ArgumentException("Matrix dimensions must agree: " + rows + "x" + cols + " and " + m.rows + "x" + m.cols + ".");
        }

        #endregion

        #region Values

        public static Matrix Pow(Matrix m, double p)
        {
            Matrix r = m.MClone();
            for (int i = 0; i < r.data.Length; i++)
                r.data[i] = System.Math.Pow(r.data[i], p);
            return r;
        }

        public static Matrix Sqrt(Matrix m)
        {
            return Pow(m, 0.5);
        }

        /// <summary>
        /// The sum of all elements.
        /// </summary>
        public double Sum()
        {
            double s = 0;
            foreach (double d in data)
                s += d;
            return s;
        }

        public static double Sum(Matrix m)
        {
            return m.Sum();
        }

        /// <summary>
        /// Sums each column into a 1-by-Columns row (rows true) or each row into a Rows-by-1
        /// column (rows false).
        /// </summary>
        public Matrix Sum(bool rows)
        {
            return Fold(rows, 0, (a, b) => a + b);
        }

        public static Matrix Sum(bool rows, Matrix m)
        {
            return m.Sum(rows);
        }

        /// <summary>
        /// Like Sum(bool) with products.
        /// </summary>
        public Matrix Prod(bool rows)
        {
            return Fold(rows, 1, (a, b) => a * b);
        }

        Matrix Fold(bool rows, double start, Func<double, double, double> f)
        {
            Matrix m = rows ? new Matrix(1, cols, start) : new Matrix(this.rows, 1, start);
            for (int r = 0; r < this.rows; r++)
                for (int c = 0; c < cols; c++)
                    m.data[rows ? c : r] = f(m.data[rows ? c : r], data[r * cols + c]);
            return m;
        }

        public double Max()
        {
            double m = double.NegativeInfinity;
            foreach (double d in data)
                m = System.Math.Max(m, d);
            return m;
        }

        public double Min()
        {
            double m = double.PositiveInfinity;
            foreach (double d in data)
                m = System.Math.Min(m, d);
            return m;
        }

        /// <summary>
        /// The smallest and largest element.
        /// </summary>
        public void Bounds(out double min, out double max)
        {
            min = Min();
            max = Max();
        }

        /// <summary>
        /// The smallest and largest element of each column.
        /// </summary>
        public void Bounds(out double[] min, out double[] max)
        {
            min = new double[cols];
            max = new double[cols];
            for (int c = 0; c < cols; c++)
            {
                min[c] = double.PositiveInfinity;
                max[c] = double.NegativeInfinity;
                for (int r = 0; r < rows; r++)
                {
                    min[c] = System.Math.Min(min[c], data[r * cols + c]);
                    max[c] = System.Math.Max(max[c], data[r * cols + c]);
                }
            }
        }

        public bool HasNan()
        {
            return Array.Exists(data, double.IsNaN);
        }

        public bool HasInfinity()
        {
            return Array.Exists(data, double.IsInfinity);
        }

        #endregion

        #region Operators

        public static Matrix operator +(Matrix a, Matrix b)
        {
            return a.MClone().Plus(b);
        }

        public static Matrix operator +(Matrix a, double d)
        {
            return a.MClone().Plus(d);
        }

        public static Matrix operator +(double d, Matrix a)
        {
            return a.MClone().Plus(d);
        }

        public static Matrix operator -(Matrix a, Matrix b)
        {
            return a.MClone().Minus(b);
        }

        public static Matrix operator -(Matrix a, double d)
        {
            return a.MClone().Plus(-d);
        }

        public static Matrix operator -(double d, Matrix a)
        {
            return a.MClone().Product(-1).Plus(d);
        }

        public static Matrix operator -(Matrix a)
        {
            return a.MClone().Product(-1);
        }

        /// <summary>
        /// The matrix product.
        /// </summary>
        public static Matrix operator *(Matrix a, Matrix b)
        {
            if (a.cols != b.rows)
                throw new ArgumentException("Matrix dimensions must agree: " + a.rows + "x" + a.cols + " times " + b.rows + "x" + b.cols + ".");
            Matrix m = new Matrix(a.rows, b.cols);
            for (int r = 0; r < a.rows; r++)
                for (int k = 0; k < a.cols; k++)
                {
                    double v = a.data[r * a.cols + k];
                    for (int c = 0; c < b.cols; c++)
                        m.data[r * b.cols + c] += v * b.data[k * b.cols + c];
                }
            return m;
        }

        public static Matrix operator *(Matrix a, double d)
        {
            return a.MClone().Product(d);
        }

        public static Matrix operator *(double d, Matrix a)
        {
            return a.MClone().Product(d);
        }

        /// <summary>
        /// Element by element, see DivideBy(Matrix).
        /// </summary>
        public static Matrix operator /(Matrix a, Matrix b)
        {
            return a.MClone().DivideBy(b);
        }

        public static Matrix operator /(Matrix a, double d)
        {
            return a.MClone().DivideBy(d);
        }

        /// <summary>
        /// The element by element product.
        /// </summary>
        public static Matrix operator &(Matrix a, Matrix b)
        {
            return a.MClone().Pointprod(b);
        }

        /// <summary>
        /// b below a.
        /// </summary>
        public static Matrix operator |(Matrix a, Matrix b)
        {
            return Concat(false, a, b);
        }

        /// <summary>
        /// True when both are the same matrix: the same data array and sizes.
        /// </summary>
        public static bool operator ==(Matrix a, Matrix b)
        {
            return a.data == b.data && a.rows == b.rows && a.cols == b.cols;
        }

        public static bool operator !=(Matrix a, Matrix b)
        {
            return !(a == b);
        }

        #endregion

        #region Text

        public override string ToString()
        {
            return Text(" ");
        }

        /// <summary>
        /// One line for each row, the values separated by tabs.
        /// </summary>
        public string ToTabedString()
        {
            return Text("\t");
        }

        string Text(string separator)
        {
            StringBuilder sb = new StringBuilder();
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    if (c > 0)
                        sb.Append(separator);
                    sb.Append(data[r * cols + c]);
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }

        #endregion
    }
}
