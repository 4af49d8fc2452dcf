/*
 * Keeps objects that have each been registered with a release delegate and a due time, and runs
 * each delegate once that time has passed. Start hooks a one-second timer, and only ticks whose
 * seconds value is a multiple of five run a release pass. Stop unhooks the timer and then forces
 * release of every remaining entry, whatever its due time. Every method locks on the list itself,
 * so registration, queries and release passes never overlap.
 */
using NinjaTrader.NinjaScript;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using static EVDELIX.Common.Features;

namespace EVDELIX.Common
{
    internal partial class SourcesToReleaseCollector
    {
        /// <summary>
        /// The list object is also the lock target for every method, so it must never be
        /// reassigned.
        /// </summary>
        private List<ObjectToRelease> sourcesObjectsToRelease;

        private partial class ObjectToRelease : BasicObjectBase
        {
            public object SourceObject { get; private set; }
            public LateReleaseMethod Method { get; private set; }
            public DateTime Time { get; private set; }

            public ObjectToRelease(object sourceObject, LateReleaseMethod method, DateTime time)
            {
                SourceObject = sourceObject;
                Method = method;
                Time = time;
            }

            /// <summary>
            /// Drops the references so the wrapper no longer holds the released object or its
            /// delegate once the entry is removed from the list.
            /// </summary>
            internal override void Free()
            {
                SourceObject = null;
                Method = null;
                base.Free();
            }
        }

        #region instance

        private static SourcesToReleaseCollector instance;

        /// <summary>
        /// The single instance is created on first access.
        /// </summary>
        public static SourcesToReleaseCollector Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SourcesToReleaseCollector();
                }
                return instance;
            }
        }

        private SourcesToReleaseCollector()
        {
            sourcesObjectsToRelease = new List<ObjectToRelease>();
        }

        #endregion

        #region timer

        /// <summary>
        /// Each call adds another subscription, so calling it twice would run the check twice per
        /// tick.
        /// </summary>
        public void Start()
        {
            OneSecondTimer.Instance.Tick += OnTimerTickHandler;
        }

        public void Stop()
        {
            OneSecondTimer.Instance.Tick -= OnTimerTickHandler;
            // Passing true releases every entry, including those whose due time is still ahead.
            TryToRelaseAllSources(DateTime.Now, true);
        }

        private void OnTimerTickHandler(OneSecondTimerEventArgs args)
        {
            DateTime now = args.Time;
            // A tick at second 10 runs a pass and a tick at second 7 does not, so an entry due at
            // second 6 waits until second 10, up to about five seconds late.
            if (now.Second % 5 == 0)
            {
                TryToRelaseAllSources(args.Time);
            }
        }

        #endregion

        #region Properties

        public int GetRemainingCount()
        {
            object lockObj = null;
            bool lockTaken = false;
            try
            {
                lockObj = sourcesObjectsToRelease;
                // The ref flag is set only if the lock is actually acquired, so the finally block
                // exits only a lock this call holds.
                Monitor.Enter(lockObj, ref lockTaken);

                return sourcesObjectsToRelease.Count();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(lockObj);
            }
        }

        public bool Contains(object sourceObj)
        {
            if (sourceObj == null)
            {
                return false;
            }
            object lockObj = null;
            bool lockTaken = false;
            try
            {
                lockObj = sourcesObjectsToRelease;
                Monitor.Enter(lockObj, ref lockTaken);
                // On object operands, == compares references, so a different instance that is
                // equal by value is not found.
                return sourcesObjectsToRelease.Any(o => o.SourceObject == sourceObj);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(lockObj);
            }
        }

        #endregion Properties

        #region method

        public void Register(object sourceObj, LateReleaseMethod method, DateTime time)
        {
            if (sourceObj == null || method == null)
            {
                return;
            }
            // The name is read before taking the lock and is used only for the log line; a null
            // result is logged as "NULL".
            string name = (string)Binding.GetProperty(sourceObj, "Name") ?? "NULL";
            object lockObj = null;
            bool lockTaken = false;
            try
            {
                lockObj = sourcesObjectsToRelease;
                Monitor.Enter(lockObj, ref lockTaken);
                // Contains takes the same lock again, which Monitor allows because it is
                // reentrant. When the object is already registered, the call does nothing, so the
                // earlier method and due time are kept.
                if (!Contains(sourceObj))
                {
                    sourcesObjectsToRelease.Add(new ObjectToRelease(sourceObj, method, time));
                    Logger.Instance.DebugAndPrint(string.Format("Should be already freed: {0} at {1}, all: {2}", name, time, sourcesObjectsToRelease.Count()), FeatureDetail.SourceToRelease);
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(lockObj);
            }
        }

        private void TryToRelaseAllSources(DateTime time, bool forced = false)
        {
            object lockObj = null;
            bool lockTaken = false;
            try
            {
                lockObj = sourcesObjectsToRelease;
                Monitor.Enter(lockObj, ref lockTaken);
                // Walking from the end keeps RemoveAt(i) from shifting entries that have not been
                // visited yet.
                for (int i = sourcesObjectsToRelease.Count() - 1; i >= 0; --i)
                {
                    ObjectToRelease sourceObj = sourcesObjectsToRelease[i];
                    string name;
                    if (forced || time >= sourceObj.Time)
                    {
                        name = (string)Binding.GetProperty(sourceObj.SourceObject, "Name") ?? "NULL";
                        // The remaining count is taken before removal, so it still includes this
                        // entry.
                        Logger.Instance.DebugAndPrint(string.Format("Source object released: {0}, remain: {1}", name, sourcesObjectsToRelease.Count()), FeatureDetail.SystemInfo);
                        LateReleaseMethod method = sourceObj.Method;
                        if (method != null)
                        {
                            // The delegate runs while the lock is held, so other callers wait for
                            // it. If it throws, this entry is neither freed nor removed, and the
                            // pass stops.
                            method.Invoke();
                        }
                        sourceObj.Free();
                        sourcesObjectsToRelease.RemoveAt(i);
                    }
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(lockObj);
            }
        }

        #endregion

    }
}
