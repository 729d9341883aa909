/*
 * Merge takes an output name, a verbose flag and a variable number of strings.
 */
namespace Jaltavan.Util.FulHack {
    public interface AssMerger {
        void Merge(string outName, bool verbose, params string[] mgT);

    }
}
