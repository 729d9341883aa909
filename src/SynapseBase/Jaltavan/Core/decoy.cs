namespace Jaltavan.Core
{
	/// <summary>
    /// A dummy type that cannot be used as anything useful.
    /// </summary>
    public interface Decoy
    {
        /// <summary>
        /// The only member of this dummy contract.
        /// </summary>
        int Olla();
    }

}
