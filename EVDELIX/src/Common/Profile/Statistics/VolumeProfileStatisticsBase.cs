using System;
using NinjaTrader.NinjaScript;
using EVDELIX.Common;
using EVDELIX.Common.Profile;
using System.Threading;


namespace EVDELIX.Common.Profile.Statistics
{
    /// <summary>
    /// Base for statistics over a VolumeProfile. It owns its settings and result, and recalculates
    /// on demand, on a setting change or on the once-per-second timer.
    /// </summary>
    internal abstract class VolumeProfileStatisticsBase<TSettings, TResult> : ObjectBase, IVolumeProfileStatistics where TSettings : VolumeProfileStatisticsSettingsBase, IProfileStatisticsSettings where TResult : class, IProfileStatisticsResult
    {
        private readonly object syncSettings;
        private VolumeProfileDataType dataType;
        private long lastProcessedTimestamp;
        private int secondsSinceLastRecalculation;
        protected bool createdNewSettings;

        /// <summary>
        /// Gets statistics type.
        /// </summary>
        public abstract VolumeProfileStatisticsType Type { get; }

        /// <summary>
        /// Gets settings.
        /// </summary>
        public TSettings Settings { get; private set; }

        /// <summary>
        /// Gets parent profile.
        /// </summary>
        public VolumeProfile Parent { get; private set; }

        /// <summary>
        /// Gets value indicating whether instance is recalculating.
        /// </summary>
        public bool IsRecalculating { get; private set; }

        /// <summary>
        /// Gets value indicating whether instance is valid.
        /// </summary>
        public bool IsValid { get { return Parent != null && Parent.Engine != null && Parent.Engine.IsValid && Settings != null && Result != null && !IsRecalculating && onIsValid(); } }

        /// <summary>
        /// Gets value indicating whether result data contains total volume data.
        /// </summary>
        public bool HasTotal { get { return DataType.HasFlag(VolumeProfileDataType.Total); } }

        /// <summary>
        /// Gets value indicating whether result data contains bid volume data.
        /// </summary>
        public bool HasBid { get { return DataType.HasFlag(VolumeProfileDataType.Bid); } }

        /// <summary>
        /// Gets value indicating whether result data contains ask volume data.
        /// </summary>
        public bool HasAsk { get { return DataType.HasFlag(VolumeProfileDataType.Ask); } }

        /// <summary>
        /// Gets statistics result.
        /// </summary>
        public TResult Result { get; private set; }

        /// <summary>
        /// Gets or sets data type.
        /// </summary>
        public VolumeProfileDataType DataType 
        { 
            get { return dataType; }
            set
            {
                if (value != dataType)
                {
                    dataType = value;

                    // The old result is cleared before being replaced so that no data from the
                    // previous side selection remains.
                    if (Result != null)
                        Result.Clear();
                    
                    CreateResult();
                    // A data type change always forces a full pass, whatever the profile timestamp
                    // says.
                    Recalculate(true);
                }
            }
        }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="settings"></param>
        protected VolumeProfileStatisticsBase(VolumeProfile parent, TSettings settings, VolumeProfileDataType dataType = VolumeProfileDataType.Total)
        {
            syncSettings = new object();

            if (parent == null)
                throw new ArgumentNullException("parent");

            Parent = parent;

            // None means take every side the parent profile carries. Any other value is masked to
            // the parent's sides, e.g. Total|Bid against a parent with Total|Ask gives Total.
            this.dataType = (dataType == VolumeProfileDataType.None ? parent.DataType : dataType & parent.DataType);
            
            // onCreateSettings decides whether the given settings are used or replaced, and it may
            // set createdNewSettings. SetSettings then creates the result and recalculates, so the
            // CreateResult call below runs only when no result was created there.
            SetSettings(onCreateSettings(settings));
            if (Result == null)
                CreateResult();
        }

        /// <summary>
        /// Releases all resource used by this object.
        /// </summary>
        internal override void Free()
        {
            // The timer subscription is removed first so that no tick runs against the fields
            // cleared below.
            OneSecondTimer.Instance.Tick -= new OnSecondTimerHandler(Timer_Tick);

            UnregisterChildObject(Settings);
            // Same ownership rule as in SetSettings: only settings this instance created are
            // freed.
            if (createdNewSettings)
                Disposer.FreeObject(Settings);

            Disposer.FreeObject(Result);

            Settings = null;
            Result = null;
            Parent = null;

            base.Free();
        }

