/*
 * Choices for the value-area algorithm and calculation mode, plus a flags enum that names the POC,
 * mean, value-area and period parts.
 */
using System;
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Core.Render;
using EVDELIX.Util;
using EVDELIX.Util.Converter;

namespace EVDELIX.Common.Profile.Statistics.PocVa
{
    [TypeConverter(typeof(EnumDataConverter))]
    public enum VaAlgorithm
    {
        [Data("Greedy")]
        Greedy,

        [Data("Balanced")]
        Balanced,
    }

    [TypeConverter(typeof(EnumDataConverter))]
    public enum VaCalculationMode
    {
        [Data("VWAP")]
        Vwap,

        [Data("TPO")]
        Tpo,

        [Data("Volume")]
        Volume,
    }


    /// <summary>
    /// The flags sit four bits apart. For example, Poc | Va1 is 1 + 4096 = 4097, and Period is 1
    /// &lt;&lt; 20 = 1048576.
    /// </summary>
    [Flags]
    internal enum PocVaStatisticsMode
    {
        None = 0,
        Poc = 1,
        Mean = 1 << 4,
        VaMean = 1 << 8,
        Va1 = 1 << 12,
        Va2 = 1 << 16,
        Period = 1 << 20
    }
}
