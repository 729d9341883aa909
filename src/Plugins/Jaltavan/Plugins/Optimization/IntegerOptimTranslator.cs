/*
 * Maps an integer OptimizationSetting onto -1 to 1 as a double for an optimizer. It then rounds
 * the optimizer's double back to an int inside the setting's range. As in the double translator,
 * ToSetting uses the setting and bounds stored by the last FromSetting call on the same instance.
 */
using System;
using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Optimization {
    public class IntegerOptimTranslator : Translator, CompatibleTwo<OptimizationSetting, Type>, IPlugin {
        const double max = 1.0;
        const double min = -1.0;

        #region Translator Members
        OptSetting<int> original;

        double a = double.NaN;
        double b = double.NaN;
        double v = double.NaN;

        public object FromSetting(OptimizationSetting o) {
            OptSetting<int> os = (OptSetting<int>)o;
            original = os;
            // The int values are copied into doubles so Matrix.Bounds can find the lowest and
            // highest.
            double[] vals = new double[os.Set.Length];

            for (int i = 0; i < os.Set.Length; i++) {
                vals[i] = os.Set[i];
            }

            Matrix m = new Matrix(1, os.Set.Length, vals, false);

            double min, max;

            m.Bounds(out min, out max);
            a = min;
            b = max;
            v = os.Value;

            double s;

            if (a != b) {
                // The lowest value maps to 1 and the highest to -1: with Set {1, 5} and value 2, s
                // = (2 - 5) * (2 / -4) - 1 = 0.5.
                s = ((v - b) * ((2.0) / (a - b))) + (-1.0);
            }
            else {
                s = 1.0;
            }
            return s;
        }

        public OptimizationSetting ToSetting(object o) {
            double v2 = (double)o;

            if (a != b) {
                // Math.Round's default rounds halves to even: with bounds 0 and 10, an input of
                // 0.5 gives 1.5 * -5 + 10 = 2.5, which becomes 2.
                int v1 = (int)Math.Round((v2 - (-1.0)) * ((a - b) / 2.0) + b);
                // The rounded value is clamped to the first and last entries of Set.
                if (v1 < original.Set[0]) {
                    v1 = original.Set[0];
                }

                if (v1 > original.Set[original.Set.Length - 1]) {
                    v1 = original.Set[original.Set.Length - 1];
                }

                original.Value = v1;
            }

            return original;
        }
        #endregion

        #region CompatibleTwo<OptimizationSetting,Type> Members

        public bool IsCompatible(OptimizationSetting cand1, Type cand2) {
            // Accepts int settings only when the optimizer's element type is double, because
            // FromSetting hands back a double.
            if (cand1 is OptSetting<int> && cand2 == typeof(double)) {
                return true;
            }
            else {
                return false;
            }
        }
        #endregion

        #region PluginBase Members

        public Version RequiredVersion {
            get { return new Version(2, 3); }
        }
        #endregion

        #region NamedItem Members

        public string Name {
            get { return "Double->Double Translator"; }
        }
        #endregion
    }
}
