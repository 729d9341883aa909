/*
 * Returns the names of assemblies loaded in the AppDomain where a Mole lives; as a
 * MarshalByRefObject, it answers callers in other domains through a proxy.
 */
namespace Jaltavan.Plugins.PostProcess.Deployment
{
    public class Mole : System.MarshalByRefObject, Jaltavan.Util.FulHack.Weasel
    {
        public System.Reflection.AssemblyName[] LoadedAssemblies()
        {
            System.Reflection.Assembly[] assemblies = System.AppDomain.CurrentDomain.GetAssemblies();
            // Sized from the snapshot above, so one name is returned per assembly, in the same
            // order.
            System.Reflection.AssemblyName[] list = new System.Reflection.AssemblyName[assemblies.Length];
            for (int i = 0; i < assemblies.Length; i++)
            {
                list[i] = assemblies[i].GetName();
            }

            return list;
        }

    }
}
