/*
 * Builds new types at run time in a dynamic assembly and returns an instance of each. The
 * constructor creates the assembly first, so Make always has a module to define types in.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Jaltavan.Core {
	/// <summary>
	/// Used to generate objects in other application domains.
	/// </summary>
	public class RemoteLoader : MarshalByRefObject {
		AssemblyBuilder Assar;
		ModuleBuilder Bertil;

		/// <summary>
		/// Counter shared by type names and getter values; NewAssembly does not reset it.
		/// </summary>
		int i = 0;

		public RemoteLoader() {
			NewAssembly();
		}

		#region Assembly
		public void NewAssembly() {
			Assar = AppDomain.CurrentDomain.
				DefineDynamicAssembly(new AssemblyName("A" + Environment.TickCount), AssemblyBuilderAccess.Run);
			Bertil = Assar.DefineDynamicModule("body");
		}

		#endregion

		#region Generate Type

		public object Make(string name) {
			TypeBuilder t = Bertil.DefineType("D" + (i++), 
				System.Reflection.TypeAttributes.Public | 
				System.Reflection.TypeAttributes.Serializable, typeof(MarshalByRefObject));

			#region Create Methods
			MethodBuilder olla = t.DefineMethod("Olla", 
				MethodAttributes.Public, typeof(int), null);
			ILGenerator gen = olla.GetILGenerator();
			// The random value is fixed when the IL is emitted, so every call of Olla on one type
			// returns the same number.
			gen.Emit(OpCodes.Ldc_I4, new Random().Next());
			gen.Emit(OpCodes.Ret);
			#endregion

			#region Create Properties
			PropertyBuilder p = t.
				DefineProperty(name, PropertyAttributes.None, typeof(int), null);

			MethodBuilder getter = t.DefineMethod("get_" + name, 
				MethodAttributes.Public, typeof(int), null);
			ILGenerator getterIl = getter.GetILGenerator();
			// i was already incremented while naming the type, so the first type, D0, gets a
			// getter that returns 1.
			getterIl.Emit(OpCodes.Ldc_I4, i);
			getterIl.Emit(OpCodes.Ret);

			p.SetGetMethod(getter);
			#endregion

			Type type = t.CreateType();
			return type.Assembly.CreateInstance(type.FullName);
		}

		#endregion
	}
}
