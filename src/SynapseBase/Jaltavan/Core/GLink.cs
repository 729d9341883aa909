using System;
using Jaltavan.Maths;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Core
{
    /// <summary>
    /// A <see cref="Link"/> between the boxes of a structure. The links of a structure's molecule
    /// are GLinks, so a Link taken from it can be cast back.
    /// </summary>
    public class GLink : Link, SettingProvider
    {
        private GPlugBox from;
        private GPlugBox to;
        private Vector[] points;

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

        /// <summary>
        /// The box and port the link comes from.
        /// </summary>
        public new End<GPlugBox> FromEnd
        {
            get { return new End<GPlugBox>(from, FromPort); }
        }

        /// <summary>
        /// The bend points of the drawn link, along and across the line from its start to its
        /// end; null for a straight link.
        /// </summary>
        public Vector[] Points
        {
            get { return points; }
        }

        /// <summary>
        /// The settings of a link, as the settings browser shows a selected link: whether it is
        /// enabled and the order of its memory (0 for none).
        /// </summary>
        public SettingTable GetSettings()
        {
            SettingTable table = new SettingTable();
            table[@"General", 0.1, "Enabled"] = new SettingBool(Enabled, "Whether the link passes signals",
                delegate(bool enabled) { Enabled = enabled; });
            table[@"General", 0.1, "Memory"] = new SettingInt(Z != null ? Z.Order : 0, "Order of the link's memory, 0 for none",
                delegate(int order)
                {
                    if (order <= 0)
                        RemoveMemory();
                    else if (Z != null)
                        Z.Order = order;
                    else
                        AddMemory(order);
                });
            return table;
        }
    }
}
