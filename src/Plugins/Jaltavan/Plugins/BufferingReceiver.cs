using System;
using System.Collections.Generic;
using Jaltavan.Maths;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Learning;
using System.Xml;

namespace Jaltavan.Plugins
{
	/// <summary>
	/// A base class for a reciveing thing that needs buffering.
	/// Implement similar to the SimpleBuffer class.
	/// </summary>
	public abstract class BufferingReceiver : Atom, SignalReciever, RequireEpochInfo, FeatureAdaptive
	{
		[Flags]
		public enum BufferStyle:byte
		{
			/// <summary>
			/// Store epoch until output is requested.
			/// For replacing it when it is outdated.
			/// </summary>
			LazyEpoch=0,
			/// <summary>
			/// Store epoch as soon as it is done.
			/// For replacing it when it is outdated.
			/// </summary>
			EagerEpoch=1,
			/// <summary>
			/// Keeps every sample of the last finished epoch of the set, as LazyEpoch does.
			/// </summary>
			EveryXsample=LazyEpoch,
			/// <summary>
			/// same as LazyEpoch, but buffers a window of epochs at a time.
			/// </summary>
			LazyEpochWindow=byte.MinValue|WindowMask,
			/// <summary>
			/// same as EagerEpoch, but buffers a window of epochs at a time.
			/// </summary>
			EagerEpochWindow=1|WindowMask,
			/// <summary>
			/// Buffers samples with no regard to epochs or set change
			/// </summary>
			LazySample=byte.MinValue|SampleMask,
			/// <summary>
			/// Same as LazySample where "buffer length" can be read as 
			/// "samples per output".
			/// </summary>
			EagerSample=SampleMask|EagerMask,
			/// <summary>
			/// Behaves as TrackSamples
			/// </summary>
			SampleWindow=WindowMask|SampleMask|EagerMask
		}

		public enum ColNamePolicy:byte
		{
			Void,
			Automatic,
			ForceManual
		}
		#region fields

		protected const byte EagerMask = 1;
		protected const byte SampleMask = 2;
		protected const byte WindowMask = 4;
		private int bufferLength = 1;
		private bool track=true;
		/// <summary>
		/// This store will recive calls from subclasses.
		/// For Eager it will also hold the real output.
		/// Lock before access
		/// </summary>
		protected List<EpStore> Outlet;
		protected List<EpStore> Store;
		private int current;
		private int baseSample;
		private int idx;

		private string[][] names;
		private string[][] manualColNames;
		private ColNamePolicy colPolicy;

		#endregion
		public string[][] ColumnNames
		{
			get
			{
				return manualColNames;
			}
			set
			{
				manualColNames = value;
			}
		}

		public ColNamePolicy ManualColNamePolicy
		{
			get
			{
				return colPolicy;
			}
			set
			{
				colPolicy = value;
			}
		}

		/// <summary>
		/// Reset on change
		/// </summary>
		private SetType selectedSet;
		public SetType SelectedSet
		{
			get { return selectedSet; }
			// The assignment sits inside the comparison, so the field always takes the new value
			// and Reset runs only when the value actually changed.
			set{ if(selectedSet!=(selectedSet=value))Reset();}
		}

		private bool dirty;
		/// <summary>
		/// Will return true if the buffered data might have needed to change.
		/// To be notified on change you should also derive.
		/// </summary>
		public bool Dirty
		{
			get
			{
				return this.dirty;
			}
			protected set
			{
				this.dirty = value;
			}
		}


		private BufferStyle bufferMode;
		/// <summary>
		/// Reset on change
		/// </summary>
		public BufferStyle BufferMode
		{
			get { return bufferMode; }
			set{
				if(bufferMode!=value)
				{
					this.bufferMode = value;
					// Sample buffering and epoch tracking exclude each other, so switching into
					// any mode with the sample bit turns tracking off before the reset.
					if(this.track&&(bufferMode&BufferStyle.LazySample)==BufferStyle.LazySample)this.track=false;
					Reset();
				}
			}
		}

