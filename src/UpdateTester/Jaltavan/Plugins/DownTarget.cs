/*
 * Plain record for one update entry parsed from the server reply, including download status and
 * whether the download checked out.
 */
namespace Jaltavan.Plugins
{
    public class DownTarget
    {
        internal string url;
        internal string target;
        internal string filename;
        internal string action;
        internal string description;
        internal int size;
        internal bool core;
        internal bool correct;
    }
}
