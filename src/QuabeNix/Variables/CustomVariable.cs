/*
 * Loads a user variable's name from the CustomVariables table by its typed id, and holds two
 * static publishers on which inserted and updated ids are announced.
 */
using QuabeNix.Data;

namespace QuabeNix.Variables
{
    public sealed class CustomVariableId : RowId
    {
    }

    /// <summary>
    /// A variable of the user (CustomVariables), used in paths as $(Name).
    /// </summary>
    public sealed class CustomVariable
    {
        /// <summary>
        /// Static, so one publisher per process is shared by every subscriber and every publishing
        /// caller.
        /// </summary>
        private static readonly Publisher<CustomVariableId> _inserted = new Publisher<CustomVariableId>();
        private static readonly Publisher<CustomVariableId> _updated = new Publisher<CustomVariableId>();

        public static Publisher<CustomVariableId> Inserted
        {
            get { return _inserted; }
        }

        public static Publisher<CustomVariableId> Updated
        {
            get { return _updated; }
        }

        public string Name { get; private set; }

        public static CustomVariable Open(CustomVariableId id)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                var name = connection.QueryString("select Name from CustomVariables where CustomVariableId = @0", id);
                // When the query yields no name, Open returns null instead of an object, so
                // callers must check for null.
                return name == null ? null : new CustomVariable { Name = name };
            }
        }
    }
}
