/*
 * Defines three exception types that prefix a fixed sentence to the caller's text;
 * MissingComponentException also keeps the class name it was given, so handlers can read it back
 * through MissingComponent.
 */
using System;

namespace Jaltavan.Core
{
	public class MissingComponentException : System.Exception
	{
		private string mcomponent = "";
		/// <summary>
		/// The class name goes into both the message and mcomponent, so one string serves display
		/// and lookup.
		/// </summary>
		public MissingComponentException(string classname)
			: base("A plugin that " + classname + " depends on could not be found.")
		{
			this.mcomponent = classname;
		}
		public string MissingComponent
		{
			get { return this.mcomponent; }
		}
	}

	public class InconsistentXmlException : System.Exception
	{
        public InconsistentXmlException(string str)
            : base("An error ucurred while loading Xml. " + str)
		{
		}
	}

	public class CorruptedMoleculeException : System.Exception
	{
		public CorruptedMoleculeException(string str)
			: base("The Molecule is Corrupt! " + str)
		{
		}
	}
}
