/*
 * Provides extension helpers in three groups: stacking order for WPF elements inside a Panel,
 * chainable bulk and unique adds on ICollection and IDictionary, and calendar arithmetic and
 * integer encodings for DateTime. The groups share no state, and no method depends on another
 * being called first. Most collection helpers return the source collection, so calls can be
 * chained.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EVDELIX.Util.Extensions {
    #region UIElement

    public static class UIElementExtensions {
        /// <summary>
        /// Does nothing when the element is null or its parent is not a Panel. Elements given the
        /// same ZIndex are drawn in child order, so bringing two elements to front leaves the later
        /// child on top.
        /// </summary>
        public static void BringToFront(this FrameworkElement element) {
            if (element == null) {
                return;
            }
            const Int32 MAX_ZINDEX = Int32.MaxValue;
            Panel panel = element.Parent as Panel;
            if (panel == null) {
                return;
            }
            Panel.SetZIndex(element, MAX_ZINDEX);
        }

        /// <summary>
        /// Mirrors BringToFront with Int32.MinValue, and has the same null and non-Panel early
        /// exits.
        /// </summary>
        public static void SendToBack(this FrameworkElement element) {
            if (element == null) {
                return;
            }
            const Int32 MIN_ZINDEX = Int32.MinValue;
            Panel panel = element.Parent as Panel;
            if (panel == null) {
                return;
            }
            Panel.SetZIndex(element, MIN_ZINDEX);
        }
    }

    #endregion

}

namespace EVDELIX.Util.Extensions {
    internal static class CollectionExtensions {
        #region ICollection

        /// <summary>
        /// Returns default(T) when the collection is empty. On a non-list collection, ElementAt
        /// enumerates to the end.
        /// </summary>
        public static T LastItem<T>(this ICollection<T> collection) {
            if (collection.Count == 0) {
                return default(T);
            }

            return collection.ElementAt(index: collection.Count - 1);
        }

        /// <summary>
        /// Returns -1 for an empty collection.
        /// </summary>
        public static Int32 LastIndex<T>(this ICollection<T> collection) {
            return collection.Count - 1;
        }

        /// <summary>
        /// Clears first, then uses the params overload of AddValues, so null elements are dropped
        /// from the new contents.
        /// </summary>
        public static ICollection<T> SetValues<T>(this ICollection<T> source, params T[] values) {
            source.Clear();
            return source.AddValues(values);
        }

        /// <summary>
        /// Unlike the params overload, this path goes through the ICollection overload of
        /// AddValues, which keeps null elements.
        /// </summary>
        public static ICollection<T> SetValues<T>(this ICollection<T> source,
                                                  ICollection<T> values) {
            source.Clear();
            return source.AddValues(values);
        }

        /// <summary>
        /// A null array leaves the source unchanged, and null elements are skipped individually.
        /// </summary>
        public static ICollection<T> AddValues<T>(this ICollection<T> source,
                                                  params T[] values) {
            if (values == null) {
                return source;
            }

            foreach (var val in values) {
                if (val != null) {
                    source.Add(val);
                }
            }

            return source;
        }

        /// <summary>
        /// A null collection leaves the source unchanged. Elements are added as-is, including
        /// nulls.
        /// </summary>
        public static ICollection<T> AddValues<T>(this ICollection<T> source,
                                                  ICollection<T> values) {
            if (values != null) {
                foreach (var val in values) {
                    source.Add(val);
                }
            }

            return source;
        }

        /// <summary>
        /// Duplicates are detected with the collection's own Contains, so equality follows that
        /// collection's comparer.
        /// </summary>
        public static ICollection<T> AddUnique<T>(this ICollection<T> source, T value) {
            if (!source.Contains(value)) {
                source.Add(value);
            }

            return source;
        }

        /// <summary>
        /// Each value is checked against the source as it grows, so repeats inside values are
        /// filtered too: {1,2} plus (2,3,3) gives {1,2,3}.
        /// </summary>
        public static ICollection<T> AddUnique<T>(this ICollection<T> source,
                                                  params T[] values) {
            foreach (var val in values) {
                source.AddUnique(val);
            }

            return source;
        }

        public static ICollection<T> AddUnique<T>(this ICollection<T> source,
                                                  ICollection<T> values) {
            if (values != null) {
                foreach (var val in values) {
                    source.AddUnique(val);
                }
            }

            return source;
        }

        #endregion

        #region IDictionary

        /// <summary>
        /// Inserts a missing key or overwrites an existing one, so it never throws for a duplicate
        /// key.
        /// </summary>
        public static IDictionary<K, V> AddOrUpdate<K, V>(this IDictionary<K, V> source,
                                                          K key, V value) {
            if (!source.ContainsKey(key)) {
                source.Add(key, value);
            } else {
                source[key] = value;
            }

            return source;
        }

        /// <summary>
        /// Leaves an existing value in place and keeps the first value stored for a key.
        /// </summary>
        public static IDictionary<K, V> AddOrSkip<K, V>(this IDictionary<K, V> source,
                                                        K key, V value) {
            if (!source.ContainsKey(key)) {
                source.Add(key, value);
            }

            return source;
        }

        /// <summary>
        /// Returns default(V) for a missing key, which a caller cannot tell apart from a stored
        /// default.
        /// </summary>
        public static V GetOrDefault<K, V>(this IDictionary<K, V> source, K key) {
            if (!source.ContainsKey(key)) {
                return default(V);
            }

            return source[key];
        }

        #endregion
    }
}

namespace EVDELIX.Util.Extensions {
    #region DateTime

    internal static class DateTimeExtensions {
        public static DateTime FirstDayOfWeek(this DateTime date) {
            return date.FirstDayOfWeek(culture: CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The culture argument must be a CultureInfo, or the cast throws. The loop steps back at
        /// most six days: a Wednesday with Monday as the first day goes back two days. Time of day
        /// is dropped.
        /// </summary>
        public static DateTime FirstDayOfWeek(this DateTime date, object culture) {
            var info = ((CultureInfo)culture).DateTimeFormat;
            var dWeek = info.FirstDayOfWeek;

            var val = date.Date;
            while (val.DayOfWeek != dWeek) {
                val = val.AddDays(value: -1);
            }

            return val;
        }

        public static DateTime FirstDayOfMonth(this DateTime date) {
            // DateTime.MinValue.Day is 1. The result has unspecified Kind and midnight time.
            return new DateTime(year: date.Year, month: date.Month, day: DateTime.MinValue.Day);
        }

        public static DateTime FirstDayOfYear(this DateTime date) {
            return new DateTime(year: date.Year, month: DateTime.MinValue.Month,
                                day: DateTime.MinValue.Day);
        }

        /// <summary>
        /// Week numbering follows the current culture's CalendarWeekRule and first day, so results
        /// vary between cultures.
        /// </summary>
        public static Int32 WeekNumber(this DateTime date) {
            var culture = (CultureInfo)CultureInfo.CurrentCulture;
            return culture.Calendar.GetWeekOfYear(date, culture.DateTimeFormat.CalendarWeekRule,
                                                  culture.DateTimeFormat.FirstDayOfWeek);
        }

        /// <summary>
        /// The month is wrapped into 1..12 while the year is carried. Adding -5 to March gives -2,
        /// which becomes October of the previous year. Adding 14 to November gives 25, which
        /// becomes January two years later.
        /// </summary>
        public static DateTime GetFirstDayOfAddMonths(this DateTime date, Int32 months = 0) {
            Int32 year = date.Year;
            Int32 month = date.Month + months;

            if (months > 0) {
                while (month > 12) {
                    month -= 12;
                    year++;
                }
            } else if (months < 0) {
                while (month <= 0) {
                    month += 12;
                    year--;
                }
            }
            
            // Unlike FirstDayOfMonth, this result is marked Local and set to midnight.
            return new DateTime(year, month, DateTime.MinValue.Day, 
                DateTime.MinValue.Hour, DateTime.MinValue.Minute, DateTime.MinValue.Second, DateTimeKind.Local);
        }

        public static DateTime GetFirstDayOfAddYears(this DateTime date, Int32 years = 0) {
            return new DateTime(year: date.Year + years, 
                month: DateTime.MinValue.Month, day: DateTime.MinValue.Day,
                hour: DateTime.MinValue.Hour, minute: DateTime.MinValue.Minute, second: DateTime.MinValue.Second,
                kind: DateTimeKind.Local);
        }

        /// <summary>
        /// Encodes the time of day as HHmmss read as a number, so 14:05:09 gives 140509 and
        /// midnight gives 0.
        /// </summary>
        public static Int32 ToTime(this DateTime value) {
            var time = String.Concat(value.Hour.ToString(format: "D2"),
                                     value.Minute.ToString(format: "D2"),
                                     value.Second.ToString(format: "D2"));
            return Convert.ToInt32(value: time);
        }

        /// <summary>
        /// Encodes the date as yyyyMMdd, which equals year*10000 + month*100 + day.
        /// </summary>
        public static Int32 ToDate(this DateTime value) {
            var date = String.Concat(value.Year.ToString(format: "D4"),
                                     value.Month.ToString(format: "D2"),
                                     value.Day.ToString(format: "D2"));
            return Convert.ToInt32(value: date);
        }
    }

    #endregion

}
