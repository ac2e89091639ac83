using DevExpress.XtraReports.UI;

namespace QuabeNix.Output
{
    public sealed class OutputManager
    {
        private static readonly OutputManager _current = new OutputManager();
        private readonly Margins _margins = new Margins();

        public static OutputManager Current
        {
            get { return _current; }
        }

        /// <summary>
        /// The page margins of printed and exported reports.
        /// </summary>
        public Margins Margins
        {
            get { return _margins; }
        }
    }
}
