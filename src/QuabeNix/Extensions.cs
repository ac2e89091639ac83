/*
 * Extension helpers on framework types used across the program. Several work as pairs: AsString
 * writes culture-invariant text that AsDateTime and DbValue parse back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using QuabeNix.Data;

namespace QuabeNix
{
    /// <summary>
    /// Helpers on framework types.
    /// </summary>
    public static class Extensions
    {
        public static TimeSpan Elapsed(this DateTime value)
        {
            return DateTime.Now - value;
        }

        public static TimeSpan Elapsed(this DateTime? value)
        {
            // Null gives MaxValue, so a never-set time counts as longer ago than any limit.
            return value.HasValue ? value.Value.Elapsed() : TimeSpan.MaxValue;
        }

        public static DateTime StripMilliseconds(this DateTime value)
        {
            // Drops the ticks below a second, e.g. 12:00:05.750 becomes 12:00:05.000, keeping
            // Kind.
            return new DateTime(value.Ticks - value.Ticks % TimeSpan.TicksPerSecond, value.Kind);
        }

        public static TimeSpan StripMilliseconds(this TimeSpan value)
        {
            return new TimeSpan(value.Ticks - value.Ticks % TimeSpan.TicksPerSecond);
        }

        public static string FormatWith(this string format, params object[] args)
        {
            // Formats with the current culture, since no provider is passed.
            return string.Format(format, args);
        }

        /// <summary>
        /// Null and DBNull give ""; formattable values use the invariant culture, so a DateTime
        /// reads back with AsDateTime.
        /// </summary>
        public static string AsString(this object value)
        {
            if (value == null || value is DBNull)
            {
                return string.Empty;
            }
            var formattable = value as IFormattable;
            // E.g. 1.5 gives "1.5" whatever the machine's culture.
            return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        /// <summary>
        /// Text that does not parse, the empty string included, gives DateTime.MinValue.
        /// </summary>
        public static DateTime AsDateTime(this string value)
        {
            DateTime result;
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? result : DateTime.MinValue;
        }

        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNotEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            // Any reads at most one item.
            return !source.Any();
        }

        public static bool IsNotEmpty<T>(this IEnumerable<T> source)
        {
            return source.Any();
        }

        public static string IfEmpty(this string value, string fallback)
        {
            return value.IsEmpty() ? fallback : value;
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        public static void ResetWith<T>(this ICollection<T> target, IEnumerable<T> items)
        {
            target.Clear();
            // The collection ends holding exactly items, in their order.
            items.ForEach(target.Add);
        }

        public static void RemoveWhere<T>(this ICollection<T> target, Func<T, bool> predicate)
        {
            // Matches are copied to a list first, so the collection is not changed while it is
            // being enumerated.
            target.Where(predicate).ToList().ForEach(item => target.Remove(item));
        }

        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source)
        {
            // Duplicates collapse to one entry.
            return new HashSet<T>(source);
        }

        public static List<T> AsList<T>(this IEnumerable<T> source)
        {
            // When source already is a List, that same list is returned, so changes show in the
            // caller's list.
            return source as List<T> ?? source.ToList();
        }

        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            // A missing key gives the type's default, e.g. null or 0.
            return dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }

        public static ReflectObject Reflect(this object value)
        {
            return new ReflectObject(value);
        }

        /// <summary>
        /// Parses an enum name ignoring case; null, empty or unknown text gives the default.
        /// </summary>
        public static T AsEnum<T>(this string value, T defaultValue) where T : struct
        {
            T result;
            // IsDefined rejects numbers that TryParse accepts for any value: "push" gives Push,
            // "7" gives the default.
            return Enum.TryParse(value, true, out result) && Enum.IsDefined(typeof(T), result) ? result : defaultValue;
        }

        public static T AsRowId<T>(this int rowId) where T : RowId, new()
        {
            return new T { Value = rowId };
        }

        public static bool EqualsIgnoreCaseOrdinal(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        public static bool EqualsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool StartsWithIgnoreCase(this string value, string prefix)
        {
            return value != null && value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        public static string Left(this string value, int length)
        {
            // Text shorter than length is returned whole.
            return value.Substring(0, Math.Min(length, value.Length));
        }

        /// <summary>
        /// Cuts the text to at most maxLength characters, the suffix included when it is cut.
        /// </summary>
        public static string TrimToFit(this string value, int maxLength, string suffix)
        {
            // E.g. "abcdefgh" with 6 and "..." gives "abc...", six characters in all.
            return value.Length <= maxLength ? value : value.Left(maxLength - suffix.Length) + suffix;
        }

        public static IEnumerable<string> SplitLines(this string value, bool removeEmptyLines)
        {
            // "\r\n" comes first, so a CRLF pair splits once rather than leaving an empty line
            // between.
            return value.Split(new[] { "\r\n", "\n", "\r" }, removeEmptyLines ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
        }

        /// <summary>
        /// The domain of "DOMAIN\user", empty when there is none.
        /// </summary>
        public static string ParseDomain(this string userName)
        {
            var index = userName.IndexOf('\\');
            return index < 0 ? string.Empty : userName.Left(index);
        }

        public static string ParseUserName(this string userName)
        {
            return userName.Substring(userName.IndexOf('\\') + 1);
        }

        public static string ToUnsecureString(this SecureString value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            // The text is copied to an unmanaged buffer; the finally zeroes and frees it even when
            // reading it throws.
            var pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }

        /// <summary>
        /// True when the event names the property, or names none (all properties changed).
        /// </summary>
        public static bool HasProperty(this PropertyChangedEventArgs e, string propertyName)
        {
            // A null or empty name counts as a match.
            return e.PropertyName.IsEmpty() || e.PropertyName == propertyName;
        }

        /// <summary>
        /// The short name of the value's Display attribute, else the value's name.
        /// </summary>
        public static string GetDisplayShort(this Enum value)
        {
            // GetField gives null for values with no single named field, e.g. combined flags, and
            // then the plain name is used.
            var field = value.GetType().GetField(value.ToString());
            var display = field == null ? null : (DisplayAttribute) Attribute.GetCustomAttribute(field, typeof(DisplayAttribute));
            return display != null && display.ShortName.IsNotEmpty() ? display.ShortName : value.ToString();
        }
    }
}
