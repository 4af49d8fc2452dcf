/*
 * Holds one price pivot: its high or low type, price and start bar are fixed at construction,
 * while end bars and flags are left for other code to set later.
 */
using System;
using EVDELIX.Common;


namespace EVDELIX.Indicator.PriceAction.Classes
{
    internal class Pivot : EVDELIX.Common.BasicObjectBase
    {
        public PivotType Type { get; private set; }

        public double Price { get; private set; }

        public int StartBar { get; private set; }


        public int EndBar { get; set; }


        public int SessionEndBar { get; set; }

        public bool Done { get; set; }


        public int LeftBar { get; set; }


        public int RightBar { get; set; }


        public bool Created { get; set; }

        public Pivot(PivotType type, double price, int startBar)
        {
            Type = type;
            Price = price;
            StartBar = startBar;
            // -1 marks an end bar that has not been set yet; both end bars start this way.
            EndBar = -1;
            SessionEndBar = -1;
        }
    }
}
