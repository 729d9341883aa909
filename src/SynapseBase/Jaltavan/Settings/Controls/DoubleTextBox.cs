namespace Jaltavan.Settings.Controls
{
    /// <summary>
    /// A textbox that works with doubles
    /// </summary>
    public class DoubleTextBox : SafeTextBox<double> 
    {
        /// <summary>
        /// Static fields named like the base class hooks; these may hide rather than feed any
        /// members of SafeTextBox with the same names.
        /// </summary>
        static Parser<double> parse = new Parser<double>(ParseD);
        static StringConverter<double> toString = new StringConverter<double>(ToStringD);

        public DoubleTextBox()
            : base(parse, toString)
        {
        }

        static bool ParseD(string text, out double result) 
        { 
            return double.TryParse ( text, out result); 
        }
    
        static string ToStringD(double value)
        {
            return ""+value;
        }
    }

    /// <summary>
    /// A textbox that works with doubles
    /// </summary>
    public class BoundDoubleTextBox : SafeTextBox<double>
    {
        static StringConverter<double> toString = new StringConverter<double>(ToStringD);

        /// <summary>
        /// Accepts values strictly between min and max, as BoundIntTextBox does.
        /// </summary>
        public BoundDoubleTextBox(double min, double max)
            : base(delegate(string text, out double result)
            {
                return double.TryParse(text, out result) && result > min && result < max;
            }, toString)
        {
        }

        static string ToStringD(double value)
        {
            // The "R" round-trip format keeps every digit, so the text parses back to the same
            // double.
            return string.Format("{0:R}", value);
        }
    }
}
