/*
 * Maps a double OptimizationSetting onto the range -1 to 1 for an optimizer, and maps it back
 * again. FromSetting records the setting and the lowest and highest values of its Set. ToSetting
 * reuses these, so each ToSetting call undoes the most recent FromSetting on the same instance.
 */
using System;
using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Optimization {
    public class DoubleOptimTranslator : Translator, CompatibleTwo<OptimizationSetting, Type>, IPlugin {
        const double max = 1.0;
        const double min = -1.0;

        #region Translator Members
        OptSetting<double> original;

        double a = double.NaN;
        double b = double.NaN;
        double v = double.NaN;

        public object FromSetting(OptimizationSetting o) {
            OptSetting<double> os = (OptSetting<double>)o;
            original = os;
            Matrix m = new Matrix(1, os.Set.Length, os.Set, false);

            double min, max;

            m.Bounds(out min, out max);
            a = min;
            b = max;
            v = os.Value;

            double s;

            if (a != b) {
                // The lowest value maps to 1 and the highest to -1: with Set {0, 10} and value 5,
                // s = (5 - 10) * (2 / -10) - 1 = 0.
                s = ((v - b) * ((2.0) / (a - b))) + (-1.0);
            }
            else {
                // When all values in Set are equal there is no range, so the fixed 1.0 is
                // returned.
                s = 1.0;
            }
            return s;
        }

        public OptimizationSetting ToSetting(object o) {
            double v2 = (double)o;

            // With no range the stored setting is returned unchanged.
            if (a != b) {
                // Inverse of the FromSetting mapping: with bounds 0 and 10, an input of -0.5 gives
                // 0.5 * -5 + 10 = 7.5, which is then clamped to the first and last entries of Set.
                double v1 = ((v2 - (-1.0)) * ((a - b) / 2.0)) + b;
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
            // Applies only when the setting holds doubles and the optimizer works on double.
            if (cand1 is OptSetting<double> && cand2 == typeof(double)) {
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
