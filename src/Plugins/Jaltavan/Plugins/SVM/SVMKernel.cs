namespace Jaltavan.Plugins.SVM
{
    /// <summary>
    /// Summary description for SVMKernel.
    /// </summary>
    public interface SVMKernel : Jaltavan.Core.NamedItem
    {
        /// <summary>
        /// Takes two samples whose Data arrays are expected to be float arrays of matching length.
        /// </summary>
        float Evalute(SVMSample inst1, SVMSample inst2);
    }
}
