using System;

namespace Jaltavan.Plugins
{
	/// <summary>
	/// Names the plug-in a class stands for.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class PluginNameAttribute : Attribute
	{
		private string name;

		public PluginNameAttribute(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// The plug-in's name.
		/// </summary>
		public string Name
		{
			get { return name; }
		}
	}
}
