/*
 * Trains a one-weight network on a sine, deploys it as a library through the post-process GUI,
 * compiles a small console program against that library, runs it under Mono, and compares its
 * eight printed outputs with the layer's outputs as the designer steps the same samples. Deployer
 * exposes the GUI's Dply and keeps the deployment's message boxes from blocking the run.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.Maths;
using Jaltavan.Plugins;
using Jaltavan.Plugins.ControlSystems;
using Jaltavan.Plugins.ErrorMetrics;
using Jaltavan.Plugins.FunctionSource;
using Jaltavan.Plugins.Functions;
using Microsoft.CSharp;
using Xunit;

namespace Jaltavan.Tests.PostProcess
{
    public class DeploymentTests
    {
        /// <summary>
        /// Derives from the post-process GUI so the test can call Dply directly.
        /// </summary>
        private class Deployer : Jaltavan.Plugins.PostProcess.Gui
        {
            public void Deploy()
            {
                // The deployment reports with message boxes: each is closed as it opens.
                Timer closer = new Timer();
                // Every 200 ms the first modal form found is closed; the break matters because
                // closing a form removes it from OpenForms while that collection is being
                // enumerated.
                closer.Interval = 200;
                closer.Tick += delegate
                {
                    foreach (Form f in Application.OpenForms)
                        if (f.Modal)
                        {
                            f.Close();
                            break;
                        }
                };
                closer.Start();
                try
                {
                    Dply();
                }
                finally
                {
                    // The timer is stopped even when Dply throws, so it does not keep closing
                    // forms after the test.
                    closer.Stop();
                }
            }
        }

        /// <summary>
        /// Eight samples of a sine, used both as the input and as the target.
        /// </summary>
        private static FunctionSource Sine()
        {
            FunctionSource source = new FunctionSource();
            source.Function = new Sine();
            source.Samples = 8;
            return source;
        }

        /// <summary>
        /// A weight layer trained to pass a sine on, deployed: the written library, called from a
        /// program of its own, gives the layer's outputs as the designer does.
        /// </summary>
        [Fact]
        public void DeployedLibraryGivesTheOutputsOfTheTrainedNetwork()
        {
            // A work area starts with the default control system; the library is put back.
            BasicLibrary<GControlSystem> systems = GSysLib.GControlSystemLib;
            // While the Structure is built, the library holds only StaticXPropGUI, so that becomes
            // its default control system; the original library is restored right after.
            GSysLib.GControlSystemLib = new BasicLibrary<GControlSystem>(new[] { typeof(StaticXPropGUI) });
            Structure s = new Structure(new Context());
            GSysLib.GControlSystemLib = systems;
            s.Name = "Passer";
            Molecule net = (Molecule)s;
            FunctionSource x = Sine(), y = Sine();
            WeightLayer layer = new WeightLayer(1, 1);
            // The weight starts at 0.2, so the assertion after training can see that it moved.
            layer.DataMatrix = new Matrix(1, 1, 0.2);
            DeltaTerminator term = new DeltaTerminator();
            term.Metric = new L2Metric();
            Training.TrainingTests.Put(net, x, new BlockPropagator(), new NoUpdateRule());
            Training.TrainingTests.Put(net, y, new BlockPropagator(), new NoUpdateRule());
            // Only the weight layer has an update rule that changes it, with a step of 0.05; the
            // sources and the terminator use NoUpdateRule.
            Training.TrainingTests.Put(net, layer, new WeightLayerPropagator(), new StepUpdate { Step = 0.05 });
            Training.TrainingTests.Put(net, term, new DeltaTerminatorPropagator(), new NoUpdateRule());
            // x feeds the layer; the target y goes to terminator port 0 and the layer's output to
            // port 1.
            net.AddLink(null, new Link(x, 0, layer, 0));
            net.AddLink(null, new Link(y, 0, term, 0));
            net.AddLink(null, new Link(layer, 0, term, 1));
            StaticXPropGUI cs = new StaticXPropGUI();
            s.ControlSystem = cs;
            cs.Mode = ModusOperandi.Training;
            cs.MaxEpochs = 20;
            cs.Run();
            Assert.NotEqual(0.2, layer.DataMatrix[0, 0]);

            // A fresh directory under temp, named with a GUID, so parallel or repeated runs do not
            // collide.
            string dir = Path.Combine(Path.GetTempPath(), "deploy" + Guid.NewGuid().ToString("N"));
            try
            {
                Deployer gui = new Deployer();
                System.Collections.Generic.List<string> log = new System.Collections.Generic.List<string>();
                // Reported errors are collected to serve as the failure message if no library is
                // written.
                gui.ErrorDetected += delegate(object o, ReportErrorEventArgs a) { log.Add(a.ToString()); };
                gui.AttachTo(s);
                // The settings go out as XML, are edited, and come back in: output path, Single
                // set to True, and the layer's shortcut turned on under the name Out.
                XmlDocument settings = gui.ToXml();
                settings.SelectSingleNode("//Path").InnerText = dir;
                settings.SelectSingleNode("//Single").InnerText = "True";
                XmlElement shortcut = (XmlElement)settings.SelectSingleNode("//ShortCuts/Component[@Id='" + layer.GUID + "']");
                shortcut.SetAttribute("On", "True");
                shortcut.SetAttribute("Name", "Out");
                gui.FromXml(settings);
                gui.Deploy();
                string lib = Path.Combine(dir, "Passer", "Passer.dll");
                Assert.True(File.Exists(lib), string.Join("\n", log));
                Assert.True(File.Exists(Path.Combine(dir, "Passer", "Passer.XML")));

                // A program that runs the deployed system sample by sample.
                string program = Path.Combine(dir, "Passer", "Run.exe");
                CompilerParameters cp = new CompilerParameters(new[] { "System.dll", lib }, program);
                cp.GenerateExecutable = true;
                CompilerResults res = new CSharpCodeProvider().CompileAssemblyFromSource(cp,
                    "class Run { static void Main() { Jaltavan.Deployed.Passer p = new Jaltavan.Deployed.Passer();" +
                    " for (int i = 0; i < 8; i++) { p.Step(); System.Console.WriteLine(p.Out_0.Data[0].ToString(\"R\")); } } }");
                Assert.False(res.Errors.HasErrors, res.Errors.Count > 0 ? res.Errors[0].ToString() : "");
                // The program is run with mono, the runtime used for the compiled executable.
                ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + program + "\"");
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                start.RedirectStandardError = true;
                start.WorkingDirectory = Path.GetDirectoryName(program);
                Process run = Process.Start(start);
                // Standard output is read to the end before waiting for exit, so the child cannot
                // block on a full pipe while the test waits.
                string output = run.StandardOutput.ReadToEnd().Trim();
                string errors = run.StandardError.ReadToEnd();
                run.WaitForExit();
                string[] got = output.Split('\n');

                // NoUpdate stops the designer from changing the weight while it is stepped for
                // comparison.
                cs.NoUpdate = true;
                Assert.True(got.Length == 8, output + errors);
                for (int i = 0; i < 8; i++)
                {
                    cs.StepSample();
                    // Exact equality: the deployed code must reproduce the designer's arithmetic
                    // bit for bit.
                    Assert.Equal(layer.GetSignal()[0].Data[0], double.Parse(got[i].Trim()));
                }
            }
            finally
            {
                // The whole deployment tree is removed even when an assertion fails.
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
        }
    }
}
