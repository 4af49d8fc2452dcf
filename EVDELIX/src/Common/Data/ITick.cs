/*
 * A tick or bar event that exposes its time and a settable trading day.
 */
using System;
using EVDELIX.Core;

namespace EVDELIX.Common.Data
{
    internal interface ITick
    {
        TickType TickType { get; }

        DateTime Time { get; }
        DateTime TradingDay { get; set; }

        DateTime GetTickTime();
    }
}
