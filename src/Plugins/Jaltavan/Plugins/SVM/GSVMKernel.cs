namespace Jaltavan.Plugins.SVM
{
    /// <summary>
    /// A kernel the designer offers for a Kernel Adatron SVM: the kernels with a settings panel.
    /// </summary>
    public interface GSVMKernel : SVMKernel
    {
    }
}
