namespace Jaltavan.Core
{
    /// <summary>
    /// A view that is not brought up to date on every change of what it shows, but when it is
    /// told to: SyncGui takes in the changes, ReDraw draws anew.
    /// </summary>
    public interface DeSynced
    {
        void ReDraw();

        void SyncGui();
    }
}
