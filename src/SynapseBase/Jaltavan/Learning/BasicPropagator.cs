using Jaltavan.Core;

namespace Jaltavan.Learning
{
	/// <summary>
	/// Base class for propagators attached to an atom.
	/// </summary>
	public abstract class BasicPropagator: Atom, Propagator, NamedItem, SignalReciever, SignalEmitter, Compatiblesque, CompatibleTwo<Atom, ControlSystem>, Attachable<Atom>
	{
		protected string name=null;

		#region Propagator Members
		public abstract bool IsCompatible(Atom atom, ControlSystem cs);
		public abstract void AttachTo(Atom atom);
		public abstract void Detach();
		public abstract Atom BaseAtom { get; }
		public abstract void SetSignal(params Signal[] signal);
		public abstract Signal[] GetSignal();

		public virtual string Name {
			get {
				// A name derived from BaseAtom is cached, so later changes to BaseAtom do not
				// alter it. Without a BaseAtom nothing is cached.
				if(name!=null) 
					return name;
				if(BaseAtom==null)
					return this.reflectTarget();
				return name=(BaseAtom is NamedItem?((NamedItem)BaseAtom).Name:BaseAtom.GetType().Name)+" Propagator";
			}
		}

		private string reflectTarget() {
			// we're not going to do anything really ugly, such as test for inner class,
			// so we'll only try targeting a field named "target"
			System.Reflection.FieldInfo fi = this.GetType().GetField("target", 
				(System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.NonPublic|
				System.Reflection.BindingFlags.Instance));
			// A field named target of type Motor gives "Motor Propagator". With no such field the
			// result is just "Propagator".
			return (fi==null?"":fi.FieldType.Name+" ")+"Propagator";
		}

		public int[] Inputs {
			get {
				// A propagator's inputs mirror the base atom's outputs, and its outputs mirror the
				// atom's inputs.
				return (BaseAtom is SignalEmitter ? ((SignalEmitter)BaseAtom).Outputs : new int[0]);
			}
			// Assigned values are ignored; the value always comes from BaseAtom.
			set {
				// We cannot assign this directly
			}
		}

		public int[] Outputs {
			get {
				return (BaseAtom is SignalReciever ? ((SignalReciever)BaseAtom).Inputs : new int[0]);
			}
			set {
				// We cannot assign this directly
			}
		}

		#endregion
	}
}
