using Jaltavan.Core;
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
    }
}