		/// <summary>
		/// Reset on change
		/// If BufferMode has LazySample then the buffer length is kept between simulations.
		/// </summary>
		public int BufferLength
		{
			get { return bufferLength; }
			set
			{
				if (value < 1) throw new ArgumentOutOfRangeException("cannot have a buffer of less then 1 unit. You tried "+value);
				if (bufferLength != value)
				{
					if((bufferMode & BufferStyle.LazySample)!=BufferStyle.LazySample)
					{
						this.bufferLength = value;
						// Shrinking drops the oldest epochs from the front and moves the current
						// index back with them so it still points at the same epoch; growing
						// appends empty epochs at the end.
						while (bufferLength < Store.Count) {Store.RemoveAt(0); if (current > 0) current--;}
						while (bufferLength > Store.Count) Store.Add(new EpStore(-epoch));

					}else
					{
						//keep buffer, 
						int n = 0;
						int idx;

						// The assignment inside the comparison stores the new length before the
						// loop compares against it; the walk goes back from the current epoch
						// summing lengths and resets the whole buffer once the kept span exceeds
						// the shorter length.
						if(this.bufferLength > (this.bufferLength = value))
							for(idx = current; idx >= 0; --idx)
							{
								n += (track)?
									idx == current?Store[idx].Range:Store[idx].EpLen
									:Store[idx].Samples;

								if(n>bufferLength){Reset();break;}
							}
							
					}
				}
			}
		}
		/// <summary>
		/// Always track samples.
		/// </summary>
		public bool TrackSamples
		{
			get{ return this.track;}
			// With the sample bit set, tracking is always forced off, whatever value is assigned.
			set{ this.track = ((this.bufferMode & BufferStyle.LazySample)==BufferStyle.LazySample)?false:value;}
		}


