namespace Jaltavan.Core
{
    /// <summary>
    /// A view that is not redrawn on every change of what it shows, but when it is told to.
    /// </summary>
    public interface DeSynced
    {
        void ReDraw();
    }
}
