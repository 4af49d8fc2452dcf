/*
 * Keeps one lazily created instance that wraps a System.Timers.Timer and passes each tick's signal
 * time on through its own Elapsed event. Start attaches the tick handler and starts the timer only
 * when a timer exists and is not yet running. Stop detaches the handler and stops the timer only
 * while it is running. The finalizer stops the timer and then disposes it.
 */
using Gui = NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Chart;
using EVDELIX.Common;
using SharpDX;
using SharpDX.Direct2D1;
using System;
using System.Windows;

namespace EVDELIX.Core.Render
{
    internal delegate void RenderTimerElapsedHandler(DateTime time);

    internal class RenderTimer : LoggableObjectBase
    {
        public event RenderTimerElapsedHandler Elapsed;

        /// <summary>
        /// Creates the instance on the first read and returns that same object on later reads.
        /// </summary>
        public static RenderTimer Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new RenderTimer();
                }

                return instance;
            }
        }

        ~RenderTimer()
        {
            Stop();

            if (timer != null)
            {
                timer.Dispose();
            }

            timer = null;
        }        

        public void Start()
        {
            if (timer != null)
            {
                // Checking Enabled first keeps repeated Start calls from attaching the handler
                // more than once.
                if (!timer.Enabled)
                {
                    _WriteDebug("Timer was not intantiated yet.", EVDELIX.Common.Features.FeatureDetail.None);
                    timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerElapsedEventHandler);
                    timer.Start();
                }
            }
        }

        public void Stop()
        {
            if (timer != null)
            {
                if (timer.Enabled)
                {
                    // A newly built delegate still removes the one added in Start, because
                    // delegates compare equal by target and method.
                    timer.Elapsed -= new System.Timers.ElapsedEventHandler(OnTimerElapsedEventHandler);
                    timer.Stop();
                    _WriteDebug("Timer was already stopped.", EVDELIX.Common.Features.FeatureDetail.None);
                }
            }
        }

        private void OnTimerElapsedEventHandler(object sender, System.Timers.ElapsedEventArgs e)
        {
            callElapsedEvent(e.SignalTime);
        }

        private void callElapsedEvent(DateTime time)
        {
            // Copying Elapsed to a local keeps a subscriber that leaves between the null check and
            // the call from causing a null reference.
            RenderTimerElapsedHandler handler = Elapsed;

            if (handler != null)
            {
                handler(time);
            }
        }

        private System.Timers.Timer timer;
        private static RenderTimer instance;
    }
}