		/// <summary>
		/// Call to get the current buffer.
		/// </summary>
		/// <returns>A Signal array with each port on its own signal</returns>
		public Signal[] GetSignalBuffer()
		{
			Matrix[] buf = GetBuffer();
			if(buf==null)return null;
			Signal[] sig = new Signal[buf.Length];

			for (int cnt = 0; cnt < buf.Length; cnt++)
			{
				string[] name = null;
				switch (colPolicy)
				{
					case ColNamePolicy.Void:
						name = names[cnt];
						break;
					case ColNamePolicy.Automatic:
						if (names[cnt] != null)
							name = names[cnt];
						else
						{
							if (manualColNames != null && manualColNames.Length > cnt)
								name = manualColNames[cnt];
							else
								name = null;
						}
						break;
					case ColNamePolicy.ForceManual:
						if (manualColNames != null && manualColNames.Length > cnt)
							name = manualColNames[cnt];
						break;
				}
				// A name count that doesn't match the column count is reported as a minor error,
				// and the signal is then returned without names.
				if (name != null && name.Length != buf[cnt].Columns)
				{
					OnErrorDetected(
						"Feture count", 
						"Atempt to set " + name.Length + " feature names on a signal with " + buf[cnt].Columns + " features",
						ErrorAlert.Minor, 
						0);
					name = null;
				}
				sig[cnt] = (name==null)?new Signal(buf[cnt]):new NamedSignal(buf[cnt], name);
			}

			return sig;
		}
		/// <summary>
		/// Resets the dirty flag.
		/// </summary>
		/// <returns>The current buffer, one matrix per port.</returns>
		public Matrix[] GetBuffer()
		{
			dirty = false;

			int[] inputs=Inputs;
			Matrix[] buf=new Matrix[inputs.Length];
			int cnt,idx,ln;
			if((bufferMode&BufferStyle.LazySample)!=BufferStyle.LazySample)
			{
				lock(this.Outlet)
				{
					cnt=0;
					for (idx = 0; idx < Outlet.Count; ++idx)
						cnt+=(Outlet[idx].EpLen<0)?-Outlet[idx].EpLen:(track?Outlet[idx].EpLen:Outlet[idx].Samples);
					for (ln = 0; ln < inputs.Length; ++ln)
						buf[ln]=new Matrix(cnt,inputs[ln],double.NaN);

					if(track)
					{
						cnt=0;
						for (idx = 0; idx < Outlet.Count; ++idx)
						{
							foreach(KeyValuePair<int,Matrix[]> dt in Outlet[idx].Data)
							{
								for (ln = 0; ln < inputs.Length; ++ln)
									buf[ln][cnt+dt.Key,dt.Value[ln].Rows,0,-1]=dt.Value[ln];
							}
							//eplen shouldn't be negative anywhere as the last epoch is 
							//still being recived we've ompensated for it in the pre-calc of cnt
							cnt+=Outlet[idx].EpLen;
						}
					}else
					{
						cnt=0;
						// Every epoch in Outlet is copied, as counted above; after a change of
						// buffer length Outlet may hold fewer or more than bufferLength.
						for (idx = 0; idx < Outlet.Count; ++idx)
						{
							foreach(KeyValuePair<int,Matrix[]> dt in Outlet[idx].Data)
							{
								for (ln = 0; ln < inputs.Length; ++ln)
									buf[ln][cnt,dt.Value[ln].Rows,0,-1]=dt.Value[ln];
								// Without tracking, blocks are packed back to back and their row
								// keys are ignored.
								cnt+=dt.Value[0].Rows;
							}
						}
					}
				}

				return buf;
			}else
			{
				int len;
				int start,i;
				EpStore cur;
				KeyValuePair<int,Matrix[]> da;
				lock(this.Outlet)
				{
					//gather data
					for (ln = 0; ln < inputs.Length; ++ln)
						buf[ln]=new Matrix(bufferLength,inputs[ln],double.NaN);
					if(track)//sampleTrack
					{
						// Start is how many rows of the newest epoch fall before the window. For
						// example, High 10 and buffer length 25 give -15; an earlier epoch with
						// EpLen 20 raises it to 5, so the window begins 5 rows into that epoch.
						start=this.Outlet[Outlet.Count-1].High-bufferLength;
						idx=Outlet.Count-1;
						//walk backwards until we find a point that is intresting
						while(start<0&&(--idx)>=0)start+=Outlet[idx].EpLen;
						// When start is positive, i goes negative so the rows before the window
						// are offset out of the output.
						i=(start>0)?-start:0;
						//we got one start it and walk forward until end
						for(cnt=0;cnt<this.Outlet.Count;++cnt)
						{
							foreach(KeyValuePair<int,Matrix[]> e in Outlet[cnt].Data)
							{
								len=e.Value[0].Rows;
								// Blocks that begin before start are sliced so only their rows at
								// or after start are copied to the top of the buffer.
								if(e.Key<start)//e is negative
								{
									for(ln=0;ln<inputs.Length;++ln)//start, end, low, high, rowstep
										buf[ln][0,e.Key+e.Value[ln].Rows-start,0,-1]=e.Value[ln][start-e.Key,-1,0,-1];
								}else//e is positive or 0
								{
									for(ln=0;ln<inputs.Length;++ln)
										buf[ln][i+e.Key,e.Value[ln].Rows,0,-1]=e.Value[ln];
								}
							}
							i+=Outlet[cnt].EpLen;
							// Only the first epoch walked is clipped; every later epoch is copied
							// whole at its running offset.
							start=0;
						}

						return buf;
					}//ENDIF sample Track

					//if is Epoch window buffering
					if((bufferMode&BufferStyle.LazyEpochWindow)==BufferStyle.LazyEpochWindow)
					{
						start = 0;//count backwards
						// The walk runs from the newest block back to the oldest, filling the
						// buffer from its end. The first block that reaches past the window is
						// sliced to its newest rows and ends the inner walk.
						for(cnt=Outlet.Count;--cnt>=0;)
							for(idx=Outlet[cnt].Data.Count;--idx>=0;)
							{
								da=Outlet[cnt].Data[idx];
								len=da.Value[0].Rows;//ln is amount of samples
								if((start+=len)<=bufferLength)
								{
									for(ln=0;ln<inputs.Length;++ln)
										buf[ln][bufferLength-start,len,0,-1]=Outlet[cnt].Data[idx].Value[ln];
								}else
								{
									//slice it
									i=bufferLength-start+len;//slice length
									// Zero or negative means this block lies wholly before the
									// window.
									if(i<=0)//previous epochs should have > window length
										break;
									for(ln=0;ln<inputs.Length;++ln)
										buf[ln][0,i,0,-1]=Outlet[cnt].Data[idx].Value[ln][start-bufferLength,i,0,-1];

									break;//done;
								}
							}

					}
					else//if not LazyEpoch Buffering (non-track, sample, not epoch window)
					{
						start = 0;
						for(idx=0;idx<Outlet.Count;++idx)
							//buffer length will not change thourough this loop
							for(cnt=0;cnt<Outlet[idx].Data.Count;++cnt)
							{
								cur=Outlet[idx];
								da=cur.Data[cnt];
								len=da.Value[0].Rows;
								for(ln=0;ln<inputs.Length;++ln)
									buf[ln][start,len,0,-1]=cur.Data[cnt].Value[ln];
								start+=len;
							}//end 2nd for
					}
				}//end main lock

				return buf;
			}

		}
		protected virtual void OnDirty()
		{
			dirty=true;
		}
		public virtual void SetSignal(params Signal[] signal)
		{
			if(@set!=selectedSet)return;
			// In EagerEpoch the outlet shares the live store, so output reflects data as it
			// arrives.
			if(this.BufferMode==BufferStyle.EagerEpoch)this.Outlet=this.Store;
			bool err=false;
			// Column names are taken from the first named signal seen on each port and kept until
			// the next reset.
			for(int i=0;i<signal.Length;++i)
				if (names[i] == null && (signal[i] is NamedSignal))
					names[i] = ((NamedSignal)(signal[i])).ColumnDescriptors;
			
			EpStore cur;
			lock(this.Store)
			{
				// Each block is keyed by the current sample number, and all port matrices are
				// stored together so they share one row count.
				cur=Store[this.current];
				cur.Data.Add(new KeyValuePair<int,Matrix[]>(sampel,Signal.ToMatrixArray(signal)));
				if((bufferMode&BufferStyle.LazySample)==BufferStyle.LazySample)
				{
					cur.calcInfo();
					if(this.track)//sample tracking
					{

						// A positive decal means the current epoch alone spans more than the
						// buffer, so every older epoch can be dropped.
						int decal=cur.Range-this.bufferLength;
						if(decal>0)//limit current epoch
						{
							if(current>0)
							{
								//All previous epochs are to close
								this.Store.Clear();
								this.Store.Add(cur);
								this.current=0;//pointer points to data[0] un-nessairy
							}
							//trim of the front
							int limit=cur.High-this.bufferLength;
							for(int i=0;i<cur.Data.Count;++i)
							{
								// Blocks that end wholly before the window are removed, while a
								// block that straddles the window edge is kept whole.
								if(cur.Data[i].Key+cur.Data[i].Value[0].Rows<limit)
								{
									cur.Data.RemoveAt(i--);
								}
							}
							cur.calcInfo();
						}
						if(current>0)//trim front off the first epochs, (that can be several).
						{
							int high=cur.High;
							for(int i=current;--i>=0;)
							{
								if(high>this.bufferLength)//all previous are far enough
								{
									Store.RemoveAt(i);
									--current;
								}else if((high+=Store[i].EpLen)>this.bufferLength)//this is precice
								{
									//this trimms the front
									for(int j=0;j<Store[i].Data.Count;++j)
									{
										if(Store[i].Data[j].Key+Store[i].Data[j].Value[0].Rows<=high-this.bufferLength)
										{
											//remove
											Store[i].Data.RemoveAt(j--);
										}
									}
									Store[i].calcInfo();
									if(Store[i].Samples==0)
									{
										// Raising i makes the next pass revisit this index, where
										// high now exceeds the limit, so the emptied epoch is
										// removed.
										++i;//a blank one is removed on the next pass
									}
									//not braking, will get rid of some forward too, (cleanup for non-Track)
								}
							}
						}//endif direction
					}//endif tracksaamples/non-frame
					else//Non track, window or non-window
					{
						int i=cur.Samples-bufferLength;
						if((bufferMode&BufferStyle.LazyEpochWindow)!=BufferStyle.LazyEpochWindow)
						{
							//need to increase numeber of epochs stored to fill buffer.
							err=i>0||(i==0&&(bufferMode&BufferStyle.EagerEpoch)!=BufferStyle.EagerEpoch);
							if(!err&&current>0)
							{
								int total=0;
								for(int j=0;j<Store.Count;++j)total+=Store[j].Samples;
								err=total>bufferLength||(total==bufferLength&&(bufferMode&BufferStyle.EagerEpoch)!=BufferStyle.EagerEpoch);
								i=total-bufferLength;
							}
							while(err)
							{
								EpStore e;
								e=new EpStore(epoch);
								if(i!=0)
								{
									KeyValuePair<int,Matrix[]> data=cur.Data[cur.Data.Count-1];
									// Bite is the number of rows of the last block that still fit;
									// the remaining i rows are moved into the new epoch. For
									// example, a 10-row block with i = 3 keeps 7 rows and moves 3.
									int bite=data.Value[0].Rows-i;
									if(bite>0)
									{
										KeyValuePair<int,Matrix[]> last=new KeyValuePair<int,Matrix[]>
											(data.Key+bite,new Matrix[data.Value.Length]);
										for(int j=0;j<data.Value.Length;++j)
										{
											last.Value[j]=data.Value[j].MultipleRows(bite,i);
											data.Value[j]=data.Value[j].MultipleRows(0, bite);
										}
										e.Data.Add(last);
									}else//happens to perfectly fit in new epoch
									{
										cur.Data.RemoveAt(cur.Data.Count-1);
										e.Data.Add(data);
									}
									cur.calcInfo();
									e.calcInfo();

									if((bufferMode&BufferStyle.EagerEpoch)==BufferStyle.EagerEpoch)
									{
										OnDirty();
									}
								}
								if((bufferMode&BufferStyle.EagerEpoch)!=BufferStyle.EagerEpoch)
								{
									this.Outlet=this.Store;
									OnDirty();
								}
								// The full store is handed to Outlet and a fresh store is started
								// with the overflow. The loop repeats while the overflow alone
								// still overfills the buffer, or just fills it when lazy, as on entry.
								this.Store=new List<EpStore>();
								this.Store.Add(e);
								this.current=0;
								if((bufferMode&BufferStyle.EagerEpoch)==BufferStyle.EagerEpoch)
								{
									this.Outlet=this.Store;
								}
								i=e.Samples-this.BufferLength;//excess of frames. if any
								if(err=i>0||(i==0&&(bufferMode&BufferStyle.EagerEpoch)!=BufferStyle.EagerEpoch))							
								{
									if((bufferMode&BufferStyle.EagerEpoch)==BufferStyle.EagerEpoch)
									{
										OnDirty();
									}
									cur=e;
								}
							}
						}else if(i>0)//is lazy epoch window mode and is in window to far
						{
							if(current>0)
							{
								Store.Clear();
								Store.Add(cur);
								current=0;//pointer points to data[0] un-nessairy
							}

							
							// Whole blocks are dropped from the front only while they fit inside
							// the excess, so the buffer may stay slightly over length rather than
							// split a block.
							while(i>=cur.Data[0].Value[0].Rows)
							{
								//decay the start of the epoch...
								i-=cur.Data[0].Value[0].Rows;
								cur.Data.RemoveAt(0);
							}
							cur.calcInfo();
						}
						else if(current>0)
						{
							int high=cur.Samples;
							for(int j=current;--j>=0;)
								if(high>this.bufferLength)
								{
									Store.RemoveAt(j);
									--current;
								}
								else if((high+=Store[j].Samples)>this.bufferLength)
								{
									i=high-bufferLength;
									while(Store[j].Data.Count>0&&Store[j].Data[0].Value[0].Rows<=i)
									{
										i-=Store[j].Data[0].Value[0].Rows;
										Store[j].Data.RemoveAt(0);
									}
									if(Store[j].Data.Count==0)
									{
										// Stepping j back up lets the next iteration remove the
										// emptied epoch.
										++j;//a blank epoch is removed on the next pass
									}
									else Store[j].calcInfo();
								}
						}//endif window mode
					}
				}else//is epoch buffering
				{

					// Tracked lazy epoch buffering does not need its statistics refreshed on every
					// sample.
					if(!this.track||(this.bufferMode&BufferStyle.EagerEpoch)==BufferStyle.EagerEpoch)
						cur.calcInfo();

				}

			}		
			if(err||(this.bufferMode&BufferStyle.EagerEpoch)==BufferStyle.EagerEpoch)
			{
				OnDirty();
			}//else buffer doesn't need change
		}

