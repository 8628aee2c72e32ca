/*
 * Starts imports of cloud jobs and returns their shared progress.
 */
using dmsCloudService.Services.Responses;

namespace dmsCloudService.Services.Interfaces
{
    public interface IDataImportService
    {
        Task<ImportResponse> ImportJobsFromCloudAsync (List<string> jobs);
    }
}
