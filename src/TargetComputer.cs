using System;

namespace QuabeNix.ZALVOTODeploy
{
    /// <summary>
    /// A computer, by name; two instances with the same name, in any case, are the same target.
    /// </summary>
    public sealed class TargetComputer
    {
        public TargetComputer(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as TargetComputer;
            return other != null && other.Name.EqualsIgnoreCase(Name);
        }

        public override int GetHashCode()
        {
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(Name);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