		/// <summary>
		/// Reset on change
		/// </summary>
		public virtual int[] Inputs
		{
			get
			{
				if(this.inputs!=null)
				{
					return (int[])inputs.Clone();
				}else
				{
					return new int[0];
				}
			}
			set
			{
				if((value==null)||(0 == value.Length))
					throw new ArgumentOutOfRangeException (
						"array cannot be null or zero length");
				// Reset runs only when the port count or one of the feature counts changes, so
				// assigning the same layout again keeps the buffered data.
				bool dirty=this.inputs==null||(value.Length!=inputs.Length);
				for(int i=0;i<value.Length;++i)
				{
					if(value[i]<=0)
						throw new ArgumentOutOfRangeException(
							"port can not have negative or zero features. "
							+ "port " + i + " was " + value[i]);
					if((!dirty) && (value[i] != inputs[i]))
						dirty = true;
				}
				if (dirty)
				{
					// The array is cloned so the caller can't change the port layout after it was
					// checked.
					inputs = (int[])(value.Clone());//protect inputs
					Reset();
				}
			}
		}
		private int[] inputs;
		private SetType set;
		public SetType SetType{
			set{set=value;}
		}
		private int epoch;
		public int EpochLength{
			protected get{ return this.epoch;}
			set{
				if(@set!=selectedSet)return;
				// While the current epoch's length is unset, the first length is written into it
				// without a reset; a later change of length resets the buffer.
				if(Store[this.current].EpLen<1)
				{
					EpStore e=Store[this.current];
					// EpStore is a class, so the write back into the list only repeats the
					// reference it already holds.
					e.EpLen=epoch=value;
					Store[this.current]=e;
				}else if(this.epoch!=(epoch=value)){ Reset();}
			}
		}
		protected int window;
		public int WindowLength{protected get{return window;}set{window=value;}}

