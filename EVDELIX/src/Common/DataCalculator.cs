/*
 * Computes an exponential moving average of bar closes for the engine's current bar, reading the
 * previous average back from one of the engine's data series.
 */
using System;
using System.Linq;
using EVDELIX.Common.Data;
using EVDELIX.Core;
using System.ComponentModel.DataAnnotations;

namespace EVDELIX.Common
{
    /// <summary>
    /// Cálculos estáticos para uso directo en indicadores
    /// </summary>
    internal static class DataCalculator
    {
        /// <summary>
        /// Calcula el EMA manteniendo el estado en el DataSeries especificado
        /// </summary>
        public static double EMA(
            object engine,
            DataSeriesType seriesType,
            [Range(1, int.MaxValue)] int period = 14,
            bool autoSaveToDataSeries = false)
        {
            // A non-null argument that is not an IEngine makes this cast throw; a null engine,
            // missing bars, an unsupported series type or a null series yield NaN.
            IEngine currentEngine = (IEngine)engine;

            if (currentEngine == null || currentEngine.Bars == null)
                return double.NaN;

            if (!currentEngine.SupportedDataSeriesTypes.Contains(seriesType))
                return double.NaN;

            var dataSeries = currentEngine.DataSeries[seriesType];
            if (dataSeries == null)
                return double.NaN;

            var bars = currentEngine.Bars;
            int currentIndex = bars.CurrentBarIndex;
            
            // Retrieve last EMA if we need to calculate smoothing
            double alpha = 2.0 / (1 + period);
            // For period 14, alpha is 2/15 ≈ 0.133 and beta is 13/15 ≈ 0.867, so the two weights
            // sum to 1.
            double beta = (1.0 - 2.0 / (1 + period));

            // No es el primer valor
            if (currentIndex != 0)
            {
                // The value at offset -1 serves as the previous EMA; this method stores values
                // only when autoSaveToDataSeries is true. Example: previous 100, close 115, period
                // 14 gives 15.33 + 86.67 = 102.
                double lastValue = dataSeries.GetValueAt(-1);
                double newValue = bars.GetClose() * alpha + beta * lastValue;
                
                if (autoSaveToDataSeries) {
                    dataSeries.SetValue(newValue);
                }

                return newValue;
            }
            else
            {
                // The first bar seeds the average with its own close.
                double newValue = bars.GetClose();
                
                if (autoSaveToDataSeries) {
                    dataSeries.SetValue(newValue);
                }
                
                return newValue;
            }
        }
    }
}
