using System.Xml;

namespace Jaltavan.Core {
	/// <summary>
	/// Emits zero to connected object
	/// </summary>
	/// <remarks>Typically used to combine recursions from timing.</remarks>
	public class ZeroEmitter : Atom, SignalEmitter {
		Signal[] sOt;
		int[] outp;

		#region SignalEmitter Members

		/// <summary>
		/// Gets the signal
		/// </summary>
		public Signal[] GetSignal() {
			// Stays null until Outputs has been set.
			return sOt;
		}

		/// <summary>
		/// Gets the outputs
		/// </summary>
		public int[] Outputs {
			get {
				return outp;
			}
			set {
				// The array is cloned, so later changes by the caller do not alter the sizes. A
				// null value throws.
				outp = (int[])value.Clone();
				sOt = new Signal[outp.Length];
				for (int i = 0; i < sOt.Length; i++) {
					// Each output is a single row whose width is taken from outp[i].
					sOt[i] = new Signal(1, outp[i]);
				}
			}
		}

		#endregion

		#region Atom Members


		public override XmlDocument ToXml() {
			XMLProducer xmlp = new XMLProducer(guid, typeof(ZeroEmitter), true);
			// Close current object
			return xmlp.Close();
		}

		#endregion
		public ZeroEmitter() {}
	}
}
