using System;

namespace Jaltavan.Fuzzy
{
    /// <summary>
    /// A hedge that raises a degree to a power: "very" squares it, "somewhat" takes its root.
    /// </summary>
    public class PowerHedge : FuzzyHedge
    {
        string name;
        double power;

        public PowerHedge(string name, double power)
        {
            this.name = name;
            this.power = power;
        }

        public double Apply(double value)
        {
            return Math.Pow(value, power);
        }

        public double Inverse(double value)
        {
            return Math.Pow(value, 1 / power);
        }

        public string LinguisticName
        {
            get { return name; }
        }
    }

    /// <summary>
    /// Fuzzy and: the smaller of two degrees.
    /// </summary>
    public class MinOperator : FuzzyOperator
    {
        public double Operate(double a, double b)
        {
            return Math.Min(a, b);
        }

        public string Token
        {
            get { return "&"; }
        }
    }

    /// <summary>
    /// Fuzzy or: the larger of two degrees.
    /// </summary>
    public class MaxOperator : FuzzyOperator
    {
        public double Operate(double a, double b)
        {
            return Math.Max(a, b);
        }

        public string Token
        {
            get { return "|"; }
        }
    }
}
