namespace QuabeNix
{
    /// <summary>
    /// Facts about the executing product.
    /// </summary>
    public sealed class AppInfo
    {
        private static readonly AppInfo _executing = new AppInfo("ZALVOTO Deploy");

        private readonly string _productName;

        private AppInfo(string productName)
        {
            _productName = productName;
        }

        public static AppInfo Executing
        {
            get { return _executing; }
        }

        /// <summary>
        /// The product's key under HKEY_LOCAL_MACHINE, as Registry.GetValue and SetValue take it.
        /// </summary>
        public string ProductRegistryPathLocalMachine
        {
            get { return @"HKEY_LOCAL_MACHINE\SOFTWARE\QuabeNix\" + _productName; }
        }
    }
}
