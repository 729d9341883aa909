using System.Xml;
using Jaltavan.Core;
using Jaltavan.Fuzzy;
using Jaltavan.Learning;
using Jaltavan.Maths;
using Jaltavan.Plugins.ControlSystems;
using Jaltavan.Plugins.FunctionSource;
using Jaltavan.Plugins.Fuzzy;
using Jaltavan.Plugins.Sink;
using Jaltavan.Tests.PostProcess;
using Xunit;

namespace Jaltavan.Tests.Fuzzy
{
    public class FuzzyTests
    {
        /// <summary>
        /// Inputs Inp0 and Inp1 and output Out0 on 0..1, each with the sets Low (falling from 0
        /// to 1) and High (rising from 0 to 1).
        /// </summary>
        static FuzzySystem Build(FuzzySystem sys)
        {
            foreach (string name in new string[] { "Inp0", "Inp1", "Out0" })
            {
                FuzzyVariable v = new FuzzyVariable(name, 0, 1);
                v.Sets.Add(new FuzzySet("Low", new TriangleMF(-1, 0, 1)));
                v.Sets.Add(new FuzzySet("High", new TriangleMF(0, 1, 2)));
                v.Output = name == "Out0";
                sys.Variables.Add(v);
            }
            return sys;
        }

        [Fact]
        public void FuComInfersFromTypedRulesAfterSaveAndLoad()
        {
            FuCom saved = new FuCom();
            Build(saved.FuzzySystem);
            saved.FuzzySystem.Rules.Add(new FuzzyRule("if Inp0 is High and Inp1 is High then Out0 is High"));
            saved.FuzzySystem.Rules.Add(new FuzzyRule("if Inp0 is Low or Inp1 is Low then Out0 is Low"));
            FuCom fc = new FuCom();
            fc.FromXml(saved.ToXml());

            fc.SetSignal(new Signal(new Matrix(1, 2, new double[] { 1, 0.25 }, false)));

            // The rules fire at 0.25 and 0.75; Low clipped at 0.75 and High at 0.25 have their
            // centroid at 0.3854, which the fixed scale puts at 2 * 0.3854 - 1.
            Assert.Equal(-0.2292, fc.GetSignal()[0].Data[0, 0], 0.002);
        }

        /// <summary>
        /// Dropped in a work area and linked between a source and a sink, as the designer links
        /// it, the fuzzy component runs with the network and sends on its rules' output for each
        /// sample.
        /// </summary>
        [Fact]
        public void FuComRunsLinkedInANetwork()
        {
            ProbeTests.WithPlugins(delegate
            {
                Structure s = new Structure(new Context());
                StaticXPropGUI cs = new StaticXPropGUI();
                cs.Mode = ModusOperandi.Training;
                s.ControlSystem = cs;
                FunctionSourceGui x = new FunctionSourceGui();
                x.Function = new Jaltavan.Plugins.Functions.Linear();
                x.Min = 0;
                x.Max = 1;
                x.Samples = 5;
                FuComGUI fc = new FuComGUI();
                fc.FuzzySystem.Rules.Add(new FuzzyRule("if Inp0 is MF1 then Out0 is MF3"));
                fc.FuzzySystem.Rules.Add(new FuzzyRule("if Inp0 is MF3 then Out0 is MF1"));
                SinkG sink = new SinkG();
                GPlugBox bx = ProbeTests.Box(s, x), bf = ProbeTests.Box(s, fc), bs = ProbeTests.Box(s, sink);
                Assert.True(bf.CanAcceptLinkOn(0));
                s.Add(new GLink(bx, 0, bf, 0));
                s.Add(new GLink(bf, 0, bs, 0));
                cs.StepEpoch();

                Signal sent = sink.GetSignalBuffer()[0];
                Assert.Equal(5, sent.Rows);
                fc.SetSignal(x.GetSignal());
                Assert.Equal(fc.GetSignal()[0].Data.data, sent.Data.data);
                // The rules turn the rising input into a falling output.
                Assert.True(sent.Data[0, 0] > sent.Data[4, 0]);
            });
        }

