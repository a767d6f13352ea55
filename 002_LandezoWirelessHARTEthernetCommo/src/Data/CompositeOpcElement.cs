/*
 * Tree node pairing a ConfiguredDevice with child nodes; Children has no initializer, so it stays
 * null until assigned.
 */
using System.Collections.Generic;
using Landezo.WirelessHART_Ethernet_Common.Configuration;

namespace Landezo.WirelessHART_Ethernet_Common.Data
{
    public class CompositeOpcElement
    {
        #region « Properties »

        public ConfiguredDevice Device { get; set; }

        public List<CompositeOpcElement> Children { get; set; }

        #endregion
    }
}
