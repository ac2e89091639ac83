using System;

namespace QuabeNix.Diagnostics
{
    public static class Assert
    {
        /// <summary>
        /// Returns the value, or throws when it is null.
        /// </summary>
        public static T NotNull<T>(T value) where T : class
        {
            if (value == null)
            {
                throw new ArgumentNullException("value", "{0} is null".FormatWith(typeof(T).Name));
            }
            return value;
        }
    }
}