        // to be overridden: reacting to changes of property(could effect recalculation)
        protected virtual bool onPropertyChanged(string property) { return false; }

        /// <summary>
        /// Called when instance is clearing.
        /// </summary>
        protected virtual void onClear() { }

        /// <summary>
        /// Called when instance is validating.
        /// </summary>
        /// <returns></returns>
        protected virtual bool onIsValid() { return true; }

        /// <summary>
        /// Called before recalculation to determine if we should recalculate.
        /// </summary>
        /// <param name="force"></param>
        /// <returns></returns>
        protected virtual bool onCanRecalculate(bool force) { return true; }

        /// <summary>
        /// Sets statistics configuration.
        /// </summary>
        /// <param name="settings"></param>
        public void SetSettings(TSettings settings)
        {
            lock (syncSettings)
            {
                if (Settings != null)
                {
                    // The handler is removed before the old settings are freed, so no tick reaches
                    // settings that have been released.
                    OneSecondTimer.Instance.Tick -= new OnSecondTimerHandler(Timer_Tick);

                    UnregisterChildObject(Settings);
                    // Settings are freed only when createdNewSettings is set. Caller-supplied
                    // settings stay owned by the caller.
                    if (createdNewSettings)
                        Disposer.FreeObject(Settings);

                    Settings = null;
                    createdNewSettings = false;
                }

                if (settings != null)
                {
                    Settings = settings;
                    RegisterChildObject(Settings, "Settings");

                    // The handler is added once per assigned settings object, after the previous
                    // one was removed, so the timer never holds two subscriptions for this
                    // instance.
                    OneSecondTimer.Instance.Tick += new OnSecondTimerHandler(Timer_Tick);
                }
            }

            // Result creation and recalculation happen outside syncSettings, so timer ticks are
            // not blocked for the length of a recalculation.
            if (Settings != null)
            {
                CreateResult();
                Recalculate(true);
            }
        }

        /// <summary>
        /// Called when a property is changed.
        /// </summary>
        /// <param name="propertyName"></param>
        protected override void onPropertyChangedHandler(string propertyName)
        {
            base.onPropertyChangedHandler(propertyName);

            // Only properties that the subclass reports as relevant trigger a forced
            // recalculation.
            if (onPropertyChanged(propertyName))
                Recalculate(true);
        }

