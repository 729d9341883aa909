using System;
using System.Collections.Generic;
using System.Reflection;
using Jaltavan.Core;
using System.Drawing.Imaging;
using Jaltavan.Util.FulHack;



namespace Jaltavan.Plugins.PostProcess
{
	public class Deploy
	{
		
		public Deploy()
		{
		}
	}
	
	
	
	
	/// <summary>
	/// 
	/// This Class runs user code in a isolated sandbo box<br></br>
	/// It loads all molecules, all assemlies containing at least one atom, all assemblies containing an exports
	/// and all generated and compiled stage classes as well as the generaded and compiled entire molecule class<br></br>
	/// </summary>
	public class SandBox : IDisposable, ErrorReportProvider
	{
		AppDomain box;
		TypeHolder th;
		Molecule molly;
		ReportErrorEventHandler errorHub;
		private string plugDir = AppDomain.CurrentDomain.BaseDirectory;
		private Assembly iLib = typeof(Jaltavan.Core.TypeHolder).Assembly;
		
		
		public SandBox(Dictionary<AssemblyName, List<string>> assemblies, ReportErrorEventHandler errorHub)
		{
			this.errorHub = errorHub;
			ErrorDetected += errorHub;

			
			//Creates the box
			AppDomainSetup BoxT = new AppDomainSetup();
			BoxT.ApplicationName = "Synapse - Deployment";
			BoxT.PrivateBinPathProbe = "olla";
			
			try
			{
				box = AppDomain.CreateDomain("Sand Box",null, BoxT);
			}
			catch (Exception)
			{
				OnErrorDetected("Remouting","Cant create sandbox AppDomain", ErrorAlert.FatalError, ErrorReportStyle.QuickMessage);
				// Rethrows after reporting, so the constructor never returns an object without a
				// domain.
				throw;
			}
			
			//LOAD KERNEL DLL's
			box.Load(iLib.GetName());
			// Every later Load and RequiredTypes call goes through this TypeHolder, so it has to
			// be created before the assemblies are loaded.
			th=(TypeHolder) box.CreateInstanceFromAndUnwrap(iLib.CodeBase, "Jaltavan.Core.TypeHolder");
			//DUMP ALL ATOMS AND EXPORTS INTO MEMORY
			Load(assemblies); //all assemlies containing at least one atom and every assembly containing an exports
			LoadedAssemblies();
		}

		public void Load(Dictionary<AssemblyName, List<string>> assemblies)
		{
			th.Load(assemblies);
		}
		
		public Molecule Load(string xml)
		{
		    // Runs the Molecule constructor that takes one string, inside the sandbox domain; the
		    // caller gets back a proxy, so later calls on it cross the domain boundary.
		    molly = (Molecule)box.CreateInstanceFromAndUnwrap(iLib.CodeBase, "Jaltavan.Core.Molecule", true, BindingFlags.CreateInstance ,null, new object[]{xml},null,null,null);
		    return molly;
		}
	
		public Molecule Load(string moleculeXML, string resourceXML, string stageXML)
		{
  		    Context r;
			try
			{
				r=(Context) box.CreateInstanceFromAndUnwrap(iLib.CodeBase, "Jaltavan.Core.Context");
				r.LoadFromXMLString(resourceXML);
			}
			catch (Exception e)
			{
				// Wraps any failure from creating or filling the Context so the caller can tell it
				// apart from a failure while building the Molecule.
				throw new Exception ("Context could not be loaded.", e);			
			}
		    // The Context must already hold the resource settings before the Molecule is built
		    // from it, which is why it is created and filled first.
		    molly = (Molecule)box.CreateInstanceFromAndUnwrap(iLib.CodeBase, "Jaltavan.Core.Molecule", true, BindingFlags.CreateInstance ,null, new object[]{r, moleculeXML, null},null,null,null);
		    return molly;
		}
		
		public Dictionary<string,Dictionary<string,int>> RequiredTypes()
		{
			return th.GetRequested();
		}
		
		
		public AssemblyName[] LoadedAssemblies()
		{
			string weasLoc = typeof (Jaltavan.Plugins.PostProcess.Deployment.Mole).Assembly.Location;
			// The object is created from the assembly that holds Mole, so the list it returns is
			// the set of assemblies seen inside the sandbox domain, not in this one.
			Weasel weas = (Weasel) box.CreateInstanceFromAndUnwrap(weasLoc, "Jaltavan.Plugins.PostProcess.Deployment.Mole");
			return weas.LoadedAssemblies();
		}
		
		

		/// <summary>
		/// unloads the box to let the garbage collector take care of all possibly risky code
		/// </summary>
		public void Dispose()
		{
		  // Unloading the domain drops every assembly loaded into it; any Molecule proxy handed
		  // out before this stops working afterwards.
		  AppDomain.Unload(box);
		}
		
		event ReportErrorEventHandler q;

		public event ReportErrorEventHandler ErrorDetected
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { q += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { q -= value; }
		}

		//eventinvoker
		private void OnErrorDetected(string errortype, string desc, ErrorAlert alert, ErrorReportStyle style)
		{
			if (q != null)
				try
				{
					q(this, new ReportErrorEventArgs(errortype, desc, alert, style));
				}
				catch (Exception)
				{
					throw;
				}
		}


		
	}
	
}
