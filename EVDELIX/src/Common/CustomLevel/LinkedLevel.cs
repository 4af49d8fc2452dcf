/*
 * Models a level whose price follows its parent level. It reports the parent's base price as its
 * own. Its price is the parent's current price shifted by the tick count held in Distance. Copying
 * carries the tick count and the alerts, with the alerts set as LinkedLevelAlert instances.
 */
#region Using declarations
using System;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
#endregion

namespace EVDELIX.Common.CustomLevel
{
    public class LinkedLevel : BasicCustomLevel
    {
        /// <summary>
        /// Tick offset that onGetPrice applies to the parent's current price.
        /// </summary>
        private int distance;

        internal override LevelType Type
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return LevelType.Linked;
            }
        }

        internal override double BasePrice
        { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Parent.BasePrice;
            }
        }

        public int Distance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return distance;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Returning early on an equal value keeps a no-op assignment from raising a change
                // notification.
                if (distance == value)
                    return;

                distance = value;

                OnPropertyChanged("Distance");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LinkedLevel() : base()
        { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LinkedLevel(LinkedLevel other) : base(other)
        {}

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Boolean onCopyFrom(object other)
        {
            if (!base.onCopyFrom(other))
                return false;

            var l = other as LinkedLevel;

            // Assigns the field directly, so unlike the Distance setter this raises no change
            // notification.
            distance = l.distance;
            this.SetAlerts<LinkedLevelAlert>(l.Alerts);

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override double onGetPrice()
        {
            var lp = GetLevelInstrumentPrice();

            // Without an instrument price, ticks cannot be turned into a price, so the level sits
            // exactly on the parent's price.
            if (null == lp)
                return Parent.Price;

            // The parent's price is moved by distance ticks through the instrument price, and the
            // Price of the result is returned.
            return (lp.AddTicks(Parent.Price, distance)).Price;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onSetPrice(double newPrice)
        {}
    }

}
