using System;
using System.Collections.Generic;
using Jaltavan.Maths;
using Jaltavan.Data;
using Jaltavan.Core;

namespace Jaltavan.Learning {
	/// <summary>
	/// Passes through signals without any modification
	/// </summary>
	/// <remarks>used for linking controllables together. specialy for smoothers and timers</remarks>
	public class PassthroughPropagator : Atom, Propagator, NamedItem,
		 SignalReciever, SignalEmitter, Compatiblesque, CompatibleTwo<Atom, ControlSystem>, Attachable<Atom>  {
		Atom atom;
		Signal[] outputs;
		int[] ins;
		int[] outs;
		/// <summary>
		/// Parameterless constructor
		/// </summary>
		public PassthroughPropagator() : base() { }

		#region PropagatorI Members

		/// <summary>
		/// Controls if this item is compatible with the atom and controlsystem.
		/// </summary>
		/// <param name="atom">Atom to check for compatibility.</param>
		/// <param name="cs">Controller to check for compatibility.</param>
		public bool IsCompatible(Atom atom, ControlSystem cs) {
			//all targets accepted.
			return true;
		}

		/// <summary>
		/// Attaches the propagator to the atom.
		/// </summary>
		public void AttachTo(Atom atom) {
			this.atom = atom;
			if (atom is SignalReciever) {
				// The widths are mirrored: this item's outputs are the atom's inputs, and its
				// inputs are the atom's outputs.
				outs = Outputs;
			}

			if (atom is SignalEmitter) {
				ins = Inputs;
			}
		}

		/// <summary>
		/// Detaches the propagator from the atom.
		/// </summary>
		public void Detach() {
		}

		/// <summary>
		/// Returns the atom to which we are attached
		/// </summary>
		public Atom BaseAtom {
			get { return atom; }
		}

		public string Name {
			get {
				return "Passthrough";
			}
		}

		#endregion

		#region SignalReciever Members
		/// <summary>
		/// Set Signals to pass through
		/// </summary>
		public void SetSignal(params Signal[] signal) {
			// The output count always follows the atom's current Inputs.
			this.outputs = new Signal[(outs = Outputs).Length];
			if (outs.Length < signal.Length) {
				// Incoming signals beyond that count are dropped.
				Array.Copy(signal, 0, outputs, 0, outputs.Length);
			} else {
				signal.CopyTo(outputs, 0);
				if (outs.Length > signal.Length) {
					for (int i = signal.Length; i < outputs.Length; i++) {
						// Missing signals are filled with new one-row signals of the required
						// width.
						outputs[i] = new Signal(1, outs[i]);
					}
				}

			}
			// Force dimensions
			for (int i = 0; i < outputs.Length; i++) {
				if (outputs[i].Columns > outs[i]) {
					// Shallow clone first, so the caller's signal keeps its Data. A null entry
					// throws here.
					outputs[i] = outputs[i].ShallowClone();
					outputs[i].Data = outputs[i].Data.MultipleColumns(0, outs[i]);
				} else if (outputs[i].Columns < outs[i]) {
					outputs[i] = outputs[i].ShallowClone();
					outputs[i].Data = outputs[i].Data & new Matrix(outputs[i].Rows, outs[i] - outputs[i].Columns);
				}
			}
		}

		/// <summary>
		///  Get/Set input size of this item.
		/// </summary>
		public int[] Inputs {
			get {
				// An atom that is not an emitter gives an empty width list.
				return atom is SignalEmitter ? ((SignalEmitter)atom).Outputs : new int[] { };
			}
			// Don't need to force outputs - thay are already forced by previous control system
			set { }
		}

		#endregion

		#region SignalEmitter Members

		/// <summary>
		/// Get signals from this item.
		/// </summary>
		public Signal[] GetSignal() {
			return outputs;
		}

		/// <summary>
		///  Get/Set output size of this item.
		/// </summary>
		public int[] Outputs {
			get {
				return atom is SignalReciever ? ((SignalReciever)atom).Inputs : new int[] { };
			}
			// Don't need to force inputs - thay are already forced by previous control system
			set { }
		}

		#endregion
	}
}
