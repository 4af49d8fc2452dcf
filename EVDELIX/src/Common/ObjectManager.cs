/*
 * Counts live instances per full type name, but only when the memory feature is enabled. The
 * BasicObjectBase constructor reaches the single shared instance through Instance and calls
 * RegisterObject, which adds one to that type's count; UnregisterObject subtracts one.
 * PrintAllReferences turns the counts into a table, logs it and returns it. All three methods lock
 * the same dictionary with Monitor while they touch it.
 */
using NinjaTrader.NinjaScript;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using static EVDELIX.Common.Features;

namespace EVDELIX.Common
{
    /// <summary>
    /// ObjectManager is used for tracing memory allocations in Features.Memory.IsEnabled feature only.
    /// </summary>
    internal class ObjectManager
    {
        #region Properties

        /// <summary>
        /// Maps a full type name to registrations minus unregistrations; a key is removed when its
        /// count reaches zero, so every stored count is at least 1.
        /// </summary>
        private SortedDictionary<string, int> createdObjects;
        /// <summary>
        /// Read once, when the singleton is built; later changes to the feature setting do not
        /// affect this instance.
        /// </summary>
        private bool featureEnabled = false;
        /// <summary>
        /// Set by each register or unregister that updates a count and cleared by
        /// PrintAllReferences, so a caller can skip printing when nothing changed.
        /// </summary>
        public bool IsChangedSinceLastPrint { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = false;

        #endregion

        #region Singleton pattern - ensures better performance and keeps code clean when Features.Memory.IsEnabled is disabled

        /// <summary>
        /// Created on first access in Instance, which is
        /// normally the first BasicObjectBase constructor call.
        /// </summary>
        private static ObjectManager instance;

        /// <summary>
        /// Default Singleton Constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ObjectManager()
        {
            createdObjects = new SortedDictionary<string, int>();

            featureEnabled = Features.Instance.Memory.IsEnabled;
        }

        /// <summary>
        /// Create an instance of the ObjectManager object if it was not created already.
        /// </summary>
        public static ObjectManager Instance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The instance is built on first access, which also reads the feature flag and
                // creates the empty dictionary.
                if (instance == null)
                    instance = new ObjectManager();

                return instance;
            }
        }

        #endregion

        #region Object creation (EVDELIX specific class instances only are tracked for memory leak detection)

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T CreateInstance<T>() where T : class
        {
            return (T)Activator.CreateInstance(typeof(T));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T CreateInstance<T>(object[] args) where T : class
        {
            return (T)Activator.CreateInstance(typeof(T), args);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RegisterObject(object obj)
        {
            // When the feature is off, the method returns before any lookup or locking, so
            // tracking costs only this check.
            if (!featureEnabled)
                return;

            if (obj == null)
                return;

            string fullClassName = obj.GetType().FullName;

            SortedDictionary<string, int> dictionary = createdObjects;
            bool lockTaken = false;

            try
            {
                // Enter sets lockTaken only once the lock is held, so the finally block releases
                // only a lock that was actually acquired.
                System.Threading.Monitor.Enter(dictionary, ref lockTaken);

                // A new type name starts at 0 and is then incremented; two registrations of the
                // same type give a count of 2.
                if (!createdObjects.ContainsKey(fullClassName))
                    createdObjects.Add(fullClassName, 0);

                createdObjects[fullClassName] += 1;

                IsChangedSinceLastPrint = true;
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(dictionary);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UnregisterObject(object obj)
        {
            if (!featureEnabled)
                return;

            if (obj == null)
                return;

            string fullClassName = obj.GetType().FullName;

            SortedDictionary<string, int> dictionary = createdObjects;
            bool lockTaken = false;

            try
            {
                System.Threading.Monitor.Enter(dictionary, ref lockTaken);

                // Unregistering a type that has no entry changes nothing; returning here still
                // runs the finally block, so the lock is released.
                if (!createdObjects.ContainsKey(fullClassName))
                    return;

                createdObjects[fullClassName] -= 1;

                // For example, a count going from 1 to 0 removes the key, so the printout lists
                // only types with live instances.
                if (createdObjects[fullClassName] == 0)
                    createdObjects.Remove(fullClassName);

                IsChangedSinceLastPrint = true;
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(dictionary);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string PrintAllReferences()
        {
            var str = "\n";

            SortedDictionary<string, int> dictionary = createdObjects; // copy locally for full synchronization possibility
            bool lockTaken = false;

            try
            {
                System.Threading.Monitor.Enter(dictionary, ref lockTaken);
                foreach (var key in createdObjects.Keys)
                {
                    // Each row is the type name left-aligned in 60 characters, then a tab, then
                    // the count.
                    str += (String.Format("{0, -60}\t{1}\n", key, createdObjects[key]));
                }

                // Cleared while the lock is held, so a change made after this snapshot sets the
                // flag again and is not lost.
                IsChangedSinceLastPrint = false;
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(dictionary);
            }

            str += ("\n");

            Logger.Instance.DebugAndPrint(str, FeatureDetail.SystemInfo, PrintTo.OutputTab2, true);

            return str;
        }

        #endregion
    }
}
