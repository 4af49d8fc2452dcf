/*
 * Settings a renderer draws from: whether visual settings are supported, toggles for session
 * starts and bars, the engine, and renderer settings for each DataSeriesType.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using EVDELIX.Common;
using EVDELIX.Common.Data;
using EVDELIX.Core.Session;
using EVDELIX.Drawing;
using EVDELIX.Util.Converter;

namespace EVDELIX.Core.Render
{
    internal interface IRendererParameters : IDrawingObject
    {
        bool SupportsVisualSettings { get; }


        bool ShowSessionsStarts { get; set; }
        bool ShowBars { get; set; }

        IEngine Engine { get; set; }

        Dictionary<DataSeriesType, DataSeriesRendererSettings> DataSeriesSettings { get; }
    }
}
