namespace Jaltavan.Data
{
	/// <summary>
	/// Describes a name change that may be cancelled.
	/// </summary>
	public class ChangeArgs<T>
	{
		string oldname;
		string newname;
		/// <summary>
		/// Cancel starts false. A handler may set it or change NewName.
		/// </summary>
		bool c=false;

		/// <summary>
		/// Note the argument order: the new name comes first.
		/// </summary>
		public ChangeArgs(string newName, string oldName) {
			oldname=oldName;
			newname=newName;
		}

		public string OldName {
			get {
				return oldname;
			}
		}

		public string NewName {
			get {
				return newname;
			}
			set {
				newname = value;
			}
		}

		public bool Cancel {
			get {
				return c;
			}
			set {
				c=value;
			}
		}
	}
}
