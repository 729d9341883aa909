namespace Jaltavan.Plugins.PostProcess {

	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;
	using System.Text;
	using System.Xml;

	using Jaltavan.Core;

	/// <summary>
	/// Writes the C# source of a deployed system.
	/// </summary>
	internal interface DeploymentTempate {
		/// <summary>
		/// The source of the class Jaltavan.Deployed.systemName, which builds the system from the
		/// document embedded in its assembly under systemName; each member is also written to doc.
		/// Null when a name is not fit for C#.
		/// </summary>
		string GenerateCode( string systemName, XmlDocument system, string[] types, KeyValuePair<string, OutputShortcut>[] shortcuts, string[] embedded, DocXmlWriter doc );
	}

	/// <summary>
	/// The deployed class: its constructor makes the types of the system known, reads the molecule
	/// and its context from the embedded document, and Run and Step drive the molecule's control
	/// system; each shortcut is a property giving one output port of a component, unstaged with
	/// the scale information chosen for it.
	/// </summary>
	internal class StandardTemplate : DeploymentTempate {

		/// <summary>
		/// The names GenerateCode rejected, with the reason.
		/// </summary>
		public List<string> nameErrors = new List<string>();

		public string GenerateCode( string systemName, XmlDocument system, string[] types, KeyValuePair<string, OutputShortcut>[] shortcuts, string[] embedded, DocXmlWriter doc ) {
			nameErrors.Clear();
			CodeDomProvider csp = CodeDomProvider.CreateProvider( "CSharp" );
			if ( !csp.IsValidIdentifier( systemName ) )
				nameErrors.Add( "\"" + systemName + "\" is not a valid name for the system." );

			string full = "Jaltavan.Deployed." + systemName;
			StringBuilder code = new StringBuilder();
			code.AppendLine( "namespace Jaltavan.Deployed" );
			code.AppendLine( "{" );
			code.AppendLine( "\tusing System;" );
			code.AppendLine( "\tusing System.IO;" );
			code.AppendLine( "\tusing System.Xml;" );
			code.AppendLine( "\tusing Jaltavan.Core;" );
			code.AppendLine();
			code.AppendLine( "\t/// <summary>" + systemName + ", deployed from Synapse.</summary>" );
			code.AppendLine( "\tpublic class " + systemName );
			code.AppendLine( "\t{" );
			doc.WriteMember( MemberType.Type, full, systemName + ", deployed from Synapse.", null, null );

			// The types by name and assembly, for a library that is not merged into one file.
			code.AppendLine( "\t\tprivate static readonly string[] types = new string[] {" );
			foreach ( string type in types )
				code.AppendLine( "\t\t\t\"" + type + ", " + AssemblyOf( type ) + "\"," );
			code.AppendLine( "\t\t};" );
			code.AppendLine();
			code.AppendLine( "\t\tprivate Molecule molecule;" );
			code.AppendLine();

			Document( code, doc, MemberType.Method, full + ".#ctor", "Builds the system: its components, links, control system and data units." );
			code.AppendLine( "\t\tpublic " + systemName + "()" );
			code.AppendLine( "\t\t{" );
			code.AppendLine( "\t\t\tTypeHolder holder = new TypeHolder();" );
			code.AppendLine( "\t\t\tforeach (string name in types)" );
			code.AppendLine( "\t\t\t{" );
			code.AppendLine( "\t\t\t\tType type = typeof(" + systemName + ").Assembly.GetType(name.Substring(0, name.IndexOf(',')));" );
			code.AppendLine( "\t\t\t\tif (type == null)" );
			code.AppendLine( "\t\t\t\t\ttype = Type.GetType(name, true);" );
			code.AppendLine( "\t\t\t\tif (!TypeHolder.LoadedTypes.Contains(type))" );
			code.AppendLine( "\t\t\t\t\tholder.Add(type);" );
			code.AppendLine( "\t\t\t}" );
			code.AppendLine( "\t\t\tholder.InitLib();" );
			code.AppendLine( "\t\t\tXmlDocument system = new XmlDocument();" );
			code.AppendLine( "\t\t\tusing (Stream packed = typeof(" + systemName + ").Assembly.GetManifestResourceStream(\"" + systemName + "\"))" );
			code.AppendLine( "\t\t\tusing (MemoryStream xml = new MemoryStream())" );
			code.AppendLine( "\t\t\t{" );
			code.AppendLine( "\t\t\t\tJaltavan.Util.Compressor.Decompress(packed, xml);" );
			code.AppendLine( "\t\t\t\txml.Position = 0;" );
			code.AppendLine( "\t\t\t\tsystem.Load(xml);" );
			code.AppendLine( "\t\t\t}" );
			code.AppendLine( "\t\t\tContext context = new Context();" );
			code.AppendLine( "\t\t\tcontext.LoadFromNode(system.LastChild.SelectSingleNode(\"Context\"));" );
			code.AppendLine( "\t\t\tXmlDocument network = new XmlDocument();" );
			code.AppendLine( "\t\t\tnetwork.LoadXml(system.LastChild.SelectSingleNode(\"Molecule\").InnerXml);" );
			code.AppendLine( "\t\t\tmolecule = new Molecule(context, network, null);" );
			code.AppendLine( "\t\t}" );
			code.AppendLine();

			Document( code, doc, MemberType.Property, full + ".Molecule", "The network: its components by ID, its links and its control system." );
			code.AppendLine( "\t\tpublic Molecule Molecule" );
			code.AppendLine( "\t\t{" );
			code.AppendLine( "\t\t\tget { return molecule; }" );
			code.AppendLine( "\t\t}" );
			code.AppendLine();

			Document( code, doc, MemberType.Method, full + ".Run", "Runs one epoch: every sample of the data once." );
			code.AppendLine( "\t\tpublic void Run()" );
			code.AppendLine( "\t\t{" );
			code.AppendLine( "\t\t\tmolecule.ControlSystem.StepEpoch();" );
			code.AppendLine( "\t\t}" );
			code.AppendLine();

			Document( code, doc, MemberType.Method, full + ".Step", "Runs one sample." );
			code.AppendLine( "\t\tpublic void Step()" );
			code.AppendLine( "\t\t{" );
			code.AppendLine( "\t\t\tmolecule.ControlSystem.StepSample();" );
			code.AppendLine( "\t\t}" );
			code.AppendLine();

			List<string> names = new List<string>( new string[] { systemName, "Molecule", "Run", "Step", "Output" } );
			foreach ( KeyValuePair<string, OutputShortcut> shortcut in shortcuts ) {
				foreach ( KeyValuePair<int, KeyValuePair<string, int>> port in shortcut.Value.Ports ) {
					string name = shortcut.Value.Name + "_" + port.Key;
					if ( !csp.IsValidIdentifier( name ) ) {
						nameErrors.Add( "\"" + name + "\" is not a valid name for a shortcut." );
						continue;
					}
					if ( names.Contains( name ) ) {
						nameErrors.Add( "\"" + name + "\" names two members." );
						continue;
					}
					names.Add( name );
					Document( code, doc, MemberType.Property, full + "." + name,
						"Output " + port.Key + " of " + shortcut.Value.Name + ( port.Value.Key == null ? "." : ", unstaged." ) );
					code.AppendLine( "\t\tpublic Signal " + name );
					code.AppendLine( "\t\t{" );
					code.AppendLine( "\t\t\tget { return Output(\"" + shortcut.Key + "\", " + port.Key + ", " + ( port.Value.Key == null ? "null" : "\"" + port.Value.Key + "\"" ) + ", " + port.Value.Value + "); }" );
					code.AppendLine( "\t\t}" );
					code.AppendLine();
				}
			}

			// The signal of a port, with the inverse of the scaling stored under stage, door, if any.
			code.AppendLine( "\t\tprivate Signal Output(string component, int port, string stage, int door)" );
			code.AppendLine( "\t\t{" );
			code.AppendLine( "\t\t\tSignal signal = ((SignalEmitter)molecule[component]).GetSignal()[port];" );
			code.AppendLine( "\t\t\tJaltavan.Maths.InvertableColumnOperatorInfo[][] stages = stage == null ? null : molecule.Context.ScaleDepot[stage];" );
			code.AppendLine( "\t\t\tif (stages == null || signal == null)" );
			code.AppendLine( "\t\t\t\treturn signal;" );
			code.AppendLine( "\t\t\tsignal = new Signal(signal.Data.MClone());" );
			code.AppendLine( "\t\t\tJaltavan.Maths.MatrixOperator.InvertOperation(signal.Data, stages[door]);" );
			code.AppendLine( "\t\t\treturn signal;" );
			code.AppendLine( "\t\t}" );
			code.AppendLine( "\t}" );
			code.AppendLine( "}" );

			return nameErrors.Count == 0 ? code.ToString() : null;
		}

		/// <summary>
		/// The summary of a member, in the source before the member and in doc.
		/// </summary>
		private static void Document( StringBuilder code, DocXmlWriter doc, MemberType type, string member, string summary ) {
			code.AppendLine( "\t\t/// <summary>" + summary + "</summary>" );
			doc.WriteMember( type, member, summary, null, null );
		}

		/// <summary>
		/// The simple name of the assembly of a loaded type.
		/// </summary>
		private static string AssemblyOf( string type ) {
			Type t = Find( type );
			return t == null ? "" : t.Assembly.GetName().Name;
		}

		/// <summary>
		/// The type of that full name among the loaded types, else in the assemblies of the
		/// application domain; null when there is none.
		/// </summary>
		internal static Type Find( string type ) {
			foreach ( Type t in TypeHolder.LoadedTypes )
				if ( t.FullName == type )
					return t;
			foreach ( System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies() ) {
				Type t = a.GetType( type );
				if ( t != null )
					return t;
			}
			return null;
		}
	}
}
