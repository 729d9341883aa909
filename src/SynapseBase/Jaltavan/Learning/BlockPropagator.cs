/*
 * A propagator that records the atom it is attached to but carries no signals: it accepts any
 * atom, emits an empty signal array, ignores incoming signals, and serializes under its own type.
 */
using Jaltavan.Core;

using System.Xml;

namespace Jaltavan.Learning
{
	/*
	 *	BlockPropagator <xs:complexType name="block.type.p">
	 * <xs:sequence>
	 * </xs:sequence>
	 * </xs:complexType>
	 * 
	 **/

	public class BlockPropagator:BasicPropagator, NamedItem
	{
		protected Atom atm;

		public BlockPropagator() :base() {
			// Setting name here makes the inherited Name getter return "Block" instead of building
			// a name from the attached atom.
			name="Block";
		}

		#region Propagator interface methods

		public override void AttachTo(Atom atom) {
			this.atm=atom;
		}

		public override void Detach()
		{
		}

		public override Atom BaseAtom
		{
			get{ return atm; }
		}

		public override Signal[] GetSignal()
		{
			// A fresh empty array on each call, never null.
			return new Signal[0];
		}

		public override bool IsCompatible(Atom atom, ControlSystem cs)
		{
			return true;
		}

		public override void SetSignal(params Signal[] signal)
		{
		}
		#endregion

		public override XmlDocument ToXml() {
			return new XMLProducer(guid, typeof(BlockPropagator), true).Close();
		}
	}
}
