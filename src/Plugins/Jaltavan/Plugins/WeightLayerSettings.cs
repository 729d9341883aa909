/*
 * Builds the settings table for a weight layer, wiring each entry's callback straight to a
 * property of the target layer. Input and output dimensions each switch between two states held in
 * the layer's FeatDyn flags. One state is an editable entry with a Release button. The other is an
 * entry whose handler (FixInp or FixOut) sets the dimension and flips the flags back. Which
 * entries appear follows the layer's state when GetSettings runs.
 */
using System;
using Jaltavan.Core;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins {

    public class WeightLayerSettings: SettingProvider {
        private WeightLayerGUI target;
        private SettingTable settings;

        //softcore flipper constants
        private const FeatureDynamics inFlip = (FeatureDynamics)(
            FeatureDynamics.Layout |                // enable layout gox
            FeatureDynamics.Input)                 // lock dimension on inputs
            ;

        private const FeatureDynamics otFlip = (FeatureDynamics)(
            FeatureDynamics.Dimension |             // enable dimension editing
            FeatureDynamics.Output)                // lock dimension on outputs
            ;
                                      

        public WeightLayerSettings(WeightLayerGUI dat) {
            this.target = dat;
        }

        /// <summary>
        /// Inputs get the Release button only when the layer is unlocked and, of Layout and Input,
        /// just Layout is set; Release XORs inFlip, which leaves just Input. Any other combination,
        /// or a locked layer, shows the FixInp entry.
        /// </summary>
        public SettingTable GetSettings() {
            settings = new SettingTable();

            // input matrix dimension and Release button if needed
            if (!target.Locked && (target.FeatDyn & inFlip) == FeatureDynamics.Layout){
                // user is able to fix input dimensions
                settings["Layout", 2, "Inputs"] = new SettingInt(target.Inputs[0],"Number of inputs",delegate(String n, Setting<int> s){target.Inputs = new int[]{s.Value};});
                settings["Layout", "Release Inputs"] = new SettingButton("Release","Allows features to adjust fluidly again.",
                    delegate{target.FeatDyn ^= inFlip;});
            }else {
                // user is not able to fix input dimensions
                settings["Layout", 2, "Inputs"] = new SettingInt(target.Inputs[0], "Number of inputs.", new SingleEventHandler<int>(FixInp));
            }

            // oputput dimension and Release button if needed.
                if (!target.Locked && (target.FeatDyn & otFlip) == FeatureDynamics.Dimension){
                // user is able to fix output dimensions
                settings["Layout", "Outputs"] = new SettingInt(target.Outputs[0],"Number of outputs",delegate(String n, Setting<int> s){target.Outputs = new int[]{s.Value};});
                // Outputs follow the same scheme, with Dimension in place of Layout and Output in
                // place of Input.
                settings["Layout", "Release Outputs"] = new SettingButton("Release","Allows features to adjust fluidly again.",
                    delegate{target.FeatDyn ^= otFlip;});
            }else {
                // user is not able to fix output dimensions
                settings["Layout", "Outputs"] = new SettingInt(target.Outputs[0],"Number of outputs.",new SingleEventHandler<int>(FixOut));
            }



            //noise
            settings["Settings", 250, "Noise Level"] = new SettingDouble(target.NoiseLevel,
                "The boundries for initial randomization",
                delegate(double d){target.NoiseLevel = d;});

            // While Locked is true, both dimension entries use the FixInp/FixOut path.
            settings["Settings", "Locked"] = new SettingBool(target.Locked,"Lock weights",delegate(bool b){target.Locked = b;});

            settings["Optimization", "Brain Damage"] = new SettingBool(target.BrainDamage,
                "Enable/disable random noise to weights during training",
                delegate(bool b){target.BrainDamage=b;});
            // The damage entries exist only if brain damage was already on when the table was
            // built; switching it on shows them only in a later table.
            if (target.BrainDamage) {
                settings["Optimization", "Damage Noise"] = new SettingDouble(target.DamageNoise,
                    "Noise level as percentage of the weight", delegate(double d) { target.DamageNoise = d; });
                settings["Optimization", "Damage Probability"] = new SettingDouble(target.DamageProbability,
                    "Probability of a weight getting corrupted", delegate(double d) { target.DamageProbability = d; });
            }

            return settings;
        }

         /// <summary>
         /// Sets the input count, then flips the flags only when Input is set without Layout:
         /// FeatDyn holding just Input becomes just Layout, so the next table offers the editable
         /// entry with Release.
         /// </summary>
         void FixInp(int n){
            target.Inputs = new int[]{n}; 
            if ((target.FeatDyn & inFlip) == FeatureDynamics.Input){
                target.FeatDyn ^= inFlip;
            }
        }

        /// <summary>
        /// Same as FixInp for outputs, turning a lone Output flag into a lone Dimension flag.
        /// </summary>
        void FixOut(int n){
            target.Outputs = new int[]{n}; 
            if ((target.FeatDyn & otFlip) == FeatureDynamics.Output){
                target.FeatDyn ^= otFlip;
            }
        }
            

    } // class

}
