using System;
using System.Reflection;

namespace Jaltavan.Core
{
	/// <summary>
	/// Event data holding a single boolean.
	/// </summary>
	public class BinaryEventArg : EventArgs
	{
		private bool flag;
		public BinaryEventArg(bool b)
		{
			this.flag = b;
		}
		public bool Value
		{
			get { return flag; }
		}
	}

	/// <summary>
	/// General EventArgs container which allows multiple objects to be passed in.
	/// This is actually quite an outdated datamodel.// should use componentEventArgs
	/// Also contains a 'description' field, only some events actually use this.
	/// </summary>
	public class AnyEventArgs : EventArgs
	{
		private object[] obj;
		private string desc;
		private object commander;
		/// <summary>
		/// A null or empty array is stored as given; no copy is made.
		/// </summary>
		public AnyEventArgs(params object[] obj)
		{
			this.obj = obj;
		}
		public AnyEventArgs(string description, params object[] obj)
			: this(obj)
		{
			this.desc = description;
		}

		/// <summary>
		/// if for some reason you do not wanna box the information in a collection, you
		/// can accept the sender here.... 
		/// </summary>
		public object Commander
		{
			get { return commander; }
			set { commander = value; }
		}
		public object[] Object
		{
			get { return obj; }
		}
		public string Description
		{
			get { return desc; }
		}
	}

	/// <summary>
	/// We always return the bound componenent equalor greater to the one initally passed in.
	/// the minimum amount of information we returns is PropertyInfo.
	/// Use property info to determine where the data came from.
	/// </summary>
	public class ComponentEventArgs : EventArgs
	{
		private object[] data;
		private PropertyInfo propInfo;
		private DataForm df;
		/// <summary>
		/// ComponentEventArgs are not 'shared'
		/// you should ensure the corresponding interface termination of the event invocations.
		/// so you dont have so many namespaces, you are welcome to implement flag code
		/// using df to 'try'
		/// </summary>
		public ComponentEventArgs(PropertyInfo propInfo)
		{
			this.propInfo = propInfo;
		}
		public void SetData(params object[] objects)
		{
			this.data = objects;
		}

		public DataForm Format
		{
			get { return df; }
			set{ df=value;}
		}
		public PropertyInfo Property
		{
			get { return propInfo; }
		}

		public object[] Data
		{
			get { return data; }
			set { this.data = value; }
		}
	}
}
