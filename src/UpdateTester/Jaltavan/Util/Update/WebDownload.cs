using System;
using System.IO;
using System.Net;
using Jaltavan.Plugins;

namespace Jaltavan.Util.Update {
	/// <summary>
	/// Downloads one update file in blocks, reporting the bytes read after each block. Setting
	/// Terminate stops the download after the current block.
	/// </summary>
	public class WebDownload {
		const int BlockSize = 4096;
		volatile bool terminate;

		public bool Terminate { get { return terminate; } set { terminate = value; } }

		/// <summary>
		/// Returns the bytes read, which are fewer than the target's size when the download was
		/// stopped or failed.
		/// </summary>
		public byte[] Download(DownTarget dt, DownloadProgressHandler progress) {
			MemoryStream data = new MemoryStream();
			try {
				WebRequest req = WebRequest.Create(dt.url);
				req.Timeout = 15000;
				using (WebResponse resp = req.GetResponse())
				using (Stream s = resp.GetResponseStream()) {
					int total = resp.ContentLength > 0 ? (int)resp.ContentLength : dt.size;
					byte[] block = new byte[BlockSize];
					int read;
					while (!terminate && (read = s.Read(block, 0, block.Length)) > 0) {
						data.Write(block, 0, read);
						if (progress != null)
							progress((int)data.Length, total, dt);
					}
				}
			} catch (Exception e) {
				Console.Error.WriteLine(e.Message);
			}
			return data.ToArray();
		}
	}
}
