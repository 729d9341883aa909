/*
 * Keeps named content parts keyed by form name, each built from one source: a file path, a stream,
 * an XML document or a text message. Adding again under an existing form name replaces the earlier
 * entry. Code in the same assembly enumerates the stored Resource values and calls WriteTo on each
 * to copy its content into an output stream.
 */
using System.Collections.Generic;
using System.Text;
using System.ComponentModel.Design;
using System.IO;
using System.Xml;

namespace Jaltavan.Util {
	public class FormResourceCollection {
		/// <summary>
		/// Chunk size, in bytes, used when copying a file or stream source into the output.
		/// </summary>
		private const int bsize = 4096;
		/// <summary>
		/// Indexer assignment in every Add means a repeated form name overwrites rather than
		/// throws.
		/// </summary>
		Dictionary<string, Resource> res = new Dictionary<string, Resource>();

		public FormResourceCollection() {
		}

		public FormResourceCollection(string form, string file) {
			Add(form, file);
		}

		public FormResourceCollection(string form, Stream stream, string name) {
			Add(form, stream, name);
		}

		public FormResourceCollection(string form, XmlDocument xml, string name) {
			Add(form, xml, name);
		}

		public FormResourceCollection(string form, string message, string name) {
			Add(form, message, name);
		}

		public void Add(string form, string file) {
			res[form] = new Resource(form, file);
		}

		public void Add(string form, Stream stream, string name) {
			res[form] = new Resource(form, stream, name);
		}

		public void Add(string form, string message, string name) {
			res[form] = new Resource(form, message, name);
		}


		public void Add(string form, XmlDocument xml, string name) {
			res[form] = new Resource(form, xml, name);
		}

		/// <summary>
		/// Lazily yields the stored values in the dictionary's enumeration order.
		/// </summary>
		internal IEnumerable<Resource> GetEnumerable() {
			foreach (var kvp in res) {
				yield return kvp.Value;
			}
		}

		internal struct Resource {
			public readonly string Form;
			public readonly string Name;
			readonly string file;
			readonly Stream stream;
			readonly XmlDocument xml;
			readonly string msg;

			private Resource(string fr, string ne, string f, Stream s, XmlDocument x, string m) {
				Form = fr;
				Name = ne;
				file = f;
				stream = s;
				xml = x;
				msg = m;
			}

			/// <summary>
			/// The name is taken from the last path segment, so "dir/report.xml" gives
			/// "report.xml".
			/// </summary>
			public Resource(string form, string file): this(form, Path.GetFileName(file), file, null, null, null) {
			}

			public Resource(string form, Stream stream, string name): this(form, name, null, stream, null, null) {
			}

			public Resource(string form, XmlDocument xml, string name): this(form, name, null, null, xml, null) {
			}

			public Resource(string form, string message, string name): this(form, name, null, null, null, message) {
				
			}

			public void WriteTo(Stream s) {
				Stream thestream = stream;
				// The file is reopened on each WriteTo, and a file path takes precedence over a
				// stored stream.
				if (file != null) {
					thestream = new FileStream(file, FileMode.Open, FileAccess.Read,FileShare.Read);
				}
				if (thestream != null) {
					try {
						byte[] buf = new byte[bsize];
						int read = 0;
						while ((read = thestream.Read(buf, 0, bsize)) > 0) {
							s.Write(buf, 0, read);
						}
					}
					finally {
						// Only a stream opened here is disposed; a supplied stream is read from
						// its current position and left open.
						if (file != null) {
							thestream.Dispose();
						}
					}
				}
				else 	if (xml != null) {
					// The writer is flushed but not closed, so the target stream stays usable.
					XmlTextWriter writer = new XmlTextWriter(s, Encoding.UTF8);
					xml.WriteTo(writer);
					writer.Flush();
				}
				else if (msg != null) {
					// Encoding.UTF8.GetBytes adds no byte-order mark; with no source set at all,
					// WriteTo writes nothing.
					byte[] buf = Encoding.UTF8.GetBytes(msg);
					s.Write(buf, 0, buf.Length);
				}
			}
		}

	}
}
