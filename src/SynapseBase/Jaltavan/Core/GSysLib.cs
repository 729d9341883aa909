/*
 * Builds the GUI-side libraries that mirror the core SysLib libraries and keeps the two sides in
 * step. InitSys registers a few extra types, makes sure SysLib is loaded, and then fills each
 * static G* library. Some libraries come straight from TypeHolder; the others come from the core
 * libraries through GetTypes, which compiles a wrapper class at runtime for any core item that has
 * no GUI counterpart. DownMap then copies the GUI libraries back into the SysLib libraries and
 * records every type in the deployment type map. DownMap runs once at the end of InitSys and again
 * on every GlobalConfigChanged event.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Jaltavan.Functions;
using Jaltavan.Learning;
using Jaltavan.Core;
using Jaltavan.Data;
using System.Reflection;
using System.CodeDom.Compiler;
using System.IO;


namespace Jaltavan.Core
{
	/// <summary>
	/// Holds the singleton instance of all library within the GUI core. 
	/// </summary>
	public static class GSysLib 
	{
        /// <summary>
        /// Backing field for the Context property; it stays null until something assigns it.
        /// </summary>
        private static Context ctx = null;
        public static CoreSysLoader coreLoader = null;

        /// <summary>
        /// A dictionary that can translate between deploymt names and type names, used for serialization.
        /// </summary>
        public static XMLProducer.DeployTypeMaper DeploymentTypeMap
        {
            get { return typeMap; }
            set { typeMap = value; }  
        }

		/// <summary>
		/// Created when the class loads, so MapLib always has a map to write into; assigning
		/// DeploymentTypeMap swaps this field, and later DownMap calls write into the new map.
		/// </summary>
		static XMLProducer.DeployTypeMaper typeMap = new XMLProducer.DeployTypeMaper();

		/// <summary>
		/// These start as empty libraries so they are never null before InitSys runs; InitSys
		/// replaces each one with a new instance, so a reference taken earlier still points at the
		/// old, empty library.
		/// </summary>
		public static CompatiblesqueLibrary<Jaltavan.Learning.GUpdateRule> GUpdateRuleLib = new CompatiblesqueLibrary<Jaltavan.Learning.GUpdateRule>();
		public static CompatiblesqueLibrary<Jaltavan.Learning.GPropagator> GPropagatorLib = new CompatiblesqueLibrary<Jaltavan.Learning.GPropagator>();
        public static BasicLibrary<Jaltavan.Functions.GFunction> GFunctionLib = new BasicLibrary<Jaltavan.Functions.GFunction>();        
        public static BasicLibrary<GuiPlug> GuiPlugLib = new BasicLibrary<GuiPlug>();
        public static BasicLibrary<Jaltavan.Learning.GControlSystem> GControlSystemLib = new BasicLibrary<Jaltavan.Learning.GControlSystem>();
		public static BasicLibrary<Jaltavan.Data.GIOFormat> GIOFormatLib = new BasicLibrary<Jaltavan.Data.GIOFormat>();
		public static BasicLibrary<Jaltavan.Data.GInputFormat> GInputFormatLib = new BasicLibrary<Jaltavan.Data.GInputFormat>();
		public static BasicLibrary<Jaltavan.Data.GOutputFormat> GOutputFormatLib = new BasicLibrary<Jaltavan.Data.GOutputFormat>();
		public static BasicLibrary<Jaltavan.Data.GUnitFilter> GUnitFilterLib = new BasicLibrary<Jaltavan.Data.GUnitFilter>();
		public static BasicLibrary<UnitVisualizer> UnitVisualizerLib = new BasicLibrary<UnitVisualizer>();
		public static BasicLibrary<PostProcessor> PostProcessLib = new BasicLibrary<PostProcessor>();
		public static BasicLibrary<Jaltavan.Learning.BatchProcessor> BatchProcessorLib = new BasicLibrary<Jaltavan.Learning.BatchProcessor>();
        public static BasicLibrary<Jaltavan.Learning.Translator> TranslatiorLib = new BasicLibrary<Jaltavan.Learning.Translator>();
        public static BasicLibrary<Jaltavan.GLib.WizardStage> WizardLib = new BasicLibrary<Jaltavan.GLib.WizardStage>();

		
        /// <summary>
        /// Initiates the Syslib it self. Loas all the neccessary typs into the type holder and 
        /// laest ut the Gui relayed dll file. Also creats a gUI interface for any classes missing it.
        /// </summary>
        public static void InitSys()
        {
			// These types are added before any of the TypeHolder.GetTypes lookups below run.
			TypeHolder.LoadedTypes.Add(typeof(GNoInterpolator));
			TypeHolder.LoadedTypes.Add(typeof(GInterpolator));
			TypeHolder.LoadedTypes.Add(typeof(GNoInterpolatorPropagator));
			TypeHolder.LoadedTypes.Add(typeof(GInterpolatorPropagator));

			// GetTypes below reads SysLib.InputFormatLib, ControlSystemLib and the other core
			// libraries, so SysLib must be loaded first.
			if (!SysLib.IsLoaded)
				SysLib.InitLib();			

			// GUI-only kinds such as plugs, filters and visualizers have no core library, so they
			// are collected from TypeHolder by base type.
			GuiPlugLib = new BasicLibrary<GuiPlug>(TypeHolder.GetTypes(typeof(GuiPlug)));
			// Core-backed kinds are derived from the matching SysLib library, so they hold GUI
			// types or generated wrappers rather than plain core types.
			GInputFormatLib = new BasicLibrary<Jaltavan.Data.GInputFormat>(GetTypes<Jaltavan.Data.InputFormat, Jaltavan.Data.GInputFormat>(SysLib.InputFormatLib));
			GOutputFormatLib = new BasicLibrary<Jaltavan.Data.GOutputFormat>(GetTypes<Jaltavan.Data.OutputFormat, Jaltavan.Data.GOutputFormat>(SysLib.OutputFormatLib));
			GUnitFilterLib = new BasicLibrary<Jaltavan.Data.GUnitFilter>(TypeHolder.GetTypes(typeof(GUnitFilter)));
			GControlSystemLib = new BasicLibrary<GControlSystem>(GetTypes<Jaltavan.Learning.ControlSystem, Jaltavan.Learning.GControlSystem>(SysLib.ControlSystemLib));
			GControlSystemLib.DefaultClassName = ConfigManager.GetParam("Syslib_ControlSystem_Default");
			GFunctionLib = new BasicLibrary<Jaltavan.Functions.GFunction>(GetTypes<Jaltavan.Functions.Function, Jaltavan.Functions.GFunction>(SysLib.FunctionLib));
			GPropagatorLib = new CompatiblesqueLibrary<Jaltavan.Learning.GPropagator>(GetTypes<Jaltavan.Learning.Propagator, Jaltavan.Learning.GPropagator>(SysLib.PropagatorLib));
			GUpdateRuleLib = new CompatiblesqueLibrary<Jaltavan.Learning.GUpdateRule>(GetTypes<Jaltavan.Learning.UpdateRule, Jaltavan.Learning.GUpdateRule>(SysLib.UpdateRuleLib));
			
			UnitVisualizerLib = new BasicLibrary<UnitVisualizer>(TypeHolder.GetTypes(typeof(UnitVisualizer)));
			PostProcessLib = new BasicLibrary<PostProcessor>(TypeHolder.GetTypes(typeof(PostProcessor)));
			BatchProcessorLib = new BasicLibrary<BatchProcessor>(TypeHolder.GetTypes(typeof(BatchProcessor)));
            TranslatiorLib = new BasicLibrary<Translator>(TypeHolder.GetTypes(typeof(Translator)));
            WizardLib = new BasicLibrary<Jaltavan.GLib.WizardStage>(TypeHolder.GetTypes(typeof(Jaltavan.GLib.WizardStage)));
            
            // FilterFrameGui is added on top of whatever TypeHolder supplied for GUnitFilter.
            GUnitFilterLib.Add(typeof(FilterFrameGui));

            // The handler is subscribed before the first DownMap call, so later config changes
            // redo the mapping; calling InitSys again adds another subscription.
            ConfigManager.GlobalConfigChanged += DownMap;
            DownMap();
		}

		/// <summary>
		/// The downcasts run first, then MapLib registers the libraries. SysLib.ErrorMetricLib is
		/// never downcast, so it is mapped exactly as SysLib holds it.
		/// </summary>
		private static void DownMap()
		{
            DownCastLibrary(GControlSystemLib, SysLib.ControlSystemLib);
            DownCastLibrary(GFunctionLib, SysLib.FunctionLib);
            DownCastLibrary(GPropagatorLib, SysLib.PropagatorLib);
            DownCastLibrary(GUpdateRuleLib, SysLib.UpdateRuleLib);
            // Input and output formats use the inclusive copy, which puts back core formats that
            // have no GUI counterpart after loading.
            DownCastLibraryInclusive(GInputFormatLib, SysLib.InputFormatLib);
			DownCastLibraryInclusive(GOutputFormatLib, SysLib.OutputFormatLib);
            DownCastLibrary(GUnitFilterLib, SysLib.UnitFilterLib);

			MapLib(GuiPlugLib);
			MapLib(GControlSystemLib);
			MapLib(GFunctionLib);
			MapLib(GPropagatorLib);
			MapLib(GUpdateRuleLib);
			MapLib(GInputFormatLib);
			MapLib(GOutputFormatLib);
			MapLib(GUnitFilterLib);
			MapLib(SysLib.ErrorMetricLib);
		}

		/// <summary>
		/// Copies all the elements of one library to another, downcasting the elements inside of it. The orifginal elemants inside the target is removed.
		/// </summary>
		public static void DownCastLibrary<S, T> (BasicLibrary<S> src, BasicLibrary<T> trg) where S : T where T : NamedItem
		{
            // For each atom whose direct base type is the type of trg's current default, the
            // default class name is chosen. For T = Function the key is "Syslib_Function_Default":
            // ConfigManager is tried first, then SysConfig. If a value is found, both libraries
            // get it; if not, only src takes the atom's own full name.
            foreach (S item in src)
            {
                Atom atom = item as Atom;

                if (atom != null)
                {
                    if (atom.GetType().BaseType == trg.GetDefault().GetType())
                    {
                        string deflt = ConfigManager.GetParam("Syslib_" + typeof(T).Name + "_Default");
                        if (deflt == null)
                            deflt = SysConfig.GetParam("Syslib_" + typeof(T).Name + "_Default");
                        if (deflt != null)
                            src.DefaultClassName = trg.DefaultClassName = deflt;
                        else
                            src.DefaultClassName = atom.GetType().FullName;
                    }
                }
            }

			// Loads src's types into the core library after the default names have been set.
			trg.LoadItems(src.GetLibTypes());
		}

        /// <summary>
        /// Checks whether the library holds an atom of the Gui kind whose base type is the type of the given item.
        /// </summary>
        private static bool HasHigher<Base, Gui>(Base bclass, BasicLibrary<Base> lib)
            where Base : NamedItem
            where Gui : NamedItem
        {
            // Returns true at the first atom of the Gui kind whose GetBaseType equals bclass's
            // runtime type. For example, a core type X paired with a generated XGUI whose
            // GetBaseType returns typeof(X) counts as already wrapped.
            foreach (Base item in lib)
            {
                if (item is Atom && item is Gui)
                {
                    Atom atom = item as Atom;
                    Type itemType = bclass.GetType();
                    Type atomType = atom.GetBaseType();

                    if (itemType == atomType)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies all the elements of one library to another, downcasting the elements inside of it. 
        /// </summary>
        public static void DownCastLibraryInclusive<S, T>(BasicLibrary<S> src, BasicLibrary<T> trg) where S : T where T : NamedItem
        {
            // Before loading, this collects trg items that are not of type S and have no S wrapper
            // in trg; these are added back by type after LoadItems.
            List<T> higherRanked = new List<T>();
            foreach (T bclass in trg)
            {
                
                if (!HasHigher<T, S>(bclass, trg) && !(bclass is S))
                {
                    higherRanked.Add(bclass);
                }
            }

            foreach (S item in src)
            {
                Atom atom = item as Atom;

                if (atom != null)
                {
                    if (atom.GetType().BaseType == trg.GetDefault().GetType())
                    {
                        // Unlike DownCastLibrary, no config lookup is done here: the matching
                        // atom's full name becomes trg's default directly.
                        trg.DefaultClassName = atom.GetType().FullName;
                    }
                }
            }

            trg.LoadItems(src.GetLibTypes());
            // Items are added back by their runtime type, so they are stored as types rather than
            // as the instances that were collected.
            for (int i = 0; i < higherRanked.Count; i++)
            {
                trg.Add(higherRanked[i].GetType());
            }
        }

		/// <summary>
		/// A core item is used as-is when it already implements Gui. Otherwise a wrapper is
		/// compiled, but only for Propagator, UpdateRule, Function and ErrorMetric items that have
		/// no existing wrapper in the library. Any other non-GUI item, such as a plain input
		/// format, is left out of the result.
		/// </summary>
		private static Type[] GetTypes<Base, Gui>(BasicLibrary<Base> lib)
			where Base : NamedItem
			where Gui : NamedItem
		{
			List<Type> gtyps = new List<Type>();

            foreach (Base bclass in lib)
            {
                if (bclass is Gui)
                {
                    gtyps.Add(bclass.GetType());
                }
                else if (!HasHigher<Base, Gui>(bclass, lib)) 
                {
                    if (bclass is Propagator || bclass is UpdateRule || bclass is Function || bclass is ErrorMetric)
                    {
                        Type t = EnPod<Gui, Base>(bclass);
                        // When compilation fails EnPod returns null, and that item is simply
                        // dropped from the array.
                        if (t != null)
                            gtyps.Add(t);
                    }
                }
            }
            return gtyps.ToArray();
		}

		/// <summary>
		/// Generates C# source for a subclass of s's type that also implements T and
		/// SettingProvider, compiles it, and returns the new type. For a core type N.X the result
		/// is N.XGUI in namespace N.
		/// </summary>
		static Type EnPod<T, S>(S s)
		{

			// Create dynamically compiled class.
			CodeDomProvider CompiledClassType = new Microsoft.CSharp.CSharpCodeProvider();
			CompilerParameters CompilerParamaters = new CompilerParameters();
			CompilerParamaters.ReferencedAssemblies.Add("System.dll");
			// The generated code refers to types from SysLib's assembly, this assembly and s's
			// assembly, so all three are referenced.
			CompilerParamaters.ReferencedAssemblies.Add(Assembly.GetAssembly(typeof(SysLib)).ManifestModule.FullyQualifiedName);
			CompilerParamaters.ReferencedAssemblies.Add(Assembly.GetAssembly(typeof(GSysLib)).ManifestModule.FullyQualifiedName);

			Assembly assem = Assembly.GetAssembly(s.GetType());
			CompilerParamaters.ReferencedAssemblies.Add(assem.ManifestModule.FullyQualifiedName);
			AssemblyName[] refAsseb = assem.GetReferencedAssemblies();
			// Only DLL files in the directory of s's assembly are searched. A referenced assembly
			// is added when its file name matches, and the Contains check keeps a file from being
			// added twice.
			string[] asseblyFiles = Directory.GetFiles(Path.GetDirectoryName(new Uri(assem.CodeBase).LocalPath), "*.dll", SearchOption.TopDirectoryOnly);

			// Add all referenced assemblies as we don't know what's required.
			foreach (AssemblyName rAssem in refAsseb)
			{
				foreach (string findRef in asseblyFiles)
				{
					if (Path.GetFileNameWithoutExtension(findRef) == rAssem.Name && !CompilerParamaters.ReferencedAssemblies.Contains(findRef))
					{
						CompilerParamaters.ReferencedAssemblies.Add(findRef);
					}
				}
			}

			// The compiled assembly is written to a file rather than kept only in memory.
			CompilerParamaters.GenerateInMemory = false;
			CompilerParamaters.GenerateExecutable = false;
			String gtypename = s.GetType().Name + "GUI";
			string gtype = s.GetType().FullName;
			string gnamespace = s.GetType().Namespace;

			// The generated GetBaseType returns s's type, which is the value HasHigher compares
			// against, so later passes can see that this core type already has a wrapper. If s's
			// type is sealed, the source does not compile.
			string ClassCode =
				@"
                            using Jaltavan.Core;
                            using Jaltavan.Functions;
                            using Jaltavan.Learning;
                            using Jaltavan.Data;
                            using System;

                            namespace " + gnamespace + @" 
                            {

                               public class " + gtypename + @" :" + gtype + "," + typeof(T).FullName + ", Jaltavan.Settings.SettingProvider" +
	@"
                               { 
                                    SettingsFormatted settings;

	                                  public " + gtypename + @"()
		                              {
			                               settings = new GenericPodSettings<" + gtype + @">(this); 
					                  }

						              public SettingsFormatted SettingsObject
								      { 
 										   get { return settings; } 
									  } 

		                              public override Type GetBaseType()
						              {
							               return typeof(" + s.GetType().FullName + @");
						              }
								
									  public Jaltavan.Settings.SettingTable GetSettings()
								      { return new Jaltavan.Settings.SettingTable(); }
								}
                          }";

			CompilerResults res = CompiledClassType.CompileAssemblyFromSource(CompilerParamaters, ClassCode);

			// Compiler errors are discarded; the caller treats null as "no wrapper".
			if (res.Errors.HasErrors)
			{
				return null;
			}
			else
			{
				Assembly a = res.CompiledAssembly;
				// The lookup name is built from the same namespace and class name that were put
				// into the generated source.
				Type newtype = a.GetType(gnamespace + "." + gtypename);

				// Registering the type makes it visible to later TypeHolder.GetTypes lookups.
				TypeHolder.LoadedTypes.Add(newtype);
				return (newtype);
			}
		}

        /// <summary>
        /// Registers every item of a library in the deployment type map.
        /// </summary>
        private static void MapLib<type>(BasicLibrary<type> lib) where type : NamedItem
        {
            // Iterates over a ToArray copy of the library. XmlSerializable items are added through
            // AddFromXML; any other item adds its full type name with a null value, and only if
            // that name is not already present.
            foreach (type item in lib.ToArray())
            {
                if (item is XmlSerializable)
                    typeMap.AddFromXML((XmlSerializable)(object)item);
                else if (!((Dictionary<string, string>)typeMap).ContainsKey(item.GetType().FullName))
                    ((Dictionary<string, string>)typeMap).Add(item.GetType().FullName, null);
            }
        }

        /// <summary>
        /// Sets the easy acess context for the GitUI.
        /// </summary>
        public static Context Context
        {
            // Shared static context, read and written through this property.
            get { return ctx; }
            set { ctx = value; }
        }

	}
}
