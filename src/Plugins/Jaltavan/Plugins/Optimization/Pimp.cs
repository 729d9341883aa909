using System;
using System.Collections.Generic;
using Jaltavan.Core;
using Jaltavan.Learning;

namespace Jaltavan.Plugins.Optimization {
    /// <summary>
    /// Provides translational access to parameters within a structure. (PIMP stands for Parameter and Population Imaginer).
    /// </summary>
    /// <typeparam name="T">The optimization type.</typeparam>
    public class Pimp<T> {
        /// <summary>
        /// Gets all possible translations for a specific structure and PimpFilter.
        /// </summary>
        /// <param name="s">The structure to find.</param>
        /// <param name="filt">The pimp filter.</param>
        /// <returns>An OptRef array with possible optimizations.</returns>
        public OptimRef[] MapTranslation(Structure s, PimpFilter filt) {
            // Make a list to store all possible relevant OptimRefs...
            List<OptimRef> foundTrans = new List<OptimRef>();

            // Get all the OptimizationContainers from the structure...
            OptimizationTable[] tables = Optimia.GetTables(s);

            // Iterate through all containers...
            foreach (OptimizationTable tab in tables) {
                // Iterate through all OptimizationSettings...
                foreach (OptimizationSetting os in tab.OptSettings) {
                    // check if we should include this setting or not...
                    bool shouldInc;
                    // With no filter, every setting in every table is included.
                    if (filt == null) {
                        shouldInc = true;
                    }
                    else {
                        shouldInc = filt.Inculde(os);
                    }

                    // make decision on wether we want to include this or not...
                    if (shouldInc) {
                        OptimRef or = default(OptimRef);

                        or.origin = tab;
                        or.setting = os;
                        or.translator = FindTranslator(os);

                        // Check if translator exists...
                        if (or.translator != null) {
                            foundTrans.Add(or);
                        }
                    }
                }
            }

            // Return all found OptimRefs...
            return foundTrans.ToArray();
        }

        /// <summary>
        /// Finds the translator for a specific Optimization setting, assuming the selctor is of the same
        /// type as the container.
        /// </summary>
        /// <param name="os">The optimizatiom setting to translate with.</param>
        /// <returns>A translator, or null if none was found.</returns>
        public Translator FindTranslator(OptimizationSetting os) {
            Translator t = null;

            // The first compatible translator in library order wins. A new instance is created for
            // each setting because translators keep per-setting state.
            for (int i = 0; i < GSysLib.TranslatiorLib.Length; i++) {
                // Compatibility is tested against T, so both shown translators require T to be
                // double.
                if (((CompatibleTwo<OptimizationSetting, Type>)GSysLib.TranslatiorLib[i]).IsCompatible(os, typeof(T))) {
                    t = GSysLib.TranslatiorLib.GetNewInstance(GSysLib.TranslatiorLib[i]);
                    break;
                }
            }

            return t;
        }
    }
}
