// Stand-in for the report library of the deployment mail (DevExpress.XtraReports), which can't be
// had here. A report is its rows of text; every export writes them into the file named, one
// comma-separated line of quoted values per row, whatever the format.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DevExpress.XtraReports.UI
{
    /// <summary>
    /// Page margins; the text exports don't use them.
    /// </summary>
    public sealed class Margins
    {
    }

    public class XtraReport : IDisposable
    {
        public Margins Margins { get; set; }

        protected IEnumerable<string[]> Rows { get; set; }

        public void ExportToCsv(string path)
        {
            Export(path);
        }

        public void ExportToHtml(string path)
        {
            Export(path);
        }

        public void ExportToImage(string path)
        {
            Export(path);
        }

        public void ExportToMht(string path)
        {
            Export(path);
        }

        public void ExportToPdf(string path)
        {
            Export(path);
        }

        public void ExportToRtf(string path)
        {
            Export(path);
        }

        public void ExportToText(string path)
        {
            Export(path);
        }

        public void ExportToXls(string path)
        {
            Export(path);
        }

        public void ExportToXlsx(string path)
        {
            Export(path);
        }

        public void Dispose()
        {
        }

        private void Export(string path)
        {
            File.WriteAllLines(path, Rows.Select(row => string.Join(",", row.Select(value => "\"" + value.Replace("\"", "\"\"") + "\""))));
        }
    }
}
