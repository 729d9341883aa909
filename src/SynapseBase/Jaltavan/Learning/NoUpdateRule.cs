/*
 * Implements an update rule that does nothing: it accepts any atom, never learns, returns null
 * from Update and ignores LearningOn assignments; only its identity is serialized.
 */
using System.Xml;
using Jaltavan.Core;


namespace Jaltavan.Learning {
	public class NoUpdateRule : Atom, UpdateRule {

		public NoUpdateRule() {}

		public bool IsCompatible(Atom atom, ControlSystem cs)  { return true; }
		public void AttachTo(Atom atom)  { }
		public void Detach() {}

		public object Update(bool update)  { return null; }
		public bool LearningOn { 
			get {return false;}
			set {}
		}
		public string Name { get { return "No Rule";}}

		public void Update(object[] updates) {}

		public override XmlDocument ToXml() {
			XMLProducer xp = new XMLProducer(guid, typeof(NoUpdateRule), true);
			return xp.Close();
		}
	}
}
