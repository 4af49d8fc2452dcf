/*
 * Holds nested option groups for a volume profile renderer. A border group gets a default line, a
 * buttons group owns a list of profile buttons, and a data group holds the data mode. The outer
 * class adds button helpers and plain render flags. Each onCopyFrom calls the base first and, only
 * if that succeeds, assigns the properties in turn. Copying buttons disposes the current ones and
 * adds a new button built from each source button, so the two settings never hold the same button
 * objects.
 */
namespace EVDELIX.Core.Render
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Windows.Media;
    using System.Xml.Serialization;
    using EVDELIX.Common;
    using EVDELIX.Common.ComponentModel;
    using EVDELIX.Drawing;
    using EVDELIX.Util.Extensions;

    public partial class VolumeProfileRendererSettings : ConfigurableCopyableDrawingObjectBase
    {
        public partial class BorderSettings : ConfigurableCopyableDrawingObjectBase
        {
            protected override void onCreateResources()
            {
                // The base resources are created first; a default gray, 1-wide solid line is made
                // only when no Line exists, so a Line already set by copying or loading is kept.
                base.onCreateResources();

                if (Line == null)
                {
                    Line = new LineSettings(Brushes.Gray, 1, LineDashStyle.Solid);
                }
            }

            protected override bool onCopyFrom(object other)
            {
                var o = other as BorderSettings;

                // o is read only after the base accepts the copy, so the cast result is never used
                // on a failed copy.
                if (!base.onCopyFrom(other)) return false;

                Show = o.Show;
                Line = o.Line;
                return true;
            }
        }

        [XmlType("ButtonsSettings")]
        public class ButtonsSettings : ConfigurableCopyableDrawingObjectBase
        {
            private bool show;
            private bool autoHide;
            [Resource]
            private List<VolumeProfileButton> buttons = new List<VolumeProfileButton>();

            public ButtonsSettings() { }

            public ButtonsSettings(ButtonsSettings other) : base(other) { }

            [XmlElement("Show")]
            [Display(Name = "Show buttons", Order = 1)]
            public bool Show
            {
                get { return show; }
                set
                {
                    // Equal values return early, so assigning the same value raises no change
                    // notice.
                    if (value == show) return;

                    show = value;
                    OnPropertyChanged("Show");
                }
            }

            [XmlElement("AutoHide")]
            [Display(Name = "Auto hide buttons", Order = 2)]
            public bool AutoHide
            {
                get { return autoHide; }
                set
                {
                    if (value == autoHide) return;

                    autoHide = value;
                    OnPropertyChanged("AutoHide");
                }
            }

            /// <summary>
            /// Buttons is hidden from property grids and left out of XML serialization, so only
            /// Show and AutoHide are saved.
            /// </summary>
            [Browsable(false)]
            [XmlIgnore]
            internal List<VolumeProfileButton> Buttons
            {
                get { return buttons; }
                set
                {
                    // Assigning the same list returns early, since the free step would otherwise
                    // dispose the very buttons about to be copied.
                    if (value == null || value == buttons) return;

                    // Each current button is unregistered as a child and disposed before the
                    // copies are added.
                    buttons.FreeCollection(b => { UnregisterChildObject(b); b.Dispose(); });

                    foreach (var button in value)
                    {
                        // A new VolumeProfileButton is built from each source button and
                        // registered through AddButton.
                        AddButton(new VolumeProfileButton(button));
                    }
                }
            }

            internal override void Free()
            {
                buttons.FreeCollection(b => { UnregisterChildObject(b); b.Dispose(); });
                // After Free the list is null, so the button methods below must not be called on
                // this instance again.
                buttons = null;

                base.Free();
            }

            protected override bool onCopyFrom(object other)
            {
                var o = other as ButtonsSettings;

                if (!base.onCopyFrom(other)) return false;

                Show = o.Show;
                AutoHide = o.AutoHide;
                Buttons = o.Buttons;
                return true;
            }

            internal void AddButton(VolumeProfileButton button)
            {
                if (button == null) return;

                // The button is registered as a child, with this key prefix, before it joins the
                // list.
                RegisterChildObject(button, "VolumeProfileButton:Add_");
                buttons.Add(button);
            }

            internal void RemoveButton(VolumeProfileButton button)
            {
                if (button == null) return;

                // The button is removed, unregistered and disposed, so the caller must not use it
                // afterwards.
                buttons.Remove(button);
                UnregisterChildObject(button);
                button.Dispose();
            }

            internal ICollection<VolumeProfileButton> GetButtons(VolumeProfileButton.ProfileSide side, bool mainArea = true)
            {
                // Positive positions belong to the main area and negative ones to the other area;
                // a button at position zero is returned by neither call.
                var array = Buttons
                    .Where(button => button.Side == side && (mainArea ? button.Position > 0 : button.Position < 0))
                    .ToArray();

                // Both orders put the button nearest zero first, for example positions 3, 1, -2
                // and -5 give 1, 3 for the main area and -2, -5 for the other.
                Array.Sort(array, (a, b) =>
                {
                    int result = mainArea ? a.Position.CompareTo(b.Position) : b.Position.CompareTo(a.Position);
                    return result;
                });

                return array;
            }

            internal VolumeProfileButton GetButton(string buttonId)
            {
                // A linear search returns the first button whose Id matches, or null when none
                // does.
                foreach (var button in Buttons)
                {
                    if (button.Id != buttonId) continue;

                    return button;
                }

                return null;
            }

            internal void SendRefreshToButton(string buttonId)
            {
                var button = GetButton(buttonId);
                // An unknown id is ignored with no error.
                if (button == null) return;

                button.SendRefresh();
            }

            internal void SendClickToButton(string buttonId)
            {
                var button = GetButton(buttonId);
                if (button == null) return;

                button.SendClick();
            }
        }

        [XmlType("DataSettings")]
        public partial class DataSettings : ConfigurableCopyableObjectBase
        {
            private VolumeProfileDataMode dataMode;
            private bool useOppositeSides;

            public DataSettings() { }

            public DataSettings(DataSettings other) : base(other) { }

            [Display(Name = "Data mode", Order = 1)]
            public VolumeProfileDataMode DataMode
            {
                get { return dataMode; }
                set
                {
                    if (value == dataMode) return;

                    dataMode = value;

                    OnPropertyChanged("DataMode");
                    // IsSplitted is computed from DataMode, so its change notice goes out whenever
                    // DataMode changes.
                    OnPropertyChanged("IsSplitted");
                }
            }

            [Display(Name = "Use opposite sides", Order = 2)]
            public bool UseOppositeSides
            {
                get { return useOppositeSides; }
                set
                {
                    if (value == useOppositeSides) return;

                    useOppositeSides = value;
                    OnPropertyChanged("UseOppositeSides");
                }
            }

            internal bool IsSplitted
            {
                // IsSplitted is true only when DataMode is one of the two bid/ask modes passed to
                // IsIn.
                get { return DataMode.IsIn(VolumeProfileDataMode.BidAskCount, VolumeProfileDataMode.BidAskVolume); }
            }

            protected override bool onCopyFrom(object other)
            {
                var o = other as DataSettings;

                if (!base.onCopyFrom(other)) return false;

                DataMode = o.DataMode;
                UseOppositeSides = o.UseOppositeSides;
                return true;
            }
        }
    
        /// <summary>
        /// The HasButtonsSettings check comes first, so Buttons.Show is read only when buttons
        /// settings exist.
        /// </summary>
        internal bool ShowProfileButtons => HasButtonsSettings && Buttons.Show;

        internal void RemoveButtons()
        {
            if (HasButtonsSettings)
                foreach (var button in Buttons.Buttons.ToArray()) Buttons.RemoveButton(button);
        }

        /// <summary>
        /// These flags are plain auto-properties: they raise no change notices, and onCopyFrom
        /// never copies them.
        /// </summary>
        internal bool ExtendVolumeArea { get; set; }
        internal bool ExtendPoc { get; set; }
        internal bool ExtendVolumeNodes { get; set; }
        internal bool ShowVolumeNodesLabels { get; set; }
        internal bool ShowHighVolumeNodes { get; set; }
        internal bool ShowLowVolumeNodes { get; set; }
        internal bool ShowStatistics { get; set; }
        internal bool ShowPriceLabels { get; set; }
        internal bool ShowSessionRange { get; set; }
        internal bool Freeze { get; set; }
        internal bool ShowBarsCount { get; set; }
        internal bool DrawNakedLines { get; set; }
        internal bool UseHeatMapForHistogramPlot { get; set; }
        internal bool DrawTpo { get; set; }
        internal bool IsSelected { get; set; }
        internal bool StopAtPoc { get; set; }
        internal bool ShowLastProfile { get; set; }
        internal string ProfileTextFormat { get; set; }
        internal int DisplayMaxLevels { get; set; }
        internal int NbTicksPerBar { get; set; }
}
}
