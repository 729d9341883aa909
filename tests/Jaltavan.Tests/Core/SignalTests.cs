/*
 * Checks two behaviours of signals: adding signals of different shapes sums only the block both
 * cover from the top-left, and a saved signal whose declaring type can no longer be found still
 * loads with its values.
 */
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;
using Xunit;

namespace Jaltavan.Tests.Core
{
    public class SignalTests
    {
        [Fact]
        public void SumOfSignalsOfOtherShapesAddsTheSharedTopLeftBlock()
        {
            // The shared block is 2x2, so the sum has four values, each 1 + 2 = 3.
            Signal big = new Signal(new Matrix(3, 3, 1.0));
            Signal small = new Signal(new Matrix(2, 2, 2.0));
            Assert.Equal(new double[] { 3, 3, 3, 3 }, (big + small).Data.data);

            Signal wide = new Signal(new Matrix(2, 3, 1.0));
            Signal tall = new Signal(new Matrix(3, 2, 1.0));
            Assert.Equal(new double[] { 2, 2, 2, 2 }, (wide + tall).Data.data);
        }

        [Fact]
        public void SavedSignalOfATypeNoLongerKnownIsReadBackAsAPlainSignal()
        {
            XmlDocument xml = new SignalArrayFormat(new NamedSignal(new Matrix(1, 2, new double[] { 1, 2 }, true), new[] { "a", "b" }), null, null).ToXml();
            // Renames the first child's DeclaringType to a type that does not exist before the XML
            // is read back.
            xml.SelectSingleNode("//Signal").FirstChild.Attributes["DeclaringType"].Value = "Jaltavan.Core.GoneSignal";
            SignalArrayFormat back = new SignalArrayFormat();
            back.FromXml(xml);
            DataUnit unit = new DataUnit();
            back.FillData(unit);
            Assert.Equal(new double[] { 1, 2 }, unit.InputBuffer[0].Data.data);
        }
    }
}
