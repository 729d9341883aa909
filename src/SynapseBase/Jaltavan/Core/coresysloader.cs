using System;

namespace Jaltavan.Core
{
    /// <summary>
	/// Represents origin of core system data
    /// </summary>
    public interface CoreSysLoader {
        /// <summary>
		/// Load all Core data
        /// </summary>
		/// <returns></returns>
        LoadInfo LoadSystem();
        /// <summary>
		/// Get xml data
        /// </summary>
        /// <returns></returns>
		string GetCodeDefs();
		/// <summary>
		/// Get code definition for type
		/// </summary>
		/// <param name="key">The guid of the type</param>
		/// <returns></returns>
		string GetDefinition(Guid key);
    }
}
