/*
 * Holds one trading session's bar range, price levels and volume-weighted TPO profile for the VWAP
 * market profile engine. The constructor sets the bars, Low and High to -1 as unset markers and
 * attaches POC/value-area statistics to the profile. Statistics are enabled only if the source had
 * historical data loaded when the session was created. UpdateStartBar records only the first bar
 * it is given, while UpdateEndBar overwrites on every call, and both pass the index to the
 * profile. FinishSession finalizes the profile once, and Free releases the profile and drops its
 * references.
 */
using System;
using EVDELIX.Common;
using EVDELIX.Common.Profile;
using EVDELIX.Core.Session;
using EVDELIX.Indicator.VwapMarketProfile.Core;

namespace EVDELIX.Indicator.VwapMarketProfile.Classes
{
    internal class Session : BasicObjectBase
    {
        public VwapMarketProfileEngine Engine { get; private set; }

        public int Index { get; private set; }

        public VolumeProfile Volumes { get; private set; }

        public Session PreviousSession { get; set; }

        public DateTime StartTime { get; private set; }

        public DateTime EndTime { get; private set; }

        public int StartBar { get; private set; }

        public int EndBar { get; private set; }

        public double Open { get; set; }

        public double Low { get; set; }

        public double High { get; set; }

        public double Poc { get; set; }

        public double Mean { get; set; }

        public double VaMean { get; set; }

        public LowHighRange Va1 { get; set; }

        public LowHighRange Va2 { get; set; }

        public LowHighRange OpenRange { get; set; }

        public bool IsDone { get; set; }

        public Session(VwapMarketProfileEngine engine, int index, SessionTimes sessionTimes)
        {
            Engine = engine;
            Index = index;
            StartTime = sessionTimes.Start;
            EndTime = sessionTimes.EndTime;
            // A value of -1 means no bar yet, and UpdateStartBar relies on this to accept its
            // first index.
            StartBar = EndBar = -1;
            Low = High = -1;
            Volumes = new VolumeProfile(engine, VolumeProfileDataType.Total, VolumeType.VolumeWeightedTpo) { CanCalculateStatistics = engine.Source.HasHistoricalDataLoaded };
            Volumes.AddStatistics(new Common.Profile.Statistics.PocVa.PocVaStatistics(Volumes, engine.Parameters.PocVaSettings, VolumeProfileDataType.Total));
        }

        internal override void Free()
        {
            Engine = null;
            OpenRange = null;
            Va1 = null;
            Va2 = null;
            Disposer.FreeObject<VolumeProfile>(Volumes, null);
            Volumes = null;
            base.Free();
        }

        /// <summary>
        /// Calls after StartBar is set are ignored, so calls with 5 and then 7 leave StartBar at 5.
        /// </summary>
        public void UpdateStartBar(int barIndex)
        {
            if (StartBar < 0)
            {
                this.StartBar = barIndex;
                this.Volumes.UpdateStartBarIndex(barIndex);
            }
        }

        public void UpdateEndBar(int barIndex)
        {
            this.EndBar = barIndex;
            this.Volumes.UpdateEndBarIndex(barIndex);
        }

        public void FinishSession()
        {
            // IsDone keeps the profile from being finished twice.
            if (!this.IsDone)
            {
                this.Volumes.FinishProfile();
                this.IsDone = true;
            }
        }
    }
}
