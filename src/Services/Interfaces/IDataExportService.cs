/*
 * Export operations: validating a request into a success flag and error messages, starting channel
 * uploads, and describing the local database file.
 */
using dmsCloudService.Services.Models;
using dmsCloudService.Services.Requests;
using dmsCloudService.Services.Responses;

namespace dmsCloudService.Services.Interfaces
{
    public interface IDataExportService
    {
        Task<(bool, List<string>)> ValidateExportRequest (ExportJobDataRequest request);
        Task ExportJobChannelData (List<ExportChannel> channels, Guid licenseId, Guid companyId);
        Task<DatabaseInfo> GetDatabaseInfo ();
    }
}
