/*
 * Turns the attached molecule into a compiled .NET component, inside a Windows Forms panel where
 * the user picks deployment options. AttachTo stores the molecule, subscribes to its change event
 * and calls Parse to refresh the grids. The Deploy button runs Dply, which checks the name and
 * path, prepares the target folder, parses the molecule into XML, loads it in a SandBox to find
 * the required types, collects the assemblies they depend on, generates source with
 * StandardTemplate, compiles it and copies or merges the dependencies. The units, filters, embeded
 * and depts collections are edited by the grid handlers, read by Dply, and saved and restored by
 * ToXml and FromXml.
 */
namespace Jaltavan.Plugins.PostProcess
{
	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using System.Text;
	using System.IO;
	using System.Windows.Forms;
	using System.Diagnostics;
	using System.Xml;

	using Microsoft.CSharp;

	using Jaltavan.Core;
	using Jaltavan.Data;
	using Jaltavan.Learning;
	using Jaltavan.Util;
	using Jaltavan.Util.FulHack;

	using IO = System.IO;
	using PGC = Jaltavan.Core.GSysLib;

	public partial class Gui : UserControl, IPlugin, PostProcessor, UniqueItem, DescribedItem, Attachable<Structure>, NamedItem, IconProvider, ErrorReportHub, ErrorReportProvider, XmlSerializable
	{

		#region Variables

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Created fresh by each constructor call and returned by GUID; ToXml does not write it, so
		/// a restored panel gets a new id.
		/// </summary>
		private System.Guid id;

		/// <summary>
		/// The attached host seen as a Molecule; it is null after Detach. Scan and
		/// deployed_SelectionChanged read links and atoms from it.
		/// </summary>
		private Molecule molly;

		/// <summary>
		/// Set to true on every MoleculeChanged event raised by the attached molecule.
		/// </summary>
		private bool dirty = false;

		/// <summary>
		/// Read from the Deployment_dontAsk setting. When true, Dply shows neither the
		/// create-folder prompt nor the clear-folder prompt and treats clearing as accepted.
		/// </summary>
		private bool silent = false;

		/// <summary>
		/// Simple assembly name to assembly. Dply rebuilds it from the current AppDomain before
		/// GatherDependances runs, and GatherDependances adds any reference it has to load.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, System.Reflection.Assembly> loaded;
		/// <summary>
		/// The folder offered when the path box is invalid; the constructor fills it and
		/// button2_Click creates it on demand.
		/// </summary>
		private string defaultPath;
		/// <summary>
		/// The same host as molly, kept as a Structure so badMonkey_DoubleClick can look up groups
		/// by id and select them.
		/// </summary>
		private Structure structure;

		/// <summary>
		/// Backing delegate for the ErrorDetected event; the public OnErrorDetected invokes it.
		/// </summary>
		private ReportErrorEventHandler r;
		/// <summary>
		/// Raised while the code itself writes the ports column of the deployed grid, so
		/// deployed_CellValueChanged ignores the change event that this write causes.
		/// </summary>
		private bool SkippChange;

		/// <summary>
		/// Filter GUID to its checked state. It survives changes of the selected unit and is saved
		/// in ToXml.
		/// </summary>
		private Dictionary<string, bool> filters = new Dictionary<string, bool>();
		/// <summary>
		/// Data unit GUID to its Deploy checkbox state, as set in unitSelector column 0.
		/// </summary>
		private Dictionary<string, bool> units = new Dictionary<string, bool>();
		/// <summary>
		/// GUIDs of the units whose Embed checkbox is ticked. Dply passes them to the template and
		/// asks for confirmation before deploying them.
		/// </summary>
		private List<string> embeded = new List<string>();
		/// <summary>
		/// Component id to its output shortcut settings, restored by FromXml and written by ToXml.
		/// </summary>
		private Dictionary<string, OutputShortcut> depts = new Dictionary<string, OutputShortcut>();
		/// <summary>
		/// GUIDs of units treated as in use; unchecking Deploy on one of them raises a warning.
		/// </summary>
		private List<string> used = new List<string>();
		/// <summary>
		/// Filled by deployed_SelectionChanged with the stage list shown for each shortcut port,
		/// keyed by port number. unstage_CellValueChanged reads it by grid row index.
		/// </summary>
		private Dictionary<int, KeyValuePair<string, string>[]> dick = new Dictionary<int, KeyValuePair<string, string>[]>();

		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.TextBox deployName;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox path;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.DataGridView unitSelector;
		private System.Windows.Forms.ListView badMonkey;
		private System.Windows.Forms.ListView filterSelector;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Button reparse;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.CheckBox noRepair;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.CheckBox learningOff;
		private System.Windows.Forms.CheckBox create;
		private System.Windows.Forms.CheckBox toSubD;
		private System.Windows.Forms.CheckBox clearD;
		private System.Windows.Forms.GroupBox shortcutBox;
		private System.Windows.Forms.DataGridView deployed;
		private System.Windows.Forms.DataGridView unstage;
		private System.Windows.Forms.DataGridViewTextBoxColumn comp;
		private System.Windows.Forms.DataGridViewTextBoxColumn portCnt;
		private System.Windows.Forms.DataGridViewCheckBoxColumn shorty;
		private System.Windows.Forms.DataGridViewTextBoxColumn shortPorts;
		private System.Windows.Forms.DataGridViewButtonColumn but;
		private System.Windows.Forms.DataGridViewTextBoxColumn port;
		private System.Windows.Forms.DataGridViewComboBoxColumn stage;
		private System.Windows.Forms.DataGridViewComboBoxColumn stgPrt;
		private System.Windows.Forms.DataGridViewCheckBoxColumn Deploy;
		private System.Windows.Forms.DataGridViewTextBoxColumn UnitName;
		private System.Windows.Forms.DataGridViewCheckBoxColumn embed;
		private System.Windows.Forms.DataGridViewCheckBoxColumn SwapFormat;
		private System.Windows.Forms.DataGridViewTextBoxColumn Format;
		private System.Windows.Forms.CheckBox toSingleFile;

		#endregion

		#region constructor

