using System;

namespace QuabeNix.Data
{
    /// <summary>
    /// Base of the settings classes: each setting is a row of the Settings table (Name, Value), read
    /// on every get and written on set. A change publishes the property's name.
    /// </summary>
    public abstract class SettingsBase
    {
        private readonly PropertyChangedPublisher _propertyChanged = new PropertyChangedPublisher();

        public PropertyChangedPublisher PropertyChanged
        {
            get { return _propertyChanged; }
        }

        protected T Get<T>(Setting<T> setting)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                var text = connection.QueryString("select Value from Settings where Name = @0", setting.Key);
                return text == null ? setting.DefaultValue : DbValue.FromDb<T>(text);
            }
        }

        protected void Set<T>(Setting<T> setting, T value)
        {
            var stored = DbValue.ToDb(value);
            var text = stored is DBNull ? null : stored.AsString();
            using (var connection = DatabaseManager.Current.Connect())
            {
                var old = connection.QueryString("select Value from Settings where Name = @0", setting.Key);
                if (old == text || old == null && Equals(value, setting.DefaultValue))
                {
                    return;
                }
                connection.Execute("insert or replace into Settings (Name, Value) values (@0, @1)", setting.Key, text);
            }
            PropertyChanged.Publish(this, setting.Property.Name);
        }
    }
}
