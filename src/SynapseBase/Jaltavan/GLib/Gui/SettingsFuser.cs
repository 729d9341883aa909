using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Reflection.Emit;

using System;
using System.Collections;

namespace Jaltavan.GLib.Gui
{
	/// <summary>
	/// Builds runtime types whose properties expose the values of a settings table.
	/// </summary>
	public class SettingsFuser
	{
		#region members

		/// <summary>
		/// Maps each primitive value type to the ldind opcode that reads it through the pointer
		/// left by unbox in an emitted getter.
		/// </summary>
		Dictionary<Type, OpCode> typeHash;

		SettingsTable settings;

		AppDomain theDomain;
		AssemblyName theAsmName;
		AssemblyBuilder assemblyBuilder;
		ModuleBuilder moduleBuilder;
		string typeName = "DefType";

		#endregion

		#region Constructor

		/// <summary>
		/// Types are built before the assembly exists, so InitTypes must run before any fusing.
		/// </summary>
		public SettingsFuser()
		{
			InitTypes();
			InitAssembly();
		}


		#region Initialization

		/// <summary>
		/// A fresh run-only dynamic assembly; calling this again starts a new module that later
		/// types are defined in.
		/// </summary>
		void InitAssembly()
		{
			theDomain = AppDomain.CurrentDomain;

			theAsmName = new AssemblyName();
			theAsmName.Name = "TempAssembly";

			assemblyBuilder = theDomain.DefineDynamicAssembly(
				theAsmName, AssemblyBuilderAccess.Run);

			moduleBuilder = assemblyBuilder.DefineDynamicModule("TempModule");
		}


		#endregion

		#region Fusing

		public object[] FuseSettings(SettingsTable[] setts)
		{
			object[] retVal = new object[setts.Length];

			for(int i = 0; i < retVal.Length; i++)
			{
				retVal[i] = FuseSettings(setts[i]);
			}

			return retVal;
		}

		/// <summary>
		/// Each call defines a new public type with a random name, builds one instance and fills
		/// its hidden table with the current setting values.
		/// </summary>
		public object FuseSettings(SettingsTable Settings)
		{
			// The random suffix keeps type names distinct inside one module; a repeated number
			// would make DefineType fail.
			typeName = "Crap" + rrn.Next();
			this.settings = Settings;

			TypeBuilder tb = moduleBuilder.DefineType(
				typeName, TypeAttributes.Public);

			// create the field table
			FieldBuilder hash = tb.DefineField("table", typeof(Hashtable), 
				FieldAttributes.Private);

			// create the methodes to get and set the field table
			CreateHashMethod(tb.DefineProperty("Hash", PropertyAttributes.None, 
			                                   typeof(Hashtable), new Type[0]), 
			                 tb, hash);

			// the default properties for reset
			Hashtable ht = new Hashtable();
			FusingPropertySetting fp;
			Hashtable usedNames = new Hashtable();
			string propName;
			
			// add the property for each setting
			foreach(int guid in settings.Keys)
			{
				// Every setting value must be non-null, since its runtime type becomes the
				// property type.
				fp = settings[guid];
				ht[guid] = fp.Value;
				// Padding the name with spaces per category keeps names of settings with equal
				// names but different categories apart.
				propName = fp.Name + GetBlankHash(fp.Category);
				while(usedNames.Contains(propName))
					propName += " ";
				usedNames[propName] = true;
				EmitProperty(tb, hash, fp, propName);
			}

			// Finally, create the type
			Type objType = tb.CreateType();
			ConstructorInfo constructor = 
				objType.GetConstructor(new Type[0]);

			// The emitted type has no explicit constructor, so the default parameterless one is
			// used.
			object r = constructor.Invoke(new object[0]);

			PropertyInfo p = objType.GetProperty("Hash");

			// The table must be set before any property is read, or the emitted getters load a
			// null field.
			p.SetValue(r, ht, null);

			// Once the current assembly holds more than 50 types, later calls define types in a
			// new assembly.
			if(objType.Assembly.GetTypes().Length > 50)
			{
				InitAssembly();
			}

			return r;
		}

		/// <summary>
		/// Returns spaces: one per character of the category plus (first + 2 * middle) / last
		/// character codes. For "ab", 2 + (97 + 2*98)/98 = 4 spaces.
		/// </summary>
		private string GetBlankHash(string category)
		{
			// no reason to use a complex hash
			// we just need it to be unique and it works by the name
			string retVal = "";

			if(category == null)
				return retVal;

			for(int i = 0; i < category.Length; i++)
				retVal += " ";

			// An empty category throws here.
			int hash1 = category[0];
			int hash2 = category[category.Length / 2];
			int hash3 = category[category.Length - 1];

			int hash = (hash1 + (hash2 * 2)) / hash3;

			for(int i = 0; i < hash; i++)
				retVal += " ";

			return retVal;
		}