		/// <summary>
		/// defaultPath is computed before InitializeComponent. The designer then leaves every
		/// option checkbox checked, and those checked states are the fallbacks passed to
		/// ConfigManager below.
		/// </summary>
		public Gui()
		{
			// get the default deployment path.
			this.defaultPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\Jaltavan Synapse";
			// With no Synapse_UserDir setting, the result is <Personal folder>\Jaltavan
			// Synapse\Deployed.
			this.defaultPath = ConfigManager.GetParam("Synapse_UserDir", this.defaultPath) + @"\Deployed";

			InitializeComponent();
			// The combo cells must hold ints so that unstage_CellValueChanged can cast the stage
			// port value with (int).
			this.stgPrt.ValueType = typeof(int);
			this.stage.ValueType = typeof(string);

			// load some options
			this.create.Checked = ConfigManager.GetParam("Deployment_CreateTargetFolderOnNotExists", this.create.Checked);
			// Each option keeps its designer default (checked) unless the matching configuration
			// parameter is set.
			this.toSubD.Checked = ConfigManager.GetParam("Deployment_CreateTargetSubFolder", this.toSubD.Checked);
			this.clearD.Checked = ConfigManager.GetParam("Deployment_ClearTargetFolderPriorToDeployment", this.clearD.Checked);
			this.silent = ConfigManager.GetParam("Deployment_dontAsk", false);

			this.id = Guid.NewGuid();

			// Setting the text raises path_TextChanged, which colours the box red if the default
			// path contains invalid characters.
			this.path.Text = this.defaultPath;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Collects a and everything it references, keyed by simple assembly name. loaded must
		/// already hold every assembly in the AppDomain; a reference not loaded yet is loaded.
		/// </summary>
		private void GatherDependances(Assembly a, ref Dictionary<string, Assembly> refs)
		{
			// The assembly is stored before its references are walked, so a reference cycle that
			// leads back to it is skipped by the ContainsKey check instead of recursing forever.
			refs[a.GetName().Name] = a;
			foreach (AssemblyName name in a.GetReferencedAssemblies())
			{
				if (!refs.ContainsKey(name.Name))
				{
					Assembly ass;
					// Reuses the AppDomain snapshot first and loads only names that are missing,
					// storing them in loaded so later calls find them.
					if (!loaded.TryGetValue(name.Name, out ass))
						loaded[name.Name] = ass = Assembly.Load(name);
					// Assemblies from the global assembly cache are recorded but not followed, so
					// their own references never enter refs.
					if (ass.GlobalAssemblyCache)
						refs[name.Name] = ass;
					else
						GatherDependances(ass, ref refs);
				}
			}
		}
		/// <summary>
		/// Fills ost.PortCount and ost.Ports for one emitter, with three cases. An emitter that is
		/// not a receiver maps every port to (id, port), but only when it has no outgoing links. In
		/// the arnold case, ports linked into a Terminator are mapped to the non-receiver atom that
		/// feeds the terminator's other input. Otherwise, each port with no outgoing link gets an
		/// empty pair. ost.Ports is filled with Add, so it must not already hold those keys.
		/// </summary>
		private void Scan(SignalEmitter emt, string id, ref OutputShortcut ost, bool arnold, int start)
		{
            Link[] loss = this.molly.GetAllLinksFrom((Atom)emt);
			int cnt = ost.PortCount = ((SignalEmitter)emt).Outputs.Length;
			// rager marks the output ports that have an outgoing link. With three outputs and
			// links from ports 0 and 2 it becomes {true, false, true}.
			bool[] rager = new bool[cnt];

			// check if emt is a reciever
			if (!(emt is SignalReciever))
			{
				// A single outgoing link leaves ost.Ports untouched.
				if (loss.Length != 0) return;
				for (int i = 0; i < rager.Length; ++i)
					ost.Ports.Add(i, new KeyValuePair<string, int>(id, i));
				return;
			}

			// is it an arnold?
			if (arnold)
			{
				string[] owner = new string[rager.Length];
				int[] dor = new int[rager.Length];
				foreach (Link l in loss)
					if (l.To is Terminator)
					{
						rager[l.FromPort] = true;
						// Only two-input terminators are traced. The other input is 1 - ToPort, so
						// a link that arrives on input 0 makes the code inspect links into input
						// 1.
						if (l.To.Inputs.Length == 2)
						{
                            // Every non-receiver source on that input is a candidate owner. The
                            // first one is kept with its port, and a second one turns the entry
                            // into the marker "No!".
                            Link[] l2 = this.molly.GetAllLinksTo((Atom)l.To, (int)(l.ToPort == 0 ? 1 : 0));
							foreach (Link l3 in l2)
								if (!(l3.From is SignalReciever))
									if (owner[l.FromPort] == null)
									{
                                        owner[l.FromPort] = ((Atom)l3.From).GUID;
										dor[l.FromPort] = l3.FromPort;
									}
									else owner[l.FromPort] = "No!";
						}
					}

				for (int i = 0; i < rager.Length; ++i)
					if (rager[i])
						ost.Ports.Add(i, new KeyValuePair<string, int>(owner[i] == "No!" ? null : owner[i], dor[i]));
				
				return;
			} // ! arnold

			foreach (Link l in loss) rager[l.FromPort] = true;

			// Continuing the example, only port 1 is added, with an empty pair (null owner, 0).
			for (int i = 0; i < rager.Length; ++i)
				if (!rager[i]) ost.Ports.Add(i, new KeyValuePair<string, int>());
		}

		#region deploy

		/// <summary>
		/// Runs the whole deployment. Each failed check reports through OnErrorDetected and
		/// returns. Any exception not handled inside ends in the generic "System NOT deployed."
		/// alert at the bottom, with no details.
		/// </summary>
		protected void Dply()
		{
			try
			{
				// Validate path
				if (!this.pathOK)
				{
                    OnErrorDetected("IO Error", "The path provided contains invalid characters", ErrorAlert.Alert, ErrorReportStyle.User);
					return;
				}
				// Validate system name
				if (!this.deployNameOK)
				{
					OnErrorDetected("IO Error", "The system name provided contains invalid characters", ErrorAlert.Alert, ErrorReportStyle.User);
					return;
				}
				// Validate deploy path
				DirectoryInfo dir = new DirectoryInfo(this.path.Text);
				// A missing folder is created without asking when Create is checked; otherwise the
				// user is asked unless silent. With silent set and Create unchecked, the
				// deployment stops.
				if (!dir.Exists)
				{
					if (this.create.Checked ||
						(!this.silent &&
						 MessageBox.Show(
							"Specified location does not exist. Create?" + Environment.NewLine + dir.FullName,
							"Folder not found",
							MessageBoxButtons.YesNo,
							MessageBoxIcon.Question) == DialogResult.Yes))
					{
						try
						{
							dir.Create();
							OnErrorDetected("Deploy", "Direrctory created: " + dir.FullName, ErrorAlert.Log, ErrorReportStyle.User);
						}
						catch (Exception ex)
						{
                            OnErrorDetected("IO Error", "Specified direrctory cannot be fond and cannot be created.", ErrorAlert.Alert, ErrorReportStyle.User);
							OnErrorDetected("IO Error - Continued", ex.ToString(), ErrorAlert.Error, ErrorReportStyle.Comprehensive);
							return;
						}
					}
					else
					{
                        OnErrorDetected("IO Error", "Specified direrctory was not found.", ErrorAlert.Alert, ErrorReportStyle.User);
						return;
					}
				}

				// Check if we should use sub folder
				if (this.toSubD.Checked)
				{
					// dir now points at the sub folder named after the system, so the clearing,
					// output files and copied dependencies below all go there.
					dir = new DirectoryInfo(this.path.Text + Path.DirectorySeparatorChar + this.deployName.Text);
					if (!dir.Exists)
						try
						{
							dir.Create();
							
						}
 
						catch (Exception e)
						{
                            OnErrorDetected("IO Error", "Could not create sub directory. " + e.ToString(), ErrorAlert.Alert, ErrorReportStyle.User);
							return;
						}
				}

				// if we should clear the folder
				if (this.clearD.Checked)
				{
					// The listing is used both for the prompt and for the log entry below; nothing
					// is asked when the folder is already empty.
					DirectoryInfo[] subd = dir.GetDirectories();
					FileInfo[] files = dir.GetFiles();
					StringBuilder txt = new StringBuilder("Directory not empty. Clear?");
					txt.Append(Environment.NewLine);
					foreach (DirectoryInfo info in subd)
					{
						txt.Append("Directory ");
						txt.Append(info.Name);
                        txt.Append(Environment.NewLine);
					}
					foreach (FileInfo info in files)
					{
						txt.Append("File ");
						txt.Append(info.Name);
						txt.Append(Environment.NewLine);
					}

					if (subd.Length > 0 || files.Length > 0)
					{
						// should we ask
						bool yes = this.silent;
						if (!this.silent)
						{
							DialogResult res = MessageBox.Show(
								txt.ToString(),
								"Clear Directory?",
								MessageBoxButtons.YesNoCancel,
								MessageBoxIcon.Question);
							// The answer is appended so that the logged text records the decision
							// next to the listing.
							txt.Append(res.ToString());
							if (res == DialogResult.Cancel)
							{
                                OnErrorDetected("Aborted", "User aborted.", ErrorAlert.Alert, ErrorReportStyle.User);
								return;
							}
							yes = (res == DialogResult.Yes);
						}
						else
							txt.Append("Yes");
						
                        OnErrorDetected("Clear Directory?", txt.ToString(), ErrorAlert.Log, ErrorReportStyle.Comprehensive);
						if (yes)
						{
							try
							{
								foreach (DirectoryInfo info in dir.GetDirectories())
									info.Delete(true);
								foreach (FileInfo info in dir.GetFiles())
									info.Delete();
							}
							catch (Exception)
							{
								OnErrorDetected("IO Error", "Directory could not be emptied", ErrorAlert.Alert, ErrorReportStyle.User);
								return;
							}
						}
					}
				}

				// gather the assemblies in use

				Dictionary<AssemblyName, List<string>> firstTypes;

				// Parse returns null on failure and outputs the types it found, grouped by the
				// assembly that declares them.
				XmlDocument doc = this.Parse(out firstTypes);

				if (doc == null)
					return;

				// Add special types
                string base_ID = (typeof(GLink)).Assembly.GetName().Name;
                // Every extra type name is matched against the loaded types. The first match is
                // added under its assembly's entry, which is created if absent; the break stops
                // the search after that first match, whether or not the name was already listed.
                foreach (string typ2deploy in PGC.DeploymentTypeMap.RetrieveTypeNames(doc))
				{
					foreach (Type t in TypeHolder.LoadedTypes)
					{
						if (t.FullName != typ2deploy)
							continue;

						AssemblyName an = t.Assembly.GetName();
						List<string> types;
						if (!firstTypes.TryGetValue(an, out types))
							firstTypes[an] = types = new List<string>();
						if (types.Contains(typ2deploy))
							break;
						types.Add(typ2deploy);
						break;
					}
				}

				// look for units containing embeded data
				foreach (KeyValuePair<string, bool> unit in this.units)
				{
					// Only units that are both deployed and embedded, and that have a resource
					// node in the document, trigger the question. The break means it is asked at
					// most once; Cancel aborts.
					if (unit.Value && this.embeded.Contains(unit.Key))
						if (doc.SelectSingleNode("Object/ResourceLib/Object/Resources/Resource[@ID=\"" + unit.Key + "\"]") != null)
						{
							if (DialogResult.OK != MessageBox.Show(
									"You are about to deploy DataUnits with embedded data." + Environment.NewLine +
									"Is this intentional?", "DataUnits has embedded data.",
									MessageBoxButtons.OKCancel,
									MessageBoxIcon.Question))
							{
                                OnErrorDetected("Aborted", "User aborted.", ErrorAlert.Alert, ErrorReportStyle.User);
								return;
							}
							break;
						}
				}

				string systemName = this.deployName.Text;

				// The last child of the parsed document carries the type name. The generated
				// system is declared as Jaltavan.Deployed.<system name>.
				doc.LastChild.Attributes.GetNamedItem("DeclaringType").Value = "Jaltavan.Deployed." + systemName;

				// load the system up
				SandBox sandbox = new SandBox(firstTypes, this.ErrorHub);
				// The SandBox gets the type map and this panel's ErrorHub, so its reports arrive
				// through the same ErrorDetected event.
				string definueShu;
                string head;
				string context;
				string addendum;
				
				try
				{
                    // The XML of the document's first child node is put in front of both
                    // fragments, the inner XML of the Molecule node and the outer XML of the
                    // Context node. The addendum is left empty.
                    head = doc.FirstChild.OuterXml;
					definueShu = head + doc.LastChild.SelectSingleNode("Molecule").InnerXml;
                    context = head + doc.LastChild.SelectSingleNode("Context").OuterXml;
                    addendum = "";
					sandbox.Load(definueShu, context, addendum);
				}
				catch (Exception h)
				{
					// The same failure is reported three times. The first two calls use Alert, so
					// the user sees two message boxes; the last goes to Comprehensive listeners.
					OnErrorDetected("Load Error", "Could not load system in Sandbox.", ErrorAlert.Alert, ErrorReportStyle.User);
					OnErrorDetected("Load Error - Continued", h.ToString(), ErrorAlert.Alert, ErrorReportStyle.User);
					OnErrorDetected("Load Error - Continued", h.ToString(), ErrorAlert.Alert, ErrorReportStyle.Comprehensive);

					return;
				}

				// Check what dependances are required.
				Dictionary<string, Dictionary<string, int>> reqTypes = sandbox.RequiredTypes();

				// get all loaded dlls and store them in a directory.
				this.loaded = new Dictionary<string, Assembly>();
				// Rebuilt on every deploy. Two assemblies with the same simple name collapse into
				// one entry, and the later one wins.
				foreach (Assembly ass in AppDomain.CurrentDomain.GetAssemblies())
					this.loaded[ass.GetName().Name] = ass;

				// take the root types and gather all referenced assemblies.
				Dictionary<string, Assembly> dependancyAss = new Dictionary<string, Assembly>();
				// The keys of reqTypes are simple assembly names. A name missing from loaded makes
				// the indexer throw, and the outer catch then ends the deployment.
				foreach (string rq in reqTypes.Keys)
					this.GatherDependances(this.loaded[rq], ref dependancyAss);

				// ensure that we do not try to deploy glib!
				bool okhCancel = false;
				// base_ID is the name of the assembly that declares GLink. If any dependency chain
				// reaches it, deployment stops before any code is generated, unless that assembly
				// also holds the core (Molecule), which every deployed system needs.
				foreach (string key in dependancyAss.Keys)
					if (key == base_ID && base_ID != typeof(Molecule).Assembly.GetName().Name)
						okhCancel = true;
				
				if (okhCancel)
				{
					OnErrorDetected("Load Error", "Attempt to deploy GLibrary", ErrorAlert.Alert, ErrorReportStyle.Developer);
					// abort - GLibrary does not have to be deployed
					return;
				}

				// gather internal types in use

				List<string> dlar = new List<string>();

				// dlar holds the required type names of every assembly in one flat list, passed to
				// the template as its internal types.
				foreach (Dictionary<string, int> ndlar in reqTypes.Values)
					dlar.AddRange(ndlar.Keys);

				// Gather the deployed shortcuts.
				List<KeyValuePair<string, OutputShortcut>> deplArr = new List<KeyValuePair<string, OutputShortcut>>();
				// Each row Tag holds the component id with its OutputShortcut. Only shortcuts
				// switched on in the Add column are passed to code generation.
				foreach (DataGridViewRow r in this.deployed.Rows)
					if (((KeyValuePair<string, OutputShortcut>)r.Tag).Value.On)
						deplArr.Add((KeyValuePair<string, OutputShortcut>)r.Tag);

				// set up all the templates
				DeploymentTempate temple = new StandardTemplate();
				// The writer gathers documentation while GenerateCode runs. It is closed even when
				// generation fails, but its result is saved only after a successful compile.
				DocXmlWriter docXmlWriter = new DocXmlWriter(systemName);

				// Template parse
				string code = temple.GenerateCode(systemName, doc, dlar.ToArray(), deplArr.ToArray(), this.embeded.ToArray(), docXmlWriter);

				XmlDocument documentation = docXmlWriter.Close();
				// A null result means the template found naming errors. Each one is logged from
				// StandardTemplate.nameErrors before a single summary alert.
				if (code == null)
				{
					foreach (string s in ((StandardTemplate)temple).nameErrors)
                        OnErrorDetected("Name Error", s, ErrorAlert.Error, ErrorReportStyle.User);
                    OnErrorDetected("Error", "Their were nameing errors, please check the message log.", ErrorAlert.Alert, ErrorReportStyle.User);
					return;
				}

				// Debug the code
				bool verbose = ConfigManager.GetParam("VerboseDeployment", false);
				// VerboseDeployment keeps the generated .cs and an uncompressed XML copy, and it
				// also leaves the cleanup list empty so every intermediate file stays on disk.
				if (verbose)
				{
					StreamWriter debug = new StreamWriter(dir.FullName + Path.DirectorySeparatorChar + systemName + ".cs", false);
					debug.Write(code);
					debug.Close();
				}

				// Write .xml
				string exportPath = dir.FullName + Path.DirectorySeparatorChar + systemName;

				// The compressed system description is written to a file with no extension; that
				// same file is embedded into the compiled assembly as a resource below.
				Compressor.CompressToFile(doc, exportPath);
				if (verbose) doc.Save(exportPath + "ToXML.xml");

				List<String> cleanup = new List<string>(new string[]{});
				// Files deleted after compiling: the compressed description and the .cs, .log and
				// .pdb files sharing its base name.
				if (!verbose)
					cleanup.AddRange(new string[]{exportPath, exportPath + ".cs", exportPath + ".log", exportPath + ".pdb"});

                List<string> ids = new List<string>(dependancyAss.Count);
                List<KeyValuePair<string, string>> assemblies = new List<KeyValuePair<string, string>>();
				// Assemblies from the global assembly cache, and the one defining object, are
				// referenced by bare file name for the compiler to resolve. Every other assembly
				// is referenced by its local path and queued for copying next to the output.
				foreach (Assembly ass in dependancyAss.Values)
					if (ass.GlobalAssemblyCache || ass == typeof(object).Assembly)
                        ids.Add(ass.GetName().Name + ".dll");
					else
					{
						string file = new Uri(ass.CodeBase).LocalPath;
						ids.Add(file);
						assemblies.Add(new KeyValuePair<string,string>(
							file,
							dir.FullName + Path.DirectorySeparatorChar + Path.GetFileName(file)));
					}

				string[] refds = ids.ToArray();

				// Single-file mode compiles to <system>Core.dll so that the merge step can produce
				// the final file. Otherwise the assembly is written as <system>.dll directly.
				CompilerParameters cp = new CompilerParameters(refds);
				cp.GenerateExecutable = false;
				cp.GenerateInMemory = true;
                if(toSingleFile.Checked)
                    cp.OutputAssembly = exportPath + "Core.dll";
                else
				    cp.OutputAssembly = exportPath + ".dll";
				cp.EmbeddedResources.Add(exportPath);
				cp.IncludeDebugInformation = false;


                CSharpCodeProvider csp = new CSharpCodeProvider();

				CompilerResults results = csp.CompileAssemblyFromSource(cp, code);
                
				// A failed compile shows every compiler error in one box and deletes the cleanup
				// files. The dependencies have not been copied yet at this point.
				if (results.Errors.HasErrors)
				{
					// Display an error message.
					StringBuilder errString = new StringBuilder("Compilation Failed.");
					errString.Append(Environment.NewLine);
					if (verbose)
						errString.AppendLine("the code can also be found at " + exportPath + ".cs");
					foreach (CompilerError err in results.Errors)
						errString.AppendLine(err.ToString());
					MessageBox.Show(
						errString.ToString(),
						"Compile Errors.");

                    OnErrorDetected("Deployment", "System NOT deployed due to compilation errors.", ErrorAlert.Alert, ErrorReportStyle.User);

					// cleanup
					foreach (string file in cleanup)
						try { File.Delete(file); }
						catch { }
				}
				else
				{
					// Save it separately also
					documentation.Save(exportPath + ".XML");

					// Write Dependances.
					foreach (KeyValuePair<string, string> tarPair in assemblies)
						System.IO.File.Copy(tarPair.Key, tarPair.Value, true);

					// The merge runs in a separate AppDomain so it can be unloaded afterwards. The
					// core library is loaded there first, then Merger is created from this
					// plugin's assembly file and used through the AssMerger interface.
					if (this.toSingleFile.Checked)
					{
						AppDomain dynamicDomain = null;
						try
						{
							dynamicDomain = AppDomain.CreateDomain("Merging Chamber");

							// we need LibBase from Jaltavan.Core to be able to merge
							Assembly CoreLib = (typeof(TypeHolder)).Assembly;
							dynamicDomain.Load(CoreLib.GetName());

							// we also need the Merger itself
							CoreLib = (typeof(Gui)).Assembly;
							AssMerger magician = (AssMerger)dynamicDomain.CreateInstanceFromAndUnwrap(CoreLib.CodeBase, "Jaltavan.Plugins.PostProcess.Merger");

							// the list of files to collect into one
							string[] cables = new string[assemblies.Count + 1];
							for (int i = 0; i < assemblies.Count; ++i)
								cables[i] = assemblies[i].Value;
							// adding the core assembly as last parameter to always have the same filenames
							cables[assemblies.Count] = exportPath + "Core.dll";

							try
							{
								// A merge failure is reported, but execution continues: the input
								// files below are deleted either way, including the copied
								// dependencies.
								magician.Merge(exportPath, verbose, cables);
							}
							catch
							{
								OnErrorDetected("Merge", "Somthing went wrong in the merge", ErrorAlert.Alert, ErrorReportStyle.User);
							}

							// delete files that are not needed anymore
							foreach (string file in cables)
							{
								try
								{
									File.Delete(file);
								}
								catch
								{
                                    // Eat all exceptions
								}
							}
						}
						catch
						{
							OnErrorDetected("Merge", "Somthing went wrong in the merge", ErrorAlert.Alert, ErrorReportStyle.User);
						}
						finally
						{
							// Unloading runs even after a failure, and its own exceptions are
							// ignored so they cannot replace the merge report.
							if (dynamicDomain != null)
							{
								try
								{
									AppDomain.Unload(dynamicDomain);
								}
								catch
								{
                                    // Eat all exceptions
								}
							}
						}
					}


					// cleanup
					foreach (string file in cleanup)
						try { File.Delete(file); }
						catch { }

					// seams nice!		
                	OnErrorDetected("Deployment", "System deployed.", ErrorAlert.Log, ErrorReportStyle.User);
					
					// Inform the user
					MessageBox.Show(
						"The system \""
						+ systemName + "\" was deployed to Directory:"
						+ Environment.NewLine
						+ dir.FullName,
						"Synapse - Deployment",
						MessageBoxButtons.OK,
						MessageBoxIcon.Information);
				}
			}
			catch (Exception)
			{
                // Catches anything not handled above, including failures while copying
                // dependencies or saving the documentation.
                OnErrorDetected("Deployment", "System NOT deployed.", ErrorAlert.Alert, ErrorReportStyle.User);
			}
		}
		#endregion

		#endregion

		#region events

		void MoleculeChanged(Molecule sender, Molecule.MoleculeArgs e)
		{
			dirty = true;
		}

		/// <summary>
		/// Starts a deployment with the current settings.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			Dply();
		}

