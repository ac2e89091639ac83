using System;
using System.Globalization;

namespace QuabeNix
{
    /// <summary>
    /// Wraps a loosely typed value, such as a DataRow cell, for conversion.
    /// </summary>
    public sealed class ReflectObject
    {
        private readonly object _value;

        public ReflectObject(object value)
        {
            _value = value;
        }

        /// <summary>
        /// Null and DBNull give 0.
        /// </summary>
        public int AsInt()
        {
            return _value == null || _value is DBNull ? 0 : Convert.ToInt32(_value, CultureInfo.InvariantCulture);
        }
    }
}