		/// <summary>
		/// Adds the non-browsable Hash property so the table can be read and replaced through
		/// reflection without showing in a property editor.
		/// </summary>
		private void CreateHashMethod(PropertyBuilder propBuild, TypeBuilder typeBuild, FieldBuilder hash)
		{
			MethodBuilder methodBuilder;

			methodBuilder = typeBuild.DefineMethod("GetHash", 
				(MethodAttributes.Public), typeof(Hashtable), new Type[0]);

			ILGenerator ilGenerator = methodBuilder.GetILGenerator();

			// Load the hashtable field
			ilGenerator.Emit(OpCodes.Ldarg_0);
			ilGenerator.Emit(OpCodes.Ldfld, hash);
			ilGenerator.Emit(OpCodes.Ret);

			MethodBuilder setMethodBuilder = typeBuild.DefineMethod("SetHash", 
				(MethodAttributes.Public), null, new Type[1]{typeof(Hashtable)});

			ilGenerator = setMethodBuilder.GetILGenerator();

			// Load the hashtable field
			ilGenerator.Emit(OpCodes.Ldarg_0);

			// Load the new value
			ilGenerator.Emit(OpCodes.Ldarg_1);

			// set the field value
			ilGenerator.Emit(OpCodes.Stfld, hash);

			// return
			ilGenerator.Emit(OpCodes.Ret);

			propBuild.SetGetMethod(methodBuilder);
			propBuild.SetSetMethod(setMethodBuilder);

			ConstructorInfo attributeConstructor =  typeof(BrowsableAttribute).GetConstructor(new Type[] {typeof(bool)});
			CustomAttributeBuilder attributeBuilder = new CustomAttributeBuilder(attributeConstructor, new object[] {false});
			propBuild.SetCustomAttribute(attributeBuilder);
		}

		void InitTypes()
		{
			typeHash = new Dictionary<Type, OpCode>();

			typeHash[typeof(sbyte)] = OpCodes.Ldind_I1;
			typeHash[typeof(byte)] = OpCodes.Ldind_U1;
			typeHash[typeof(char)] = OpCodes.Ldind_U2;
			typeHash[typeof(short)] = OpCodes.Ldind_I2;
			typeHash[typeof(ushort)] = OpCodes.Ldind_U2;
			typeHash[typeof(int)] = OpCodes.Ldind_I4;
			typeHash[typeof(uint)] = OpCodes.Ldind_U4;
			typeHash[typeof(long)] = OpCodes.Ldind_I8;
			typeHash[typeof(ulong)] = OpCodes.Ldind_I8;
			typeHash[typeof(bool)] = OpCodes.Ldind_I1;
			typeHash[typeof(double)] = OpCodes.Ldind_R8;
			typeHash[typeof(float)] = OpCodes.Ldind_R4;
		}

