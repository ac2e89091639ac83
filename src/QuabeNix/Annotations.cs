using System;

namespace QuabeNix
{
    /// <summary>
    /// Marks a field, property, return value or parameter that is never null. No behaviour.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NotNullAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a field, property, return value or parameter that may be null. No behaviour.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class CanBeNullAttribute : Attribute
    {
    }
}
