using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Security.Policy;
using System.Runtime.Remoting;

using Jaltavan.Synapse;
using Jaltavan.Core;

namespace Jaltavan.Synapse
{
	/// <summary>
	/// This class loads assemblies in a different default directory
	/// </summary>
	public class TypeLoader
	{
		private AppDomain appDomain;
		private RemoteLoader remoteLoader;

		public static event SingleEventHandler<string> TypeLoaded;

		public List<string> ExpandedDirList = new List<string>();

		/// <summary>
		/// Only loads the dlls from the defaultPlugDir or those dirs specified
		/// </summary>
		/// <param name="defaultPlugDir"></param>
		/// <param name="dirs"></param>
		/// <param name="recursive"></param>
		public TypeLoader(string defaultPlugDir, string[] dirs, bool recursive)
		{
			try
			{
				if (!Directory.Exists(defaultPlugDir))
				{
					throw new DirectoryNotFoundException("No Plugin directory found!");
				}

				// setup the temp appdomain
				AppDomainSetup setup = new AppDomainSetup();
				// The application base of the plugin domain is the parent of the current working
				// directory, not of the executable.
				DirectoryInfo dir = Directory.GetParent(Directory.GetCurrentDirectory());

				// synapse bin directory
				setup.ApplicationBase = dir.FullName;
				setup.ApplicationName = "Synapse";
				setup.PrivateBinPath = defaultPlugDir;
				// PrivateBinPath is a semicolon-separated list of probing folders, so every added
				// folder needs its own leading separator.
				setup.PrivateBinPath += ";" + dir.FullName + "\\bin";
				AppendDirsToBin(defaultPlugDir, ref setup);

				//appends the other dirs to the setup environment
				if (dirs != null)
				{
					for (int i = 0; i < dirs.Length; i++)
					{
						if (recursive)
						{
							setup.PrivateBinPath += ";" + dirs[i];
							AppendDirsToBin(dirs[i], ref setup);
						}
						else
						{
							// Without recursion the folder only goes on the probing path, not into
							// ExpandedDirList, so UpdatePlugins does not scan it for plugins.
							setup.PrivateBinPath += ";" + dirs[i];
						}
					}
				}

				// and run
				appDomain = AppDomain.CreateDomain("Plugins", null, setup);

				// The loader must exist before UpdatePlugins runs, because LoadAssembly calls it
				// in the plugin domain.
				remoteLoader = (RemoteLoader)appDomain.CreateInstanceAndUnwrap("SynapseBase", "Jaltavan.Synapse.RemoteLoader");

				UpdatePlugins();

				// and unload
				AppDomain.Unload(appDomain);
				appDomain = null;
			}
			catch (DirectoryNotFoundException e)
			{
				// A missing plugin folder is only logged, and the object is left without a domain
				// or loader.
				Console.WriteLine(e.Message);
			}
		}

		private void AppendDirsToBin(string root, ref AppDomainSetup setup)
		{
			DirectoryInfo dir = new DirectoryInfo(root);
			// The Contains checks keep each folder in the list once, even when roots overlap.
			if (!(ExpandedDirList.Contains(dir.FullName)))
			{
				ExpandedDirList.Add(dir.FullName);
			}
			if (dir.GetDirectories().Length > 0)
			{
				foreach (DirectoryInfo dinfo in dir.GetDirectories())
				{
					// Depth first: each subfolder's children are added to the probing path before
					// the subfolder itself.
					AppendDirsToBin(dinfo.FullName, ref setup);
					setup.PrivateBinPath += ";" + dinfo.FullName;
					if (!(ExpandedDirList.Contains(dinfo.FullName)))
					{
						ExpandedDirList.Add(dinfo.FullName);
					}
				}
			}
		}

		/// <summary>
		/// Loads all dlls from the defaultPlugDir as well as it's subdirs
		/// </summary>
		/// <param name="entryDir"></param>
		public TypeLoader(string entryDir, bool recursive)
			: this(entryDir, null, recursive)
		{ }

