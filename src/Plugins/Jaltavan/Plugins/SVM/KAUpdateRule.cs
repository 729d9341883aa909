using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Learning;

namespace Jaltavan.Plugins.SVM
{
	/// <summary>
	/// Updating of the Kernel Adatron SVM.
	/// </summary>
	public partial class KAUpdateRule : Atom, UpdateRule, Compatiblesque, CompatibleTwo<Atom, ControlSystem>, Attachable<Atom>, IPlugin, NamedItem
	{
		#region Parameters
		private bool learn=true;
		private SVMKA ka;
		#endregion

		#region Construction & Init
		/// <summary>
		/// Inits the Kernel Adatron SVM.
		/// </summary>
		public KAUpdateRule()
		{}
		#endregion

		#region Implements UpdateRule
		/// <summary>
		/// Gets or Sets if learning is on or off.
		/// </summary>
		public bool LearningOn { get { return learn; } set { learn = value; } }

		/// <summary>
		/// Gets a human readable name for this update rule.
		/// </summary>
		public string Name { get { return "Kernel"; } }

		/// <summary>
		/// Not used.
		/// </summary>
		public void Update(object[] updates) {}
		#endregion
        
		#region SVMCompatabile and attachment
        /// <summary>
        /// Runs a Kernel Adatron step on the attached SVMKA when learning is on; the argument is
        /// not read and the result is always 0.
        /// </summary>
        public  object Update(bool update)
		{
            if (LearningOn)
                UpdateKa(ka);

            return 0;
		}

		/// <summary>
		/// A struct containing the results from an update.
		/// </summary>
		private struct SVMUpdates
		{
			/// <summary>
			/// Wi+1 = Wi + dW
			/// </summary>
			public Matrix dW;
			/// <summary>
			/// Bi+1 = Bi + B
			/// </summary>
			public double B;
		}

        private delegate float Kernel(SVMSample s1, SVMSample s2);
		#endregion

		#region Implements Compatable
		/// <summary>
		/// Is compatible with all kinds of ka
		/// </summary>
		/// <param name="cand1">Is it an AK SVM.</param>
		/// <param name="cand2">Not used.</param>
		public bool IsCompatible(Atom cand1, ControlSystem cand2)
		{
			// Only SVMKA hosts are accepted; the control system is not checked.
			if(cand1 is SVMKA)
				return true;
			return false;
		}
		/// <summary> 
		/// Attach this updaterule to the SVM
		/// </summary>
		public void AttachTo(Atom host)
		{
			// A host that is not SVMKA leaves ka null, and Update would then pass null to
			// UpdateKa.
			ka = host as SVMKA;
		}

		/// <summary>
		/// Detaches the updaterule.
		/// </summary>
		public void Detach()
		{
			// After detaching, Update still calls UpdateKa with null while learning is on.
			ka = null;
		}
		#endregion

		#region Implements Requirable
		/// <summary>
		/// Required version is 3.3.
		/// </summary>
		public Version RequiredVersion
		{
			get
			{
				return new Version(3,3);
			}
		}
		#endregion

		#region XML Codeing
        /// <summary>
        /// Converts to XML.
        /// </summary>
        /// <returns>All variables as an xmldocument</returns>
        public override XmlDocument ToXml()
        {
            XMLProducer root = new XMLProducer(this.guid, typeof(KAUpdateRule),true);

            // Write LearningOn
            root.WriteElementString("LearningOn", XmlConvert.ToString(LearningOn));

            root.EncloseBaseXML(base.ToXml());
            return root.Close();
        }

        /// <summary>
        /// Loads the values from the XML.
        /// </summary>
        /// <param name="xml">The xml document the values are saved in.</param>
        public override void FromXml(XmlDocument xml)
        {
		    XmlNode root = XMLProducer.RootNode(xml);

            // Load learningOn
            try
            {
                LearningOn = XmlConvert.ToBoolean(root.SelectSingleNode("LearningOn").InnerText);
            }
            catch
            {
                // Learning defaults to on when the element is absent, matching the field default.
                OnErrorDetected("XML Error.", "LearningOn parameter not found. Assuming true.", ErrorAlert.Notice, ErrorReportStyle.WriteToReport);
                LearningOn = true;
            }
        }
		#endregion
	}
}
