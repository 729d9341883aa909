using System;
using System.Threading;
using Jaltavan.Learning;
using Jaltavan.Core;

namespace Jaltavan.Core {
	/// <summary>
	/// Helper class for managing a threaded helmsman in applications. 
	/// <para>The <see cref="Run"/> method starts a thread, and <see cref="Pause"/> performs a soft pause without error reporting.
	/// <see cref="Halt"/> will perform a pause and if there is no response, a forced (non clean) abort of the thread. If this one also fails,
	///	<see cref="OnErrorDetected"/> will be called with an appropriate message.</para>
	/// </summary>
	public class ThreadedHelmsman : Helmsman, Resettable {
		/// <summary>
		/// Non-null exactly while a job thread exists. Run and StepEpoch refuse to start while it
		/// is set, and Done clears it.
		/// </summary>
		private Thread sisyphus;
		private Helmsman hmm;
		
		protected class Del {
			public ThreadStart Delegate;
			
			public Del(ThreadStart del) {
				Delegate=del;
			}
		}

		public ErrorReporter OnErrorDetected;
		/// <summary>
		/// Both waits are in milliseconds: patience is for a soft pause to take effect,
		/// haltPatience is for after Abort.
		/// </summary>
		int haltPatience=300;
		int patience=3000;
		ThreadPriority prio=ThreadPriority.Normal;
		/// <summary>
		/// Initializes a new instance of <see cref="ThreadedHelmsman"/>, using a helmsman and a delegate for reporting errors.
		/// </summary>
		/// <param name="h">A <see cref="Helmsman"/>.</param>
		/// <param name="onError">Error callback.</param>
		public ThreadedHelmsman(Helmsman h, ErrorReporter onError) {
			if (h==null || onError==null)
				throw new ArgumentNullException();
			hmm=h;
			OnErrorDetected=onError;

		}

		/// <summary>
		/// Indicates whether this helmsman is ready for execution, i.e. the thread is not running.
		/// </summary>
		public bool Ready {
			get {
				return sisyphus==null;
			}
		}
		/// <summary>
		/// This method is called on thread termination, and resets the thread pointer thus making <see cref="Ready"/> true.
		/// </summary>
		private void Done() {
			sisyphus=null;
		}
		/// <summary>
		/// The thread starter.
		/// </summary>
		/// <param name="o">The wrapped delegate to run.</param>
		private void SafeRun(object o) {
			
			// Catches every exception from the job and reports it as critical. The finally block
			// clears sisyphus, so Ready turns true even after a failure.
			try {
				///We cast the passed object to a genuine delegate and run this method.
				(o as Del).Delegate(); 
			}
			catch (Exception e) {
				OnErrorDetected("Error", e.Message, ErrorAlert.CRITICAL, ErrorReportStyle.Message);
			}
			finally {
				///And in order to make sure that the Sisyphus thread pointer is updated,
				Done();
			}
		}

		/// <summary>
		/// Starts the Helmsman thread. Note that if the thread is running already (see <see cref="Ready"/>), this operation is by-passed and an error is reported.
		/// </summary>
		public void Run() {
			// We do not permit multiple running instances.
			if (sisyphus!=null) {
				OnErrorDetected("Run", "Not ready, already running.", ErrorAlert.NONE, ErrorReportStyle.Debug);
				return;
			}

			// We start a new thread, and cast a delegate to the ParameterizedThreadStart delegate type for running the method in this 
			// class. When exiting, SafeRun will call the Done method so that Sisyphus is reset.
			sisyphus=new Thread(SafeRun);
			// A background thread does not keep the process alive on exit.
			sisyphus.IsBackground=true;
			sisyphus.Priority=prio;
			sisyphus.Start(new Del(hmm.Run));
		}
		/// <summary>
		/// Instructs the Helmsman to pause at next possible termination.
		/// </summary>
		public void Pause() {
			hmm.Pause();
		}

		/// <summary>
		/// Instructs the contained helmsman to pause, wait a while for it to react and then, if needed, abort the thread.
		/// </summary>
		public void Halt() {
			// Pause comes first so a cooperative job can end by itself within 3000 ms before Abort
			// is tried.
			Pause(); 
			if (sisyphus==null)
				return;
			// Done may run on the job thread during the wait and clear sisyphus, hence the null
			// check after each Join.
			sisyphus.Join(patience);
			if (sisyphus==null)
				return;
			if (sisyphus.IsAlive) {
				sisyphus.Abort();
				sisyphus.Join(haltPatience);
				if (sisyphus==null)
					return;

				if (sisyphus.IsAlive) {
					OnErrorDetected("Halt error","The thread was instructed to abort but did not do so.",ErrorAlert.ERROR, ErrorReportStyle.Debug);
				}
			}
		}
		/// <summary>
		/// Runs an epoch (one sweep through the input data training/testing set) in the thread.
		/// <para><b>Note:</b> if another job is already running in a thread, a message is given and nothing is done.</para>
		/// </summary>
		public void StepEpoch() {
			
			if (sisyphus!=null) {
				OnErrorDetected("Epoch", "Not ready, already running.", ErrorAlert.NONE, ErrorReportStyle.Debug);
				return;
			}

			sisyphus=new Thread(SafeRun);
			sisyphus.IsBackground=true;
			sisyphus.Priority=prio;
			sisyphus.Start(new Del(hmm.StepEpoch));
		}
		/// <summary>
		/// Trains the model about the next pattern in the input data.
		/// </summary>
		public void StepSample() {
			// Runs on the calling thread, not a new one, and is skipped without any report while a
			// job runs.
			if (sisyphus!=null)
				return;
			SafeRun(new Del(hmm.StepSample));
		}

		/// <summary>
		/// Resets the helmsman. If we are running, we also stop it.
		/// </summary>
		public void Reset() {
			if (!Ready)
				Halt();

			// The inner helmsman is reset only once the thread has ended. It must implement
			// Resettable, or the cast throws InvalidCastException.
			if (Ready)
				((Resettable)hmm).Reset();
			else
				OnErrorDetected("Reset", "Could not reset since the thread did not stop.",ErrorAlert.ERROR, ErrorReportStyle.Debug);
		}
	}
}
