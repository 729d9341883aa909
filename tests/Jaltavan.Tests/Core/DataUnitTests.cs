using System.Collections.Generic;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;
using Xunit;

namespace Jaltavan.Tests.Core
{
    public class DataUnitTests
    {
        [Fact]
        public void UnitWithEmbeddedDataIsSavedToXmlAndReadBack()
        {
            TypeHolder.LoadedTypes.Add(typeof(MatrixInputFormat));
            MatrixInputFormat format = new MatrixInputFormat();
            format.SetSignal(new Matrix(3, 2, new double[] { 1, 2, 3, 4, 5, 6.5 }, false));
            DataUnit unit = new DataUnit(format);
            unit.Name = "Iris";
            unit.ReCalc(true);
            // A unit that no longer follows its format carries its data in the XML.
            unit.ByRef = false;

            XmlDocument xml = unit.ToXml();
            DataUnit back = new DataUnit();
            back.FromXml(xml);

            Assert.Equal("Iris", back.Name);
            Assert.Equal(unit.GUID, back.GUID);
            Assert.Equal(new double[] { 1, 2, 3, 4, 5, 6.5 }, back[SetType.Training].Data.data);
            Assert.Null(back[SetType.Testing]);

            // A depot loads a unit after the ones it depends on: a stack of the unit, saved after
            // it and an unrelated unit, comes back holding it.
            TypeHolder.LoadedTypes.Add(typeof(UnitAgregateFormat));
            UnitAgregateFormat stack = new UnitAgregateFormat();
            stack.Add(unit);
            DataUnit stacked = new DataUnit(stack);
            Context saved = new Context(), loaded = new Context();
            saved.DataUnits.Add(unit);
            saved.DataUnits.Add(new DataUnit(new MatrixInputFormat()));
            saved.DataUnits.Add(stacked);
            loaded.FromXml(saved.ToXml());
            Assert.Same(loaded.DataUnits[unit.GUID], Assert.Single((UnitAgregateFormat)loaded.DataUnits[stacked.GUID].InputFormat));

            // The data before filtering is what is saved, also when a filter splits off a
            // validation set the input had not.
            Jaltavan.Plugins.Data.Mixer mixer = new Jaltavan.Plugins.Data.Mixer();
            mixer.ValidationShare = 0.5;
            TypeHolder.LoadedTypes.Add(typeof(Jaltavan.Plugins.Data.Mixer));
            unit.AddFilter(mixer);
            unit.ReCalc(false);
            back = new DataUnit();
            back.FromXml(unit.ToXml());
            TypeHolder.LoadedTypes.Remove(typeof(Jaltavan.Plugins.Data.Mixer));
            back.ReCalc(false);
            Assert.Equal(unit[SetType.Validation].Data.data, back[SetType.Validation].Data.data);
        }

        [Fact]
        public void DepotKeepsUnitNamesUnique()
        {
            DataUnitDepot depot = new DataUnitDepot();
            DataUnit a = new DataUnit(), b = new DataUnit(), c = new DataUnit();
            a.Name = "Iris";
            b.Name = "Iris";
            c.Name = "";
            depot.Add(a);
            depot.Add(b);
            depot.Add(c);
            Assert.Equal(new[] { "Iris", "Iris1", "Unit 1" }, new[] { a.Name, b.Name, c.Name });

            // A rename to a taken name is numbered; a name given back can be taken again.
            c.Name = "Iris";
            Assert.Equal("Iris2", c.Name);
            depot.Remove(a);
            c.Name = "Iris";
            Assert.Equal("Iris", c.Name);

            // A load that meets a unit twice reports it and announces the unit it did add; a
            // cleared depot lets its units go.
            TypeHolder.LoadedTypes.Add(typeof(MatrixInputFormat));
            Context saved = new Context(), loaded = new Context();
            DataUnit unit = new DataUnit(new MatrixInputFormat());
            saved.DataUnits.Add(unit);
            XmlDocument xml = saved.ToXml();
            XmlNode resource = xml.SelectSingleNode("//Resource");
            resource.ParentNode.AppendChild(resource.Clone());
            List<string> seen = new List<string>();
            loaded.DataUnits.ErrorDetected += (s, e) => seen.Add(e.ErrorType);
            loaded.DataUnits.DepotChanged += (d, w) => seen.Add(w.ToString());
            loaded.FromXml(xml);
            Assert.Equal(new[] { "XML Error", "Add" }, seen);
            DataUnit back = loaded.DataUnits[unit.GUID];
            Assert.Same(loaded, back.Context);
            loaded.DataUnits.Clear();
            Assert.Null(back.Context);
        }
    }
}
