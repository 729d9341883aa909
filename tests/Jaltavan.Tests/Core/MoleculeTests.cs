using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.Plugins;
using Xunit;

namespace Jaltavan.Tests.Core
{
    public class MoleculeTests
    {
        private class Net : Molecule
        {
            public Net(Context ctx) : base(ctx) { }
        }

        [Fact]
        public void LinkWidthsAreRepairedTowardsTheFixedEnd()
        {
            Net net = new Net(new Context());
            ZeroEmitter source = new ZeroEmitter();
            source.Outputs = new[] { 3 };
            EndCoupling end = new EndCoupling();
            end.Inputs = new[] { 1 };
            net.Add(null, source, null);
            net.Add(null, end, null);
            net.AddLink(null, new Link(source, 0, end, 0));

            // The end coupling takes any width; the emitter declares none, so the end follows it.
            Assert.True(net.HasInvalidLinks());
            Assert.True(net.TryRepairLinks(Molecule.Match.Resistant, null));
            Assert.Equal(new[] { 3 }, end.Inputs);
            Assert.Equal(new[] { 3 }, source.Outputs);
        }

        [Fact]
        public void IncompatibleRulesAreReplacedFromTheLibrary()
        {
            // A gradient step can not train a block propagator; the library's first compatible
            // rule takes its place on each component. The library is put back.
            Net net = new Net(new Context());
            ZeroEmitter source = new ZeroEmitter();
            source.Outputs = new[] { 1 };
            EndCoupling end = new EndCoupling();
            end.Inputs = new[] { 1 };
            Training.TrainingTests.Put(net, source, new BlockPropagator(), new StepUpdate());
            Training.TrainingTests.Put(net, end, new BlockPropagator(), new StepUpdate());
            // Added as the public Add does it, with no propagator or back rule yet.
            ZeroEmitter added = new ZeroEmitter();
            added.Outputs = new[] { 1 };
            net.Add(null, added, null);
            CompatiblesqueLibrary<UpdateRule> rules = SysLib.UpdateRuleLib;
            CompatiblesqueLibrary<Propagator> propagators = SysLib.PropagatorLib;
            SysLib.UpdateRuleLib = new CompatiblesqueLibrary<UpdateRule>(new[] { typeof(StepUpdate), typeof(NoUpdateRule) }, typeof(NoUpdateRule));
            SysLib.PropagatorLib = new CompatiblesqueLibrary<Propagator>(new[] { typeof(BlockPropagator) }, typeof(BlockPropagator));
            try
            {
                Assert.True(net.HasNonCompatibles());
                Assert.True(net.ReplaceWithCompatible(null));
                Assert.IsType<NoUpdateRule>(net.GetBackwardRule(source));
                Assert.IsType<NoUpdateRule>(net.GetBackwardRule(end));
                Assert.IsType<BlockPropagator>(net.GetPropagator(added));
            }
            finally
            {
                SysLib.UpdateRuleLib = rules;
                SysLib.PropagatorLib = propagators;
            }
        }
    }
}
