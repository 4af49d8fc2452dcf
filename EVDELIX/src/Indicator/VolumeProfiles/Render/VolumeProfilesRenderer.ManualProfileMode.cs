using EVDELIX.Core.Render;
using EVDELIX.Indicator.VolumeProfiles.Core;

namespace EVDELIX.Indicator.VolumeProfiles.Render
{
    /// <summary> The volume profiles renderer. </summary>
    /// <seealso cref="RendererBase{VolumeProfilesEngine,VolumeProfilesRendererParameters}"/>
    internal partial class VolumeProfilesRenderer : RendererBase<VolumeProfilesEngine, VolumeProfilesRendererParameters>
    {
        /// <summary> Values that represent the modes of a manual profile. </summary>
        private enum ManualProfileMode
        {
            /// <summary> The profile is not being modified. </summary>
            None = 0,

            /// <summary> The profile is being created. </summary>
            Create = 1,

            /// <summary> The start of the profile is being edited. </summary>
            EditStart = 2,

            /// <summary> The end of the profile is being edited. </summary>
            EditEnd = 3,

            /// <summary> The context menu of the profile is shown. </summary>
            ContextMenu = 4,
        }
    }
}
