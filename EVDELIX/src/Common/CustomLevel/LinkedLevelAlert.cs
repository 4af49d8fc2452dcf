/*
 * Provides an alert for a linked level that can measure its trigger distance as a percentage of
 * the gap between the parent's base price and its current price. DistanceType selects that mode,
 * and any other value falls back to the base alert's distance rule. Copying carries DistanceType
 * along with the base alert state.
 */
#region Using declarations
using System;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
#endregion

namespace EVDELIX.Common.CustomLevel
{
    [XmlType("LinkedLevelAlert")]
    public class LinkedLevelAlert : CustomLevelAlert
    {
        private LinkedLevelDistanceType distanceType;

        public LinkedLevelDistanceType DistanceType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return distanceType;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value == distanceType)
                    return;

                distanceType = value;

                OnPropertyChanged("DistanceType");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LinkedLevelAlert() : base()
        { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LinkedLevelAlert(LinkedLevelAlert other) : base(other)
        {}

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Boolean onCopyFrom(object other)
        {
            if (!base.onCopyFrom(other))
                return false;

            var a = other as LinkedLevelAlert;

            // Assigning through the property means a differing value raises a DistanceType change
            // notification.
            DistanceType = a.DistanceType;

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override int onGetDistance(int distance)
        {
            var lp = Parent.GetLevelInstrumentPrice();

            // Without an instrument price a percentage cannot be turned into ticks, so the base
            // rule applies.
            if (null == lp)
                return base.onGetDistance(distance);

            if (LinkedLevelDistanceType.PercentFromBaseLevel == DistanceType)
            {
                // Clamps the percentage to 0..100, so 150 becomes 100 and -5 becomes 0.
                if (distance < 0)
                    distance = 0;

                if (distance > 100)
                    distance = 100;

                // Dividing by 100.0 forces floating-point division. For example, a base price of
                // 100, a price of 110 and a distance of 30 give (100-30)/100.0*10 = 7 price units,
                // which go to ToTicks.
                return lp.ToTicks((100 - distance) / 100.0 * Math.Abs(Parent.BasePrice - Parent.Price));
            }
            else
                return base.onGetDistance(distance);
        }
    }
}
