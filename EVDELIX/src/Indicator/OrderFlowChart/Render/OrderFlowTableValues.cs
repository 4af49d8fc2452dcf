/*
 * Holds the display settings of an order-flow table: whether it is shown, where it sits, whether
 * it has captions, its vertical margin, and one row entry per OrderFlowTableValueType, each with
 * its own Show flag. The rows live in an array indexed by the enum value cast to int. The Show*
 * properties read and write those flags in place, and RowsCount counts the rows left visible.
 * onSetDefaultValues must fill the array, or onCopyFrom replace it, before any row property is
 * touched, and Free empties it again.
 */
using EVDELIX.Common;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace EVDELIX.Indicator.OrderFlowChart.Render
{
    /// <summary>
    /// XmlSerializer writes the object under this type name. The row array itself is skipped, so
    /// each row's flag is saved and restored through its public Show* bool property instead.
    /// </summary>
    [XmlType("OrderFlowTableValues")]
    public class OrderFlowTableValues : ConfigurableCopyableObjectBase, IEquatable<OrderFlowTableValues>
    {
        bool showTable;
        bool showCaptions;
        OrderFlowTablePosition tablePosition;
        int verticalMargin;

        /// <summary>
        /// Holds one entry per OrderFlowTableValueType, and entry i is built for type i, which lets
        /// the Show* properties find a row by casting its type to int. It is null after Free.
        /// </summary>
        OrderFlowTableValue[] displayedValues;

        [XmlIgnore,Browsable(false)]
        public OrderFlowTableValue[] DisplayedValues
        {
            get { return displayedValues; }
            // The setter takes only a different, non-null array. Assigning null or the current
            // array is ignored and raises no notice.
            private set
            {
                if (value != displayedValues && value != null)
                {
                    displayedValues = value;
                    OnPropertyChanged("DisplayedValues");
                }
            }
        }

        [XmlIgnore,Browsable(false)]
        public int RowsCount { get { return displayedValues.Count(value => value.Show); } }

        [Display(Name="Show table", Order = 1)]
        public bool ShowTable
        {
            get { return showTable; }
            // Like the other setters here, this raises a change notice only when the value really
            // changes, so assigning the current value is silent.
            set
            {
                if (value != showTable)
                {
                    showTable = value;
                    OnPropertyChanged("ShowTable");
                }
            }
        }

        [Display(Name = "Table position", Order = 2)]
        public OrderFlowTablePosition TablePosition
        {
            get { return tablePosition; }
            set
            {
                if (value != tablePosition)
                {
                    tablePosition = value;
                    OnPropertyChanged("TablePosition");
                }
            }
        }

        [Display(Name = "Show captions", Order = 3)]
        public bool ShowCaptions
        {
            get { return showCaptions; }
            set
            {
                if (value != showCaptions)
                {
                    showCaptions = value;
                    OnPropertyChanged("ShowCaptions");
                }
            }
        }

        [Display(Name = "Vertical margin", Order = 4)]
        public int VerticalMargin 
        { 
            get { return verticalMargin; }
            set
            {
                if (value != verticalMargin)
                {
                    verticalMargin = value;
                    OnPropertyChanged("VerticalMargin");
                }
            }
        }

        /// <summary>
        /// Each of these flags lives in its row, not in a field of this class. The notice names
        /// only this property, and nothing reports DisplayedValues as changed. Reading or writing
        /// before the array is filled fails.
        /// </summary>
        [Display(Name = "Show Asks", Order = 5)]
        public bool ShowAsks { get { return displayedValues[(int)OrderFlowTableValueType.Asks].Show; } set { if (value != displayedValues[(int)OrderFlowTableValueType.Asks].Show) { displayedValues[(int)OrderFlowTableValueType.Asks].Show = value; OnPropertyChanged("ShowAsks"); } } }

        [Display(Name = "Show Bids", Order = 6)]
        public bool ShowBids { get { return displayedValues[(int)OrderFlowTableValueType.Bids].Show; } set { if (value != displayedValues[((int)OrderFlowTableValueType.Bids)].Show) { displayedValues[((int)OrderFlowTableValueType.Bids)].Show = value; OnPropertyChanged("ShowBids"); } } }

        [Display(Name = "Show Delta", Order = 7)]
        public bool ShowDelta { get { return displayedValues[(int)OrderFlowTableValueType.Delta].Show; } set { if (value != displayedValues[((int)OrderFlowTableValueType.Delta)].Show) { displayedValues[((int)OrderFlowTableValueType.Delta)].Show = value; OnPropertyChanged("ShowDelta"); } } }

        [Display(Name = "Show Max delta", Order = 8)]
        public bool ShowMaxDelta { get { return displayedValues[(int)OrderFlowTableValueType.MaxDelta].Show; } set { if (value != displayedValues[((int)OrderFlowTableValueType.MaxDelta)].Show) { displayedValues[((int)OrderFlowTableValueType.MaxDelta)].Show = value; OnPropertyChanged("ShowMaxDelta"); } } }

        [Display(Name = "Show Min delta", Order = 9)]
        public bool ShowMinDelta { get { return displayedValues[(int)OrderFlowTableValueType.MinDelta].Show; } set { if (value != displayedValues[((int)OrderFlowTableValueType.MinDelta)].Show) { displayedValues[((int)OrderFlowTableValueType.MinDelta)].Show = value; OnPropertyChanged("ShowMinDelta"); } } }

        [Display(Name = "Show Ask momentum", Order = 10)]
        public bool ShowAskMomentum { get { return displayedValues[(int)OrderFlowTableValueType.AskMomentum].Show; } set { if (value != displayedValues[((int)OrderFlowTableValueType.AskMomentum)].Show) { displayedValues[((int)OrderFlowTableValueType.AskMomentum)].Show = value; OnPropertyChanged("ShowAskMomentum"); } } }

        [Display(Name = "Show Bid momentum", Order = 11)]
        public bool ShowBidMomentum { get { return displayedValues[(int)OrderFlowTableValueType.BidMomentum].Show; } set { if (value != displayedValues[((int)OrderFlowTableValueType.BidMomentum)].Show) { displayedValues[((int)OrderFlowTableValueType.BidMomentum)].Show = value; OnPropertyChanged("ShowBidMomentum"); } } }

        [Display(Name = "Show Cumulative delta", Order = 12)]
        public bool ShowCumulativeDelta { get { return displayedValues[(int)OrderFlowTableValueType.CumulativeDelta].Show; } set { if (value != displayedValues[((int)OrderFlowTableValueType.CumulativeDelta)].Show) { displayedValues[((int)OrderFlowTableValueType.CumulativeDelta)].Show = value; OnPropertyChanged("ShowCumulativeDelta"); } } }

        [Display(Name = "Show Cum. delta/Sess. volume ratio (%)", Order = 13)]
        public bool ShowCumulativeDeltaVolumeRatio { get { return displayedValues[(int)OrderFlowTableValueType.CumulativeDeltaSessionVolumeRatio].Show; } set { if (value != displayedValues[((int)OrderFlowTableValueType.CumulativeDeltaSessionVolumeRatio)].Show) { displayedValues[((int)OrderFlowTableValueType.CumulativeDeltaSessionVolumeRatio)].Show = value; OnPropertyChanged("ShowCumulativeDeltaVolumeRatio"); } } }

        [Display(Name = "Show Volume", Order = 14)]
        public bool ShowVolume { get { return displayedValues[(int)OrderFlowTableValueType.Volume].Show; } set { if (value != displayedValues[((int)OrderFlowTableValueType.Volume)].Show) { displayedValues[((int)OrderFlowTableValueType.Volume)].Show = value; OnPropertyChanged("ShowVolume"); } } }

        [Display(Name = "Show Session Volume", Order = 15)]
        public bool ShowSessionVolume { get { return displayedValues[(int)OrderFlowTableValueType.SessionVolume].Show; } set { if (value != displayedValues[((int)OrderFlowTableValueType.SessionVolume)].Show) { displayedValues[((int)OrderFlowTableValueType.SessionVolume)].Show = value; OnPropertyChanged("ShowSessionVolume"); } } }

        internal override void Free()
        {
            // Every row is freed before the array is dropped. From here on RowsCount and the Show*
            // properties cannot be used until defaults are set again.
            Disposer.FreeCollection(displayedValues, null);
            displayedValues = null;
            base.Free();
        }

        protected override void onSetDefaultValues()
        {
            // Enum.GetValues returns every member of the enum, so the array gets one slot per
            // member, and every row starts visible.
            int vsize = (int)Enum.GetValues(typeof(OrderFlowTableValueType)).Length;
            displayedValues = new OrderFlowTableValue[vsize];
            for (int i = 0; i < vsize; ++i)
            {
                // Casting the index back to the enum ties slot i to type i, which the Show*
                // indexers rely on.
                displayedValues[i] = new OrderFlowTableValue((OrderFlowTableValueType)i, true);
            }
            // The rows are built before the base applies its own defaults, so the array already
            // exists when it runs.
            base.onSetDefaultValues();
        }

        protected override bool onCopyFrom(object other)
        {
            // The cast result is read only after the base copy succeeds. If the base rejects the
            // source, the method returns false before touching it.
            OrderFlowTableValues osource = other as OrderFlowTableValues;
            if (!base.onCopyFrom(other))
                return false;
            // The fields are set directly, so no change notices are raised for the copied
            // settings.
            showTable = osource.showTable;
            showCaptions = osource.showCaptions;
            tablePosition = osource.tablePosition;
            verticalMargin = osource.verticalMargin;
            // Each row is copied, so the two objects do not share row entries: changing a row's
            // Show on one, or freeing one, leaves the other as it is. No DisplayedValues change
            // is raised.
            displayedValues = osource.DisplayedValues.Select(value => new OrderFlowTableValue(value.Type, value.Show)).ToArray();
            return true;
        }

        /// <summary>
        /// Compares ShowTable, TablePosition and each row's Show flag by position. ShowCaptions and
        /// VerticalMargin are not compared, so two objects that differ only in those are equal.
        /// </summary>
        public bool Equals(OrderFlowTableValues other)
        {
            if (other == null)
                return false;
            if (other.ShowTable != ShowTable)
                return false;
            if (other.TablePosition != TablePosition)
                return false;
            // An object whose rows were released by Free never equals another object.
            if (other.displayedValues == null)
                return false;
            int vsize = (int)Enum.GetValues(typeof(OrderFlowTableValueType)).Length;
            // The other array must hold exactly one row per enum member and must match this
            // array's length before rows are compared slot by slot.
            if ((other.displayedValues.Length != vsize)
                || (other.displayedValues.Length != displayedValues.Length))
                return false;
            for (int i = 0; i < vsize; ++i)
            {
                // Only Show is compared, not Type. Rows line up because both arrays are built with
                // slot i holding type i.
                if(other.displayedValues[i].Show != displayedValues[i].Show)
                    return false;
            }
            return true;
        }
    }
}
