namespace Jaltavan.Core
{
    /// <summary>
    /// An input port of an atom.
    /// </summary>
    public class InPortRef
    {
        public readonly Atom Host;
        public readonly int Port;

        public InPortRef(SignalReciever host, int port)
        {
            Host = (Atom)host;
            Port = port;
        }
    }
}
