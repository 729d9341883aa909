/*
 * Runs one download of a DownTarget through WebDownload and passes the returned bytes to the
 * completion handlers. The caller sets DownTarget and subscribes CompleteCallback, and optionally
 * ProgressCallback, before calling Download; the download runs synchronously on the calling
 * thread.
 */
using Jaltavan.Plugins;


namespace Jaltavan.Util.Update {
	internal delegate void DownloadCompleteHandler(DownTarget dt, byte[] dataDownloaded);
	public delegate void DownloadProgressHandler(int bytesRead, int totalBytes, DownTarget dt);

	public class DownloadThread {


		DownloadCompleteHandler completeCallback;
		DownloadProgressHandler progressCallback;
		DownTarget downTarget;
		WebDownload webDL;

		internal event DownloadCompleteHandler CompleteCallback {
			add { completeCallback += value; }
			remove { completeCallback -= value; }
		}

		internal event DownloadProgressHandler ProgressCallback {
			add { progressCallback += value; }
			remove { progressCallback -= value; }
		}

		internal DownTarget DownTarget { get { return downTarget; } set { downTarget = value; } }
		/// <summary>
		/// Forwards a stop request to the current WebDownload, so Download must have created it
		/// first.
		/// </summary>
		public bool Terminate { set { webDL.Terminate = true; } }

		public void Download() {
			
			// Without a completion handler or a target, nothing is downloaded.
			if (completeCallback != null && downTarget != null) {
				webDL = new WebDownload();
				byte[] downloadedData = webDL.Download(DownTarget, progressCallback);
				completeCallback(downTarget,downloadedData);
			}
		}
	}
}
