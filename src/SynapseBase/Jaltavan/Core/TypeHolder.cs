/*
 * Keeps a registry of Types in the static LoadedTypes list, filled by Load from assembly and type
 * names or by Add. Lookups by full name create instances through Activator and note each
 * handed-out type in Requested. Other lookups return every loaded type that matches an interface,
 * a set of interfaces, or a class and its subclasses. Load does not throw for a type that cannot
 * be resolved; it records the failure in the per-instance events list, which callers read through
 * GetEvents. The class derives from MarshalByRefObject, so its instance methods can be called
 * through a proxy from another application domain, while the static lists belong to the domain the
 * code runs in.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Jaltavan.Core
{
	public class TypeHolder : MarshalByRefObject
	{
		/// <summary>
		/// Shared by every instance in the domain; Add and Load append without checking for
		/// duplicates, so a type added twice is also returned twice by GetTypes.
		/// </summary>
		static public List<Type> LoadedTypes=new List<Type>();
		/// <summary>
		/// Each entry pairs the assembly and type name that failed with the exception caught while
		/// resolving it.
		/// </summary>
		public List<KeyValuePair<KeyValuePair<AssemblyName,string>, object>> events;
		/// <summary>
		/// Set before each GetType attempt so that the catch block knows which pair failed.
		/// </summary>
		private KeyValuePair<AssemblyName, string> currentPair;
		
		/// <summary>
		/// Maps an assembly's simple name to the full names of the types handed out from it; the
		/// int values are always 0, so each inner dictionary works as a set.
		/// </summary>
		static public Dictionary<string,Dictionary<string,int>> Requested=new Dictionary<string,Dictionary<string,int>>();


		public Dictionary<string, Dictionary<string,int>> GetRequested()
		{
			return Requested;
		}
		public TypeHolder()
		{
			events = new List<KeyValuePair<KeyValuePair<AssemblyName,string>, object>>();
		}
		public static object GetInstance(string className)
		{
			object instance = null;
			Dictionary<string,int> types;
			Type theType;
			// The first matching entry that is neither abstract nor an interface wins; a matching
			// abstract entry, or one whose construction throws, is skipped and the search goes on,
			// and null is returned when nothing is created.
			for (int i = 0; i < LoadedTypes.Count; i++)
			{
				if (LoadedTypes[i].FullName == className)
				{
					try
					{
						theType=LoadedTypes[i];
						if (theType.IsAbstract || theType.IsInterface)
						{

						}
						else
						{
							if (!Requested.TryGetValue(theType.Assembly.GetName().Name, out types))
								Requested[theType.Assembly.GetName().Name] = types = new Dictionary<string, int>();

							// Recorded before CreateInstance, so a type whose constructor throws
							// still appears in Requested.
							types[theType.FullName] = 0;
							instance = Activator.CreateInstance(LoadedTypes[i]);
							break;
						}
					}
					catch(Exception e)
					{
						Console.WriteLine(e.ToString());
					}
				}
			}
			return instance;
		}

		/// <summary>
		/// Loads the assembly from the path on every call and does not touch LoadedTypes or
		/// Requested; an unknown class name leaves theType null, the property access then throws
		/// inside the try, and null is returned.
		/// </summary>
		public static object GetInstance(string className, string assemblyPath)
		{
			object instance = null;
			try
			{
				Assembly r = Assembly.LoadFrom(assemblyPath);
				Type theType = r.GetType(className);
				if (theType.IsAbstract || theType.IsInterface || theType.ContainsGenericParameters)
				{

				}
				else
				{
					instance = Activator.CreateInstance(theType);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
			}
			return instance;
		}

		/// <summary>
		/// Matches on full name only, with no abstract check, and records the type in Requested
		/// just as GetInstance does.
		/// </summary>
		public static Type GetType(string classname)
		{
			Dictionary<string, int> types;
			foreach (Type t in LoadedTypes)
			{
				if (t.FullName == classname)
				{
					if(!Requested.TryGetValue(t.Assembly.GetName().Name,out types))
						Requested[t.Assembly.GetName().Name]=types=new Dictionary<string, int>();
					
					types[t.FullName] = 0;
					return t;
				}
			}
			return null;
		}


		/// <summary>
		/// Adds the type to the collection of loaded types.
		/// </summary>
		public void Add(Type t)
		{
			TypeHolder.LoadedTypes.Add(t);
		}

		public void Load(Dictionary<AssemblyName, List<string>> assemblies)
		{
			Assembly current;
			foreach (KeyValuePair<AssemblyName, List<string>> asDef in assemblies)
			{
				// Assembly.Load sits outside the try, so a missing assembly throws out of Load and
				// SysLib.InitLib is not reached; a missing type throws only inside the try,
				// because GetType is called with throwOnError true, and is logged in events.
				current = Assembly.Load(asDef.Key);
				foreach (string t in asDef.Value)
				{
					try
					{
						currentPair=new KeyValuePair<AssemblyName, string>(asDef.Key, t);
						TypeHolder.LoadedTypes.Add(current.GetType(t, true));
					}
					catch(Exception e)
					{
						events.Add(new KeyValuePair<KeyValuePair<AssemblyName, string>, object>(currentPair,e));
					}
				}
			}
			// Runs only after every listed assembly has been processed.
			SysLib.InitLib();
		}
        public void InitLib()
        {
            SysLib.InitLib();
        }
		public static object GetInstance(Type objType)
		{
			object instance = null;
			try
			{
				if (objType.IsAbstract || objType.IsInterface || objType.ContainsGenericParameters)
				{

				}
				else
				{
					instance = Activator.CreateInstance(objType);
				}
			}
			catch(Exception e)
			{
				Console.WriteLine(e.ToString());
			}
			return instance;
		}

		/// <summary>
		/// Common initialization request in Music
		/// </summary>
		public static Type[] GetTypeIntersection(params Type[] iface)
		{
			List<string> front = new List<string>();
			for (int i = 0; i < iface.Length; i++)
			{
				front.Add(iface[i].FullName);
			}
			return GetTypeIntersection(front.ToArray());
		}
		/// <summary>
		/// A type is kept only when it implements every named interface, compared by full name;
		/// with an empty list every loaded type is kept. Example: for two names and a type
		/// implementing only the first, addme turns false and stays false.
		/// </summary>
		public static Type[] GetTypeIntersection(params string[] strInterface)
		{
			List<Type> front = new List<Type>();
			for (int i = 0; i < LoadedTypes.Count; i++)
			{
				bool addme = true;
				for (int j = 0; j < strInterface.Length; j++)
				{
					if (HasInterface(LoadedTypes[i], strInterface[j]))
					{
						addme = addme ? true : addme;
					}
					else
					{
						addme = false;
					}
				}
				if (addme)
				{
					front.Add(LoadedTypes[i]);
				}
			}
			return front.ToArray();
		}

		public static bool HasInterface(Type tps, string name)
		{
			Type[] iface = tps.GetInterfaces();
			foreach (Type t in iface)
			{
				if (t.FullName == name)
				{
					return true;
				}
			}
			return false;
		}

		public static Type[] GetTypes(Type iface)
		{
			return GetTypes(iface.FullName);
		}

		public static Type[] GetTypes(string strInterface)
		{
			List<Type> front = new List<Type>();
			for (int i = 0; i < LoadedTypes.Count; i++)
			{
				// Matches either an implemented interface or the type itself or any base class, so
				// a class name returns that class and its subclasses.
				if (HasInterface(LoadedTypes[i], strInterface) || FindDaddy(strInterface, LoadedTypes[i]))
				{
					front.Add(LoadedTypes[i]);
				}
			}
			return front.ToArray();
		}

		/// <summary>
		/// Walks up BaseType until the name matches, the chain ends in null, or Object is reached;
		/// an interface has a null BaseType, so it matches only its own name.
		/// </summary>
		private static bool FindDaddy(string daddyname, Type t)
		{
			if (t == null)
				return false;
			if (daddyname == t.FullName)
				return true;
			if (t == typeof(Object))
				return false;
			return FindDaddy(daddyname,t.BaseType);
		}

		public List<KeyValuePair<KeyValuePair<AssemblyName, string>, object>> GetEvents()
		{
			return events;
		}
	}
}
