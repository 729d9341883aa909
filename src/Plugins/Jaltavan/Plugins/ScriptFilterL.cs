/*
 * Compiles C# source at runtime into an in-memory assembly and uses the resulting
 * Jaltavan.Plugins.OnTheFly.Script instance as an inner CoreUnitFilter. Apply, attach, detach,
 * lock-down, reset, info and dependency calls are all passed on to that instance, and do nothing
 * when it is absent. ToXml saves the source and the inner filter's settings. FromXml must
 * recompile the source before it can restore those settings.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.CodeDom.Compiler;
using Jaltavan.Data;
using Jaltavan.Core;

#endregion

namespace Jaltavan.Plugins
{
	public class ScriptFilterL : CoreUnitFilter
	{
		protected DataUnit host;
		protected CoreUnitFilter Core;
		string code;
		/// <summary>
		/// Assigned by a successful compile and by loading; ToXml saves this instead of Code.
		/// </summary>
		string lastSafeCode;
		/// <summary>
		/// Setting Code neither compiles it nor changes Core.
		/// </summary>
		public string Code { get { return code; } set { code = value; } }

		public override void Apply(DataUnit du)
		{
			if (Core != null)
				Core.Apply(du);
		}

		protected override FilterInfo BuildOutgoingInfo(FilterInfo incommingInfo)
		{
			if (Core != null)
			{
				// The inner filter takes the incoming info, and its Info is returned as the
				// outgoing info.
				Core.Info = incommingInfo;
				return Core.Info;
			}
			return incommingInfo;
		}

		public override void AttachTo(DataUnit unit)
		{
			host = unit;
			if (Core != null)
				Core.AttachTo(unit);
		}

		public override void Detach()
		{
			host = null;
			if (Core != null)
				Core.Detach();
		}
		public override IEnumerable<DataUnit> Dependencies
		{
			get
			{
				if (Core == null)
					return base.Dependencies;
				else return Core.Dependencies;
			}
		}
		public override void LockDown()
		{
			if (Core != null)
				Core.LockDown();
		}		
		public override void Reset()
		{
			if (Core != null)
				Core.Reset();
		}

		protected string Comopile(string code)
		{

			// The script can reference types only from the assembly that defines FilterInfo.
			string[] referencedAssemblies = new string[] {
				typeof(FilterInfo).Assembly.ManifestModule.FullyQualifiedName
			};

			CompilerParameters compileParams = new CompilerParameters(referencedAssemblies);
			compileParams.GenerateExecutable = false;
			compileParams.GenerateInMemory = true;
			compileParams.IncludeDebugInformation = false;
			//Compile into InMemory assembly
			Microsoft.CSharp.CSharpCodeProvider compileProvider = new Microsoft.CSharp.CSharpCodeProvider();
			CompilerResults results = compileProvider.CompileAssemblyFromSource(
				compileParams,
				new string[1] { code.ToString() }
			);
			// On errors, Core and lastSafeCode keep their previous values and the error listing is
			// returned instead of "ok.".
			if (results.Errors.HasErrors)
			{
				StringBuilder errorLines = new StringBuilder("Errors where found: \n\r");
				foreach (CompilerError error in results.Errors)
				{
					errorLines.AppendLine(error.ToString());
				}
				
				return errorLines.ToString();
			}
			lastSafeCode = code;
			// CreateInstance returns null when the script defines no type with this name, which
			// leaves Core null.
			Core = (CoreUnitFilter)results.CompiledAssembly.CreateInstance("Jaltavan.Plugins.OnTheFly.Script");
			return "ok.";
		}


		#region XML

		public override XmlDocument ToXml()
		{
			XMLProducer xml = new XMLProducer(guid, typeof(ScriptFilterL), true);
			xml.EncloseBaseXML(base.ToXml());
			// EncodeName here is reversed by DecodeName in FromXml.
			if (lastSafeCode != null)
				xml.WriteElementString("Code", XmlConvert.EncodeName(lastSafeCode));
			if (Core != null)
			{
				xml.WriteStartElement("CoreSettings");
				// The last child node of the inner filter's document is written raw inside
				// CoreSettings.
				xml.WriteRaw(Core.ToXml().LastChild.OuterXml);
				xml.WriteEndElement();
			}
			return xml.Close();
		}

		public override void FromXml(XmlDocument xml)
		{
			try
			{
				base.FromXml(XMLProducer.ExtractBaseXML(xml));
			}
			catch
			{
				System.Console.WriteLine("Can't load base class XML. Sorry.");
			}
			try
			{
				XmlNode par = XMLProducer.RootNode(xml);

				//Load Script from XML
				try
				{
					XmlNode nodeCode = par.SelectSingleNode("Code");
					code = lastSafeCode =
						nodeCode == null ? null :
						XmlConvert.DecodeName(nodeCode.InnerText);
				}
				catch
				{
				}
				
				//Instantiate Corefilter from xml
				try
				{
					// Core is cleared first, so settings are applied only to a filter this compile
					// just created.
					Core = null;
					if (lastSafeCode != null)
						Comopile(lastSafeCode);

					if (Core != null)
					{
						XmlNode nodo = par.SelectSingleNode("CoreSettings");
						if (nodo != null)
						{
							XmlDocument target = new XmlDocument();
							// The inner XML becomes a standalone document for the inner filter's
							// FromXml.
							target.LoadXml(nodo.InnerXml);
							Core.FromXml(target);
						}
					}
				}
				catch (Exception)
				{
				}
			}
			catch
			{
			}
		}

		#endregion


	}
}