		protected int sampel;
		public int SampleNumber{protected get{return sampel;}set{sampel=value;}}

		protected class EpStore
		{
			/// <summary>
			/// cache all the Samples
			/// </summary>
			public int Samples;
			/// <summary>
			/// highest minus lowest row number
			/// </summary>
			public int Range;
			/// <summary>
			/// Highest row number
			/// </summary>
			public int High;
			/// <summary>
			/// The epoch length of the current epoch, if <0 epoch is finyished.
			/// is EpochLength, in the case of sample-buffers is -epochLength
			/// </summary>
			public int EpLen;
			/// <summary>
			/// Row index first, then array of matrices. 
			/// Normally array count==1.
			/// </summary>
			public List<KeyValuePair<int,Matrix[]>> Data;

			public EpStore(int len)
			{
				this.EpLen=len;
				this.Samples=Range=High=0;
				this.Data=new List<KeyValuePair<int,Matrix[]>>();
			}
			public void calcInfo()
			{
				// Range first holds the lowest key, starting from 0, so keys above zero still
				// measure the range from 0.
				High=Range=Samples=0;

				int rw;
				foreach(KeyValuePair<int,Matrix[]> e in Data)
				{
					Samples+=rw=e.Value[0].Rows;

					if(e.Key+rw>High)High=e.Key+rw;
					if(e.Key<Range)Range=e.Key;
				}
				Range=High-Range;
			}
		}
		public virtual void EpochTerminated()
		{
			if(@set!=selectedSet)return;
			bool err;
			int i;
			// Current advances on every epoch; reaching bufferLength means the store is full.
			err=(++current >= bufferLength);
			if((this.BufferMode&BufferStyle.LazySample)==0)
			{
				if(err)//is beyond bufferlength
				{
					//we may have to cut it so our buffer don't grow for ever.
					if(bufferMode==BufferStyle.EagerEpochWindow||bufferMode==BufferStyle.LazyEpochWindow)
					{
						//cut the front off the buffer, by swaping
						if(bufferMode==BufferStyle.EagerEpochWindow)
						{
							//get rid of the oldest
							Store.RemoveAt(0);
						}else//lazy window
						{
							Outlet=this.Store;
							OnDirty();
							Store=new List<EpStore>(bufferLength);
							// The lazy window copies every epoch except the oldest into a fresh
							// list, so Outlet keeps the full previous window.
							for(i=1;i<bufferLength;++i)Store.Add(Outlet[i]);
						}
						--current;
						Store.Add(new EpStore(-epoch));
					}else{

						//swap out the data
						Outlet=this.Store;
						Store=new List<EpStore>(bufferLength);
						for(i=0;i<bufferLength;++i)Store.Add(new EpStore(-epoch));
						
						this.current=0;

						if(bufferMode==BufferStyle.LazyEpoch)
						{
						this.OnDirty();
						}
					}
				}
			}else
			{
				//new epoch start
				this.Store.Add(new EpStore(-this.epoch));
			}
		}
		public virtual void WindowTerminated()
		{
		}
		/// <summary>
		/// calls OnResetBuffer
		/// </summary>
		public override void Reset()
		{
			this.OnResetBuffer();
		}
		protected virtual void OnResetBuffer()
		{
			// Outlet and Store share one list after a reset. Sample modes start with a single
			// epoch, while epoch modes preallocate bufferLength empty ones.
			Outlet=Store=new List<EpStore>((this.BufferMode&BufferStyle.LazySample)==BufferStyle.LazySample?1:this.bufferLength);
			Store.Add(new EpStore(-this.epoch));
			if((this.BufferMode&BufferStyle.LazySample)==0)
			while(Store.Count<this.bufferLength)Store.Add(new EpStore(-this.epoch));
			this.current=0;
			// Names are cleared here because inputs must be set before any reset; with null inputs
			// this line throws.
			this.names=new string[inputs.Length][];
		}
		#region FeatureAdaptive Members

