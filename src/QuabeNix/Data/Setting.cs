using System;
using System.Reflection;

namespace QuabeNix.Data
{
    /// <summary>
    /// Describes one setting of a settings class: the property that holds it, its row name in the
    /// Settings table ("Class.Property") and its default value.
    /// </summary>
    public sealed class Setting<T>
    {
        private readonly Type _owner;
        private readonly string _name;

        public Setting(Type owner, string name, T defaultValue)
        {
            _owner = owner;
            _name = name;
            DefaultValue = defaultValue;
        }

        public T DefaultValue { get; private set; }

        public string Key
        {
            get { return _owner.Name + "." + _name; }
        }

        public PropertyInfo Property
        {
            get { return _owner.GetProperty(_name); }
        }
    }
}
