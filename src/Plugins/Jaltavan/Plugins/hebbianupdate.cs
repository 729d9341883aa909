using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.Maths;

namespace Jaltavan.Plugins
{
	/// <summary>
	/// This update rule implements the classic Hebbian update.
	/// </summary>
	public class HebbianUpdate : Atom, UpdateRule, IPlugin
	{
		/// <summary>
		/// Just identifies what atom it needs.
		/// </summary>
		public bool IsCompatible(Atom atom, ControlSystem cs)
		{
			if (atom is HebbianType) return true;
			else return false;
		}
		
		/// <summary>
		/// Attaches to a hebbian.
		/// </summary>
		public void AttachTo(Atom atom)
		{
			// Any other atom is ignored and hebbian keeps its previous value, which may be null;
			// IsCompatible should be checked first.
			if (atom is HebbianType) hebbian = (HebbianType)atom;
		}

		/// <summary>
		/// Does nothing, as the hebbian itself is garbage collected.
		/// </summary>
		public void Detach()
		{
		}
		
		/// <summary>
		/// Is the learning on for the hebbian?
		/// </summary>
		public bool LearningOn
		{
			get { return learnon; }
			set { this.learnon = value; }
		}

		/// <summary>
		/// The learning step.
		/// </summary>
		public double Step
		{
			get { return step; }
			set { this.step = value; }
		}
		/// <summary>
		/// Does the update for a row in the matrix.
		/// </summary>
		public virtual object Update(bool update)
		{
			Matrix x = hebbian.ForwardInput.Data;
			Matrix y = hebbian.ForwardOutput.Data;
			
			// Scaling by step over x.Rows averages the outer product across the batch, so the
			// change size does not grow with batch length. With step 0.1 and 10 rows, each row's
			// product counts 0.01.
			Matrix result = (step/x.Rows)*Matrix.TransposeOf(x)*y;
			// When update is false the matrix is left as is and only the change is returned, so
			// callers can gather several results and apply them through Update(object[]).
			if (update) hebbian.DataMatrix = hebbian.DataMatrix + result;

			return result;
		}

		/// <summary>
		/// Does the update for a sum of rows in the matrix.
		/// </summary>
		public void Update(object[] updates)
		{
			// Every element must be a Matrix shaped like DataMatrix; the changes are added in
			// turn, so an empty array leaves the weights unchanged.
			foreach (Matrix m in updates)
			{
				this.hebbian.DataMatrix = this.hebbian.DataMatrix + m;
			}
		}

		/// <summary>
		/// The name of the update rule.
		/// </summary>
		public virtual string Name
		{
			get { return "Hebbian Rule"; }
		}

		/// <summary>
		/// Serializes to XML.
		/// </summary>
		/// <returns></returns>
		public override XmlDocument ToXml()
		{
			// Base XML is enclosed first so FromXml can extract it before reading LearningOn and
			// Step from the root node.
			XMLProducer producer = new XMLProducer(guid,typeof(HebbianUpdate), true);
			producer.EncloseBaseXML(base.ToXml());
			producer.WriteElementString("LearningOn",XmlConvert.ToString(learnon));
			producer.WriteElementString("Step",XmlConvert.ToString(step));
			return producer.Close();
		}
		
		/// <summary>
		/// Loads from an XML document.
		/// </summary>
		public override void FromXml(XmlDocument xml)
		{
			// The base, the learning flag and the step load independently, so a bad or missing
			// part reports an error and keeps the current value rather than stopping the rest.
			try
			{
				base.FromXml(XMLProducer.ExtractBaseXML(xml));
			}
			catch
			{
				OnErrorDetected("XML parse error","Can't load base class XML. Sorry.",ErrorAlert.Significant,ErrorReportStyle.Minimal);
			}

			try
			{
				XmlNode n = XMLProducer.RootNode(xml);

				try
				{
					this.learnon=XmlConvert.ToBoolean(n.SelectSingleNode("LearningOn").InnerText);
				}
				catch
				{
					OnErrorDetected("XML parse error","Can't find Learning On in XML. using default: "+learnon,ErrorAlert.Significant,ErrorReportStyle.Minimal);
				}
				
				try
				{
					this.step=XmlConvert.ToDouble(n.SelectSingleNode("Step").InnerText);
				}
				catch
				{
					OnErrorDetected("XML parse error","Can't find HebbianUpdate in XML. using default: "+step,ErrorAlert.Significant,ErrorReportStyle.Minimal);
				}
			}
			//FromXml does not throw any exceptions, whatever happens. Just skip all changes if this fails.
			catch{}
		}

		/// <summary>
		/// The required version to use this class.
		/// </summary>
		public System.Version RequiredVersion
		{
			get { return new Version(2,0); }
		}
		
		/// <summary>
		/// The hebbian in question.
		/// </summary>
		protected HebbianType hebbian;
		/// <summary>
		/// Whether learning is on.
		/// </summary>
		protected bool learnon=true;
		/// <summary>
		/// The learning step.
		/// </summary>
		protected double step=0.1;
	}
}
