/*
 * A reportable error; Key holds the job identifier that ExportMonitor.AddErrorResponse assigns.
 */
using dmsCloudService.Services.Enums;

namespace dmsCloudService.Services.Responses
{
    public class ErrorResponse
    {
        public ErrorResponseType Type { get; set; }
        public string Header { get; set; }
        public List<string> Messages { get; set; }
        public string Key { get; set; }
    }
}
