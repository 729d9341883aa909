/*
 * Contracts for hedges that alter a membership degree and can undo it, binary operators that
 * combine two degrees, and named membership functions.
 */
namespace Jaltavan.Fuzzy
{
    public interface FuzzyHedge
    {
        double Apply(double value);
        double Inverse(double value);
        string LinguisticName { get; }
    }

    public interface FuzzyOperator
    {
        double Operate(double a, double b);
        string Token { get; }
    }

    public interface MembershipFunction : Jaltavan.Core.NamedItem
    {
        double Evaluate(double value);
        double Cutoff { get; set; }
    }

}
