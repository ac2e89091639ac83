using System.ComponentModel.DataAnnotations;

namespace QuabeNix.Output
{
    /// <summary>
    /// The file formats a report is exported in; the short display name is the file extension.
    /// </summary>
    public enum OutputFileFormat
    {
        [Display(ShortName = "csv")] Csv,
        [Display(ShortName = "html")] Html,
        [Display(ShortName = "png")] Image,
        [Display(ShortName = "mht")] Mht,
        [Display(ShortName = "pdf")] Pdf,
        [Display(ShortName = "rtf")] Rtf,
        [Display(ShortName = "txt")] Text,
        [Display(ShortName = "xls")] Xls,
        [Display(ShortName = "xlsx")] Xlsx
    }
}
