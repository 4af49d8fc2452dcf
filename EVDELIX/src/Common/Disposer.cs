using NinjaTrader.NinjaScript;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace EVDELIX.Common
{
    /// <summary>
    /// Disposable object related Extensions methods for various types.
    /// </summary>
    internal static class Disposer
    {
        /// <summary>
        /// Free single object by calling <code>freeFunc</code> and <code>obj.Free()</code>. Method is type safe as obj type is type T. System.Object is not assumed.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="freeFunc"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FreeObject<T>(this T obj, Action<T> freeFunc = null)
        {
            // For a value type T this check is always false, so structs always go on to freeFunc.
            if (obj == null)
                return;

            // freeFunc runs before Free, so it still sees the object with its resources intact.
            freeFunc?.Invoke(obj);

            // call this even if freeFunc is given and can be null
            if (typeof(BasicObjectBase).IsAssignableFrom(typeof(T)))
                (obj as BasicObjectBase).Free();
        }

        /// <summary>
        /// Free single object by calling <code>freeFunc</code> and <code>obj.Free()</code>. Method is type safe as obj type is type T. System.Object is not assumed.
        /// Set object reference to null after dispose.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="freeFunc"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FreeAndNullObject<T>(ref T obj, Action<T> freeFunc = null) where T : class
        {
            if (obj == null)
                return;

            freeFunc?.Invoke(obj);

            // call this even if freeFunc is given and can be null
            if (typeof(BasicObjectBase).IsAssignableFrom(typeof(T)))
                (obj as BasicObjectBase).Free(); // also call free on objects that are freed by freeFunc, object must be freed itself

            obj = null;
        }

        /// <summary>
        /// Dispose all objects in ICollection and remove all member instances after dispose.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="objs"></param>
        /// <param name="freeFunc"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FreeCollection<T>(this ICollection<T> objs, Action<T> freeFunc = null)
        {
            if (objs == null)
                return;

            // freeFunc must not add to or remove from objs, or the enumeration throws.
            foreach (var obj in objs)
            {
                FreeObject(obj, freeFunc);
            }

            // A read-only collection keeps its items. They have still been freed, so they must not
            // be used afterwards.
            if (!objs.IsReadOnly)
                objs.Clear();

            // For clarification: no aggFreeFunc for ICollection, set objs = null after this call.
        }

        /// <summary>
        /// Dispose all objects in ICollection, remove all member instances after dispose and set ICollection instance to null after dispose.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="objs"></param>
        /// <param name="freeFunc"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FreeAndNullCollection<T>(ref ICollection<T> objs, Action<T> freeFunc = null)
        {
            if (objs == null)
                return;

            foreach (var obj in objs)
            {
                FreeObject(obj, freeFunc);
            }

            if (!objs.IsReadOnly)
                objs.Clear();

            // This nulls only the variable passed by ref. Other references to the same collection
            // still see it, emptied unless it is read-only.
            objs = null;
        }

        /// <summary>
        /// Dispose all keys and objects in Dictionary and remove all member instances after dispose.
        /// </summary>
        /// <typeparam name="K"></typeparam>
        /// <typeparam name="V"></typeparam>
        /// <param name="dict"></param>
        /// <param name="freeKeyFunc"></param>
        /// <param name="freeValueFunc"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FreeDictionary<K, V>(IDictionary<K, V> dict, Action<K> freeKeyFunc = null, Action<V> freeValueFunc = null)
        {
            if (dict == null)
                return;

            // Values are freed before keys, so a value's free logic can still use a key that is
            // not yet freed.
            foreach (KeyValuePair<K, V> kVPairColumnKeyBar in dict)
            {
                FreeObject(kVPairColumnKeyBar.Value, freeValueFunc);
                FreeObject(kVPairColumnKeyBar.Key, freeKeyFunc);
            }

            // A read-only dictionary keeps its freed entries.
            if (!dict.IsReadOnly)
                dict.Clear();

            // For clarification: no aggFreeFunc for dictionary, set dict = null after this call.
        }

        /// <summary>
        /// Dispose all keys and objects in Dictionary, remove all member instances after dispose and set Dictionary instance to null after dispose.
        /// </summary>
        /// <typeparam name="K"></typeparam>
        /// <typeparam name="V"></typeparam>
        /// <param name="dict"></param>
        /// <param name="freeKeyFunc"></param>
        /// <param name="freeValueFunc"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FreeAndNullDictionary<K, V>(ref IDictionary<K, V> dict, Action<K> freeKeyFunc = null, Action<V> freeValueFunc = null)
        {
            if (dict == null)
                return;

            foreach (KeyValuePair<K, V> kVPairColumnKeyBar in dict)
            {
                FreeObject(kVPairColumnKeyBar.Value, freeValueFunc);
                FreeObject(kVPairColumnKeyBar.Key, freeKeyFunc);
            }

            if (!dict.IsReadOnly)
                dict.Clear();

            // This nulls only the caller's variable passed by ref.
            dict = null;
        }

        /// <summary>
        /// Dispose all keys and all values of values in Dictionary and remove all member instances after dispose.
        /// </summary>
        /// <typeparam name="K"></typeparam>
        /// <typeparam name="T"></typeparam>
        /// <param name="dict"></param>
        /// <param name="freeKeyFunc"></param>
        /// <param name="freeValueFunc"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FreeDictionary<K, T>(IDictionary<K, ICollection<T>> dict, Action<K> freeKeyFunc = null, Action<T> freeValueFunc = null)
        {
            if (dict == null)
                return;

            foreach (KeyValuePair<K, ICollection<T>> kVPairColumnKeyBar in dict)
            {
                // Each inner collection's items are freed with freeValueFunc before its key is
                // freed with freeKeyFunc.
                FreeCollection(kVPairColumnKeyBar.Value, freeValueFunc);
                kVPairColumnKeyBar.Value.Clear();

                FreeObject(kVPairColumnKeyBar.Key, freeKeyFunc);
            }

            if (!dict.IsReadOnly)
                dict.Clear();

            // For clarification: no aggFreeFunc for dictionary, set dict = null after this call.
        }

        /// <summary>
        /// Dispose all keys and all values of values in Dictionary, remove all member instances after dispose and set Dictionary instance to null after dispose.
        /// </summary>
        /// <typeparam name="K"></typeparam>
        /// <typeparam name="T"></typeparam>
        /// <param name="dict"></param>
        /// <param name="freeKeyFunc"></param>
        /// <param name="freeValueFunc"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FreeAndNullDictionary<K, T>(ref IDictionary<K, ICollection<T>> dict, Action<K> freeKeyFunc = null, Action<T> freeValueFunc = null)
        {
            // This overload handles dictionaries whose values are collections. Each item in them
            // is freed, not just the collection object.
            if (dict == null)
                return;

            foreach (KeyValuePair<K, ICollection<T>> kVPairColumnKeyBar in dict)
            {
                FreeCollection(kVPairColumnKeyBar.Value, freeValueFunc);
                kVPairColumnKeyBar.Value.Clear();

                FreeObject(kVPairColumnKeyBar.Key, freeKeyFunc);
            }

            if (!dict.IsReadOnly)
                dict.Clear();

            // Only the caller's reference is cleared. The inner collections were already emptied
            // above.
            dict = null;
        }

        /// <summary>
        /// Never ever use this function as object should be freed without GC for time and cpu power preservation.
        /// Safe object dispose (runs Dispose only and only if the object is NOT already decosed). Set object reference to null after dispose. 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SafeDispose<T>(ref T obj) where T : class, IDisposable
        {
            if (obj != null)
            {
                // Dispose is called on every non-null reference passed in. Clearing the reference
                // afterwards makes a second call on the same variable do nothing.
                obj.Dispose();
                obj = null;
            }
        }
    }
}
