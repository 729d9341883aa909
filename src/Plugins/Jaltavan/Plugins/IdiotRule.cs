/*
 * Drives learning for an attached IdiotBayes. AttachTo keeps a reference, and each call to
 * Update(bool) calls its Learn unless learning is off or the automatic epoch limit has been
 * reached. IsCompatible accepts only IdiotBayes atoms, and Detach drops the reference. The three
 * settings round-trip through XML after the base Atom's content.
 */
using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Learning;

namespace Jaltavan.Plugins
{
    /// <summary>
    /// Learning of <see cref="IdiotBayes"/>: each update adds the training samples the classifier
    /// has seen to its class statistics. One epoch completes the learning, so with AutoLimit the
    /// rule stops after UpdateLimit training epochs.
    /// </summary>
    public class IdiotRule : Atom, UpdateRule, IPlugin
    {
        /// <summary>
        /// Null until AttachTo receives an IdiotBayes, and null again after Detach. While it is
        /// null, Update does nothing.
        /// </summary>
        private IdiotBayes bayes;
        private bool learningOn = true;
        private bool autoLimit = true;
        private int updateLimit = 1;

        public bool LearningOn
        {
            get { return learningOn; }
            set { learningOn = value; }
        }

        /// <summary>
        /// Stop learning once the classifier has seen UpdateLimit training epochs.
        /// </summary>
        public bool AutoLimit
        {
            get { return autoLimit; }
            set { autoLimit = value; }
        }

        public int UpdateLimit
        {
            get { return updateLimit; }
            set { updateLimit = value; }
        }

        /// <summary>
        /// The flag is ignored and null is always returned. With AutoLimit on and UpdateLimit 1,
        /// the first call learns at Epochs 0 and later calls at Epochs 1 or more skip. With
        /// AutoLimit off, every call learns.
        /// </summary>
        public object Update(bool update)
        {
            if (bayes != null && learningOn && !(autoLimit && bayes.Epochs >= updateLimit))
                bayes.Learn();
            return null;
        }

        public void Update(object[] updates) { }

        public bool IsCompatible(Atom atom, ControlSystem cs)
        {
            // Only the atom's type is checked; the control system plays no part.
            return atom is IdiotBayes;
        }

        public void AttachTo(Atom atom)
        {
            // An atom of another type leaves bayes null through the as cast instead of throwing.
            bayes = atom as IdiotBayes;
        }

        public void Detach()
        {
            bayes = null;
        }

        public string Name
        {
            get { return "Naive Bayes"; }
        }

        public Version RequiredVersion
        {
            get { return new Version(3, 0); }
        }

        public override XmlDocument ToXml()
        {
            XMLProducer xp = new XMLProducer(guid, typeof(IdiotRule), true);
            xp.EncloseBaseXML(base.ToXml());
            // XmlConvert writes booleans as true or false, the form ToBoolean reads back in
            // FromXml.
            xp.WriteElementString("LearningOn", XmlConvert.ToString(learningOn));
            xp.WriteElementString("AutoLimit", XmlConvert.ToString(autoLimit));
            xp.WriteElementString("UpdateLimit", XmlConvert.ToString(updateLimit));
            return xp.Close();
        }

        public override void FromXml(XmlDocument xml)
        {
            base.FromXml(XMLProducer.ExtractBaseXML(xml));
            XmlNode n = XMLProducer.RootNode(xml);
            learningOn = XmlConvert.ToBoolean(n["LearningOn"].InnerText);
            autoLimit = XmlConvert.ToBoolean(n["AutoLimit"].InnerText);
            // An UpdateLimit that isn't a valid Int32 makes XmlConvert.ToInt32 throw.
            updateLimit = XmlConvert.ToInt32(n["UpdateLimit"].InnerText);
        }
    }
}
