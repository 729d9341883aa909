namespace Jaltavan.Core
{
    /// <summary>
    /// A port of a box in a structure. Two references to the same port of the same box are equal.
    /// </summary>
    public class PortRef
    {
        public GPlugBox Box;
        public int P;

        public PortRef(GPlugBox box, int port)
        {
            Box = box;
            P = port;
        }

        public override bool Equals(object obj)
        {
            PortRef other = obj as PortRef;
            return other != null && other.Box == Box && other.P == P;
        }

        public override int GetHashCode()
        {
            return (Box == null ? 0 : Box.GetHashCode()) ^ (P << 16);
        }
    }
}