		public virtual FeatureDynamics FeatureDynamics
		{
			get {
					#region export

					// Any is shifted left by the numeric value of Export to build the flag.
					return (FeatureDynamics)((int)FeatureDynamics.Any << (int)FeatureDynamics.Export);

					#endregion
				}
		}

		#endregion


		/// <summary>
		/// <para>Overridden to modify XML</para>
		/// <para>This will save BufferMode (bufferMode)</para>
		/// <para>BufferLength (bufferLength)</para>
		/// <para>SelectedSet (selectedSet)</para>
		/// <para>TrackSamples (track)</para>
		/// <para>ColPolicy (colPolicy)</para>
		/// <para>Features under their port (manualColNames)</para>
		/// <para><list id="rel">
		/// <item>XMLProducer.EncloseBaseXML</item>
		/// </list></para>
		/// </summary>
		/// <returns>The XML with extra information needed for the class</returns>
		public override XmlDocument ToXml()
		{
			XMLProducer prod=new XMLProducer(guid,typeof(BufferingReceiver),false);
			prod.EncloseBaseXML(base.ToXml());
			prod.WriteElementString("BufferMode",BufferMode.ToString());
			// The length is written as a double, and int.Parse on load only accepts it if its text
			// has no fractional part.
			prod.WriteElementString("BufferLength",(double)BufferLength);
			prod.WriteElementString("Set",SelectedSet.ToString());
			prod.WriteElementString("TrackSamples",TrackSamples.ToString());
			prod.WriteElementString("ColPolicy",ManualColNamePolicy.ToString());
			if (manualColNames != null)
				for (int i = 0; i < manualColNames.Length; ++i)
				{
					string port = i.ToString();
					string[] feats=manualColNames[i];
					if (feats != null)
						for (int j = 0; j < feats.Length; ++j)
							prod.WriteElementStringCDWithAtrib(
								"Feature", feats[j],
								new string[] { "port", port, "i", j.ToString() });
				}

			return prod.Close();
		}
		public override void FromXml(XmlDocument xml)
		{
			try
			{
			base.FromXml(XMLProducer.ExtractBaseXML(xml));
			}catch{System.Console.WriteLine("Can't load base class XML. Sorry.");}
			try
			{
			XmlNode node=XMLProducer.RootNode(xml);
			// Every setting loads on its own, so a missing or bad element leaves that property
			// unchanged. The mode is applied before the length so the length setter sees the mode
			// that was loaded.
			try{BufferMode=XMLProducer.ParseEnum<BufferStyle>(node.SelectSingleNode("BufferMode").InnerText);}catch{}
			try{BufferLength=int.Parse(node.SelectSingleNode("BufferLength").InnerText);}catch{}
			try{SelectedSet=XMLProducer.ParseEnum<SetType>(node.SelectSingleNode("Set").InnerText);}catch{}
			try{TrackSamples=bool.Parse(node.SelectSingleNode("TrackSamples").InnerText);}catch{}
			try{
				if (node["ColPolicy"] != null)
					ManualColNamePolicy = XMLProducer.ParseEnum<ColNamePolicy>(node["ColPolicy"].InnerText,true);
			}catch { }
			try
			{
				SortedList<int, SortedList<int, string>> fet = null;
				SortedList<int, string> s; int ix;
				foreach (XmlNode n in node.SelectNodes("Feature"))
				{
					if (fet == null)
						fet = new SortedList<int, SortedList<int, string>>();
					try
					{
					ix=int.Parse(n.Attributes["port"].Value);
					if (!fet.TryGetValue(ix,out s))
						fet[ix] = s = new SortedList<int, string>();
					s[int.Parse(n.Attributes["i"].Value)] = n.InnerText;		
					}catch{}
				}
				if (fet != null)
				{
					// The arrays are sized by the highest port and index found, so any gaps stay
					// null.
					manualColNames = new string[fet.Keys[fet.Count - 1] + 1][];
					string[] fields;
					foreach (KeyValuePair<int, SortedList<int, string>> f in fet)
					{
						fields = manualColNames[f.Key];
						if(fields==null)
							manualColNames[f.Key]=fields = new string[f.Value.Keys[f.Value.Keys.Count - 1] + 1];
						foreach (KeyValuePair<int, string> ft in f.Value)
							fields[ft.Key] = ft.Value;
					}
				}
			}
			catch{}
			}catch{}
		}
	}
}
