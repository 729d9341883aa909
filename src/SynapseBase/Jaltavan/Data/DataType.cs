namespace Jaltavan.Data
{
    /// <summary>
    /// Kind of the values of a column, see <see cref="ColumnInfo"/>.
    /// </summary>
    public enum DataType
    {
        Other
    }
}
