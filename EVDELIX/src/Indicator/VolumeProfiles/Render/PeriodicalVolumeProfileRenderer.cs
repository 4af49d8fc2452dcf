/*
 * Renders periodical volume profiles, with an option to size rows against a value shared by the
 * engine rather than the profile's own. When the container's flag is set and the profile's engine
 * is a VolumeProfilesEngine, each row keeps its base value but takes the engine's
 * MaxPeriodicalProfileValue as its second part.
 */
using EVDELIX.Common.Profile;
using EVDELIX.Core.Render;
using EVDELIX.Indicator.VolumeProfiles.Core;
using NinjaTrader.Gui.Chart;
using SharpDX.Direct2D1;

namespace EVDELIX.Indicator.VolumeProfiles.Render
{
    internal class PeriodicalVolumeProfileRenderer : VolumeProfileRenderer
    {
        public VolumeProfilesRendererParameters RenderersContainer { get; set; }

        /// <summary>
        /// This is false when no container is set, so rows then keep the base result unchanged.
        /// </summary>
        public bool ProportionalSize { get { return RenderersContainer != null && RenderersContainer.PeriodicalProfileProportionalSize; } }

        public PeriodicalVolumeProfileRenderer()
        {
        }

        protected override RowValue GetRowValue(VolumeProfileRow row)
        {
            RowValue result = base.GetRowValue(row);
            if (this.ProportionalSize)
            {
                var engine = profile.Engine as VolumeProfilesEngine;
                // Any other engine type falls back to the base result.
                if (engine != null)
                    return new RowValue(result.Value, engine.MaxPeriodicalProfileValue);
                return result;
            }
            return result;
        }
    }
}
