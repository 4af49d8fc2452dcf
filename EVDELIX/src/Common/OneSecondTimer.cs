namespace EVDELIX.Common
{
    using System;
    using System.Timers;
    using EVDELIX.Util;

    internal delegate void OnSecondTimerHandler(OneSecondTimerEventArgs e);

    /// <summary>
    /// Represents a time that occurs each second. Handles minor time drifting so the event guarantee to fire on each second begining.
    /// </summary>
    internal class OneSecondTimer : LoggableObjectBase
    {
        /// <summary>
        /// An object used to provide thread-safe singleton access.
        /// </summary>
        private static object instanceLock = new object();

        /// <summary>
        /// Object used to provide thread safe event subscription.
        /// </summary>
        private object lockObject;

        /// <summary>
        /// The object state.
        /// </summary>
        private object stateObject;

        /// <summary>
        /// The timer id
        /// </summary>
        private string timerId;

        /// <summary>
        /// The timer.
        /// </summary>
        private Timer timer;

        /// <summary>
        /// The DateTime when the timer is expected to fire.
        /// </summary>
        private DateTime expectedTime;

        /// <summary>
        /// A bool indicating if the timer has been started.
        /// </summary>
        private bool isActive;

        /// <summary>
        /// A bool indicating whether the timer was initialized and set to the correct interval.
        /// </summary>
        private bool timerInitialized;

        /// <summary>
        /// The instance.
        /// </summary>
        private static OneSecondTimer instance;

        /// <summary>
        /// Gets the static instance.
        /// </summary>
        public static OneSecondTimer Instance
        {
            // The lock only guards creation, so two threads calling at once still get one
            // instance; the return below reads the field outside the lock.
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new OneSecondTimer();
                    }
                }

                return instance;
            }
        }

        public event OnSecondTimerHandler Tick;

        /// <summary>
        /// Starts the timer processing.
        /// </summary>
        public void Start()
        {
            if (isActive)
            {
                // move on timer already started.
                return;
            }
            else
            {
                // The first interval is set so the first tick lands just after the next whole
                // second, e.g. at 10:00:00.400 it waits about 601 ms for 10:00:01.001.
                DateTime now = DateTime.Now;
                this.timer = new Timer();
                // A one-shot timer fires once at that boundary, and the handler then switches it
                // to repeating.
                this.timer.AutoReset = false;

                // this only initializes after first real tick fires.
                this.timer.Elapsed += new ElapsedEventHandler(this.OnTimerElapsedHandler);

                DateTime secondsTime = GetSecondsTime(now);

                this.expectedTime = secondsTime.AddSeconds(1).AddMilliseconds(1);
                // Milliseconds is only the millisecond part of the TimeSpan, so it stays within 0
                // to 999, and the floor of 1 keeps the interval above zero.
                this.timer.Interval = Math.Max(1, this.expectedTime.Subtract(DateTime.Now).Milliseconds);
                this.isActive = true;

                this.timerInitialized = false;
                this.timer.Start();
            }

            this._WriteDebug(string.Format(Properties.Resources.Format_SecondsTimerStarted, this.timerId), Features.FeatureDetail.None);
        }

        /// <summary>
        /// Stops the timer from processing.
        /// </summary>
        public void Stop()
        {
            if (this.isActive)
            {
                if (this.timer != null)
                {
                    this.timer.Stop();
                    this.timer.Dispose();
                    this.timer = null;
                }

                // Clearing the shared instance lets the next Instance call build a new timer
                // rather than reuse a stopped one.
                instance = null;
                this.timerInitialized = false;
                this.isActive = false;
            }
            else
            {
                return;
            }

            this._WriteDebug(string.Format(Properties.Resources.Format_SecondsTimerStopped, this.timerId), Features.FeatureDetail.None);
        }

        /// <summary>
        /// Internal time elapsed event.
        /// </summary>
        private void OnTimerElapsedHandler(object sender, ElapsedEventArgs e)
        {
            // The event time is the signal time cut down to whole seconds, so subscribers see e.g.
            // 10:00:01 and not 10:00:01.003.
            DateTime clockTime = GetSecondsTime(e.SignalTime);
            bool showDataBreak = false;

            // the first tick switches the timer to a repeating one second interval.
            if (!this.timerInitialized)
            {
                this.timer.Interval = 1000;
                this.timer.AutoReset = true;
                this.timer.Start();
                this.timerInitialized = true;
            }

            DateTime now = DateTime.Now;
            DateTime secondsTime = GetSecondsTime(now);
            DateTime startTime = secondsTime.AddSeconds(1);

            // A gap of more than one whole second between the expected and the actual boundary
            // means ticks were missed, and this is reported as a data break.
            TimeSpan diff = secondsTime.Subtract(this.expectedTime);

            if (diff.Seconds > 1)
            {
                // major data break 
                showDataBreak = true;
            }

            // Each tick resets the interval to land on the next whole second, which corrects
            // drift, e.g. firing at 10:00:01.030 gives an interval of about 970 ms.
            diff = startTime.Subtract(DateTime.Now);

            var ms = diff.Milliseconds;
            // When the remainder is zero or negative the previous interval stays in place, since a
            // timer interval must be positive.
            if (ms > 0)
            {
                this.timer.Interval = ms;
            }

            expectedTime = startTime;

            this.callTick(clockTime, showDataBreak);
        }

        /// <summary>
        /// Tells the subscribers a timer tick has occurred.
        /// </summary>
        private void callTick(DateTime time, bool dataBreak)
        {
            // Copying the delegate first keeps it from going null between the check and the call
            // if a subscriber leaves on another thread.
            var tick = this.Tick;

            if (tick != null)
            {
                tick(new OneSecondTimerEventArgs(time, dataBreak, NTUtil.IsConnectedLiveData(), this.timerId));
            }
        }

        /// <summary>
        /// Gets the time now.
        /// </summary>
        /// <returns></returns>
        public static DateTime GetTimeNow()
        {
            return GetSecondsTime(DateTime.Now);
        }

        /// <summary>
        /// Converts time to a clean seconds boundary.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns></returns>
        public static DateTime GetSecondsTime(DateTime time)
        {
            // Dropping the milliseconds and ticks gives the start of the current second, and the
            // result is always marked as local time.
            return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, DateTimeKind.Local);
        }
    }
}
