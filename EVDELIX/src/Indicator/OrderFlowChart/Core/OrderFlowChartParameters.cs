/*
 * Holds the user-adjustable settings of the order flow chart: trade placement, volume divider,
 * imbalance filtering and display, and ask/bid imbalance alerts with their sound file names. Each
 * setter except the two sound file ones stores a new value and calls OnPropertyChanged only when
 * the value differs from the current one. The constructor passes Product.OrderFlowChart to the
 * engine-parameter base, and onDefaultValues layers tick replay on top of the base defaults.
 */
using System;
using System.Linq;
using EVDELIX.Common;
using EVDELIX.Core;
using EVDELIX.Util.Converter;
using System.ComponentModel.DataAnnotations;

namespace EVDELIX.Indicator.OrderFlowChart.Core
{
    /// <summary>
    /// The generic argument binds these parameters to OrderFlowChartEngine through
    /// EngineParametersBase.
    /// </summary>
    internal class OrderFlowChartParameters : EngineParametersBase<OrderFlowChartEngine>
    {
        #region TradePlacementMode

        /// <summary>
        /// Starts as BidAsk until a different TradePlacementMode is assigned.
        /// </summary>
        private TradePlacementMode tradePlacementMode = TradePlacementMode.BidAsk;

        public TradePlacementMode TradePlacementMode
        {
            get { return tradePlacementMode; }
            set
            {
                // Comparing first means assigning the current value raises no change notification;
                // the other notifying properties here follow the same pattern.
                if (value != tradePlacementMode)
                {
                    tradePlacementMode = value;
                    OnPropertyChanged("TradePlacementMode");
                }
            }
        }

        #endregion
        #region VolumeDivider

        private int volumeDivider = 0;

        public int VolumeDivider
        {
            get { return volumeDivider; }
            set
            {
                if (value != volumeDivider)
                {
                    // Math.Max raises zero and negative input to 1, so setting -5 stores 1. The
                    // comparison above uses the raw value, so with the field at 1, assigning 0
                    // passes the check, stores Max(1, 0) = 1 again and still raises the
                    // notification.
                    volumeDivider = Math.Max(1, value);
                    OnPropertyChanged("VolumeDivider");
                }
            }
        }

        #endregion
        #region ImbalanceFilter

        private int imbalanceFilter = 20;

        public int ImbalanceFilter
        {
            get { return imbalanceFilter; }
            set
            {
                if (value != imbalanceFilter)
                {
                    imbalanceFilter = value;
                    OnPropertyChanged("ImbalanceFilter");
                }
            }
        }

        #endregion
        #region ImbalanceRatio

        private double imbalanceRatio = 1.5d;

        public double ImbalanceRatio
        {
            get { return imbalanceRatio; }
            set
            {
                // Doubles are compared exactly, so even a tiny difference such as 1.5 versus
                // 1.5000001 counts as a change and notifies.
                if (value != imbalanceRatio)
                {
                    imbalanceRatio = value;
                    OnPropertyChanged("ImbalanceRatio");
                }
            }
        }

        #endregion
        #region ShowImbalance

        private bool showImbalance = false;

        public bool ShowImbalance
        {
            get { return showImbalance; }
            set
            {
                if (value != showImbalance)
                {
                    showImbalance = value;
                    OnPropertyChanged("ShowImbalance");
                }
            }
        }

        #endregion


        #region AlertImbalanceFilter

        private int alertImbalanceFilter = 30;

        public int AlertImbalanceFilter
        {
            get { return alertImbalanceFilter; }
            set
            {
                if (value != alertImbalanceFilter)
                {
                    alertImbalanceFilter = value;
                    OnPropertyChanged("AlertImbalanceFilter");
                }
            }
        }

        #endregion
        #region AlertImbalanceAsk

        private bool alertAskImbalance = false;

        public bool AlertAskImbalance
        {
            get { return alertAskImbalance; }
            set
            {
                if (value != alertAskImbalance)
                {
                    alertAskImbalance = value;
                    OnPropertyChanged("AlertAskImbalance");
                }
            }
        }

        /// <summary>
        /// Only a file name, with no directory, is stored; this class does not resolve or open it.
        /// </summary>
        private string alertAskImbalanceSoundFile = @"Alert1.wav";

        public string AlertAskImbalanceSoundFile
        {
            get { return alertAskImbalanceSoundFile; }
            // Unlike the notifying setters, this one stores any value, null included, without
            // comparing and without calling OnPropertyChanged.
            set { alertAskImbalanceSoundFile = value; }
        }

        #endregion
        #region AlertImbalanceBid

        private bool alertBidImbalance = false;

        public bool AlertBidImbalance
        {
            get { return alertBidImbalance; }
            set
            {
                if (value != alertBidImbalance)
                {
                    alertBidImbalance = value;
                    OnPropertyChanged("AlertBidImbalance");
                }
            }
        }

        private string alertBidImbalanceSoundFile = @"Alert2.wav";

        public string AlertBidImbalanceSoundFile
        {
            get { return alertBidImbalanceSoundFile; }
            // Same as the ask sound file: stored as given and never announced through
            // OnPropertyChanged.
            set { alertBidImbalanceSoundFile = value; }
        }

        #endregion



        /// <summary>
        /// Defaults constructor
        /// </summary>
        public OrderFlowChartParameters()
            : base(Product.OrderFlowChart)
        {
        }

        /// <summary>
        /// default values override
        /// </summary>
        protected override void onDefaultValues()
        {
            // The base defaults run first so that the tick replay setting below overrides whatever
            // HistoricalDataSource they set.
            base.onDefaultValues();
            HistoricalDataSource = HistoricalDataSource.TickReplay;
        }
    }
}
