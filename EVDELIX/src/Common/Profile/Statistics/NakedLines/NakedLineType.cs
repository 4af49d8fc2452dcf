/*
 * Which profile line a naked line follows: Poc, Mean, VaMean, or a value-area edge.
 */
namespace EVDELIX.Common.Profile.Statistics.NakedLines
{
    internal enum NakedLineType
    {
        Poc,
        Mean,
        VaMean,
        Va1Low,
        Va1High,
        Va2Low,
        Va2High,
    }
}
