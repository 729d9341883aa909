namespace Jaltavan.Maths
{
    /// <summary>
    /// The constant denoting everything to the end of a range. Multiple in scope and use :)
    /// </summary>
    public struct End
    {
        public static End e; 
        /// <summary>
        /// Any End value converts to the Matrix.End marker, so e can be used wherever an int index
        /// meaning "to the end" is expected.
        /// </summary>
        public static implicit operator int(End e)
        {
            return Matrix.End;
        }
    }

    /// <summary>
    /// A struct representing a matrix' dimension consisting of rows and columns.
    /// </summary>
    public struct Dim
    {
        public Dim(int r, int c)
        {
            R = r; C = c;
        }

        /// <summary>
        /// Takes the matrix's sizes at construction and does not follow later changes to the
        /// matrix.
        /// </summary>
        public Dim(Matrix m)
        {
            R = m.Rows; C = m.Columns;
        }

        /// <summary>
        /// Number of rows
        /// </summary>
        public int R;

        /// <summary>
        /// Number of columns
        /// </summary>
        public int C;
    }
}
