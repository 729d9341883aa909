using System;

namespace Jaltavan.Core
{
    /// <summary>
    /// A <see cref="Link"/> between the boxes of a structure. The links of a structure's molecule
    /// are GLinks, so a Link taken from it can be cast back.
    /// </summary>
    public class GLink : Link
    {
        private GPlugBox from;
        private GPlugBox to;

        public GLink(GPlugBox from, int fromPort, GPlugBox to, int toPort)
            : base((SignalEmitter)from.Component, fromPort, (SignalReciever)to.Component, toPort)
        {
            this.from = from;
            this.to = to;
        }

        /// <summary>
        /// Converts a link of a structure's molecule back to the GLink it is.
        /// </summary>
        public static GLink Cast(Link link)
        {
            return (GLink)link;
        }

        /// <summary>
        /// The box the link comes from.
        /// </summary>
        public new GPlugBox From
        {
            get { return from; }
        }

        /// <summary>
        /// The box the link goes to.
        /// </summary>
        public new GPlugBox To
        {
            get { return to; }
        }
    }
}
