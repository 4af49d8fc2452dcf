using System;
using System.ComponentModel.DataAnnotations;
using NinjaTrader.Gui.Tools;
using EVDELIX.Common;
using EVDELIX.Drawing;
using NinjaTrader.Cbi;


namespace EVDELIX.Core.Render
{
    /// <summary>
    /// House-keeping class for <see cref="VolumeProfileRenderer"/>. Operating with settings here.
    /// </summary>
    /// <seealso cref="EVDELIX.Drawing.ConfigurableCopyableDrawingObjectBase" />
    public partial class VolumeProfileRendererSettings : ConfigurableCopyableDrawingObjectBase
    {
        /// <summary>
        /// Statistics the profile is able to display.
        /// </summary>
        [Flags]
        public enum StatisticsCapability
        {
            /// <summary>
            /// Zero is the empty set; HasFlag(None) is always true.
            /// </summary>
            None = 0,
            EvoValues = 1,
            /// <summary>
            /// Values are spaced by factors of 16 so each capability is a single distinct bit and
            /// any set of them combines with bitwise OR.
            /// </summary>
            PocMeanVa = 16,
            NakedLines = 256,
            VolumeNodes = 4096,
            All = EvoValues | PocMeanVa | NakedLines | VolumeNodes,
            NotAll = PocMeanVa | NakedLines | VolumeNodes
        }
    }
}
