namespace QuabeNix.ZALVOTODeploy
{
    /// <summary>
    /// Something a deployment goes to.
    /// </summary>
    public abstract class Target
    {
        protected Target(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