		/// <summary>
		/// Looks for plugins in the folders given in the Expanded dir List
		/// </summary>
		public void UpdatePlugins()
		{
			string[] files;
			List<Type> types = new List<Type>();
			Type[] types2 = null;

			for (int i = 0; i < ExpandedDirList.Count; i++)
			{
				try
				{
					// Only top-level files are read here, since subfolders appear in the list
					// themselves.
					files = System.IO.Directory.GetFiles(ExpandedDirList[i], "*.dll");
					foreach (string file in files)
					{
						try
						{
							List<string> loadedTypes = LoadAssembly(file);
							for (int j = 0; j < loadedTypes.Count; j++)
							{
								// create the types
								object obj = TypeHolder.GetInstance(loadedTypes[j], file);
								if (obj != null)
								{
									types.Add(obj.GetType());
								}
								if (obj is NamedItem)
								{
									OnTypeLoaded((obj as NamedItem).Name);
								}
							}
						}
						catch (Exception e)
						{
							// A failure skips the remaining types of this file but not the other
							// files.
							Console.WriteLine("CallLoadass3: " + e.Message);
						}
					}
					// The copy is rebuilt from the growing list after each folder, so the last
					// copy holds every type found.
					types2 = new Type[types.Count];
					for (int j = 0; j < types.Count; j++)
						types2[j] = types[j];
				}
				catch (Exception e)
				{
					Console.WriteLine(e.Message);
				}
			}
			TypeHolder.LoadedTypes.AddRange(types2);
		}
		private void OnTypeLoaded(string p)
		{
			if (TypeLoaded != null)
			{
				try
				{
					// Exceptions from handlers are swallowed so that a subscriber cannot stop
					// loading.
					TypeLoaded(p);
				}
				catch { }
			}
		}
		/// <summary>
		/// Loads an assembly and returns a list of relevant plugins
		/// </summary>
		/// <param name="filename">The filename</param>
		/// <returns>A list of plugin fullnames or null if something went wrong</returns>
		public List<string> LoadAssembly(string filename)
		{
			return remoteLoader.LoadAssembly(filename);
		}

		/// <summary>
		/// Unloads the typeloader. This indicates that the plugin solution is finnished with this initialization.
		/// </summary>
		public void Unload()
		{
			if (appDomain != null)
			{
				AppDomain.Unload(appDomain);
			}
			appDomain = null;
		}

	}

	/// <summary>
	/// Loads plugin assemblies inside a separate appdomain.
	/// </summary>
	public class RemoteLoader: MarshalByRefObject
	{
		public RemoteLoader()
		{ }

		/// <summary>
		/// Loads an assembly and returns a List of relevant plugins.
		/// </summary>
		/// <param name="fullname">The file path.</param>
		/// <returns>A list containing all relevant plugins.</returns>
		public List<string> LoadAssembly(string fullname)
		{
			// Only the file name is used, so the assembly must be findable through the domain's
			// probing path.
			string name=Path.GetFileNameWithoutExtension(fullname);

			// Prepare the interface type
			Type plugIntType = typeof(IPlugin);
			Type plugIntTypeNo = typeof(NoPlugin);

			// The return value
			List<string> loadedPlugins = new List<string>();

			try
			{
				Assembly assembly = Assembly.Load(name);
				// Then we loop through all the types in the module
				foreach (Type type in assembly.GetTypes())
				{
					Type[] ints = type.GetInterfaces();
					// Interfaces are matched by full name; types that also implement NoPlugin, and
					// interfaces themselves, are skipped.
					if (type.GetInterface(plugIntType.FullName) != null
						&&(type.GetInterface(plugIntTypeNo.FullName)==null)
						&& !type.IsInterface)
						{
						loadedPlugins.Add(type.FullName);
					}
				}

			}
			catch (Exception e)
			{
				Console.WriteLine("Remote loader error: "+e);
			}
			// The list is never null; after an error it holds whatever was added before the
			// failure.
			return loadedPlugins;
		}
	}
}
