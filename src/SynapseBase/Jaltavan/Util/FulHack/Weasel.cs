/*
 * Declares one method returning an array of System.Reflection.AssemblyName values.
 */
using System.Reflection;
namespace Jaltavan.Util.FulHack {
    public interface Weasel {
        AssemblyName[] LoadedAssemblies();
    }
}
