using System;
using System.Collections.Generic;

namespace QuabeNix
{
    /// <summary>
    /// An error built from an exception: its text is the exception's type and message. An empty
    /// error means success. Stored as its text, an empty one as NULL.
    /// </summary>
    [Serializable]
    public sealed class Error
    {
        private readonly string _text;
        private readonly Dictionary<string, object> _data = new Dictionary<string, object>();

        private Error(string text)
        {
            _text = text ?? string.Empty;
        }

        /// <summary>
        /// A new empty error on every get, since callers write into its Data.
        /// </summary>
        public static Error Empty
        {
            get { return new Error(null); }
        }

        public IDictionary<string, object> Data
        {
            get { return _data; }
        }

        public bool IsEmpty
        {
            get { return _text.Length == 0; }
        }

        public bool IsNotEmpty
        {
            get { return !IsEmpty; }
        }

        public string Text
        {
            get { return _text; }
        }

        public static Error Create(Exception exception)
        {
            return exception == null ? Empty : new Error("{0}: {1}".FormatWith(exception.GetType().Name, exception.Message));
        }

        /// <summary>
        /// Reads an error back from its stored text.
        /// </summary>
        public static Error Parse(string text)
        {
            return new Error(text);
        }

        public static bool operator ==(Error left, Error right)
        {
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return ReferenceEquals(left, right);
            }
            return left._text == right._text;
        }

        public static bool operator !=(Error left, Error right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this == obj as Error;
        }

        public override int GetHashCode()
        {
            return _text.GetHashCode();
        }

        public override string ToString()
        {
            return _text;
        }
    }
}
