namespace QuabeNix.Output
{
    public enum OutputFileFormat
    {
        Csv,
        Html,
        Image,
        Mht,
        Pdf,
        Rtf,
        Text,
        Xls,
        Xlsx
    }
}
