/*
 * An abstract Windows Forms control that shows and edits a Structure taken from a Commander.
 * AttachTo stores the commander's structure and subscribes the abstract selection and change
 * listeners to its events. Detach undoes this and clears both references, so it needs a prior
 * AttachTo. Key events feed a KeyBoard object, and each mouse event tells it which modifiers are
 * no longer held. Subclasses supply drawing, mouse mode, copy and paste.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Extras;
using Jaltavan.Helpers;

namespace Jaltavan.Synapse{
	public abstract class Canvas:Control, Attachable<Commander>, DeSynced, XmlSerializable{
		
		protected Jaltavan.Synapse.Commander commander;

		protected Structure structure;

		protected KeyBoard keyBoard;

		protected int MaxSpan;
		
		protected DebugFrame debout;
		
		public event DeSyncedHandeler Sync;
		
		public abstract void SelectChangeListener(Structure sender, StructureSelection a );
		public abstract void StructureChangeListener(Structure sender, StructureChangedEventArgs a);
		
		public Canvas(){ 
			
			keyBoard = new KeyBoard();
			Dock = DockStyle.Fill;
			MaxSpan=Int32.MaxValue/2;
			
			//Connect the keyBoard eventhandaler to this controls keydown event.
			KeyDown += new KeyEventHandler(keyBoard.KeyDownEventListener);
			KeyUp += new KeyEventHandler(keyBoard.KeyUpEventListener);
			
		}
		
		public Commander Commander{
			get{ return commander; }
			set{ commander = value; }
		}
		
		public Structure Structure{
			get{ return structure;} 
		}
		
		public KeyBoard KeyBoard{ 
			set{
			
			}
		}
		
		public abstract MouseModes MouseMode{
			get;
			set;
		}
		//-------------BEGIN METHODS------------------
		
		protected override void OnMouseDown(MouseEventArgs e){
			
			// The mask keeps the modifiers not currently pressed; with only Shift held, Alt and
			// Control are released, catching key-ups the control missed.
			keyBoard.Release(~ModifierKeys&(Keys.Alt|Keys.Shift|Keys.Control));
			
			
				base.OnMouseDown(e);
			
		}
		protected override void OnMouseMove(MouseEventArgs e){
			keyBoard.Release(~ModifierKeys&(Keys.Alt|Keys.Shift|Keys.Control));
			base.OnMouseMove(e);
			
		}
		protected override void OnMouseUp(MouseEventArgs e){
			keyBoard.Release(~ModifierKeys&(Keys.Alt|Keys.Shift|Keys.Control));
			base.OnMouseUp(e);
		}

		public virtual void AttachTo(Commander c){
		
			commander = c;
			structure = c.Structure;
			structure.SelectionEvent+=new SomeEventHandler<Structure,StructureSelection>(SelectChangeListener);
			structure.ChangedEvent+=new SomeEventHandler<Structure, StructureChangedEventArgs>(StructureChangeListener);
		}
		
		public virtual void Detach(){
			// Removal works because a new delegate for the same method and instance compares equal
			// to the one added in AttachTo.
			structure.SelectionEvent-=new SomeEventHandler<Structure,StructureSelection>(SelectChangeListener);
			structure.ChangedEvent-=new SomeEventHandler<Structure, StructureChangedEventArgs>(StructureChangeListener);
			structure = null;
			commander = null;
		}

		public virtual void SyncGui(){
			// Any exception from a handler is discarded, and handlers after it in the list do not
			// run.
			if(Sync!=null)try{Sync.Invoke();}catch(Exception){}
		}

		public abstract void ReDraw();
		
		public virtual void FromXml(XmlDocument xml){ 
		}
		
		/// <summary>
		/// The base class saves nothing; subclasses override both XML methods to persist state.
		/// </summary>
		public virtual XmlDocument ToXml(){ return null; }
		
		public abstract void Copy();
		public abstract void Paste(PasteStyle style);
		public abstract void Paste(Point p);
			
		
	}
	
}
