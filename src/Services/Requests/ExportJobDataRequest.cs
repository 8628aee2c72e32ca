/*
 * Job identifiers a caller asks to export; ValidateExportRequest checks them.
 */
namespace dmsCloudService.Services.Requests
{
    public class ExportJobDataRequest
    {
        public List<string> JobIdentifiers { get; set; } = new ();
    }
}
