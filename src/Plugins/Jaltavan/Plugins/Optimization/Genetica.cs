/*
 * Wraps GAOptimizer as a plugin. InitOptimizer builds an OptimaCore around a new GAOptimizer that
 * holds a reference back to this plugin. GetSettings exposes the optimizer's sizes, operator
 * choices and mutation probability as table entries whose delegates write straight back to the
 * optimizer or the core. GOptimizer, Reset and GetSettings all go through Core, so InitOptimizer
 * must have run first.
 */
using System;

using Jaltavan.Core;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.Optimization
{
	public class Genetica : SupervisedBatchOptimizer<double>, IPlugin, NamedItem
	{
		public Genetica()
		{
        }

        /// <summary>
        /// Null if the core's optimizer is not a GAOptimizer.
        /// </summary>
        public GAOptimizer GOptimizer
        {
            get { return Core.Optimizer as GAOptimizer; }
        }

        public Version RequiredVersion
        {
            get { return new Version(2,3); }
        }

        public override void InitOptimizer()
        {
            // The GAOptimizer is constructed before Core is assigned, so its constructor sees the
            // previous Core or null.
            Core = new OptimaCore<double>(new GAOptimizer(this));
        }

        public override void Reset()
        {
            // Drops the optimizer's population, so the next request starts a new run with freshly
            // built operators.
            Core.Optimizer.Reset();
        }

        public string Name
        {
            get { return "Genetic Optimizer"; }
        }

        public override System.Drawing.Image GetSmallIcon()
        {
        	return Properties.Resources.genetic16;
        }

        public override System.Drawing.Image GetMediumIcon()
        {
        	return Properties.Resources.genetic32;
        }

        public override System.Drawing.Image GetLargeIcon()
        {
        	return Properties.Resources.genetic64;
        }

        public override SettingTable GetSettings()
        {
            return new GASettings(this).GetSettings();
        }
    }

    /// <summary>
    /// Each GetSettings call builds a new table from the values current at that moment.
    /// </summary>
    public class GASettings : SettingProvider
    {
        private Genetica target;
        private SettingTable settings;

        public GASettings(Genetica target)
        {
            this.target = target;
        }

        public SettingTable GetSettings()
        {
            settings = new SettingTable();

            // Setting PopSize also updates the progress display and recomputes the core's
            // Exemplars.
            settings["Core","Populations"] = new SettingInt(target.GOptimizer.PopSize, "Number of active populations", delegate(int a) { target.GOptimizer.PopSize = a; });
            settings["Core","Generations"] = new SettingInt(target.GOptimizer.GenSize, "Number of active generations", delegate(int a) { target.GOptimizer.GenSize = a; });
            settings["Core","Epochs"] = new SettingInt(target.Core.EpochsPerExemplar, "Number of epochs per population", delegate(int a) { target.Core.EpochsPerExemplar = a; });
            
            // The optimizer reads the operator choices only when it builds its operators, which
            // happens after a Reset.
            settings["GA","Crossover"] = new SettingEnum<CrossoverMode>(target.GOptimizer.CrossoverStyle,"Type of crossover operator", delegate(CrossoverMode m) { target.GOptimizer.CrossoverStyle = m; });
            settings["GA","Mutator"] = new SettingEnum<MutatorMode>(target.GOptimizer.MutatorStyle, "Type of mutation operator", delegate(MutatorMode a){target.GOptimizer.MutatorStyle=a;});
            settings["GA","Selector"] = new SettingEnum<SelectorMode>(target.GOptimizer.SelectorStyle, "Type of selection operator", delegate(SelectorMode a) { target.GOptimizer.SelectorStyle = a; });
            
            // The probability is passed to the mutator when it is built, so a change applies only
            // after the operators are rebuilt.
            settings["Settings","P(M)"] = new SettingDouble(target.GOptimizer.MutProb, "Mutation probability",delegate(double a){target.GOptimizer.MutProb=a;});

            return settings;
        }
    }
}