		/// <summary>
		/// The getter reads the table entry keyed by the boxed GUID and unboxes or casts it to the
		/// value's type; the setter writes back boxed.
		/// </summary>
		void EmitProperty(TypeBuilder tb, FieldBuilder hash, FusingPropertySetting s, string name)
		{
			string privateName = name;

			PropertyBuilder pb = tb.DefineProperty(privateName,
				PropertyAttributes.None, s.Value.GetType(), new Type[0]);

			Type propType = s.Value.GetType();

			// getter stuff
			MethodBuilder methodBuilder = tb.DefineMethod("get_" + privateName, 
				MethodAttributes.Public, propType, new Type[0]);

			ILGenerator ilGenerator = methodBuilder.GetILGenerator();

			// initialize locals
			ilGenerator.DeclareLocal(propType);

			// Set the return value
			ilGenerator.Emit(OpCodes.Ldarg_0);

			// Load the hashtable field
			ilGenerator.Emit(OpCodes.Ldfld, hash);

			// Load the hash index we want
			ilGenerator.Emit(OpCodes.Ldc_I4, s.GUID);

			// box the value
			ilGenerator.Emit(OpCodes.Box, typeof(int));

			// call the indexer property get method
			ilGenerator.EmitCall(OpCodes.Callvirt, typeof(Hashtable).GetMethod("get_Item"), null);

			// if its a value type, the value is boxed, so unbox it
			if(propType.IsValueType)
			{
				/*
				 * the only way to unbox a type is:
				 * ldobj typeInst
				 * where type inst is in metadata table
				 * UNLESS its one of the known types, then ldind.* should be used
				 */

				ilGenerator.Emit(OpCodes.Unbox, propType);

				// Listed primitives are read with their ldind opcode; any other struct is copied
				// with ldobj.
				if(typeHash.ContainsKey(propType))
					ilGenerator.Emit(typeHash[propType]);
				else
					ilGenerator.Emit(OpCodes.Ldobj, propType);
			}
			else
			{
				// other then that its just cast
				ilGenerator.Emit(OpCodes.Castclass, propType);
			}

			// store the value in the local
			ilGenerator.Emit(OpCodes.Stloc_0);
			// Branches to the very next instruction, so the load below always runs.
			ilGenerator.Emit(OpCodes.Br_S, (byte)0);
			ilGenerator.Emit(OpCodes.Ldloc_0);

			// return
			ilGenerator.Emit(OpCodes.Ret);

			// setter stuff
			// only create a setter if its writable
			if(s.IsWritable)
			{
				// Without a setter the property is read-only in a property editor.
				MethodBuilder setMethodBuilder = tb.DefineMethod("set_" + privateName, 
				 MethodAttributes.Public, null, new Type[1]{propType});

				ilGenerator = setMethodBuilder.GetILGenerator();
			
				//Load 'this' on to the stack
				ilGenerator.Emit(OpCodes.Ldarg_0);

				// Load the hashtable field
				ilGenerator.Emit(OpCodes.Ldfld, hash);

				// Load the hash index we want
				ilGenerator.Emit(OpCodes.Ldc_I4, s.GUID);

				// box the value
				ilGenerator.Emit(OpCodes.Box, typeof(int));

				// load the argument
				ilGenerator.Emit(OpCodes.Ldarg_1);

				// and box it if its a value type
				if(propType.IsValueType)
				{
					// Hashtable stores objects, so value types must be boxed before set_Item.
					ilGenerator.Emit(OpCodes.Box, propType);
				}

				// call the indexer property set method
				ilGenerator.EmitCall(OpCodes.Callvirt, typeof(Hashtable).GetMethod("set_Item"), null);

				// return
				ilGenerator.Emit(OpCodes.Ret);
				
				pb.SetSetMethod(setMethodBuilder);
			}

			pb.SetGetMethod(methodBuilder);

			ConstructorInfo attributeConstructor;
			CustomAttributeBuilder attributeBuilder;

			// Make the converter, if it isnt null
			if(s.Typeconverter != null)
			{
				attributeConstructor = typeof(TypeConverterAttribute).GetConstructor(new Type[]{typeof(Type)});
				attributeBuilder = new CustomAttributeBuilder(attributeConstructor, new object[]{s.Typeconverter});
				pb.SetCustomAttribute(attributeBuilder);
			}

			// Make the descriptor, if it isn't null
			if(s.Description != null)
			{
				attributeConstructor = typeof(DescriptionAttribute).GetConstructor(new Type[]{typeof(string)});
				attributeBuilder = new CustomAttributeBuilder(attributeConstructor, new object[]{s.Description});
				pb.SetCustomAttribute(attributeBuilder);
			}

			// Make the category, if it isn't null
			if(s.Category != null)
			{
				attributeConstructor = typeof(CategoryAttribute).GetConstructor(new Type[]{typeof(string)});
				attributeBuilder = new CustomAttributeBuilder(attributeConstructor, new object[]{s.Category});
				pb.SetCustomAttribute(attributeBuilder);
			}

			// make the guid
			attributeConstructor = typeof(GudAttribute).GetConstructor(new Type[]{typeof(int)});
			// The GUID and sort key attributes are always added so consumers can map a property
			// back to its setting and order it.
			attributeBuilder = new CustomAttributeBuilder(attributeConstructor, new object[]{s.GUID});
			pb.SetCustomAttribute(attributeBuilder);

			// make the sortkey
			attributeConstructor = typeof(SortingIDAttribute).GetConstructor(new Type[]{typeof(string)});
			attributeBuilder = new CustomAttributeBuilder(attributeConstructor, new object[]{s.SortKey});
			pb.SetCustomAttribute(attributeBuilder);
		}
		#endregion

		#endregion

		static Random rrn = new Random();
	}
}
