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

        /// <summary>
        /// The number of features the port takes.
        /// </summary>
        public int Channels
        {
            get { return ((SignalReciever)Host).Inputs[Port]; }
        }
    }
}
