namespace Jaltavan.Util
{
    /// <summary>
    /// A parser is a method for translating string data into a specific type. True
    /// should be returned iff the parsing was successful. More information about why
    /// parsing of a value may fail may be contained in the helper class globalParserError
    /// </summary>
    public delegate bool Parser<type>(string s, out type t);
}
