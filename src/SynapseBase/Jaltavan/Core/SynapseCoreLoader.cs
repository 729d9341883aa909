using System;

namespace Jaltavan.Core
{
	/// <summary>
	/// The designer's own origin of the core system. LoadSystem builds the system libraries and
	/// their GUI counterparts from the types the TypeLoader has loaded, which every component list
	/// of the designer is filled from. Synapse.SystemInit registers this type after the plug-ins,
	/// so a loader that a plug-in brings is found first.
	/// </summary>
	public class SynapseCoreLoader : CoreSysLoader
	{
		/// <summary>
		/// Loads SysLib and GSysLib and makes this the core loader of GSysLib. A failure while
		/// building the libraries aborts the load.
		/// </summary>
		public LoadInfo LoadSystem()
		{
			GSysLib.coreLoader = this;
			try
			{
				GSysLib.InitSys();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				return LoadInfo.LoadAborted;
			}
			return SysLib.IsLoaded ? LoadInfo.LoadDone : LoadInfo.LoadDesynch;
		}

		/// <summary>
		/// The system definitions: the system XML the designer merges into SysConfig at start.
		/// </summary>
		public string GetCodeDefs()
		{
			return Jaltavan.Properties.Resources.Synapse;
		}

		/// <summary>
		/// The assembly qualified name of the loaded type with the given GUID, or null.
		/// </summary>
		public string GetDefinition(Guid key)
		{
			foreach (Type t in TypeHolder.LoadedTypes)
			{
				if (t.GUID == key)
					return t.AssemblyQualifiedName;
			}
			return null;
		}
	}
}
