/*
 * Typed row identifier for report definition rows, built on RowId.
 */
using QuabeNix.Data;

namespace QuabeNix.ZALVOTODeploy.Reports
{
    public sealed class DetailReportDefinitionId : RowId
    {
    }
}
