namespace Jaltavan.Core
{
    /// <summary>
    /// A view that is not redrawn on every change of what it shows, but when it is told to:
    /// ReDraw repaints it completely, SyncGui brings it in step with its components (the
    /// designer's guardian timer calls it on the GUI thread).
    /// </summary>
    public interface DeSynced
    {
        void ReDraw();
        void SyncGui();
    }
}
