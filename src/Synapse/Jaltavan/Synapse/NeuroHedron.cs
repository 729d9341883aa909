/*
 * Starts the Windows Forms application in the en-US culture and removes any leftover supdate.exe
 * from the roaming application data update folder. Once the main form closes, the presence of
 * coreUpdate.xml causes an executable to be compiled from embedded C# source to that same path and
 * started without a window. TryCoreUpdate reads coreUpdate.xml and copies each listed From file
 * over its To file.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Windows.Forms;
using Microsoft.CSharp;
using System.Xml;
using System.Threading;
using System.Globalization;
using Jaltavan.Synapse.Properties;
using System.Diagnostics;

namespace Jaltavan.Synapse
{
	public class NeuroHedron
	{
		[STAThread]
		public static void Main(string[] args) {
			try {
				Environment.CurrentDirectory = Application.StartupPath;
				// BuildCoreUpdater writes to this same path, so the file deleted at startup is the
				// one compiled after an earlier run.
				string supdatepath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +	"\\Jaltavan\\Synapse\\Update\\supdate.exe";
				string coreUpdateSetting = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +	"\\Jaltavan\\Synapse\\Update\\coreUpdate.xml";

				Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US", false);
				Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US", false);
				try {
					if (File.Exists(supdatepath)) {
						File.Delete(supdatepath);
					}
				} catch { }

				Environment.CurrentDirectory = Application.StartupPath;
				Application.VisualStyleState = System.Windows.Forms.VisualStyles.VisualStyleState.ClientAndNonClientAreasEnabled;
				Application.EnableVisualStyles();

				// Application.Run blocks until the form closes, so the update check below runs
				// only after the UI exits.
				if (args.Length == 0) {
					Application.Run(new Synapse());
				} else {
					Application.Run(new Synapse(args));
				}

				if (File.Exists(coreUpdateSetting)) {
					UpdateCore(supdatepath);
				}

			} catch (Exception ex) {
				Console.Error.WriteLine("Aouch! That was not suposed to happen :-(\n Well, i'll just die...");
				Console.Error.WriteLine(ex);
			}
		}

		private static void UpdateCore(string supdatepath) {
			// as we cannot delete ourselves, we will build a new supdate.exe process

			CoreUpdateBuilder.BuildCoreUpdater();
			ProcessStartInfo si = new ProcessStartInfo();
			// CreateNoWindow only takes effect because UseShellExecute is false.
			si.CreateNoWindow = true;
			si.UseShellExecute = false;
			si.FileName = supdatepath;
			Process.Start(si);
		}

		private static void TryCoreUpdate() {
			//try to set the core files (the updated ones)
			try {
				string dirPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
					"\\Jaltavan\\Synapse\\Update";
				if (!Directory.Exists(dirPath)) {
					Directory.CreateDirectory(dirPath);
				}

				string coreUpdateSetting = dirPath + "\\coreUpdate.xml";
				if (!File.Exists(coreUpdateSetting)) {
					return;
				}

				XmlDocument doc = new XmlDocument();
				// With no resolver, external DTDs and entities are not fetched.
				doc.XmlResolver = null;
				doc.Load(coreUpdateSetting);
				XmlNode coreUpdate = doc.SelectSingleNode("//coreUpdate");

				// A missing coreUpdate element or a child without From or To throws, and the empty
				// catch stops the remaining copies; a missing source file is skipped.
				foreach (XmlNode x in coreUpdate) {
					string from = x.Attributes["From"].Value;
					string to = x.Attributes["To"].Value;
					if (File.Exists(from)) {
						File.Copy(from, to, true);
					}
				}
			} catch (Exception) {}

		}
	}

	internal class CoreUpdateBuilder
	{
		/// <summary>
		/// Errors are written to standard error and not rethrown, so the caller cannot tell whether
		/// the build succeeded.
		/// </summary>
		public static void BuildCoreUpdater() {
			try {

				CodeDomProvider provider = new CSharpCodeProvider();
				System.CodeDom.Compiler.CompilerParameters cp = new CompilerParameters();

				cp.ReferencedAssemblies.Add("System.dll");
				cp.ReferencedAssemblies.Add("System.Xml.dll");
				cp.ReferencedAssemblies.Add("System.Data.dll");

				cp.GenerateInMemory = false;
				cp.GenerateExecutable = true;

				cp.OutputAssembly = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
					"\\Jaltavan\\Synapse\\Update\\supdate.exe";


				string toCompile = Resources.CoreUpdater;

				CompilerResults results = provider.CompileAssemblyFromSource(cp, toCompile);
				//check for errors
				if (results.Errors.HasErrors) {
					Console.Error.WriteLine(results.Errors);
					return;
				}
			} catch (Exception ex) {
				Console.Error.WriteLine(ex);
			}
		}
	}
}
