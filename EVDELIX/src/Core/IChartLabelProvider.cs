/*
 * Pairs a settable ChartLabelTemplate with a read-only ChartLabel.
 */
namespace EVDELIX.Core
{
    internal interface IChartLabelProvider
    {
        string ChartLabelTemplate { get; set; }
        string ChartLabel { get; }
    }
}