		private void deployName_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.deployName.Text.Replace(" ", null);
		}

		private void FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = false;
		}

		/// <summary>
		/// Opens the folder browser at the current path if that path is valid and exists. Otherwise
		/// it opens at defaultPath, creating it first; if that fails, the dialog keeps its own
		/// start folder. Only OK changes the path box.
		/// </summary>
		private void button2_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog dialog = new FolderBrowserDialog();
			dialog.Description = "Select the location in which to store the deployed system.";
			dialog.ShowNewFolderButton = true;
			try
			{
				if (this.pathOK && Directory.Exists(this.path.Text))
					dialog.SelectedPath = this.path.Text;
				else
				{
					try
					{
						if (!Directory.Exists(this.defaultPath))
							Directory.CreateDirectory(this.defaultPath);
						dialog.SelectedPath = this.defaultPath;
					}
					catch { }
				}
			}
			catch { }

			try
			{
				if (dialog.ShowDialog() == DialogResult.OK)
					this.path.Text = dialog.SelectedPath;
			}
			catch { }
		}

		#endregion

		#region IPlugin Members

		public System.Windows.Forms.Control Control
		{
			get
			{
				return this;
			}
		}

		public string GUID
		{
			get
			{
				return id.ToString();
			}
		}

		public string Description
		{
			get
			{
				return "Deploy your solution to a .NET component, ready to be run on any platform suporting .NET.";
			}
		}

		/// <summary>
		/// Calls Detach first, so the previous molecule's handler is removed and the new one is
		/// subscribed once. The cast throws if the host is not a Molecule. Spaces are removed from
		/// the suggested system name, and Parse refreshes the grids.
		/// </summary>
		public void AttachTo(Structure host)
		{
			this.Detach();

			this.structure = host;
			this.molly = (Molecule)host;
			deployName.Text = this.molly.Name.Replace(" ", null);
			this.molly.MoleculeChanged += new SomeEventHandler<Molecule,Molecule.MoleculeArgs>(MoleculeChanged);

			Dictionary<AssemblyName, List<string>> fisrt;
			Parse(out fisrt);
		}

		public void Detach()
		{
			// Removing a freshly built delegate works because delegate equality compares target
			// and method, so it matches the one added in AttachTo.
			if (this.molly != null)
				this.molly.MoleculeChanged -= new SomeEventHandler<Molecule, Molecule.MoleculeArgs>(MoleculeChanged);

			this.molly = null;
			this.structure = null;
		}

		public string Name
		{
			get
			{
				return "Deployment";
			}
		}

		public System.Drawing.Image GetSmallIcon()
		{
			// Only the medium and large icons exist; callers asking for the small one get
			// NotSupportedException.
			throw new System.NotSupportedException();
		}

		public System.Drawing.Image GetMediumIcon()
		{
			return Jaltavan.Plugins.PostProcess.Properties.Resources.Deploy32;
		}

		public System.Drawing.Image GetLargeIcon()
		{
			return Properties.Resources.Deploy64;
		}

		public System.Version RequiredVersion
		{
			get
			{
				return new Version(2,3);
			}
		}

		/// <summary>
		/// Synchronized accessors lock on the instance, so concurrent subscribe and unsubscribe
		/// calls do not lose each other's handlers.
		/// </summary>
		public event ReportErrorEventHandler ErrorDetected
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { r += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { r -= value; }
		}

		/// <summary>
		/// Alert-level reports first show a modal error box and then go to listeners; every other
		/// level only goes to listeners.
		/// </summary>
		private void OnErrorDetected(string errortype, string desc, ErrorAlert alert, ErrorReportStyle style)
		{
			if (alert == ErrorAlert.Alert)
				MessageBox.Show(desc, errortype, MessageBoxButtons.OK, MessageBoxIcon.Error);

			this.OnErrorDetected(this, new ReportErrorEventArgs(errortype, desc, alert, style));
		}

		/// <summary>
		/// Returns a new delegate on each call that routes reports from other components, such as
		/// the SandBox, into this panel's event.
		/// </summary>
		public ReportErrorEventHandler ErrorHub
		{
			get
			{
                return new ReportErrorEventHandler(this.OnErrorDetected);
			}
		}

		/// <summary>
		/// An exception from any subscriber is caught and the message is written to standard error.
		/// With a multicast delegate, the handlers after the failing one do not run for that
		/// message.
		/// </summary>
		public void OnErrorDetected(object sender, ReportErrorEventArgs arg)
		{
			if (this.r != null)
				try
				{
					this.r(sender, arg);
				}
				catch
				{
					System.Console.Error.WriteLine("The following message failed to be delivered:\n" + arg.ToString());
				}
		}
		#endregion

		#region buttons

		/// <summary>
		/// Parses again on demand; the type map it outputs is discarded here.
		/// </summary>
		private void reparse_Click(object sender, System.EventArgs e)
		{
			Dictionary<AssemblyName, List<string>> first;
			Parse(out first);
		}

		#endregion

		#region components event-handler

        /// <summary>
        /// The check states of the listed filters are saved into filters before the list is
        /// cleared. The filters of the newly selected unit are then listed with their saved states,
        /// and a filter seen for the first time starts checked and is recorded.
        /// </summary>
        private void unitSelector_SelectionChanged(object sender, System.EventArgs e)
        {
            foreach (ListViewItem lvi in this.filterSelector.Items)
                this.filters[((CoreUnitFilter)lvi.Tag).GUID] = lvi.Checked;
            this.filterSelector.Items.Clear();
            if (this.unitSelector.SelectedRows.Count < 1 || this.unitSelector.SelectedRows[0].Tag == null) return;
            foreach (Jaltavan.Data.UnitFilter f in ((DataUnit)this.unitSelector.SelectedRows[0].Tag).Filters)
            {
                CoreUnitFilter fil = (CoreUnitFilter)f;
                ListViewItem lvi = new ListViewItem(fil.Name);

                bool tmp;
                if (this.filters.TryGetValue(fil.GUID, out tmp)) // handle saved filter prefs.
                    lvi.Checked = tmp;
                else
                    this.filters[fil.GUID] = lvi.Checked = true;

                lvi.Tag = fil;

                this.filterSelector.Items.Add(lvi);
            }
        }

        /// <summary>
        /// Items tagged "Filter" are ignored. Other items carry a group id; the code walks up to
        /// the top-level group and selects it in the structure.
        /// </summary>
        private void badMonkey_DoubleClick(object sender, System.EventArgs e)
        {
            if ((string)this.badMonkey.SelectedItems[0].Tag == "Filter") return;
            Group g = this.structure[(string)this.badMonkey.SelectedItems[0].Tag];
            while (g.IsSubGroup) g = g.ParentGroup;
            if (this.badMonkey.SelectedItems.Count > 0)
                this.structure.Select(new Group[]{ g });
        }

        private void filterSelector_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
        {
        }

        private void filterSelector_ItemChecked(object sender, System.Windows.Forms.ItemCheckedEventArgs e)
        {
        }
        
        private void unitSelector_CurrentCellDirtyStateChanged(object sender, System.EventArgs e)
        {
            // Commits checkbox edits at once, so CellValueChanged fires on the click rather than
            // when the cell loses focus.
            if (this.unitSelector.IsCurrentCellDirty)
                this.unitSelector.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }
        
        private void unitSelector_CellValueChanged(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            // Columns: 0 is Deploy, 2 is Embed, 3 is the deploy-format switch, and 4 shows the
            // resulting format. Header changes (row -1) are ignored.
            if(e.RowIndex < 0) return;
            DataGridViewRow row = this.unitSelector.Rows[e.RowIndex];
            switch (e.ColumnIndex)
            {
                case 0:
                    // The warning does not block the change; the unit is still marked as not
                    // deployed.
                    if ((!(bool)row.Cells[0].Value) && this.used.Contains(((DataUnit)row.Tag).GUID))
                        this.OnErrorDetected("Warning", ((DataUnit)row.Tag).Name + " is in use. Are you sure you don't want to deploy it?", ErrorAlert.Event, ErrorReportStyle.User);
                    this.units[((DataUnit)row.Tag).GUID] = (bool)row.Cells[0].Value;
                    break;
                case 2:
                    if ((bool)row.Cells[2].Value)
                    {
                        OnErrorDetected("Warning", "Are you sure you want embed data in a deployed system?", ErrorAlert.Warning, ErrorReportStyle.User);
                        this.embeded.Add(((DataUnit)row.Tag).GUID);
                    }
                    else
                        this.embeded.Remove(((DataUnit)row.Tag).GUID);
                    break;
                case 3:
                    DataUnit du = ((DataUnit)row.Tag);
                    GDataUnit gu = du as GDataUnit;
                    bool change=false;
                    if (gu != null)
                        change = gu.UseDeployFormat = (bool)row.Cells[3].Value;
                    row.Cells[4].Value = change ? gu.DeployedInputFormat.Name : du.InputFormat.Name;
                    break;
            }
        }
        
        private void path_TextChanged(object sender, System.EventArgs e)
        {
            // Red text signals that Dply would refuse this path.
            this.path.ForeColor = pathOK ? Control.DefaultForeColor : Color.Red;
        }
        
        private void deployName_TextChanged(object sender, System.EventArgs e)
        {
            this.deployName.ForeColor = deployNameOK ? Control.DefaultForeColor : Color.Red;
        }

        #endregion

		private bool deployNameOK
		{
			get
			{
				// Checks against the characters invalid in a file name, because the name becomes a
				// folder and file prefix. For example, "a/b" is rejected, while an empty name
				// passes.
				foreach (char test in Path.GetInvalidFileNameChars())
					if (this.deployName.Text.IndexOf(test) >= 0) return false;
				return true;
			}
		}

		private bool pathOK
		{
			get
			{
				// Uses the path character set, which allows separators and drive colons, so
				// "C:\Out" passes.
				foreach (char test in Path.GetInvalidPathChars())
					if (this.path.Text.IndexOf(test) >= 0) return false;
				return true;
			}
		}

		#region Xml

		/// <summary>
		/// Restores the settings written by ToXml. Each value sits in its own try, so a missing or
		/// malformed element leaves that setting unchanged. Each collection is cleared before it is
		/// read, so an error partway through leaves it partly filled. A failure to find the root
		/// node skips everything, and Parse runs at the end in every case.
		/// </summary>
		public void FromXml(XmlDocument xml)
		{
            XmlNode settings;
			try
			{
                settings = XMLProducer.RootNode(xml);

				try
				{
					string name = settings.SelectSingleNode("Name").InnerText;
					deployName.Text = name;
				}
				catch {}

				try
				{
					string pat = settings.SelectSingleNode("Path").InnerText;
					path.Text = pat;
				}
				catch {}

				try
				{
					create.Checked = bool.Parse(settings.SelectSingleNode("Create").InnerText);
				}
				catch {}

				try
				{
					toSubD.Checked = bool.Parse(settings.SelectSingleNode("ToSubDir").InnerText);
				}
				catch {}

				try
				{
					clearD.Checked = bool.Parse(settings.SelectSingleNode("ClearDir").InnerText);
				}
				catch {}
                try
                {
                    toSingleFile.Checked = bool.Parse(settings.SelectSingleNode("Single").InnerText);
                }
                catch { }
				try
				{
					this.units.Clear();
					foreach (XmlNode node in settings.SelectNodes("Units/Unit"))
						this.units.Add(node.InnerText, bool.Parse(node.Attributes.GetNamedItem("Deploy").Value));
				}
				catch {}

				try
				{
					this.filters.Clear();
					foreach (XmlNode node in settings.SelectNodes("Filters/Filter"))
						this.filters.Add(node.InnerText, bool.Parse(node.Attributes.GetNamedItem("Deploy").Value));
				}
				catch {}

				try
				{
					this.embeded.Clear();
					foreach (XmlNode node in settings.SelectNodes("Embeded/Unit"))
						this.embeded.Add(node.InnerText);
				}
				catch {}

				try
				{
					this.depts.Clear();
					foreach (XmlNode node in settings.SelectNodes("ShortCuts/Component"))
					{
						string id = node.Attributes.GetNamedItem("Id").Value;
						OutputShortcut ost = new OutputShortcut();
                        // TryParse writes false or 0 when the attribute text is malformed, so such
                        // a shortcut loads switched off and with no ports.
                        bool.TryParse(node.Attributes.GetNamedItem("On").Value, out ost.On);
						ost.Name = node.Attributes.GetNamedItem("Name").Value;
                        int.TryParse(node.Attributes.GetNamedItem("Ports").Value, out ost.PortCount);

						ost.Ports = new SortedList<int, KeyValuePair<string, int>>();
						foreach (XmlNode node2 in node.SelectNodes("Port"))
						{
							try
							{
								// An empty Unstage value is loaded back as a null owner.
								string unstage = node2.Attributes.GetNamedItem("Unstage").Value;
								int door = int.Parse(node2.Attributes.GetNamedItem("Door").Value);
								KeyValuePair<string, int> owner = new KeyValuePair<string, int>(
									unstage == "" ? null : unstage, door);
								// The port number comes from the element text. A malformed Port
								// element is reported as a warning and skipped, and the other
								// ports still load.
								ost.Ports[int.Parse(node2.InnerText)] = owner;
							}
							catch
							{
								OnErrorDetected("XML", "Loading shortcut information.", ErrorAlert.Warning, ErrorReportStyle.User);
							}
						}

						// A duplicate component id throws here and abandons the remaining
						// shortcuts.
						this.depts.Add(id, ost);
					}
				}
				catch {}
			}
			catch {}
			Dictionary<AssemblyName, List<string>> first;
			Parse(out first);
		}

		public XmlDocument ToXml()
		{
            // Writes the element names that FromXml reads, in the same structure.
            XMLProducer xml = new XMLProducer("", typeof(Gui), false);

			xml.WriteElementString("Name", this.deployName.Text);
			xml.WriteElementString("Path", this.path.Text);
			xml.WriteElementString("Create", this.create.Checked.ToString());
			xml.WriteElementString("ToSubDir", this.toSubD.Checked.ToString());
			xml.WriteElementString("ClearDir", this.clearD.Checked.ToString());
            xml.WriteElementString("Single", this.toSingleFile.Checked.ToString());
			xml.WriteStartElement("Units");
			foreach (KeyValuePair<string, bool> kvp in this.units)
				xml.WriteElementStringWithAtrib("Unit", kvp.Key, "Deploy", kvp.Value.ToString());
			xml.WriteEndElement();

			xml.WriteStartElement("Filters");
			foreach (KeyValuePair<string, bool> kvp in this.filters)
				xml.WriteElementStringWithAtrib("Filter", kvp.Key, "Deploy", kvp.Value.ToString());
			xml.WriteEndElement();

			xml.WriteStartElement("Embeded");
			foreach (string id in this.embeded)
				xml.WriteElementString("Unit", id);
			xml.WriteEndElement();

			xml.WriteStartElement("ShortCuts");
			foreach (KeyValuePair<string, OutputShortcut> pair in this.depts)
			{
				xml.WriteStartElement("Component");
				xml.WriteAttributeString("Id", pair.Key);
				xml.WriteAttributeString("On", pair.Value.On.ToString());
				xml.WriteAttributeString("Name", pair.Value.Name);
				xml.WriteAttributeString("Ports", pair.Value.PortCount.ToString());
				foreach (KeyValuePair<int, KeyValuePair<string, int>> kvp in pair.Value.Ports)
					xml.WriteElementStringWithAtrib("Port", kvp.Key.ToString(), "Unstage", kvp.Value.Key, "Door", kvp.Value.Value.ToString());
				xml.WriteEndElement();
			}
			xml.WriteEndElement();

			return xml.Close();
		}


        private void deployed_CellValueChanged(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            // Changes raised by the code's own writes are skipped through SkippChange. Columns: 0
            // is the name, 2 is the on/off checkbox, and 3 is the port list text.
            if (e.RowIndex < 0|| this.SkippChange) return;
            KeyValuePair<string, OutputShortcut> data = (KeyValuePair<string, OutputShortcut>)
                this.deployed.Rows[e.RowIndex].Tag;
            OutputShortcut sc = data.Value;
            switch (e.ColumnIndex)
            {
                case 2:
                    sc.On = (bool)this.deployed[2, e.RowIndex].Value;
                    // Switching on a shortcut that has no ports selects all of them. With
                    // PortCount 3, ports 0, 1 and 2 are added with empty owners.
                    if (sc.On && sc.Ports.Count == 0)
                        for (int i = 0; i < sc.PortCount; i++)
                            sc.Ports.Add(i, new KeyValuePair<string, int>());

                    this.SkippChange = true;
                    // Shows the port keys through Integer.Encode, with braces, commas and spaces
                    // trimmed from the ends.
                    this.deployed[3, e.RowIndex].Value = Jaltavan.Maths.Integer.Encode(sc.Ports.Keys, false).Trim('{', '}', ',', ' ');
                    this.SkippChange = false;
                    this.deployed_SelectionChanged(this.deployed, null);
                    break;
                case 0:
                    string name = (string)this.deployed[0, e.RowIndex].Value;
                    if (name == sc.Name) break;
                    sc.Name = name;
                    break;
                case 3:
                    string temp = (string)this.deployed[3, e.RowIndex].Value;
                    int[] ports;
                    // Text that cannot be parsed is rejected and the cell is restored from the
                    // current port list.
                    if (!Jaltavan.Maths.Integer.TryParse(temp, out ports))
                    {
                        MessageBox.Show("Value could not be parsed." + Environment.NewLine +
                            "\"" + temp + "\"" + Environment.NewLine + 
                            Environment.NewLine +
                            "Try write integer values separated by ','",
                            "Parce Error",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                        this.SkippChange = true;
                        this.deployed[3, e.RowIndex].Value = Jaltavan.Maths.Integer.Encode(sc.Ports.Keys, false).Trim('{', '}', ',', ' ');
                        this.SkippChange = false;
                        break;
                    }
                    Array.Sort(ports);
                    // Only numbers below PortCount count. For example, with PortCount 4, ports
                    // {0,1} and the input "1,3": port 0 is removed, 1 is kept, 3 is added as
                    // (null, 0), and 2 stays absent. The sort is needed for BinarySearch.
                    for (int i = 0; i < sc.PortCount; i++)
                        if (Array.BinarySearch(ports, i) < 0) sc.Ports.Remove(i);
                        else if (!sc.Ports.ContainsKey(i)) sc.Ports.Add(i, new KeyValuePair<string, int>(null, 0));

                    this.SkippChange = true;
                    this.deployed[3, e.RowIndex].Value = Jaltavan.Maths.Integer.Encode(sc.Ports.Keys, false).Trim('{', '}', ',', ' ');
                    this.SkippChange = false;
                    // The text is rewritten in normal form and the unstage grid is rebuilt for the
                    // new ports.
                    this.deployed_SelectionChanged(this.deployed, null);
                    break;
            }
        }

        private void deployed_CurrentCellDirtyStateChanged(object sender, System.EventArgs e)
        {
            // Only the checkbox column commits at once; typed port lists commit when the cell is
            // left.
            if (this.deployed.IsCurrentCellDirty && this.deployed.CurrentCell.ColumnIndex == 2)
                this.deployed.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        private void deployed_CellContentClick(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0) return;
        }

        /// <summary>
        /// Rebuilds the unstage grid for the selected shortcut with one row per port, and refreshes
        /// dick in the same pass.
        /// </summary>
        private void deployed_SelectionChanged(object sender, System.EventArgs e)
        {
            this.unstage.Rows.Clear();
            if (this.deployed.SelectedRows.Count == 0) return;
            KeyValuePair<string, OutputShortcut> data = (KeyValuePair<string, OutputShortcut>)
                this.deployed.SelectedRows[0].Tag;

            int ind;
            this.dick.Clear();
            foreach (KeyValuePair<int, KeyValuePair<string, int>> sd in data.Value.Ports)
            {
                Atom owner = this.molly[data.Key];
                // Finds the stored owner in the stage list and falls back to entry 0 when it is
                // absent. The port choices come from Integer.Array, sized 1 for a null key or else
                // by the owner context's entry length.
                KeyValuePair<string, string>[] stage = PGC.Context.ScaleDepot.List();
                this.dick.Add(sd.Key, stage);
                for (ind = 0; ind < stage.Length; ind++)
                    if (stage[ind].Key == sd.Value.Key) break;
                if (ind == stage.Length) ind = 0;
                int[] stagePorts = Maths.Integer.Array(stage[ind].Key == null ? 1 : owner.Context.ScaleDepot[stage[ind].Key].Length);

                // Chooses the stored door if it is among the choices, else the port number, else
                // 0. BinarySearch relies on the choice array being sorted.
                int def = Array.BinarySearch(stagePorts, sd.Value.Value) >= 0 ? sd.Value.Value :
                    Array.BinarySearch(stagePorts, sd.Key) >= 0 ? sd.Key : 0;

                DataGridViewRow dgvr = new DataGridViewRow();
                dgvr.Tag = data;
                // Stage cells read "<index> <value>", for example "2 Foo", so that
                // unstage_CellValueChanged can get the index back by splitting at the first space.
                dgvr.CreateCells(this.unstage, sd.Key, ind + " " + stage[ind].Value, def);

                if (stage.Length == 1)
                    ((DataGridViewComboBoxCell)dgvr.Cells[1]).Items.Add("0 " + stage[0].Value);
                else
                {
                    object[] temp = new object[stage.Length];
                    for (int i = 0; i < temp.Length; i++)
                        temp[i] = i + " " + stage[i].Value;
                    ((DataGridViewComboBoxCell)dgvr.Cells[1]).Items.AddRange(temp);
                }

                if (stagePorts.Length == 1)
                    ((DataGridViewComboBoxCell)dgvr.Cells[2]).Items.Add(stagePorts[0]);
                else
                {
                    object[] temp = new object[stagePorts.Length];
                    stagePorts.CopyTo(temp, 0);
                    ((DataGridViewComboBoxCell)dgvr.Cells[2]).Items.AddRange(temp);
                }
                
                this.unstage.Rows.Add(dgvr);
            }
        }

        private void unstage_DataError(object sender, System.Windows.Forms.DataGridViewDataErrorEventArgs e)
        {
            // Suppresses the grid's error dialog when a cell value is not among its combo items,
            // as happens while the port choices are being swapped.
            e.Cancel = true;
            e.ThrowException = false;
        }

        private void unstage_CellValueChanged(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            // Recovers the stage entry from the index at the start of the cell text; the row index
            // is used as the port key in Ports.
            if(e.RowIndex < 0) return;
            DataGridViewRow dgvr = this.unstage.Rows[e.RowIndex];
            KeyValuePair<string, OutputShortcut> data = (KeyValuePair<string, OutputShortcut>)
                dgvr.Tag;

            string temp = (string)this.unstage[1, e.RowIndex].Value;
            int door = (int)this.unstage[2, e.RowIndex].Value;

            KeyValuePair<string, string>[] choice = this.dick[e.RowIndex];
            KeyValuePair<string, string> what = choice[int.Parse(temp.Split(new char[]{' '}, 2)[0])];

            switch (e.ColumnIndex)
            {
                case 1:
                    int[] temps = Maths.Integer.Array(what.Key == null ? 1 :PGC.Context.ScaleDepot[what.Key].Length);

                    // A changed stage prefers the row index as its port, then the previous door,
                    // then 0.
                    int newSel = Array.BinarySearch(temps, e.RowIndex) >= 0 ? e.RowIndex :
                        Array.BinarySearch(temps, door) >= 0 ? door : 0;

                    // New choices are added before the old ones are removed from the front, so the
                    // cell value stays among the items. Old items 0,1 (count 2) plus new 0,1,2
                    // give 0,1,0,1,2, which becomes 0,1,2 after two removals.
                    int cnt = ((DataGridViewComboBoxCell)this.unstage[2, e.RowIndex]).Items.Count;
                    if (temps.Length == 1)
                        ((DataGridViewComboBoxCell)this.unstage[2, e.RowIndex]).Items.Add(temps[0]);
                    else
                    {
                        object[] items = new object[temps.Length];
                        temps.CopyTo(items, 0);
                        ((DataGridViewComboBoxCell)this.unstage[2, e.RowIndex]).Items.AddRange(items);
                    }

                    this.unstage[2, e.RowIndex].Value = newSel;

                    for (int i = 0; i < cnt; i++)
                        ((DataGridViewComboBoxCell)this.unstage[2, e.RowIndex]).Items.RemoveAt(0);

                    data.Value.Ports[e.RowIndex] = new KeyValuePair<string, int>(what.Key, newSel);
                    break;
                case 2:
                    // Choosing a different stage port only updates the stored door for that row's
                    // port.
                    data.Value.Ports[e.RowIndex] = new KeyValuePair<string, int>(what.Key, (int)this.unstage[2, e.RowIndex].Value);
                    break;
            }
            
        }

        private void unstage_CurrentCellDirtyStateChanged(object sender, System.EventArgs e)
        {
            // Commits combo choices at once so that the stored shortcut changes immediately.
            if (this.unstage.IsCurrentCellDirty)
                this.unstage.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }
		#endregion

		#region Component Designer generated code

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. The column order here fixes the indexes the handlers use: unitSelector
		/// is Deploy, Name, Embed, UDF, Format; deployed is Name, #, Add, Ports, button; unstage is
		/// Port, Stage Info, Port. Every option checkbox starts checked.
		/// </summary>
		private void InitializeComponent()
		{
			this.button1 = new System.Windows.Forms.Button();
			this.deployName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.path = new System.Windows.Forms.TextBox();
			this.button2 = new System.Windows.Forms.Button();
			this.unitSelector = new System.Windows.Forms.DataGridView();
			this.Deploy = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.UnitName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.embed = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.SwapFormat = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.Format = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.badMonkey = new System.Windows.Forms.ListView();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.filterSelector = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.unstage = new System.Windows.Forms.DataGridView();
			this.port = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.stage = new System.Windows.Forms.DataGridViewComboBoxColumn();
			this.stgPrt = new System.Windows.Forms.DataGridViewComboBoxColumn();
			this.reparse = new System.Windows.Forms.Button();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.shortcutBox = new System.Windows.Forms.GroupBox();
			this.deployed = new System.Windows.Forms.DataGridView();
			this.comp = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.portCnt = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.shorty = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.shortPorts = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.but = new System.Windows.Forms.DataGridViewButtonColumn();
			this.noRepair = new System.Windows.Forms.CheckBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.learningOff = new System.Windows.Forms.CheckBox();
			this.create = new System.Windows.Forms.CheckBox();
			this.toSubD = new System.Windows.Forms.CheckBox();
			this.clearD = new System.Windows.Forms.CheckBox();
			this.toSingleFile = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.unitSelector)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.unstage)).BeginInit();
			this.tableLayoutPanel2.SuspendLayout();
			this.shortcutBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.deployed)).BeginInit();
			this.groupBox4.SuspendLayout();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.button1.Location = new System.Drawing.Point(166, 263);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 0;
			this.button1.Text = "Deploy";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// deployName
			// 
			this.deployName.Location = new System.Drawing.Point(118, 21);
			this.deployName.Name = "deployName";
			this.deployName.Size = new System.Drawing.Size(119, 20);
			this.deployName.TabIndex = 1;
			this.deployName.Validating += new System.ComponentModel.CancelEventHandler(this.deployName_Validating);
			this.deployName.TextChanged += new System.EventHandler(this.deployName_TextChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(26, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 13);
			this.label1.TabIndex = 2;
			this.label1.Text = "System Name";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(243, 24);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(115, 13);
			this.label2.TabIndex = 3;
			this.label2.Text = "Name of the .Net Type";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(26, 51);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(88, 13);
			this.label4.TabIndex = 5;
			this.label4.Text = "Deployment Path";
			// 
			// path
			// 
			this.path.Location = new System.Drawing.Point(118, 48);
			this.path.Name = "path";
			this.path.Size = new System.Drawing.Size(332, 20);
			this.path.TabIndex = 4;
			this.path.TextChanged += new System.EventHandler(this.path_TextChanged);
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(456, 46);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(30, 23);
			this.button2.TabIndex = 8;
			this.button2.Text = "...";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// unitSelector
			// 
			this.unitSelector.AllowUserToAddRows = false;
			this.unitSelector.AllowUserToDeleteRows = false;
			this.unitSelector.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
			this.unitSelector.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
			this.unitSelector.BackgroundColor = System.Drawing.SystemColors.Window;
			this.unitSelector.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
				this.Deploy,
				this.UnitName,
				this.embed,
				this.SwapFormat,
				this.Format});
			this.unitSelector.Dock = System.Windows.Forms.DockStyle.Fill;
			this.unitSelector.Location = new System.Drawing.Point(3, 3);
			this.unitSelector.Name = "unitSelector";
			this.unitSelector.RowHeadersVisible = false;
			this.unitSelector.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.unitSelector.Size = new System.Drawing.Size(236, 78);
			this.unitSelector.TabIndex = 14;
			this.unitSelector.Text = "dataGridView1";
			this.unitSelector.CurrentCellDirtyStateChanged += new System.EventHandler(this.unitSelector_CurrentCellDirtyStateChanged);
			this.unitSelector.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.unitSelector_CellValueChanged);
			this.unitSelector.SelectionChanged += new System.EventHandler(this.unitSelector_SelectionChanged);
			// 
			// Deploy
			// 
			this.Deploy.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			this.Deploy.Frozen = true;
			this.Deploy.HeaderText = "Deploy";
			this.Deploy.Name = "Deploy";
			this.Deploy.Width = 45;
			// 
			// UnitName
			// 
			this.UnitName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.UnitName.HeaderText = "Name";
			this.UnitName.Name = "UnitName";
			this.UnitName.ReadOnly = true;
			this.UnitName.Width = 60;
			// 
			// embed
			// 
			this.embed.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			this.embed.HeaderText = "Embed";
			this.embed.Name = "embed";
			this.embed.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.embed.ToolTipText = "Embed data";
			this.embed.Width = 45;
			// 
			// SwapFormat
			// 
			this.SwapFormat.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
			this.SwapFormat.HeaderText = "UDF";
			this.SwapFormat.Name = "SwapFormat";
			this.SwapFormat.ToolTipText = "Use Special Deploy Format?";
			this.SwapFormat.Width = 35;
			// 
			// Format
			// 
			this.Format.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.Format.HeaderText = "Format";
			this.Format.Name = "Format";
			this.Format.ReadOnly = true;
			this.Format.ToolTipText = "The deployed format.";
			this.Format.Width = 64;
			// 
			// badMonkey
			// 
			this.badMonkey.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.columnHeader2,
				this.columnHeader3,
				this.columnHeader4});
			this.badMonkey.Dock = System.Windows.Forms.DockStyle.Fill;
			this.badMonkey.FullRowSelect = true;
			this.badMonkey.Location = new System.Drawing.Point(3, 16);
			this.badMonkey.Name = "badMonkey";
			this.badMonkey.ShowItemToolTips = true;
			this.badMonkey.Size = new System.Drawing.Size(260, 105);
			this.badMonkey.TabIndex = 16;
			this.badMonkey.UseCompatibleStateImageBehavior = false;
			this.badMonkey.View = System.Windows.Forms.View.Details;
			this.badMonkey.DoubleClick += new System.EventHandler(this.badMonkey_DoubleClick);
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Name";
			this.columnHeader2.Width = 100;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Type";
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Part";
			this.columnHeader4.Width = 150;
			// 
			// filterSelector
			// 
			this.filterSelector.CheckBoxes = true;
			this.filterSelector.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.columnHeader1});
			this.filterSelector.Dock = System.Windows.Forms.DockStyle.Fill;
			this.filterSelector.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.filterSelector.Location = new System.Drawing.Point(245, 3);
			this.filterSelector.Name = "filterSelector";
			this.filterSelector.Size = new System.Drawing.Size(156, 78);
			this.filterSelector.TabIndex = 17;
			this.filterSelector.UseCompatibleStateImageBehavior = false;
			this.filterSelector.View = System.Windows.Forms.View.Details;
			this.filterSelector.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.filterSelector_ItemChecked);
			this.filterSelector.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.filterSelector_ItemCheck);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Filters";
			this.columnHeader1.Width = 120;
			// 
			// groupBox1
			// 
			this.tableLayoutPanel2.SetColumnSpan(this.groupBox1, 4);
			this.groupBox1.Controls.Add(this.tableLayoutPanel1);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox1.Location = new System.Drawing.Point(3, 3);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(410, 103);
			this.groupBox1.TabIndex = 18;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Data Unit Selection";
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
			this.tableLayoutPanel1.Controls.Add(this.unitSelector, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.filterSelector, 1, 0);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 16);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 1;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(404, 84);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// groupBox2
			// 
			this.tableLayoutPanel2.SetColumnSpan(this.groupBox2, 2);
			this.groupBox2.Controls.Add(this.badMonkey);
			this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox2.Location = new System.Drawing.Point(3, 132);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(266, 124);
			this.groupBox2.TabIndex = 19;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Undeployable";
			// 
			// groupBox3
			// 
			this.tableLayoutPanel2.SetColumnSpan(this.groupBox3, 2);
			this.groupBox3.Controls.Add(this.unstage);
			this.groupBox3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox3.Location = new System.Drawing.Point(295, 132);
			this.groupBox3.Name = "groupBox3";
			this.tableLayoutPanel2.SetRowSpan(this.groupBox3, 2);
			this.groupBox3.Size = new System.Drawing.Size(138, 155);
			this.groupBox3.TabIndex = 20;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Unstage";
			// 
			// unstage
			// 
			this.unstage.AllowUserToAddRows = false;
			this.unstage.AllowUserToDeleteRows = false;
			this.unstage.BackgroundColor = System.Drawing.SystemColors.Window;
			this.unstage.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.unstage.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
				this.port,
				this.stage,
				this.stgPrt});
			this.unstage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.unstage.Location = new System.Drawing.Point(3, 16);
			this.unstage.Name = "unstage";
			this.unstage.RowHeadersVisible = false;
			this.unstage.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this.unstage.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.unstage.Size = new System.Drawing.Size(132, 136);
			this.unstage.TabIndex = 0;
			this.unstage.CurrentCellDirtyStateChanged += new System.EventHandler(this.unstage_CurrentCellDirtyStateChanged);
			this.unstage.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.unstage_CellValueChanged);
			this.unstage.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.unstage_DataError);
			// 
			// port
			// 
			this.port.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
			this.port.HeaderText = "Port";
			this.port.MinimumWidth = 30;
			this.port.Name = "port";
			this.port.ReadOnly = true;
			this.port.ToolTipText = "the port on the component to unstage";
			this.port.Width = 30;
			// 
			// stage
			// 
			this.stage.DropDownWidth = 100;
			this.stage.HeaderText = "Stage Info";
			this.stage.MaxDropDownItems = 12;
			this.stage.Name = "stage";
			this.stage.Width = 70;
			// 
			// stgPrt
			// 
			this.stgPrt.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
			this.stgPrt.DropDownWidth = 100;
			this.stgPrt.HeaderText = "Port";
			this.stgPrt.MaxDropDownItems = 12;
			this.stgPrt.MinimumWidth = 50;
			this.stgPrt.Name = "stgPrt";
			this.stgPrt.ToolTipText = "The stage port.";
			this.stgPrt.Width = 50;
			// 
			// reparse
			// 
			this.reparse.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.reparse.Location = new System.Drawing.Point(30, 263);
			this.reparse.Name = "reparse";
			this.reparse.Size = new System.Drawing.Size(75, 23);
			this.reparse.TabIndex = 21;
			this.reparse.Text = "Reparse";
			this.reparse.Click += new System.EventHandler(this.reparse_Click);
			// 
			// tableLayoutPanel2
			// 
			this.tableLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tableLayoutPanel2.ColumnCount = 6;
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 22F));
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 22F));
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 36F));
			this.tableLayoutPanel2.Controls.Add(this.groupBox1, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.reparse, 0, 3);
			this.tableLayoutPanel2.Controls.Add(this.groupBox2, 0, 2);
			this.tableLayoutPanel2.Controls.Add(this.groupBox3, 3, 2);
			this.tableLayoutPanel2.Controls.Add(this.button1, 1, 3);
			this.tableLayoutPanel2.Controls.Add(this.shortcutBox, 5, 0);
			this.tableLayoutPanel2.Location = new System.Drawing.Point(27, 102);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 4;
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 45.45454F));
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 54.54546F));
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tableLayoutPanel2.Size = new System.Drawing.Size(660, 290);
			this.tableLayoutPanel2.TabIndex = 22;
			// 
			// shortcutBox
			// 
			this.shortcutBox.Controls.Add(this.deployed);
			this.shortcutBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.shortcutBox.Location = new System.Drawing.Point(439, 3);
			this.shortcutBox.Name = "shortcutBox";
			this.tableLayoutPanel2.SetRowSpan(this.shortcutBox, 4);
			this.shortcutBox.Size = new System.Drawing.Size(218, 284);
			this.shortcutBox.TabIndex = 22;
			this.shortcutBox.TabStop = false;
			this.shortcutBox.Text = "Shortcuts";
			// 
			// deployed
			// 
			this.deployed.AllowUserToAddRows = false;
			this.deployed.AllowUserToDeleteRows = false;
			this.deployed.BackgroundColor = System.Drawing.SystemColors.Window;
			this.deployed.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.deployed.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
				this.comp,
				this.portCnt,
				this.shorty,
				this.shortPorts,
				this.but});
			this.deployed.Dock = System.Windows.Forms.DockStyle.Fill;
			this.deployed.Location = new System.Drawing.Point(3, 16);
			this.deployed.MultiSelect = false;
			this.deployed.Name = "deployed";
			this.deployed.RowHeadersVisible = false;
			this.deployed.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.deployed.Size = new System.Drawing.Size(212, 265);
			this.deployed.TabIndex = 0;
			this.deployed.CurrentCellDirtyStateChanged += new System.EventHandler(this.deployed_CurrentCellDirtyStateChanged);
			this.deployed.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.deployed_CellValueChanged);
			this.deployed.SelectionChanged += new System.EventHandler(this.deployed_SelectionChanged);
			this.deployed.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.deployed_CellContentClick);
			// 
			// comp
			// 
			this.comp.HeaderText = "Name";
			this.comp.Name = "comp";
			this.comp.Width = 70;
			// 
			// portCnt
			// 
			this.portCnt.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			this.portCnt.HeaderText = "#";
			this.portCnt.Name = "portCnt";
			this.portCnt.ReadOnly = true;
			this.portCnt.ToolTipText = "The number of output ports this component has.";
			this.portCnt.Width = 30;
			// 
			// shorty
			// 
			this.shorty.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			this.shorty.HeaderText = "Add";
			this.shorty.Name = "shorty";
			this.shorty.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			this.shorty.ToolTipText = "Place a shortcut property to this port on the deployed component.";
			this.shorty.Width = 30;
			// 
			// shortPorts
			// 
			this.shortPorts.HeaderText = "Ports";
			this.shortPorts.Name = "shortPorts";
			this.shortPorts.ToolTipText = "The Ports for which to place shortcut properties";
			this.shortPorts.Width = 50;
			// 
			// but
			// 
			this.but.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.but.HeaderText = "";
			this.but.Name = "but";
			this.but.Width = 5;
			// 
			// noRepair
			// 
			this.noRepair.AutoSize = true;
			this.noRepair.Checked = true;
			this.noRepair.CheckState = System.Windows.Forms.CheckState.Checked;
			this.noRepair.Location = new System.Drawing.Point(4, 24);
			this.noRepair.Name = "noRepair";
			this.noRepair.Size = new System.Drawing.Size(69, 17);
			this.noRepair.TabIndex = 23;
			this.noRepair.Text = "No repair";
			// 
			// groupBox4
			// 
			this.groupBox4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox4.Controls.Add(this.learningOff);
			this.groupBox4.Controls.Add(this.noRepair);
			this.groupBox4.Location = new System.Drawing.Point(512, 21);
			this.groupBox4.MinimumSize = new System.Drawing.Size(100, 69);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(175, 69);
			this.groupBox4.TabIndex = 24;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Control System";
			// 
			// learningOff
			// 
			this.learningOff.AutoSize = true;
			this.learningOff.Checked = true;
			this.learningOff.CheckState = System.Windows.Forms.CheckState.Checked;
			this.learningOff.Location = new System.Drawing.Point(4, 44);
			this.learningOff.Name = "learningOff";
			this.learningOff.Size = new System.Drawing.Size(84, 17);
			this.learningOff.TabIndex = 24;
			this.learningOff.Text = "Learning Off";
			// 
			// create
			// 
			this.create.AutoSize = true;
			this.create.Checked = true;
			this.create.CheckState = System.Windows.Forms.CheckState.Checked;
			this.create.Location = new System.Drawing.Point(118, 73);
			this.create.Name = "create";
			this.create.Size = new System.Drawing.Size(57, 17);
			this.create.TabIndex = 25;
			this.create.Text = "Create";
			// 
			// toSubD
			// 
			this.toSubD.AutoSize = true;
			this.toSubD.Checked = true;
			this.toSubD.CheckState = System.Windows.Forms.CheckState.Checked;
			this.toSubD.Location = new System.Drawing.Point(193, 73);
			this.toSubD.Name = "toSubD";
			this.toSubD.Size = new System.Drawing.Size(106, 17);
			this.toSubD.TabIndex = 26;
			this.toSubD.Text = "To Sub Directory";
			// 
			// clearD
			// 
			this.clearD.AutoSize = true;
			this.clearD.Checked = true;
			this.clearD.CheckState = System.Windows.Forms.CheckState.Checked;
			this.clearD.Location = new System.Drawing.Point(321, 73);
			this.clearD.Name = "clearD";
			this.clearD.Size = new System.Drawing.Size(95, 17);
			this.clearD.TabIndex = 27;
			this.clearD.Text = "Clear Directory";
			// 
			// toSingleFile
			// 
			this.toSingleFile.AutoSize = true;
			this.toSingleFile.Checked = true;
			this.toSingleFile.CheckState = System.Windows.Forms.CheckState.Checked;
			this.toSingleFile.Location = new System.Drawing.Point(362, 23);
			this.toSingleFile.Name = "toSingleFile";
			this.toSingleFile.Size = new System.Drawing.Size(133, 17);
			this.toSingleFile.TabIndex = 28;
			this.toSingleFile.Text = "Single File Deployment";
			// 
			// Gui
			// 
			this.Controls.Add(this.toSingleFile);
			this.Controls.Add(this.clearD);
			this.Controls.Add(this.toSubD);
			this.Controls.Add(this.create);
			this.Controls.Add(this.groupBox4);
			this.Controls.Add(this.tableLayoutPanel2);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.path);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.deployName);
			this.Size = new System.Drawing.Size(714, 419);
			((System.ComponentModel.ISupportInitialize)(this.unitSelector)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.unstage)).EndInit();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.shortcutBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.deployed)).EndInit();
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
