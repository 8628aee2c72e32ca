/*
 * Singleton holding the shared import progress that DataImportService updates and JobService
 * reads.
 */
using dmsCloudService.Services.Responses;

namespace dmsCloudService.Services.Monitors
{
    public class ImportMonitor
    {
        public ImportResponse ImportResponse { get; set; } = new ();
    }
}
