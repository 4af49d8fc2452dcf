/*
 * Enumerations for custom levels: the kind of level, flags describing a change, which edge of a
 * level an alert is based on, where the caption sits, and how a linked level's distance is
 * measured.
 */
using System;
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Condition;
using EVDELIX.Common.Data;
using EVDELIX.Core;
using EVDELIX.Util.Converter;

namespace EVDELIX.Common.CustomLevel
{
    /// <summary>
    /// Kind of custom level: tied to another level, drawn on the chart, or coming from SyroVex.
    /// </summary>
    internal enum LevelType
    {
        [Data("Linked")]
        Linked,

        [Data("Chart")]
        Chart,

        [Data("SyroVex")]
        SyroVex,
    }

    /// <summary>
    /// The flags sit four bits apart, so they combine without overlap. For example, IdChanged |
    /// PriceChanged is 16 + 256 = 272, and Nothing (0) means no bit is set.
    /// </summary>
    [Flags]
    internal enum CustomLevelChangeStatus
    {
        Nothing = 0,
        IsMoving = 1,
        IdChanged = 1 << 4,
        PriceChanged = 1 << 8,
        Changed = 1 << 12,
        NeedsReload = 1 << 16,
    }

    [TypeConverter(typeof(EnumDataConverter))]
    public enum CustomLevelAlertBaseType
    {
        [Data("Base line")]
        Level,

        [Data("Zone lower edge")]
        ZoneLowerEdge,

        [Data("Zone upper edge")]
        ZoneUpperEdge,
    }

    /// <summary>
    /// Nine positions, three vertical variants each for left, center and right. LeftAbove (0) is
    /// the default.
    /// </summary>
    [TypeConverter(typeof(EnumDataConverter))]
    public enum CustomLevelCaptionPosition
    {
        [Data("Left above")]
        LeftAbove,

        [Data("Left")]
        Left,

        [Data("Left below")]
        LeftBelow,

        [Data("Center above")]
        CenterAbove,

        [Data("Center")]
        Center,

        [Data("Center below")]
        CenterBelow,

        [Data("Right above")]
        RightAbove,

        [Data("Right")]
        Right,

        [Data("Right below")]
        RightBelow,
    }

    /// <summary>
    /// TicksToLinkedLevel (0) is the default way of measuring the distance.
    /// </summary>
    [TypeConverter(typeof(EnumDataConverter))]
    public enum LinkedLevelDistanceType
    {
        [Data("Ticks to Linked level")]
        TicksToLinkedLevel,

        [Data("Percent from Base level")]
        PercentFromBaseLevel,
    }
}
