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
        public static Publisher<CustomVariableId> Inserted { get; } = new Publisher<CustomVariableId>();

        public static Publisher<CustomVariableId> Updated { get; } = new Publisher<CustomVariableId>();

        public string Name { get; private set; }

        public static CustomVariable Open(CustomVariableId id)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                var name = connection.QueryString("select Name from CustomVariables where CustomVariableId = @0", id);
                return name == null ? null : new CustomVariable { Name = name };
            }
        }
    }
}
