using System;
using System.Xml;
using Jaltavan.Maths;
using Jaltavan.Learning;
using Jaltavan.Data;

namespace Jaltavan.Core
{
	/// <summary>
	/// A line of of elements - <see cref="Memory.order">order</see> many - that can each take a feature signal of <see cref="Memory.Features">some size</see>.
	/// </summary>
	public class LinedMemory : Atom,  HasMemory, OutOfLine, HasPortDependences, SignalReciever, SignalEmitter, FeatureSymetric, SignalLengthSensitive, RequireEpochInfo
	{

		/// <summary>
		/// The default order of the memory
		/// </summary>
		private static int deford = 1;

		/// <summary>
		/// Depth of the ring per feature, always 1 or more. It is only ever changed through Order.
		/// </summary>
		private int order;

		/// <summary>
		/// The number of features per atom.  Note:  this size MUST NOT be a number 
		/// <= 0.  Since <see cref="Jaltavan.Core.Link"/> uses the sizes either as <c>from.Outputs[port]</c>
		/// or <c>to.Inputs[port]</c> and will complain (<c>IndexOutOfRange</c>) if there is no port (size=0).
		/// </summary>
		private Int32[] puts=new int[0];

		/// <summary>
		/// Feature memory.  If any feature from above is not the same as <c>this</c> this one will be adjusted
		/// accordingly.
		/// </summary>
		protected Maths.Matrix[] q;

		/// <summary>
		/// Memory window into the line.  Content to be outputed.
		/// </summary>
		protected Signal[] outSig;

		/// <summary>
		/// Per feature, the next ring row to be written, which is also the oldest stored row. Zero
		/// means row 0 is the oldest.
		/// </summary>
		private Int32[] idx;

		/// <summary>
		/// Antecapto:  content becomes available in present time
		/// </summary>
		protected bool antecapto;

