/*
 * Shows the update download while Updater2 runs on a worker thread: the constructor subscribes to
 * the updater's events, OnShown starts the thread, and each event is marshalled to the UI thread
 * to fill the file list and the two progress bars. Cancel raises TerminateNow for the updater and
 * closes the window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Plugins;

namespace UpdateTester
{
	/// <summary>
	/// The window shown while Updater2 downloads updates: the files to fetch, the progress of the
	/// current one and of all, and a Cancel button that raises TerminateNow. Once shown it starts
	/// the download on a worker thread; the updater closes it when done.
	/// </summary>
	public class UpdaterForm : Form
	{
		private Updater2 updater;
		/// <summary>
		/// Backing delegate with explicit accessors, so cancel_Click can invoke it directly.
		/// </summary>
		private EmptyEventHandler terminateNow;
		private ListBox files;
		private ProgressBar fileProgress;
		private ProgressBar totalProgress;
		private Label status;
		private Button cancel;

		public event EmptyEventHandler TerminateNow
		{
			add { terminateNow += value; }
			remove { terminateNow -= value; }
		}

		public UpdaterForm(Updater2 updater)
		{
			this.updater = updater;
			InitializeComponent();
			// Subscribed before the thread can start, so no event from the updater is missed.
			updater.TargetsLoaded += new SingleEventHandler<List<DownTarget>>(TargetsLoaded);
			updater.ProgressChanged += new Updater2.DownloadProgressionHandler(ProgressChanged);
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// Started in OnShown because the window handle must exist before the handlers'
			// BeginInvoke calls; as a background thread it does not keep the process alive.
			Thread t = new Thread(new ThreadStart(updater.ContLoad));
			t.IsBackground = true;
			t.Start();
		}

		private void TargetsLoaded(List<DownTarget> targets)
		{
			// The updater raises its events on the worker thread; BeginInvoke queues the update on
			// the UI thread without making the worker wait.
			BeginInvoke(new MethodInvoker(delegate
			{
				foreach (DownTarget dt in targets)
					files.Items.Add(dt.filename + "  (" + dt.size + " bytes)");
			}));
		}

		private void ProgressChanged(int bytesRead, int totalBytes, DownTarget dt, int globalBytesRead, int globalBytesTotal)
		{
			BeginInvoke(new MethodInvoker(delegate
			{
				status.Text = "Downloading " + dt.filename + "...";
				fileProgress.Value = Percent(bytesRead, totalBytes);
				// The global count is added to the current file's progress: 500 of 1000 bytes
				// read, 2000 already done and 4000 in all give 2500 / 4000, or 62 percent.
				totalProgress.Value = Percent(globalBytesRead + bytesRead, globalBytesTotal);
			}));
		}

		private static int Percent(int part, int whole)
		{
			// 100L keeps the product from overflowing int on large files, the result is capped at
			// 100 for the ProgressBar, and a zero whole gives 0 instead of dividing by zero; 1500
			// of 3000 gives 50.
			return whole > 0 ? Math.Min(100, (int)(100L * part / whole)) : 0;
		}

		private void cancel_Click(object sender, EventArgs e)
		{
			// Disabled first so a second click cannot raise TerminateNow again.
			cancel.Enabled = false;
			status.Text = "Cancelling...";
			if (terminateNow != null)
				terminateNow();
			Close();
		}

		private void InitializeComponent()
		{
			this.files = new System.Windows.Forms.ListBox();
			this.status = new System.Windows.Forms.Label();
			this.fileProgress = new System.Windows.Forms.ProgressBar();
			this.totalProgress = new System.Windows.Forms.ProgressBar();
			this.cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.files.Location = new System.Drawing.Point(12, 12);
			this.files.Size = new System.Drawing.Size(360, 108);
			this.status.Location = new System.Drawing.Point(12, 126);
			this.status.Size = new System.Drawing.Size(360, 18);
			this.status.Text = "Looking for updates...";
			this.fileProgress.Location = new System.Drawing.Point(12, 148);
			this.fileProgress.Size = new System.Drawing.Size(360, 16);
			this.totalProgress.Location = new System.Drawing.Point(12, 170);
			this.totalProgress.Size = new System.Drawing.Size(360, 16);
			this.cancel.Location = new System.Drawing.Point(297, 196);
			this.cancel.Size = new System.Drawing.Size(75, 23);
			this.cancel.Text = "Cancel";
			this.cancel.Click += new System.EventHandler(this.cancel_Click);
			this.ClientSize = new System.Drawing.Size(384, 231);
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.files, this.status, this.fileProgress, this.totalProgress, this.cancel });
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UpdaterForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Jaltavan Synapse - Updates";
			this.ResumeLayout(false);
		}
	}
}