        /// <summary>
        /// A rule that does not parse makes the linked component's "Invalid rule" report, which
        /// reaches the work area's validation list as the other components' reports do.
        /// </summary>
        [Fact]
        public void AnInvalidRuleOfTheLinkedComponentIsListedAtValidation()
        {
            ProbeTests.WithPlugins(delegate
            {
                Structure s = new Structure(new Context());
                s.ControlSystem = new StaticXPropGUI();
                FuComGUI fc = new FuComGUI();
                fc.FuzzySystem.Rules.Add(new FuzzyRule("if Inp0 is then Out0 MF1"));
                GPlugBox bx = ProbeTests.Box(s, new FunctionSourceGui()), bf = ProbeTests.Box(s, fc), bs = ProbeTests.Box(s, new SinkG());
                s.Add(new GLink(bx, 0, bf, 0));
                s.Add(new GLink(bf, 0, bs, 0));
                bool valid;
                Assert.Contains(Training.TrainingTests.Listed(s, out valid), e => e.ErrorType == "Invalid rule");
            });
        }

        [Fact]
        public void FuComGuiFewerPortsDropTheLastAddedVariables()
        {
            FuComGUI fc = new FuComGUI();
            fc.Inputs = new[] { 3 };
            fc.Outputs = new[] { 2 };
            fc.Inputs = new[] { 2 };
            fc.Outputs = new[] { 1 };
            Assert.Equal(new[] { "Inp0", "Out0", "Inp1" },
                fc.FuzzySystem.Variables.ConvertAll(v => v.Name).ToArray());
        }

        [Fact]
        public void RulesFollowTheGrammarAndBadRulesRaiseItsError()
        {
            FuzzySystem sys = Build(new FuzzySystem());
            Assert.True(new FuzzyRule("IF (Inp0 is not very high | Inp1 is somewhat Low) & Inp1 is High "
                + "then Out0 is extremely Low and Out0 is not High").Validate(sys));
            Assert.True(new FuzzyRule("if inp0 is High then Out0 is Low").Validate(sys));

            // "not very High" at 0.5 is 1 - 0.5^2 = 0.75; High clipped there has its centroid at 0.65.
            sys.Rules.Add(new FuzzyRule("if Inp0 is not very High then Out0 is High"));
            sys.Variables[0].Value = 0.5;
            sys.Evalute();
            Assert.Equal(0.65, sys.Variables[2].Value, 0.002);

            // A Gauss set peaks at its mean and falls to e^-1/2 one sigma away from it.
            GaussMF mid = new GaussMF(0.5, 0.1);
            Assert.Equal(1, mid.Evaluate(0.5), 10);
            Assert.Equal(System.Math.Exp(-0.5), mid.Evaluate(0.6), 10);

            string[] bad = {
                "Inp0 is High then Out0 is Low",        // no "if"
                "if Inp0 is High",                      // no conclusion
                "if Out0 is High then Out0 is Low",     // an output in the condition
                "if Inp0 is High then Inp1 is Low",     // an input in the conclusion
                "if Inp0 is Medium then Out0 is Low",   // no such set
                "if Inp0 is rather High then Out0 is Low", // no such hedge
                "if (Inp0 is High then Out0 is Low",    // unclosed parenthesis
                "if Inp0 is High then Out0 is Low or Out0 is High" };
            foreach (string text in bad)
            {
                FuzzyRule rule = new FuzzyRule(text);
                Assert.False(rule.Validate(sys), text);
                Assert.NotEqual("", rule.Error);
            }
            FuzzyGrammarException e = Assert.Throws<FuzzyGrammarException>(
                () => new FuzzyRule("if Speed is High then Out0 is Low").Parse(sys));
            Assert.Equal("Variable Speed not found", e.Message);
        }
    }
}