		/// <summary>
		/// Initializes a new instance of the <c>LinedMemory</c> class
		/// </summary>
		/// <param name="order">Order of memory</param>
		/// <param name="antecapto"><c>true</c> if memory elements are not propagated combinatorical by <see cref="SetSignal"/></param>
		/// <param name="features">Feature vector size</param>
		public LinedMemory(int order, bool antecapto, params int[] features)
		{
			this.antecapto=antecapto;
			this.order=order;
			// Cloned so later changes to the caller's array do not resize this memory. q and
			// outSig get one block per entry.
			puts=(Int32[])features.Clone();
			idx=new Int32[puts.Length];
			q=new Matrix[puts.Length];
			outSig=new Signal[puts.Length];
			for(Int32 i=0; i<puts.Length; i++)
			{
				q[i]=new Matrix(order, puts[i]);
				// The output window starts as a single zero row per feature.
				outSig[i]=new Signal(1, puts[i]);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <c>LinedMemory</c> class with one finger of the size 1.
		/// </summary>
		/// <param name="order">Order of memory</param>
		/// <param name="antecapto"><c>true</c> if memory elements are not propagated combinatorical by <see cref="SetSignal"/></param>
		public LinedMemory(int order, bool antecapto):this(order, antecapto, new Int32[] {1})
		{
		}


		public LinedMemory(bool antecapto):this(deford, antecapto)
		{
		}

		public LinedMemory():this(deford, true)
		{
		}

		/// <value>Memory order. (lenght of the line)</value>
		/// <remarks>
		/// If possible uses cutting and stacking (LIFO/FIFO/LILO/FhILO) to sematicly change the order.
		/// <br/> 
		/// <b>NOTE:</b>
		/// ordos zero or less is not allowed as memory dynamic and this will throw an <c>ArgumentOutOfRangeException</c>.
		/// </remarks>
		public int Order
		{
			get {return order;}
			set
			{
				// Setting the current order does nothing; zero or less throws. The loops below use
				// the old order, so order is assigned only after them.
				if(value==order) return;
				if(value<=0)throw new ArgumentOutOfRangeException("Order","Memory with zero or negative depth are not allowed.");
				Int32 ordo=value-order;  //we product 0 matrices
				if (ordo < 0)
				{
					for (Int32 f=0; f<q.Length; f++)
					{
						// Shrinking drops the oldest -ordo rows and rotates so the kept rows start
						// at 0. Example: order 5, idx 2, new order 3 gives temp 4, and the kept
						// rows are 4, 0, 1.
						Int32 temp=(idx[f]-ordo)%order;
						if (antecapto)
						{
							Int32 temp2=(idx[f]-Math.Min(ordo+outSig[f].Rows, 0))%order;
							Matrix dolly = temp2<temp?this.q[f][temp2, temp-temp2, 0, -1]:this.q[f][temp2, -1, 0, -1]|this.q[f][0, temp, 0, -1];
							outSig[f].Data=dolly.Rows==outSig[f].Rows?dolly:outSig[f].Data[dolly.Rows, -1, 0, -1]|dolly;
						}
						if (ordo <= -temp)
							q[f]=q[f][temp, value, 0, -1];
						else
							q[f]=q[f][temp, -1, 0, -1]|q[f][0, ordo+temp, 0, -1];
						idx[f]=0;
					}
				}
				else
				{
					for (Int32 f=0; f<q.Length; f++)
					{
						Matrix dolly;
						Int32 temp;
						if (antecapto)
						{
							temp = outSig[f].Rows-ordo;
							// Growing with antecapto takes the new rows from the tail of the
							// output window, zero-padding when the window is shorter than the
							// growth.
							dolly = temp>=0?this.outSig[f].Data[temp, -1, 0, -1]:new Matrix(-temp, puts[f])|this.outSig[f].Data;
							outSig[f].Data = temp<=0?new Matrix(outSig[f].Rows, puts[f]):new Matrix(dolly.Rows, puts[f])|this.outSig[f].Data[0, temp, 0, -1];
						}
						else
							dolly = new Matrix(ordo, puts[f]);
						// The new rows go in front of the rotated ring, so they count as the
						// oldest content, and idx restarts at 0.
						if ((temp=idx[f])==0)
							q[f]=dolly|q[f];
						else
							q[f]=Jaltavan.Maths.Matrix.Concat(false, dolly, q[f][temp, -1, 0, -1], q[f][0, temp, 0, -1]);
						idx[f]=0;
					}
				}
				order=value;
				// Out of line, SetOutSig throws for windows longer than order, so the window is
				// cut to at most order rows before being rebuilt.
				if(!antecapto)
				{
					for (Int32 f=0; f<outSig.Length; f++)
					{
						if (outSig[f].Rows > order)
							outSig[f].Data=new Matrix(order, puts[f]);
					}
					SetOutSig(outSig);
				}
			}
		}

		protected virtual void SetOutSig(Signal[] signal)
		{
			Signal[] s=new Signal[q.Length];
			for (Int32 f=0; f<q.Length; f++)
			{
				Int32 pot, rows;
				// st is how far the requested window exceeds the ring. The output is read
				// oldest-first starting at idx, wrapping past the end.
				Int32 st=(rows=signal[f].Rows)-order;
				if ((pot=idx[f]) == 0)
				{
					if (st == 0)
						s[f] = new Signal(this.q[f]);
					else if (st > 0)
					{
						if (!antecapto) throw new ArgumentException("Can't use signals larger than the memmory depth when OutOfLine.");
						s[f] = new Signal(this.q[f] | signal[f].Data[0, st, 0, -1]);
					}
					else
						s[f] = new Signal(this.q[f][0, rows, 0, -1]);
				}
				else
				{
					if (st == 0)
						s[f] = new Signal(this.q[f][pot, -1, 0, -1] | this.q[f][0, pot, 0, -1]);
					else if (st > 0)
					{
						if (!antecapto) throw new ArgumentException("Can't use signals larger than the memmory depth when OutOfLine.");
						s[f] = new Signal(Jaltavan.Maths.Matrix.Concat(false, this.q[f][pot, -1, 0, -1], this.q[f][0, pot, 0, -1], signal[f].Data[0, st, 0, -1]));
					}
					else if(st>-pot)
					{
						// Example: order 4, pot 3, window 2 gives st -2, so row 3 and row 0 are
						// returned.
						s[f] = new Signal(this.q[f][pot, -1, 0, -1] | this.q[f][0, st+pot, 0, -1]);
					}
					else
						s[f] = new Signal(this.q[f][pot, rows, 0, -1]);
				}
			}
			outSig = s;
		}


		/// <summary>
		/// Method running on each time tick and constructed to accept a new possibly antecapto signal.
		/// </summary>
		/// <param name="signal">The signal to be entered</param>
		public virtual void EnterSignal(Signal[] signal)
		{
			for (Int32 f=0; f<q.Length; f++)
			{
				Int32 ind, rows;
				// A signal longer than the ring keeps only its last order rows. A full-length
				// signal replaces the ring and resets idx.
				Int32 siz=(rows=signal[f].Rows)-order;
				if ((ind=idx[f]) == 0)
				{
					if (siz == 0)
						q[f] = signal[f].Data;
					else if (siz > 0)
						q[f] = signal[f].Data[siz, -1, 0, -1];
					else
					{
						q[f][0, rows, 0, -1] = signal[f].Data;
						idx[f] = rows;
					}
				}
				else
				{
					if (siz == 0)
					{
						q[f] = signal[f].Data;
						idx[f] = 0;
					}
					else if (siz > 0)
					{
						q[f] = signal[f].Data[siz, -1, 0, -1];
						idx[f] = 0;
					}
					else
					{

						// Wrap case. Example: order 4, idx 3, two rows: one row goes to 3, one to
						// 0, and idx becomes (3 + 2) % 4 = 1.
						if (siz > -ind)
						{
							q[f][ind, -1, 0, -1] = signal[f].Data[0, order-ind, 0, -1];
							q[f][0, siz+ind, 0, -1] = signal[f].Data[order-ind, -1, 0, -1];
						}
						else
							q[f][ind, rows, 0, -1] = signal[f].Data;
						
						//the new index around?
						idx[f] = (idx[f] + rows) % order;

					}
				}
			}
		}

		/// <summary>
		/// Pushes a signal into this Linedmemory.
		/// </summary>
		/// <param name="signal">Each component will be equal to the signal of the link in port i</param>
		public virtual void SetSignal(params Signal[] signal)
		{
			// With antecapto, the window is read before the signal is stored, so it holds earlier
			// samples. Otherwise the new signal is stored first and shows in the output at once.
			if(antecapto)
			{
				SetOutSig(signal);
				EnterSignal(signal);
			}
			else
			{
				EnterSignal(signal);
				SetOutSig(signal);
			}
			
		}

		/// <summary>
		/// Sets the sizes as well as <see cref="LinedMemory.Reshape">reshape</see> the stored memory.
		/// </summary>
		public virtual Int32[] Inputs
		{
			get {return (Int32[])puts.Clone();}
			set 
			{
				int thefirstdiffen=-1; //check to see if we have the same first dimensions
				if(puts.Length==value.Length)   //if the arrays are not the same length we can not be the same
				{
					thefirstdiffen=0;

					// When sizes are identical the counter reaches puts.Length and nothing is
					// reshaped. Different lengths leave it at -1.
					for(;thefirstdiffen<puts.Length && puts[thefirstdiffen]==value[thefirstdiffen];thefirstdiffen++);
				}


				if(thefirstdiffen<(puts).Length)
				{
					if(puts.Length!=value.Length)
					{
						//reshape the memory by adding dimensions, truncate or shaping
						Matrix[] newqs=new Matrix[value.Length];
						Array.Copy(q, newqs, Math.Min(q.Length, newqs.Length)); 
						Signal[] newouts=new Signal[value.Length];
						Array.Copy(outSig, newouts, Math.Min(outSig.Length, newouts.Length));
						Int32[] newidx=new Int32[value.Length];
						Array.Copy(idx, newidx, Math.Min(idx.Length, newidx.Length));
						Int32 win=outSig.Length>0?outSig[0].Rows:1;
						for(int i=q.Length; i<newqs.Length; i++)
						{
							newqs[i]=new Matrix(order, value[i]);
							newouts[i]=new Signal(win, value[i]);
						}
						
						q=newqs;
						outSig=newouts;
						idx=newidx;
					}

					for(int i=0; i<Math.Min(q.Length, puts.Length);i++)
					{
						// Each block keeps its rows and idx. Columns are cut from the right, or
						// zero columns are appended on the right.
						if(puts[i]>value[i])
							q[i]=q[i][0, -1, 0, value[i]];
						else if(puts[i]<value[i])
							q[i]=q[i]&new Matrix(order, value[i]-puts[i]);
						
					}	
					puts=(int[])value.Clone();
				}
			}
		}

		public virtual Signal[] GetSignal()
		{
			return outSig;
		}

		public virtual Int32[] Outputs
		{
			// Inputs and outputs always share the same sizes.
			get {return Inputs; }
			set { Inputs=value; }
		}

		/// <summary>
		/// get state of this LinedMemory
		/// </summary>
		public object GetState()
		{
			return new MemState(outSig, q, idx, puts, order);
		}

		/// <summary>
		/// set state of this LinedMemory
		/// </summary>
		public void SetState(object state)
		{
			MemState memState = (MemState)state;
			// A snapshot with a different order or different feature sizes is ignored without
			// notice. Sizes and order themselves are never restored.
			if (!memState.Copliant(puts, order))
			{
				return;
			}
			outSig = Signal.Clone(memState.OutSig);
			q = Matrix.Clone(memState.Q);
			idx = (int[]) memState.Idx.Clone();
		}


		/// <summary>
		/// Resets the memory to zero but keeping the order and dimensinons.
		/// </summary>
		public void Flush()
		{
			for(Int32 i=0;i<q.Length;i++)
			{
				q[i]=new Matrix(order, puts[i]);
				idx[i]=0;
				// After a flush the window is one zero row per feature, whatever its length was
				// before.
				outSig[i]=new Signal(q[i][0, 1, 0, -1]);
			}
		}

		/// <summary>
		/// Each input port (if not sign-none) is linked to the outputs
		/// </summary>
		public PortDependences PortDependences
		{
			get { return Jaltavan.Core.PortDependences.AllPortsLinked; }
		}

		/// <summary>
		/// Resets the memory to zero without changing any other properties - allows the memory to be loaded directly into the chart.
		/// </summary>
		public override void Reset()
		{
			base.Reset(); //inherit any parent functionality
			Flush();
		}

		/// <summary>
		/// Producing the Xml string for a <c>LinedMemory</c> according to Xsd schema.
		/// </summary>
		/// <returns>Xml description of this Linedmemory.</returns>
		public override XmlDocument ToXml()
		{
			XMLProducer xp = new XMLProducer(guid, typeof(LinedMemory), true);
			xp.WriteElementString("Order", XmlConvert.ToString(order));
			return xp.Close();
		}

		/// <summary>
		/// Restores the order of the memory from xml.
		/// </summary>
		public override void FromXml(XmlDocument xml)
		{
			try
			{
				// Order is read from the first child of the root. An order of zero or less, or
				// unreadable text, falls into the catch, and the order stays unchanged.
				Order=XmlConvert.ToInt32(XMLProducer.RootNode(xml).FirstChild.InnerText);
			}
			catch
			{
				OnErrorDetected(new ReportErrorEventArgs("XML", "Unable to recover order. will default to "+deford, ErrorAlert.High, ErrorReportStyle.Validation));
			}
		}

		/// <summary>
		/// <see cref="OutOfLine"/>
		/// </summary>
		public bool IsOutOfLine
		{
			get { return !antecapto; }
			set
			{
				antecapto=!value;
				// Going out of line forces a one-row window, because out-of-line windows may not
				// exceed order.
				if(value)
				{
					WindowLength=1;
					SetOutSig(outSig);
				}
			}
		}

		/// <summary>
		/// <see cref="SignalLengthSensitive" />
		/// </summary>
		public int RequiredSignalLength
		{
			get { return antecapto?-1:1; }
		}

		/// <summary>
		/// This memory does not know about sets.
		/// </summary>
		public SetType SetType
		{
			set { }
		}

		/// <summary>
		/// This memory does not know about epochs
		/// </summary>
		public int EpochLength
		{
			set { }
		}

		/// <summary>
		/// If the new window is larger then the current stored part will be cut in the "front".  I.E. the oldest content will be truncated.
		/// </summary>
		public int WindowLength
		{
			set
			{
				// Only the first feature's window is checked. A window that currently has one row
				// is never resized here.
				if(outSig[0].Rows!=value && outSig[0].Rows!=1)
				{
					if (outSig[0].Rows > value) 
					{
						for (Int32 f=0; f<outSig.Length; f++)
							outSig[f].Data=outSig[f].Data[0, value, 0, -1];
					}
					else //newLength>oldLength
					{
						if (!antecapto)
						{
							// Out of line, the window can grow only up to the ring depth.
							if(value>order)throw new ArgumentException("Window can't be larger than memorydepth when OutOfLine. Order is "+order+", you tried window "+value);
							for (Int32 f=0; f<outSig.Length; f++)
								outSig[f].Data=new Matrix(value, puts[f]);
						
							SetOutSig(outSig);
						}
						if (value > order) 
						{
							for (Int32 f=0; f<outSig.Length; f++)
							{
								Int32 extend=order-outSig[f].Rows;
								// Growth reads the next extend rows from the ring at idx and
								// advances idx. Past order, zero rows pad the remainder.
								if (idx[f]+extend > order)
									outSig[f].Data=Jaltavan.Maths.Matrix.Concat(false, outSig[f].Data, q[f][idx[f], -1, 0, -1], q[f][0, idx[f]=(idx[f]+extend)%order, 0, -1], new Matrix(value-order, puts[f]));
								else
								{
									outSig[f].Data=Jaltavan.Maths.Matrix.Concat(false, outSig[f].Data, q[f][idx[f], extend, 0, -1], new Matrix(value-order, puts[f]));
									idx[f]=(idx[f]+extend)%order;
								}
							}
						}
						else
						{
							for (Int32 f=0; f<outSig.Length; f++)
							{
								Int32 extend=value-outSig[f].Rows;
								if (idx[f]+extend > order)
									outSig[f].Data=Jaltavan.Maths.Matrix.Concat(false, outSig[f].Data, q[f][idx[f], -1, 0, -1], q[f][0, idx[f]=(idx[f]+extend)%order, 0, -1]);
								else
								{
									outSig[f].Data=outSig[f].Data|q[f][idx[f], extend, 0, -1];
									idx[f]=(idx[f]+extend)%order;
								}
							}
						}
					}
				}
			}
			
		}

		/// <summary>
		/// <see cref="SampleNumber"></see> - this class has no knowledge of sample time.
		/// </summary>
		public Int32 SampleNumber
		{
			set { }
		}


		/// <summary>
		/// Not used.
		/// </summary>
		public void EpochTerminated()
		{
		}

		/// <summary>
		/// Not used.
		/// </summary>
		public void WindowTerminated()
		{
		}

		/// <summary>
		/// Snapshot of the content of a <c>LinedMemory</c>.
		/// </summary>
		protected class MemState
		{
			public Matrix[] Q;
			public Signal[] OutSig;
			public Int32[] Idx;
			private Int32[] pts;
			private Int32 ord;

			public MemState(Signal[] outSig, Matrix[] q, Int32[] idx, Int32[] puts, Int32 order)
			{
				OutSig = Signal.Clone(outSig);
				Q = Matrix.Clone(q);
				Idx = (Int32[])idx.Clone();
				pts = (Int32[])puts.Clone();
				ord = order;
			}

			/// <summary>
			/// Checks if this state fits a memory of the given sizes and order.
			/// </summary>
			public bool Copliant(Int32[] puts, Int32 order)
			{
				// Matches only when the order and every feature size are equal.
				if (ord != order || pts.Length != puts.Length)
				{
					return false;
				}
				for (Int32 i=0; i<pts.Length; i++)
				{
					if (pts[i] != puts[i])
					{
						return false;
					}
				}
				return true;
			}
		}
	}
}