        /// <summary>
        /// Called when timer occurs.
        /// </summary>
        /// <param name="args"></param>
        private void Timer_Tick(OneSecondTimerEventArgs args)
        {
            object sync = syncSettings;
            bool lockTaken = false;

            // The validity check runs before the lock, so no seconds are counted while the
            // instance is invalid or recalculating.
            if (!IsValid)
                return;

            secondsSinceLastRecalculation++;

            try
            {
                // Lock order is syncSettings then, through Recalculate, Parent.Sync. SetSettings
                // takes syncSettings alone.
                Monitor.Enter(sync, ref lockTaken);

                if (Settings != null && Settings.RecalculationSource == VolumeProfileStatisticsRecalculationSource.Timer && secondsSinceLastRecalculation >= Settings.RecalculationInterval)
                {
                    // Only intervals of 30 seconds or more may run on the thread pool. Shorter
                    // ones recalculate on the timer thread while syncSettings is held.
                    if (Settings.CallTimerRecalculationInThread && Settings.RecalculationInterval >= 30)
                        ThreadPool.QueueUserWorkItem(new WaitCallback(RecalculateInTimer));
                    else
                        Recalculate(true);
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(sync);
            }
        }

        /// <summary>
        /// Creates result.
        /// </summary>
        protected void CreateResult()
        {
            // The previous result is emptied before it is dropped so that a caller still holding
            // it sees no stale data.
            if (Result != null)
            {
                Result.Clear();
                Result = null;
            }

            Result = onCreateResult();
        }

        /// <summary>
        /// Creates data source instance.
        /// </summary>
        /// <param name="deepCopy"></param>
        /// <returns></returns>
        protected IVolumeProfileStatisticsDataSource CreateStatisticsDataSource(bool deepCopy = false)
        {
            return onCreateDataSource(deepCopy);
        }

        /// <summary>
        /// Called on result is being cleared.
        /// </summary>
        public void Clear()
        {
            secondsSinceLastRecalculation = 0;
            
            // Result must be non-null here. Clear is reached from Recalculate even before validity
            // is checked.
            Result.Clear();
            onClear();
        }

        /// <summary>
        /// Gets value indicating whether instance can be recalculated.
        /// </summary>
        /// <param name="force"></param>
        /// <returns></returns>
        public bool CanRecalculate(bool force)
        {
            return IsValid && onCanRecalculate(force);
        }

        /// <summary>
        /// Recalculate.
        /// </summary>
        /// <param name="force"></param>
        public void Recalculate(bool force = false)
        {
            // A pass already in progress is left to finish. Otherwise the result is cleared before
            // any other check, so an invalid instance, an empty profile or
            // a skipped unforced pass all leave an empty result.
            if (IsRecalculating)
                return;

            Clear();

            if (!IsValid || IsRecalculating)
                return;

            // The parent lock is held only for the emptiness and timestamp checks. onRecalculate
            // later runs under the data source's own lock instead.
            object sync = Parent.Sync;
            bool lockTaken = false;

            IVolumeProfileStatisticsDataSource dataSource = null;

            try
            {
                Monitor.Enter(sync, ref lockTaken);
                
                if (Parent.Count == 0)
                    return;

                // Unless forced, skip the pass when the profile has not changed since the last
                // processed change, e.g. LastChangeTimestamp 100 against lastProcessedTimestamp
                // 120. Equal stamps still recalculate.
                if (!force && Parent.LastChangeTimestamp < lastProcessedTimestamp)
                    return;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(sync);
            }

            try
            {
                // While this flag is set, IsValid is false, so the timer skips this instance and a
                // nested Recalculate returns early.
                IsRecalculating = true;

                dataSource = CreateStatisticsDataSource(false);

                lock (dataSource.Sync)
                    onRecalculate(dataSource, force);
            }
            catch (Exception e)
            {
                _WriteError(e);
            }
            finally
            {
                // The timestamp is read again after onRecalculate, so changes made during the pass
                // count as processed. The stamp and the second counter are updated even when
                // onRecalculate throws.
                lastProcessedTimestamp = Parent.LastChangeTimestamp;
                secondsSinceLastRecalculation = 0;
                IsRecalculating = false;

                if (dataSource != null)
                    dataSource.Clear();

                dataSource = null;
            }
        }

        private void RecalculateInTimer(object sync)
        {
            if (Result == null || IsRecalculating)
                return;

            Clear();

            if (!IsValid || IsRecalculating)
                return;

            // Parent.Count is read without Parent.Sync here, unlike in Recalculate.
            if (Parent.Count == 0)
            {
                Clear();
                return;
            }

            IVolumeProfileStatisticsDataSource dataSource = null;

            try
            {
                IsRecalculating = true;

                // A deep copy is requested here because this path takes no parent lock before
                // reading the profile.
                dataSource = CreateStatisticsDataSource(true);

                lock (dataSource.Sync)
                    onRecalculate(dataSource, true);
            }
            catch (Exception e)
            {
                _WriteError(e);
            }
            finally
            {
                lastProcessedTimestamp = Parent.LastChangeTimestamp;
                secondsSinceLastRecalculation = 0;
                IsRecalculating = false;

                if (dataSource != null)
                    dataSource.Clear();

                dataSource = null;
            }
        }

        // to be overridden: create result object
        protected abstract TResult onCreateResult();

        // to be overridden: create settings object
        protected abstract TSettings onCreateSettings(TSettings settings);

        // to be overridden: create data source
        protected abstract IVolumeProfileStatisticsDataSource onCreateDataSource(bool deepCopy = false);

        // to be overridden: recalculate
        protected abstract void onRecalculate(IVolumeProfileStatisticsDataSource dataSource, bool force = false);
    }
}
