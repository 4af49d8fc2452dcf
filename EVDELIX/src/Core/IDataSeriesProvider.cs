/*
 * Exposes NinjaScript double series and a map from DataSeriesType to plot index.
 */
using System.Collections.Generic;
using EVDELIX.Common;
using NinjaTrader.NinjaScript;

namespace EVDELIX.Core
{
    internal interface IDataSeriesProvider
    {
        Series<double>[] Values { get; }

        Dictionary<DataSeriesType, int> DataSeriesPlotIndex { get; }
    }
}
