/*
 * Sets, clears and tests bits on enum values of any underlying integer type. Include and Remove
 * wrap the flag in _Value, which widens it to long, or to ulong for uint and ulong underlying
 * types. They widen the enum value the same way, combine the two with OR or AND-NOT, and turn the
 * result back into the enum by parsing the number's text. SetFlagValue chooses between Include and
 * Remove, and IncludeAll folds Include over every declared name. HasFlag tests bits separately
 * through ulong.
 */
using System;

namespace EVDELIX.Util.Extensions
{
    internal static class FlagsExtensions
    {
        /// <summary>
        /// Sets flag value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static T SetFlagValue<T>(this Enum value, T flag, bool include = true)
        {
            // True ORs the flag in, and false clears its bits.
            return include ? value.Include(flag) : value.Remove(flag);
        }

        /// <summary>
        /// Includes all available enum values as flags.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static T IncludeAll<T>(this Enum value)
        {
            var enumType = value.GetType();
            var enumValue = (object)value;
            var enumValueNames = Enum.GetNames(enumType);
            // Starting from value, each declared member is parsed and ORed in, so the result keeps
            // the original bits and gains every named bit; for A=1, B=4 and value 0 it is 5.
            foreach (var enumValueName in enumValueNames)
                enumValue = ((Enum)enumValue).Include(Enum.Parse(enumType, enumValueName));

            return (T)enumValue;
        }

        /// <summary>
        /// It is a flag, but works not only for ulong.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static T Include<T>(this Enum value, T append)
        {
            var type = value.GetType();
            var enumValue = (object)value;

            // The constructor sets exactly one of Signed or Unsigned, or throws for a non-enum
            // type, so one of the branches below always runs.
            var flag = new _Value(append, type);
            if (flag.Signed is long)
            {
                var i = Convert.ToInt64(value);
                var f = flag.Signed.Value;
                // Example: an int-based enum with A=1 and B=4, value A and flag B gives 1|4 = 5.
                enumValue = i | f;
            }
            else if (flag.Unsigned is ulong)
            {
                var i = Convert.ToUInt64(value);
                var f = flag.Unsigned.Value;
                enumValue = i | f;
            }

            // The combined number is boxed as long or ulong. Its text, such as "5", is parsed by
            // Enum.Parse as a numeric string into the enum (A|B above), and the cast to T throws
            // unless T is that enum type or object.
            return (T)Enum.Parse(type, enumValue.ToString());
        }

        /// <summary>
        /// Determines whether a flag is set or not.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool HasFlag(this Enum variable, Enum value)
        {
            // A null variable counts as not having the flag, while a null value is an error.
            if (variable == null)
                return false;
            if (value == null)
                throw new ArgumentNullException("value");
            // The value must be a defined member of variable's enum type, so a combined flags
            // value is rejected here.
            if (!Enum.IsDefined(variable.GetType(), value))
                throw new ArgumentException(string.Format("Base enum {1} doesn't contain value of {0}.",
                    value.GetType(), variable.GetType()));

            var num = Convert.ToUInt64(value);
            // True only when every bit of value is set: variable 5 and value 4 give 5&4 = 4, so
            // true; a defined zero member always gives true.
            return (Convert.ToUInt64(variable) & num) == num;
        }

        /// <summary>
        /// It is a flag, but works not only for ulong.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static T Remove<T>(this Enum value, T remove)
        {
            var type = value.GetType();
            var enumValue = (object)value;

            var flag = new _Value(remove, type);
            if (flag.Signed is long)
            {
                long i = Convert.ToInt64(value);
                var f = flag.Signed.Value;
                // Clears the flag's bits: 5 & ~4 gives 1.
                enumValue = i & ~f;
            }
            else if (flag.Unsigned is ulong)
            {
                var i = Convert.ToUInt64(value);
                var f = flag.Unsigned.Value;
                enumValue = i & ~f;
            }

            return (T)Enum.Parse(type, enumValue.ToString());
        }

        /// <summary>
        /// Holds the flag widened to 64 bits, either signed or unsigned depending on the enum's
        /// underlying type.
        /// </summary>
        private class _Value
        {
            private static readonly Type _UInt32;
            private static readonly Type _UInt64;
            public readonly long? Signed;
            public readonly ulong? Unsigned;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public _Value(object value, Type type)
            {
                if (type.IsEnum)
                    type = Enum.GetUnderlyingType(type);
                else
                    throw new ArgumentException("Value provided is not an enumerated type!");

                // Only uint and ulong go unsigned; byte and ushort fit in long and take the signed
                // path.
                if (type.Equals(_UInt32) || type.Equals(_UInt64))
                    Unsigned = Convert.ToUInt64(value);
                else
                    Signed = Convert.ToInt64(value);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            static _Value()
            {
                _UInt32 = typeof(uint);
                _UInt64 = typeof(ulong);
            }
        }
    }
}
