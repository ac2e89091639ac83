/*
 * A computer name from an imported collection; Count gives the number of distinct names across all
 * collections, ignoring case.
 */
namespace QuabeNix.ZALVOTODeploy.Spiceworks
{
    public sealed class SpiceworksComputer
    {
        public SpiceworksComputer(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public static int Count()
        {
            return SpiceworksComputerDataManager.Current.GetCount();
        }
    }
}
