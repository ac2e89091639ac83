/*
 * Loads a product variable's name from the SystemVariables table by its typed id, and holds static
 * publishers for announcing inserted and updated ids to subscribers.
 */
using QuabeNix.Data;

namespace QuabeNix.Variables
{
    public sealed class SystemVariableId : RowId
    {
    }

    /// <summary>
    /// A variable of the product (SystemVariables), used in paths as $(Name).
    /// </summary>
    public sealed class SystemVariable
    {
        /// <summary>
        /// One process-wide publisher each for inserts and updates, shared through the static
        /// properties below.
        /// </summary>
        private static readonly Publisher<SystemVariableId> _inserted = new Publisher<SystemVariableId>();
        private static readonly Publisher<SystemVariableId> _updated = new Publisher<SystemVariableId>();

        public static Publisher<SystemVariableId> Inserted
        {
            get { return _inserted; }
        }

        public static Publisher<SystemVariableId> Updated
        {
            get { return _updated; }
        }

        public string Name { get; private set; }

        public static SystemVariable Open(SystemVariableId id)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                var name = connection.QueryString("select Name from SystemVariables where SystemVariableId = @0", id);
                // A null name from the query gives a null result instead of an empty variable, so
                // callers must test for it.
                return name == null ? null : new SystemVariable { Name = name };
            }
        }
    }
}
