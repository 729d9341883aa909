/*
 * Shows training progress for the ControlSystem of whichever WorkArea is active.
 * ActiveWorkAreaChanged moves the subscription to the new area's Structure.ChangedEvent and
 * attaches to that structure's control system, and a later ControlSystem change on the structure
 * attaches again. Attach shows the control system's own Gui when it has one and otherwise the
 * built-in csbox of labels and a progress bar. ControlSystemListener hands each progress update to
 * the UI thread, where RefreshInfo fills csbox. ReDraw and SyncGui pass the DeSynced calls on to
 * the attached Gui when that Gui implements DeSynced.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Jaltavan.Learning;
using Jaltavan.Core;
using DevComponents.DotNetBar;

namespace Jaltavan.Synapse
{
	///<summary>represents the progress of the ControlSystem</summary>
	public class ProgressViewer : System.Windows.Forms.UserControl, DeSynced
	{
		private WorkArea activeArea;
		/// <summary>
		/// The attached Gui cast to DeSynced. It is null while csbox is shown or when the Gui does
		/// not implement DeSynced.
		/// </summary>
		private DeSynced deSynced;
		private System.Windows.Forms.Label alive;
		private ControlSystem cs;
		private System.ComponentModel.Container components;
		private DevComponents.DotNetBar.ButtonItem buttonItem2;
		private System.Windows.Forms.GroupBox csbox;
		private System.Windows.Forms.Label epochs;
		private System.Windows.Forms.Label samples;
		private System.Windows.Forms.Label timeLeft;
		private System.Windows.Forms.Label timeElapsed;
		private System.Windows.Forms.ProgressBar daProgress;

		///<summary>default constructor</summary>
		public ProgressViewer()
		{
			InitializeComponent();
		}

		///<summary>called when the WorkArea changes, i.e. when the user selects a new tab</summary>
		///<param name="nowActive">the WorkArea that just became active</param>
		public void ActiveWorkAreaChanged(WorkArea nowActive)
		{
			// A null area is ignored, so the current area and its subscription stay in place.
			if(nowActive == null)
				return;

			// The old Structure is unsubscribed first. Otherwise its ControlSystem changes would
			// keep re-attaching a control system that is no longer on screen.
			if( activeArea != null )
				activeArea.Structure.ChangedEvent -= new SomeEventHandler<Structure, StructureChangedEventArgs>(StructureChangedListener);
			activeArea = nowActive;
			
			if( activeArea != null )
			{
				activeArea.Structure.ChangedEvent += new SomeEventHandler<Structure, StructureChangedEventArgs>(StructureChangedListener);
				Attach(activeArea.Structure.ControlSystem);
			}
		}

		private void StructureChangedListener(Structure sender, StructureChangedEventArgs e)
		{
			// Only a ControlSystem change causes a re-attach, and the return makes an event that
			// holds several such entries attach just once.
			foreach(ChangeInfo info in e.Info)
			{
				if(info.Change == Structure.Change.ControlSystem)
				{
					Attach(sender.ControlSystem);
					return;
				}
			}
		}
	
		//Attaches this Viewer to the specified ControlSystem. If the ControlSystem has a Gui, it
		//is made the child control of this control. Otherwise the internal progress monitor is shown.
		private void Attach(Jaltavan.Learning.GControlSystem cs)
		{
			System.Windows.Forms.Control gui;
			try
			{
				// The catch rethrows, so a failure to get the Gui leaves the current child
				// controls untouched.
				gui = cs.Gui;
			}
			catch // Couldn't find a Gui for the ControlSystem.
			{
				throw;
			}

			// This removes the previous Gui or csbox before one of them is added, so exactly one
			// is shown.
			Controls.Clear();
			if(gui != null) // We got a Gui, so use it.
			{
				Controls.Add(gui);
				gui.BackColor = System.Drawing.SystemColors.Control;
				gui.Dock = System.Windows.Forms.DockStyle.Fill;
				gui.Location = new System.Drawing.Point(1,1);
				deSynced = gui as DeSynced;
			}
			else // No Gui available, so fall back on the default.
			{
				 deSynced = null;
				 Controls.Add(csbox);
			}
		}

		///<param name="sender">not used</param>
		///<param name="a">an object containing progress information of the control system</param>
		public void ControlSystemListener(Structure sender, ProgressUpdateArgument a)
		{
			// Updates that arrive before the window handle exists are dropped, because BeginInvoke
			// needs a created handle.
			if(!Created)
				return;

			// BeginInvoke queues RefreshInfo on the UI thread and returns at once, so the thread
			// that raises progress does not wait for the display.
			BeginInvoke(new SomeEventHandler<Structure, ProgressUpdateArgument>(RefreshInfo), new object[] {sender, a});
		}

		///<param name="sender">not used</param>
		///<param name="a">an object containing progress information of the control system</param>
		public void RefreshInfo(Structure sender, ProgressUpdateArgument a)
		{
			int time = a.Info.Time;
			int currEpoch = a.Info.CurrentEpoch;
			int maxEpoch = a.Info.MaxEpoch;
			int currSample = a.Info.CurrentSample;
			int samplesInEpoch = a.Info.SamplesInEpoch;
			string tmps;
			int cut;
			// The time is treated as milliseconds, since one millisecond is 10,000 ticks.
			TimeSpan ts = TimeSpan.FromTicks(time*(long)1e4);
			tmps = ts.ToString();
			// This keeps six characters after the last colon: two seconds digits, the dot and
			// three fraction digits. For example, "00:01:23.4567890" becomes "00:01:23.456", and
			// "00:01:23" is kept whole because cut (12) is past its length.
			cut = tmps.LastIndexOf(':')+7;
			timeElapsed.Text = "Time Elapsed: " + ((cut >= tmps.Length) ? tmps : tmps.Substring(0, cut));

			// A maxEpoch of -1 means there is no known end, so only the epoch number is shown and
			// the time-left label and the bar keep their last values.
			if(maxEpoch != -1)
			{
				// This is the number of samples processed over the whole run.
				int currProgress = currEpoch*samplesInEpoch + currSample;
				// The remaining time is extrapolated as elapsed × remaining / done. For example,
				// 60000 ms with 10 epochs of 100 samples and 250 done gives 60000×750/250 = 180000
				// ms, which is 3 minutes. No progress yields 0.
				long timeLeftMS = ((currProgress == 0) ? 0 : ((long)time*((long)maxEpoch*samplesInEpoch-currProgress))/currProgress);
				ts = TimeSpan.FromTicks(timeLeftMS*(long)1e4);
				tmps = ts.ToString();
				cut = tmps.LastIndexOf(':')+7;
				timeLeft.Text = "Time Left: " + ((cut >= tmps.Length) ? tmps : tmps.Substring(0, cut));

				epochs.Text = "Epoch: " + currEpoch + "/" + maxEpoch;
				daProgress.Maximum = maxEpoch * samplesInEpoch;
				daProgress.Minimum = 0;
				// The value is clamped to [0, Maximum], because ProgressBar.Value throws outside
				// that range.
				daProgress.Value = (currProgress<0) ? 0 : ((currProgress>daProgress.Maximum) ? daProgress.Maximum : currProgress);
				daProgress.Minimum=0;
			}
			else
			{
				epochs.Text = "Epoch: " + currEpoch;
			}

			samples.Text = "sample: " + currSample + "/" + samplesInEpoch;
		}

		///<summary>resets the progress display</summary>
		public void ResetProgress()
		{
			// The reset goes through the same queued path as a real update. Its zeroed info has
			// maxEpoch 0, not -1, so the bar branch runs and sets both Maximum and Value to 0.
			ControlSystemListener(null, resetArgs); //resetArgs declared below
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressViewer));
			this.buttonItem2 = new DevComponents.DotNetBar.ButtonItem();
			this.csbox = new System.Windows.Forms.GroupBox();
			this.epochs = new System.Windows.Forms.Label();
			this.samples = new System.Windows.Forms.Label();
			this.timeLeft = new System.Windows.Forms.Label();
			this.timeElapsed = new System.Windows.Forms.Label();
			this.daProgress = new System.Windows.Forms.ProgressBar();
			this.csbox.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonItem2
			// 
			this.buttonItem2.Image = ((System.Drawing.Image)(resources.GetObject("buttonItem2.Image")));
			this.buttonItem2.Name = "buttonItem2";
			this.buttonItem2.OptionGroup = "navBar";
			this.buttonItem2.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
			this.buttonItem2.Text = "buttonItem2";
			// 
			// csbox
			// 
			this.csbox.BackColor = System.Drawing.SystemColors.Control;
			this.csbox.Controls.AddRange(new System.Windows.Forms.Control[] {
																				this.epochs,
																				this.samples,
																				this.timeLeft,
																				this.timeElapsed,
																				this.daProgress});
			this.csbox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.csbox.Location = new System.Drawing.Point(0, 0);
			this.csbox.Name = "csbox";
			this.csbox.Size = new System.Drawing.Size(150, 336);
			this.csbox.TabIndex = 3;
			this.csbox.TabStop = false;
			this.csbox.Text = "somename";
			// 
			// epochs
			// 
			this.epochs.Location = new System.Drawing.Point(8, 32);
			this.epochs.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
			this.epochs.Name = "epochs";
			this.epochs.Size = new System.Drawing.Size(136, 23);
			this.epochs.TabIndex = 4;
			this.epochs.Text = "Epochs:";
			// 
			// samples
			// 
			this.samples.Location = new System.Drawing.Point(8, 56);
			this.samples.Margin = new System.Windows.Forms.Padding(3, 1, 3, 3);
			this.samples.Name = "samples";
			this.samples.Size = new System.Drawing.Size(136, 23);
			this.samples.TabIndex = 3;
			this.samples.Text = "Samples:";
			// 
			// timeLeft
			// 
			this.timeLeft.Location = new System.Drawing.Point(19, 198);
			this.timeLeft.Name = "timeLeft";
			this.timeLeft.Size = new System.Drawing.Size(102, 33);
			this.timeLeft.TabIndex = 5;
			// 
			// timeElapsed
			// 
			this.timeElapsed.Location = new System.Drawing.Point(19, 149);
			this.timeElapsed.Name = "timeElapsed";
			this.timeElapsed.Size = new System.Drawing.Size(102, 33);
			this.timeElapsed.TabIndex = 6;
			// 
			// daProgress
			// 
			this.daProgress.Location = new System.Drawing.Point(8, 104);
			this.daProgress.Name = "daProgress";
			this.daProgress.Size = new System.Drawing.Size(128, 24);
			this.daProgress.TabIndex = 0;
			// 
			// ProgressViewer
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.csbox});
			this.Name = "ProgressViewer";
			this.Size = new System.Drawing.Size(150, 336);
			this.csbox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		
		private static readonly ProgressUpdateArgument resetArgs = new ProgressUpdateArgument(false, new ProgressInfo(0,0,0,0,0));


		#region DeSynced Members

		public void ReDraw()
		{
			if(deSynced != null)
			{
				try
				{
					deSynced.ReDraw();
				}
				catch(Exception)
				{
					throw;
				}
			}
		}

		public void SyncGui()
		{
			if(deSynced != null)
			{
                // Exceptions from the Gui's SyncGui are discarded here, while ReDraw lets them
                // propagate to the caller.
                try
				{
					deSynced.SyncGui();
                }
				catch(Exception)
				{
				}
            }
		}

		#endregion
	}
}
