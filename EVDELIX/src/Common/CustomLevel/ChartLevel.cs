/*
 * Models a custom level tied to a chart workspace that owns a list of linked levels and tracks
 * whether it is being dragged to a new price. When the custom-levels license verifies, the linked
 * levels add to its alert state and alert results. The price range it reports always includes
 * every linked level. Starting a move through IsMoving snapshots the price, and CancelMoving
 * restores that snapshot and clears the manager's moving fields. Each state change goes out
 * through callChangedEvent with a status telling listeners whether to redraw, reload or treat the
 * level as moving.
 */
namespace EVDELIX.Common.CustomLevel
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Xml.Serialization;

    using EVDELIX.Core;
    using static EVDELIX.Common.Placeholders;
    using EVDELIX.Core.License;
    using EVDELIX.Util;
    using EVDELIX.Util.Extensions;

    /// <summary>
    /// Chart level.
    /// </summary>
    [SuppressMessage("Renamed/Obsolete File", "CC0130:Filename should respect class", Justification = "Xml type.")]
    [XmlType("Chart")]
    public class ChartLevel : CustomLevelBase
    {
        #region Fields

        /// <summary>
        /// While true, CheckAlerts returns no alerts and price changes report IsMoving instead of
        /// Changed.
        /// </summary>
        private bool isMoving;
        /// <summary>
        /// Captured when IsMoving turns true and restored by CancelMoving, which then resets it to
        /// 0.
        /// </summary>
        private double priceBeforeMoving;
        /// <summary>
        /// Starts as an empty list; ClearLinkedLevels and SetLinkedLevels recreate it if it has
        /// become null.
        /// </summary>
        private List<LinkedLevel> linkedLevels = new List<LinkedLevel>();
        private string workspace;
        private bool showInAllWorkspaces;

        #endregion // Fields

        #region Properties

        internal override LevelType Type
        {
            get
            {
                return LevelType.Chart;
            }
        }

        internal override bool UseAdvancedFeatures
        {
            get
            {
                // The license is checked again on every read, so the gated features in this class
                // follow the current license state.
                return EvdelixLicenseManager.Instance.SimplyVerifyLicense(Product.CustomLevels);
            }
        }

        internal override bool HasAlertEnabled
        {
            get
            {
                var hasAlert = false;

                // Linked levels count only with a verified license; otherwise the result is
                // whatever the base reports for this level alone.
                if (UseAdvancedFeatures)
                {
                    foreach (var subLevel in LinkedLevels)
                    {
                        if (subLevel.HasAlertEnabled)
                        {
                            hasAlert = true;
                            break;
                        }
                    }
                }

                return hasAlert ? true : base.HasAlertEnabled;
            }
        }

        internal bool IsMoving
        {
            get
            {
                return isMoving;
            }
            set
            {
                // Without a license, moving is forced off silently, even if it was on, and no
                // change event is raised.
                if (!UseAdvancedFeatures)
                {
                    isMoving = false;

                    return;
                }

                if (value == isMoving)
                {
                    return;
                }

                isMoving = value;

                // Example: at price 100, setting true stores 100 and raises IsMoving; setting
                // false later raises PriceChanged, so the end of a move is reported as a price
                // change.
                if (isMoving)
                {
                    priceBeforeMoving = Price;

                    callChangedEvent(CustomLevelChangeStatus.IsMoving);

                    return;
                }

                callChangedEvent(CustomLevelChangeStatus.PriceChanged);
            }
        }

        /// <summary>
        /// Gets or sets a value specifying the level's workspace.
        /// </summary>
        [XmlAttribute("Workspace")]
        public string Workspace
        {
            get
            {
                return workspace;
            }
            set
            {
                // Null or empty values are ignored, so the previous workspace stays in place.
                if (!string.IsNullOrEmpty(value) && (value != workspace))
                {
                    workspace = value;
                    OnPropertyChanged(nameof(Workspace));
                    // NeedsReload because the workspace decides which workspaces pass onFilter.
                    callChangedEvent(CustomLevelChangeStatus.NeedsReload);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value whether the level should be shown in all workspaces.
        /// </summary>
        public bool ShowInAllWorkspaces
        {
            get
            {
                return showInAllWorkspaces;
            }
            set
            {
                if (value != showInAllWorkspaces)
                {
                    showInAllWorkspaces = value;
                    OnPropertyChanged(nameof(ShowInAllWorkspaces));
                    callChangedEvent(CustomLevelChangeStatus.NeedsReload);
                }
            }
        }

        /// <summary>
        /// Gets or sets a list of linked levels.
        /// </summary>
        [XmlArray(ElementName = "LinkedLevels", IsNullable = false)]
        [XmlArrayItem("LinkedLevel")]
        public List<LinkedLevel> LinkedLevels
        {
            get
            {
                return linkedLevels;
            }
            set
            {
                // Passing the held list itself is skipped because SetLinkedLevels clears the held
                // list before reading the new one, which would empty both.
                if ((value != null) && (value != linkedLevels))
                {
                    // Stores copies of the given items in the existing list rather than keeping
                    // the given list.
                    SetLinkedLevels(value);
                    OnPropertyChanged(nameof(LinkedLevels));
                    callChangedEvent(CustomLevelChangeStatus.Changed);
                }
            }
        }

        #endregion // Properties

        #region Constructor & Destructor

        /// <summary>
        /// Destructor.
        /// </summary>
        ~ChartLevel()
        {
            // Detaches every linked level from this parent when the object is finalized.
            ClearLinkedLevels();
        }

        #endregion // Constructor & Destructor

        #region Methods

        protected override bool onCopyFrom(object other)
        {
            var srcLevel = other as ChartLevel;

            if (!base.onCopyFrom(other))
            {
                return false;
            }

            // Goes through the IsMoving setter, so the license gate and price snapshot apply to
            // the copy too.
            IsMoving = srcLevel.IsMoving;
            Workspace = srcLevel.Workspace;
            ShowInAllWorkspaces = srcLevel.ShowInAllWorkspaces;
            // Linked levels are copied as new instances, not shared with the source.
            SetLinkedLevels(srcLevel.LinkedLevels);

            return true;
        }

        protected override void onPropertyChangedHandler(string propertyName)
        {
            base.onPropertyChangedHandler(propertyName);

            // Any property name starting with "LinkedLevel." is reported to listeners as a general
            // change.
            if (IsProperty(propertyName, nameof(LinkedLevel) + ".", TextComparator.StartsWith))
            {
                callChangedEvent(CustomLevelChangeStatus.Changed);
            }
        }

        protected override bool onFilter(string instrument = "", string levelId = "", string workspace = "")
        {
            // An empty workspace argument means no workspace filter. A level shown in all
            // workspaces passes any workspace; one without a workspace passes none.
            if (!string.IsNullOrEmpty(workspace) && !ShowInAllWorkspaces && !workspace.Equals(Workspace))
            {
                return false;
            }

            return base.onFilter(instrument, levelId, workspace);
        }

        protected override void onUpdate()
        {
            // Reattaches levels that entered the list without AddLinkedLevel: it registers them,
            // sets the parent, gives each an id if it has none and updates it.
            if ((LinkedLevels != null) && (LinkedLevels.Count > 0))
            {
                LinkedLevels.ForEach(_level =>
                {
                    RegisterChildObject(_level, nameof(LinkedLevels));
                    _level.Parent = this;

                    if (_level.Guid == default(Guid))
                    {
                        _level.Guid = Guid.NewGuid();
                    }

                    _level.Update();
                });
            }
        }

        protected override void onPriceChanged(double oldPrice, double newPrice)
        {
            // During a drag, price updates report IsMoving so listeners can follow the move;
            // otherwise they report Changed.
            callChangedEvent(IsMoving ? CustomLevelChangeStatus.IsMoving : CustomLevelChangeStatus.Changed);
        }

        protected override double onGetTotalPriceLow()
        {
            // Example: own zone low 100 and linked lows 98 and 105 give 98; linked levels count
            // here even without a license.
            var totalLow = ZonePriceLow;

            foreach (var level in LinkedLevels)
            {
                totalLow = Math.Min(totalLow, level.TotalPriceLow);
            }

            return totalLow;
        }

        protected override double onGetTotalPriceHigh()
        {
            var totalHigh = ZonePriceHigh;

            foreach (var level in LinkedLevels)
            {
                // Same as the low side, using the maximum: zone high 110 and linked highs 108 and
                // 115 give 115.
                totalHigh = Math.Max(totalHigh, level.TotalPriceHigh);
            }

            return totalHigh;
        }

        internal override CustomLevelAlert[] CheckAlerts(IEngine engine, double price)
        {
            // No alerts fire while the level is being dragged.
            if (IsMoving)
            {
                return new CustomLevelAlert[0];
            }

            var alertList = new List<CustomLevelAlert>();

            // AddUnique merges the lists so an alert is not added twice; linked-level alerts are
            // added only with a verified license.
            alertList.AddUnique(base.CheckAlerts(engine, price));

            if (UseAdvancedFeatures)
            {
                foreach (var subLevel in LinkedLevels)
                {
                    alertList.AddUnique(subLevel.CheckAlerts(engine, price));
                }
            }

            return alertList.ToArray();
        }

        internal override List<Placeholder> onGetPlaceholders(IEngine engine, double price)
        {
            var placeholders = base.onGetPlaceholders(engine, price);

            // A level shown in all workspaces fills the workspace placeholder with "*" instead of
            // its own workspace name.
            placeholders.AddValues(Placeholders.LevelWorkspace.Create(ShowInAllWorkspaces ? "*" : Workspace));

            return placeholders;
        }

        private void ClearLinkedLevels()
        {
            if (linkedLevels == null)
            {
                linkedLevels = new List<LinkedLevel>();
            }

            // The step above means the list is never null here; each child is unregistered and
            // unparented before the list is emptied.
            if (LinkedLevels != null)
            {
                linkedLevels.ForEach(_level => { UnregisterChildObject(_level); _level.Parent = null; });
                linkedLevels.Clear();
            }
        }

        private void SetLinkedLevels(ICollection<LinkedLevel> newLevels)
        {
            if (newLevels == null)
            {
                return;
            }

            if (linkedLevels == null)
            {
                linkedLevels = new List<LinkedLevel>();
            }

            // Old children are detached first, and each new one is added as a copy through
            // AddLinkedLevel, which raises Changed once per item.
            ClearLinkedLevels();

            if (LinkedLevels != null)
            {
                foreach (var level in newLevels)
                {
                    AddLinkedLevel(new LinkedLevel(level));
                }
            }
        }

        internal void AddLinkedLevel(LinkedLevel level)
        {
            if (level == null)
            {
                return;
            }

            // Registering under "LinkedLevels" routes the child's property changes to this level;
            // a missing id is filled with a new Guid.
            RegisterChildObject(level, nameof(LinkedLevels));
            level.Parent = this;

            if (level.Guid == default(Guid))
            {
                level.Guid = Guid.NewGuid();
            }

            LinkedLevels.Add(level);
            callChangedEvent(CustomLevelChangeStatus.Changed);
        }

        internal void RemoveLinkedLevel(LinkedLevel level)
        {
            if (level == null)
            {
                return;
            }

            // Only a level whose parent is this one is removed, so a copy or a level owned
            // elsewhere leaves the list unchanged.
            if (level.Parent != this)
            {
                return;
            }

            UnregisterChildObject(level);
            level.Parent = null;
            LinkedLevels.Remove(level);

            callChangedEvent(CustomLevelChangeStatus.Changed);
        }

        internal void CancelMoving()
        {
            if (!IsMoving)
            {
                return;
            }

            // Restores the price captured when the move began, zeroes the snapshot and clears the
            // manager's moving fields, using -1 as the no-index value.
            onSetPrice(priceBeforeMoving);

            priceBeforeMoving = 0;

            CustomLevelManager.Instance.MovingLevel = null;
            CustomLevelManager.Instance.MovingLevelIndicator = null;
            CustomLevelManager.Instance.MovingLevelUnderCursorIndex = -1;

            callChangedEvent(CustomLevelChangeStatus.Changed);
        }

        #endregion // Methods
    }
}
