using NinjaTrader.Cbi;
using System.Xml.Serialization;
using EVDELIX.Common;
using NinjaTrader.Gui.Tools;

namespace EVDELIX.Core.Render
{
    public partial class VolumeProfileRendererSettings : ConfigurableCopyableDrawingObjectBase
    {
        /// <summary>
        /// Data settings.
        /// </summary>
        /// <seealso cref="EVDELIX.Common.ConfigurableCopyableObjectBase" />
        [XmlType("DataSettings")]
        public class DataSettings : ConfigurableCopyableObjectBase
        {
            /// <summary>
            /// Gets or sets the data mode.
            /// </summary>
            /// <value>
            /// The data mode.
            /// </value>
            public VolumeProfileDataMode DataMode { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether to use opposite (buy-sell, sell-buy) sides for volume delta and related metrics (sign changed).
            /// </summary>
            /// <value>
            ///   <c>true</c> if user uses opposite sides; otherwise, <c>false</c>.
            /// </value>
            public bool UseOppositeSides { get; set; }      
        }
    }
}
