/*
 * ToDb and FromDb are written as a pair, so values written by one read back through the other.
 * FromDb strips Nullable first, then tries, in order: NULL, an already matching type, ids, Error,
 * enums, TimeSpan, bool and DateTime text, and finally Convert.ChangeType.
 */
using System;
using System.Data;
using System.Globalization;

namespace QuabeNix.Data
{
    /// <summary>
    /// Converts values to what the database stores and back: an id as its number, an Error as its
    /// text (an empty one as NULL), an enum by name, a TimeSpan as text, null as NULL.
    /// </summary>
    public static class DbValue
    {
        public static object ToDb(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is RowId)
            {
                return ((RowId) value).Value;
            }
            if (value is Error)
            {
                // An empty Error becomes NULL, and FromDb turns NULL back into Error.Empty, so the
                // round trip keeps it empty.
                return ((Error) value).IsEmpty ? (object) DBNull.Value : ((Error) value).Text;
            }
            if (value is Enum || value is TimeSpan)
            {
                // AsString uses the invariant culture, so FromDb's invariant parsing reads it
                // back.
                return value.AsString();
            }
            return value;
        }

        public static T FromDb<T>(object value)
        {
            return (T) FromDb(value, typeof(T));
        }

        public static object FromDb(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
            {
                // NULL gives Error.Empty for Error, the default for a plain value type (Get<int>
                // gives 0, Get<bool> false), and null for Nullable or reference types (Get<int?>
                // gives null).
                return target == typeof(Error) ? Error.Empty : (type.IsValueType && type == target ? Activator.CreateInstance(type) : null);
            }
            // A value already of the wanted type is returned as is.
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            if (typeof(RowId).IsAssignableFrom(target))
            {
                var id = (RowId) Activator.CreateInstance(target);
                // Convert.ToInt32 also accepts the long that a database may return for integers.
                id.Value = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                return id;
            }
            if (target == typeof(Error))
            {
                return Error.Parse(value.AsString());
            }
            if (target.IsEnum)
            {
                // Enum names parse ignoring case.
                return Enum.Parse(target, value.AsString(), true);
            }
            if (target == typeof(TimeSpan))
            {
                return TimeSpan.Parse(value.AsString(), CultureInfo.InvariantCulture);
            }
            if (target == typeof(bool) && value is string)
            {
                // "1" gives true; other text goes to bool.Parse, e.g. "True" or "false".
                return value.Equals("1") || bool.Parse((string) value);
            }
            if (target == typeof(DateTime) && value is string)
            {
                return DateTime.Parse((string) value, CultureInfo.InvariantCulture);
            }
            // Everything else goes through Convert.ChangeType to the underlying type, e.g. a
            // stored long read as int.
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a column of a row as the given type.
        /// </summary>
        public static T Get<T>(this DataRow row, string column)
        {
            return FromDb<T>(row[column]);
        }
    }
}
