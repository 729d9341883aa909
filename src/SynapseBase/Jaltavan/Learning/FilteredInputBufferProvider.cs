using Jaltavan.Core;

namespace Jaltavan.Learning
{
    /// <summary>
    /// Used by layers that back-propagate.  Like the InputBuffer, but after the filter.
    /// </summary>
    public interface FilteredInputBufferProvider
    {
        /// <summary>
        /// Matrix/matrices with ( pattern length=rows, sensor number=columns )than have been filtered by filter
        /// </summary>
        Signal FilteredInputBuffer
        {
            // Unlike InputBuffer this holds the values after filtering, so it is the input that
            // matches the gradient actually used.
            get;
        }
    }
}
