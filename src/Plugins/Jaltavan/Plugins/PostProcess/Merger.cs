/*
 * Merges the given assemblies into one DLL through ILMerge, from an object that can be called
 * across application domains.
 */
namespace Jaltavan.Plugins.PostProcess {

	using System;
	using Jaltavan.Util.FulHack;

	public class Merger : MarshalByRefObject, AssMerger {

		/// <summary>
		/// A null lease keeps the remote object alive indefinitely.
		/// </summary>
		public override Object InitializeLifetimeService() {
			return null;
		}

		public void Merge( String outName, Boolean verbose, params String[] mgT ) {
			ILMerging.ILMerge mMerge = new ILMerging.ILMerge();
			mMerge.OutputFile = outName + ".dll";
			mMerge.DebugInfo = true;
			mMerge.CopyAttributes = true;

			mMerge.SetInputAssemblies( mgT );
			mMerge.Log = verbose;
			mMerge.LogFile = outName+".log";
			mMerge.TargetKind = ILMerging.ILMerge.Kind.Dll;
			mMerge.Merge();
		}
	}
}
