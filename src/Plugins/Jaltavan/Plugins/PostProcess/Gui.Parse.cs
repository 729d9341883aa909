namespace Jaltavan.Plugins.PostProcess
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Xml;

	using Jaltavan.Core;
	using Jaltavan.Data;
	using Jaltavan.Learning;

	using PGC = Jaltavan.Core.GSysLib;

	public partial class Gui
	{
		/// <summary>
		/// Writes the attached network as it is to be deployed: one document whose root holds the
		/// molecule (element Molecule) and its context with the data units chosen (element
		/// Context), with the types that cannot be deployed severed. Lists the data units, the
		/// undeployable parts and the components that can get shortcuts, and gives the types the
		/// document names, by assembly. Null when nothing is attached or the network cannot be
		/// written.
		/// </summary>
		private XmlDocument Parse(out Dictionary<AssemblyName, List<string>> firstTypes)
		{
			firstTypes = new Dictionary<AssemblyName, List<string>>();
			this.unitSelector.Rows.Clear();
			this.badMonkey.Items.Clear();
			this.deployed.Rows.Clear();
			if (this.molly == null)
				return null;

			// The units the components draw on are deployed unless the user said otherwise.
			this.used.Clear();
			foreach (Atom atom in this.molly.Atoms)
				if (atom is DataUnitCollection)
					foreach (DataUnit du in (DataUnitCollection)atom)
						this.used.Add(du.GUID);
			List<string> deploy = new List<string>();
			foreach (DataUnit du in this.molly.Context.DataUnits)
			{
				bool on;
				if (!this.units.TryGetValue(du.GUID, out on))
					this.units[du.GUID] = on = this.used.Contains(du.GUID);
				if (on)
					deploy.Add(du.GUID);
				GDataUnit gu = du as GDataUnit;
				bool swap = gu != null && gu.UseDeployFormat;
				DataGridViewRow row = new DataGridViewRow();
				row.CreateCells(this.unitSelector, on, du.Name, this.embeded.Contains(du.GUID), swap,
					swap ? gu.DeployedInputFormat.Name : du.InputFormat == null ? "" : du.InputFormat.Name);
				row.Tag = du;
				this.unitSelector.Rows.Add(row);
			}

			XmlDocument doc;
			try
			{
				XMLProducer xml = new XMLProducer(this.molly.GUID, typeof(Gui), true);
				xml.WriteStartElement("Molecule");
				xml.WriteRaw(XMLProducer.RootNode(this.molly.ToXml()).OuterXml);
				xml.WriteEndElement();
				this.molly.Context.AddXML(xml, "Context", deploy, this.embeded);
				doc = xml.Close();
			}
			catch (Exception e)
			{
				OnErrorDetected("Deployment", "The system could not be written. " + e.Message, ErrorAlert.Error, ErrorReportStyle.User);
				return null;
			}

			// A deployed system does not learn unless asked to.
			XmlNode noUpdate = doc.LastChild.SelectSingleNode("Molecule/*/ForceNoUpdate");
			if (noUpdate != null && this.learningOff.Checked)
				noUpdate.InnerText = true.ToString();

			// The parts whose types cannot be deployed.
			foreach (XmlNode bad in PGC.DeploymentTypeMap.MapAndSever(doc))
			{
				XmlNode id = bad.Attributes.GetNamedItem(XMLProducer.ID);
				bool atom = bad.Name == "Forward" && id != null;
				ListViewItem lvi = new ListViewItem(new string[] {
					atom && this.molly[id.Value] != null ? this.molly[id.Value].IDTag : bad.Name,
					bad.Attributes.GetNamedItem(XMLProducer.GETTYPE).Value,
					bad.ParentNode == null ? "" : bad.ParentNode.Name });
				lvi.Tag = atom ? id.Value : "Filter";
				this.badMonkey.Items.Add(lvi);
			}

			// Every type the document names, by the assembly that holds it.
			foreach (XmlNode typed in doc.SelectNodes("//*[@" + XMLProducer.GETTYPE + "]"))
			{
				string name = typed.Attributes.GetNamedItem(XMLProducer.GETTYPE).Value;
				Type type = StandardTemplate.Find(name);
				if (type == null)
					continue;
				AssemblyName an = null;
				foreach (AssemblyName known in firstTypes.Keys)
					if (known.FullName == type.Assembly.FullName)
						an = known;
				if (an == null)
					firstTypes[an = type.Assembly.GetName()] = new List<string>();
				if (!firstTypes[an].Contains(name))
					firstTypes[an].Add(name);
			}

			// The components whose outputs can be shortcut.
			this.SkippChange = true;
			foreach (Atom atom in this.molly.Atoms)
			{
				SignalEmitter emt = atom as SignalEmitter;
				if (emt == null)
					continue;
				OutputShortcut ost;
				if (!this.depts.TryGetValue(atom.GUID, out ost))
				{
					ost = new OutputShortcut();
					ost.Name = atom.IDTag.Replace(" ", null);
					ost.Ports = new SortedList<int, KeyValuePair<string, int>>();
					bool arnold = false;
					foreach (Link l in this.molly.GetAllLinksFrom(atom))
						arnold |= l.To is Terminator;
					this.Scan(emt, atom.GUID, ref ost, arnold, 0);
					this.depts[atom.GUID] = ost;
				}
				DataGridViewRow row = new DataGridViewRow();
				row.CreateCells(this.deployed, ost.Name, ost.PortCount, ost.On,
					Jaltavan.Maths.Integer.Encode(ost.Ports.Keys, false).Trim('{', '}', ',', ' '), "...");
				row.Tag = new KeyValuePair<string, OutputShortcut>(atom.GUID, ost);
				this.deployed.Rows.Add(row);
			}
			this.SkippChange = false;

			return doc;
		}
	}
}
