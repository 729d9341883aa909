/*
 * Drives the designer window with the real plug-ins, started through the wizard tests' Start.
 * Boxes are dropped and linked through the first work area's Commander. The tests then save and
 * open solutions, undo and redo edits, copy snippets, set undo limits, refuse links, and check the
 * filter stack and the optimizer pane. Several private handlers and fields are reached by
 * reflection. Each instance starts its own window in a temporary root folder, and Dispose puts
 * back the process-wide plug-in type list and library flag, so each test in the "Program start"
 * collection, which xUnit runs one at a time, starts from the same state.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;
using Jaltavan.Settings;
using Jaltavan.Synapse;
using Xunit;

namespace Jaltavan.Tests.Design
{
    /// <summary>The designer window with the real plug-ins, started as the wizards' tests start it.</summary>
    [Collection("Program start")]
    public class DesignTests : IDisposable
    {
        /// <summary>
        /// The process-wide type list is copied here, before the constructor's Start adds to it;
        /// Dispose restores the list from this copy.
        /// </summary>
        readonly System.Collections.Generic.List<Type> loaded = new System.Collections.Generic.List<Type>(TypeHolder.LoadedTypes);
        readonly string root;
        readonly Jaltavan.Synapse.Synapse main;

        public DesignTests()
        {
            main = Jaltavan.Tests.Wizards.WizardTests.Start(out root);
        }

        public void Dispose()
        {
            main.Dispose();
            TypeHolder.LoadedTypes.Clear();
            TypeHolder.LoadedTypes.AddRange(loaded);
            SysLib.IsLoaded = false;
            Directory.Delete(root, true);
        }

        /// <summary>
        /// The property is read anew on each use, so after NewProject or LoadProject it names the
        /// first work area of the current solution.
        /// </summary>
        WorkArea Area { get { return main.nexus.Solution.GetWorkAreas()[0]; } }

        /// <summary>What a drop from the component sidebar does: a new box for the plug-in at x.</summary>
        GPlugBox Drop(string type, double x)
        {
            // The dropped box's group is the last top group, and the lowest level of that group
            // holds the box itself.
            Area.Commander.AddPlug(GSysLib.GuiPlugLib.GetInstance(type), new Vector(x, 100));
            return Area.Structure.Groups.Last().GetLowestLevel()[0];
        }

        /// <summary>A function source, two layers and a sink, linked in a row.</summary>
        GPlugBox[] Network()
        {
            GPlugBox[] b =
            {
                Drop("Jaltavan.Plugins.FunctionSource.FunctionSourceGui", 60), Drop("Jaltavan.Plugins.WeightLayerGUI", 200),
                Drop("Jaltavan.Plugins.FunctionLayerGui", 340), Drop("Jaltavan.Plugins.Sink.SinkG", 480),
            };
            // Linking output 0 of each box to input 0 of the next gives three links: source to
            // weight layer, weight layer to function layer, and function layer to sink.
            for (int i = 0; i < 3; i++)
                Area.Commander.GLink(b[i], 0, b[i + 1], 0);
            return b;
        }

        private static string Ends(Structure s)
        {
            // The links are sorted, so two structures compare equal whatever order their links are
            // stored in.
            return string.Join(" ", s.GLinks.Select(l => l.From.Name + ">" + l.To.Name).OrderBy(x => x));
        }

        /// <summary>Each work area's id, mouse mode, top groups (names, ids, boxes) and the links its canvas draws.</summary>
        private static string Ids(Solution s)
        {
            // The string includes the GUIDs, so equal strings before and after a save show that
            // the ids, mouse modes, grouping, boxes and drawn links all came back.
            return string.Join(" ", s.GetWorkAreas().Select(w => w.GUID + " " + w.MouseMode + ": " + string.Join(",",
                w.Structure.Groups.Select(g => g.Name + "=" + g.GUID + "(" + string.Join(",", g.GetLowestLevel().Select(x => x.GUID)) + ")"))
                + " drawn: " + string.Join(",", w.Structure.GLinks.Where(l => new DLink(l).Visible).Select(l => l.From.Name + ">" + l.To.Name))));
        }

        [Fact]
        public void NetworkSavedAsSolutionOpensAgainWithItsComponentsLinksAndSettings()
        {
            GPlugBox[] b = Network();
            b[1].Name = "Hidden";
            Setting<int> samples = (Setting<int>)b[0].GetSettings().First(s => s.Name == "Samples");
            samples.Value = 13;
            // OnValueChanged passes the 13 on to the plug, which the read of Samples after the
            // load checks.
            samples.OnValueChanged();
            // The source and the first layer grouped and renamed, and a second work area.
            Area.Commander.Select(false, Area.Structure.Groups[0], Area.Structure.Groups[1]);
            Area.Commander.GroupSelected();
            Area.Structure.Groups.Last().Name = "SrcGroup";
            // Adds a second work area, so the save must keep both.
            main.CreateNewDocument(null);
            string ids = Ids(main.nexus.Solution);
            Assert.All(main.nexus.Solution.GetWorkAreas(), w => Assert.Equal(MouseModes.MoveSelect, w.MouseMode));
            string names = string.Join(",", Area.Structure.Groups.Select(g => g.Name)), ends = Ends(Area.Structure);
            // The comma and the space in the file name check that the recent-files list stores and
            // reads back the whole path.
            string file = Path.Combine(root, "net, 1.synx");
            main.nexus.Solution.FileName = file;
            // SaveProject is private, so it is called by reflection with false as its only
            // argument.
            typeof(Jaltavan.Synapse.Synapse).GetMethod("SaveProject", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(main, new object[] { false });

            main.NewProject();
            Assert.Empty(Area.Structure.Groups);
            main.LoadProject(file);

            Structure s2 = Area.Structure;
            Assert.Equal(ids, Ids(main.nexus.Solution));
            Assert.Equal(names, string.Join(",", s2.Groups.Select(g => g.Name)));
            // The renamed weight layer appears as Hidden at both ends of its links.
            Assert.Equal("FunctionLayer>Sink FunctionSource>Hidden Hidden>FunctionLayer", Ends(s2));
            Assert.Equal(ends, Ends(s2));
            Assert.Equal(13, ((Jaltavan.Plugins.FunctionSource.FunctionSource)s2.GetPlugBox("FunctionSource").GuiPlug).Samples);
            Assert.Contains(main.RecentFiles.ToArray(), r => r.Path == file);
            // The stored list reads back the whole path, comma and all.
            Assert.Contains(new Recent().ToArray(), r => r.Path == file && r.Intact);

            // Saved with a user key: it opens with that key and not with another.
            main.nexus.Solution.EncryptionKeyMode = EncryptionMode.UserKey;
            // The solution is encrypted with a user key; the wrong key is refused with "Invalid
            // key", and the right key loads the same links back.
            XmlDocument locked = main.nexus.Solution.ToEncryptedXml("key");
            Assert.Equal("Invalid key", Assert.Throws<ArgumentException>(() => main.nexus.Solution.FromEncryptedXml(locked, "other")).Message);
            main.nexus.Solution.FromEncryptedXml(locked, "key");
            Assert.Equal(ends, Ends(Area.Structure));
        }

        // The error analyzer's Export to Data Unit, then a save and an open: the work area and
        // the exported unit, with its eight training and two validation rows of errors, are back.
        [Fact]
        public void ASolutionSavedAfterTheErrorExportOpensWithItsWorkAreaAndTheErrors()
        {
            Jaltavan.Synapse.PostProcess.PostProcessCanvas canvas = new Jaltavan.Synapse.PostProcess.PostProcessCanvas();
            // The analyzer gets the structure of a trained work area from the probe tests; the
            // refresh computes the errors, and the plot's send button exports them as the
            // ErrorData unit.
            canvas.ReceiveType(typeof(Jaltavan.Plugins.ErrorAnalyzer), Jaltavan.Tests.PostProcess.ProbeTests.Trained()[0].Structure);
            System.Reflection.BindingFlags f = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            typeof(Jaltavan.Plugins.EAControl).GetMethod("refreshButton_Click", f).Invoke(canvas.Controls[0], new object[] { null, null });
            object plot = typeof(Jaltavan.Plugins.EAControl).GetField("edPlot", f).GetValue(canvas.Controls[0]);
            plot.GetType().GetMethod("sendDUBut_Click", f).Invoke(plot, new object[] { null, null });
            main.nexus.Solution.FileName = Path.Combine(root, "errors.synx");
            typeof(Jaltavan.Synapse.Synapse).GetMethod("SaveProject", f).Invoke(main, new object[] { false });

            main.NewProject();
            main.LoadProject(Path.Combine(root, "errors.synx"));
            Assert.Single(main.nexus.Solution.GetWorkAreas());
            DataUnit errors = main.nexus.Solution.Resources.Single(u => u.Name == "ErrorData");
            Assert.Equal(8, errors[SetType.Training].Rows);
            Assert.Equal(2, errors[SetType.Validation].Rows);
        }

        [Fact]
        public void EditsUndoAndRedoAndTheClipboardAndSnippetsCopyTheSelection()
        {
            GPlugBox[] b = Network();
            Commander c = Area.Commander;
            Structure s = Area.Structure;
            // Undo takes back the last link and Redo restores it; after the Undo, Redo, Undo, Redo
            // sequence all three links are back.
            c.Undo();
            Assert.Equal(2, s.GLinks.Length);
            c.Redo();
            c.Undo();
            c.Redo();
            Assert.Equal(3, s.GLinks.Length);

            // Taken before any grouping; the selections below use this array of the four dropped
            // boxes' groups.
            Group[] tops = s.Groups;
            c.Select(false, tops[1], tops[2]);
            c.GroupSelected();
            Assert.Equal(3, s.Groups.Length);
            c.Undo();
            Assert.Equal(4, s.Groups.Length);

            c.Select(false, tops[0]);
            // Cutting the source removes it and its link, leaving two links; Paste adds a group
            // back, and the two undos take back the paste and then the cut, so the original three
            // links return.
            c.CutSelected();
            Assert.Equal(2, s.GLinks.Length);
            c.Paste(PasteStyle.Relative);
            Assert.Equal(4, s.Groups.Length);
            c.Undo();
            c.Undo();
            Assert.Equal("FunctionLayer>Sink FunctionSource>WeightLayer WeightLayer>FunctionLayer", Ends(s));

            // A snippet of the two layers, saved to its file and dropped back: two boxes and their link.
            c.Select(false, tops[1], tops[2]);
            string file = Path.Combine(root, "layers.synsnip");
            // FormSnippet copies the selected groups; the snippet is written to its file as XML
            // and read back before it is added at (200, 300).
            new NetSnippet(s.FormSnippet(s.Selected.Groups)).ToXml().Save(file);
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            c.AddCopy(new NetSnippet(doc, s), new Vector(200, 300));
            Assert.Equal(6, s.Groups.Length);
            // The copy adds two groups to the four and one link between them to the three.
            Assert.Equal(4, s.GLinks.Length);

            // The library lists a snippet in a subfolder of the user's Snippets folder by their names.
            new ConfigManager(Path.Combine(root, "config"));
            ConfigManager.SetParam("Synapse_UserDir", root);
            Directory.CreateDirectory(Path.Combine(root, "Snippets", "Layers"));
            File.Copy(file, Path.Combine(root, "Snippets", "Layers", "layers.synsnip"));
            SnippetContaier library = new SnippetContaier { Master = c };
            library.ReloadTree();
            // The subfolder is the first node, and the snippet file appears under it by its name
            // without the .synsnip extension.
            Assert.Equal("Layers", library.SnippetRoot.Nodes[0].Text);
            Assert.Equal("layers", library.SnippetRoot.Nodes[0].Nodes[0].Text);
            // Removing the parameter keeps the user directory setting from lasting beyond this
            // test.
            ConfigManager.Remove("Synapse_UserDir");
        }

        [Fact]
        public void TheUndoStepsSetInTheOptionsAreAllThatCanBeUndone()
        {
            // The options of this start are kept in its own folder.
            new ConfigManager(Path.Combine(root, "config"));
            // Pressing OK in the dialog turns on the undo limit with two steps, which the
            // Commander then applies.
            using (OptionsDialog options = new OptionsDialog(main.nexus))
            {
                options.Show();
                System.Windows.Forms.Control[] c = options.Controls.Cast<System.Windows.Forms.Control>().ToArray();
                c.OfType<System.Windows.Forms.CheckBox>().First(b => b.Text == "Limit the number of undo steps").Checked = true;
                c.OfType<System.Windows.Forms.NumericUpDown>().Single().Value = 2;
                c.OfType<System.Windows.Forms.Button>().First(b => b.Text == "OK").PerformClick();
            }
            try
            {
                Network();
                // Network made four drops and three links; of three undos only the last two edits
                // go back, leaving one link and all four boxes.
                for (int i = 0; i < 3; i++)
                    Area.Commander.Undo();
                Assert.Single(Area.Structure.GLinks);
                Assert.Equal(4, Area.Structure.Groups.Length);

                // The limit lowered to one while all is undone: the next edit drops the undone steps.
                ConfigManager.SetParam("Synapse_UndoLevels", 1);
                ConfigManager.OnGlobalConfigChanged();
                // With both allowed steps undone and the limit now one, this drop adds a fifth
                // group, and one undo takes back only this drop.
                Drop("Jaltavan.Plugins.Sink.SinkG", 620);
                Assert.Equal(5, Area.Structure.Groups.Length);
                Area.Commander.Undo();
                Assert.Equal(4, Area.Structure.Groups.Length);
            }
            finally
            {
                // The settings are the process's: the other windows' stacks stay unlimited.
                ConfigManager.SetParam("Synapse_LimitUndoStack", false);
                ConfigManager.OnGlobalConfigChanged();
            }
        }

        [Fact]
        public void ALinkFromAPortThatEmitsNothingIsRefusedAndADamagedSolutionIsReported()
        {
            GPlugBox[] b = Network();
            // The sink's port 0 cannot start a link, so GLink from it throws InvalidCastException
            // and the three links stay.
            Assert.False(b[3].CanLinkOn(0));
            Assert.Throws<InvalidCastException>(() => Area.Commander.GLink(b[3], 0, b[0], 0));
            Assert.Equal(3, Area.Structure.GLinks.Length);
            // A link let go over a display with one input springs its trap once.
            var d = new Jaltavan.Synapse.Design.Display { Group = Area.Structure.Groups[1], Size = new System.Drawing.Size(100, 60) };
            int sprung = 0;
            d.SpringPortTrapEvent += (o, p, from) => sprung++;
            System.Reflection.BindingFlags f = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // After EnablePortTrap(false), a left mouse-up at (50, 30), inside the 100 by 60
            // display, raises SpringPortTrapEvent, which sprung counts.
            typeof(Jaltavan.Synapse.Design.Display).GetMethod("EnablePortTrap", f).Invoke(d, new object[] { false });
            typeof(Jaltavan.Synapse.Design.Display).GetMethod("OnMouseUp", f).Invoke(d, new object[] { new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 50, 30, 0) });
            Assert.Equal(1, sprung);
            // A click on the display of grouped boxes, enabled but with no trap set, springs nothing.
            Area.Commander.Select(false, Area.Structure.Groups[1], Area.Structure.Groups[2]);
            Area.Commander.GroupSelected();
            d.Group = Area.Structure.Groups.Last();
            d.EnableGroupGui();
            typeof(Jaltavan.Synapse.Design.Display).GetMethod("OnMouseUp", f).Invoke(d, new object[] { new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 50, 30, 0) });
            Assert.Equal(1, sprung);

            string reported = null;
            ReportErrorEventHandler h = (o, e) => reported = e.Description;
            main.nexus.Solution.ErrorDetected += h;
            XmlDocument damaged = new XmlDocument();
            damaged.LoadXml("<Solution Name=\"x\" Date=\"y\"><WorkArea /></Solution>");
            // A WorkArea element with no context is reported through ErrorDetected and FromXml
            // returns; the handler is removed right after so it stops writing to reported.
            main.nexus.Solution.FromXml(damaged);
            main.nexus.Solution.ErrorDetected -= h;
            Assert.Equal("Context not found in project file.", reported);
        }

        // The stack lists a faulty filter red, its error shown at its row, and the filters after it.
        [Fact]
        public void AFilterInErrorIsListedWithTheFiltersAfterIt()
        {
            MatrixInputFormat format = new MatrixInputFormat();
            // The input is one row holding 1 and 2, and the unit is calculated once before the
            // expression is set.
            format.SetSignal(new Matrix(1, 2, new double[] { 1, 2 }, true));
            DataUnit unit = new DataUnit(format);
            Jaltavan.Plugins.Data.ExpressionFilterGUI f = new Jaltavan.Plugins.Data.ExpressionFilterGUI();
            unit.AddFilter(f);
            unit.AddFilter(new Jaltavan.Plugins.Data.ExtractFilterGui());
            unit.ReCalc(true);
            Setting<string> add = (Setting<string>)f.GetSettings().Find(x => x.Name == "Add");
            // Setting this expression puts the Expression filter in error, which the list shows by
            // coloring its row red, while the Extract filter after it stays listed.
            add.Value = "Bad: $9*2";
            add.OnValueChanged();
            // Making the unit active fills the stack manager's private list, which is read here by
            // reflection; each item's second subitem holds a filter's name.
            main.nexus.FilterStack.ActiveDataUnit = unit;
            System.Windows.Forms.ListView list = (System.Windows.Forms.ListView)typeof(Jaltavan.Preprocess.FilterStackManager)
                .GetField("filterStackList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(main.nexus.FilterStack);
            Assert.Equal(new[] { "Expression", "Extract" }, list.Items.Cast<System.Windows.Forms.ListViewItem>().Select(i => i.SubItems[1].Text));
            Assert.Equal(System.Drawing.Color.Red, list.Items[0].ForeColor);
        }

        // Enabled, disabled and enabled again, the optimizer's view runs its helmsman of the time.
        [Fact]
        public void AnOptimizerEnabledAgainIsRunByItsView()
        {
            Network();
            // A DeltaTermGUI box joins the network, and announcing the area as active lets the
            // pane fill its list, from which "Genetic Optimizer" is picked.
            Drop("Jaltavan.Plugins.DeltaTermGUI", 620);
            main.nexus.OnActiveWorkAreaChanged(Area);
            Jaltavan.Training.BatchPane pane = main.nexus.OptExplorer;
            System.Reflection.BindingFlags f = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            System.Windows.Forms.ListView list = (System.Windows.Forms.ListView)typeof(Jaltavan.Training.BatchPane).GetField("batchList", f).GetValue(pane);
            System.Reflection.MethodInfo toggle = typeof(Jaltavan.Training.BatchPane).GetMethod("enableButton_Click", f);
            // Mono's list knows its selection once it has a window.
            Assert.NotEqual(IntPtr.Zero, list.Handle);
            // The loop runs twice: select the optimizer, enable it, check that its Helmsman is the
            // one its control holds in hsm, then disable it, so the second pass checks an
            // optimizer that has been enabled again.
            for (int i = 0; i < 2; i++)
            {
                list.Items.Cast<System.Windows.Forms.ListViewItem>().First(x => x.Text == "Genetic Optimizer").Selected = true;
                toggle.Invoke(pane, new object[] { null, EventArgs.Empty });
                var ga = (Jaltavan.Plugins.Optimization.Genetica)typeof(Jaltavan.Training.BatchPane).GetField("active", f).GetValue(pane);
                Assert.Same(ga.Helmsman, typeof(Jaltavan.Plugins.Optimization.BOGui<double>).GetField("hsm", f).GetValue(ga.Control));
                toggle.Invoke(pane, new object[] { null, EventArgs.Empty });
            }
        }
    }
}
