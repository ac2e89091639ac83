using System;

namespace QuabeNix.Data
{
    /// <summary>
    /// Base of the id types: the number of a row. Ids compare by value; a null id means "none".
    /// </summary>
    [Serializable]
    public abstract class RowId : IComparable
    {
        public int Value { get; internal set; }

        public static bool operator ==(RowId left, RowId right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(RowId left, RowId right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            var other = obj as RowId;
            return !ReferenceEquals(other, null) && other.GetType() == GetType() && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value;
        }

        public int CompareTo(object obj)
        {
            var other = obj as RowId;
            return ReferenceEquals(other, null) ? 1 : Value.CompareTo(other.Value);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
