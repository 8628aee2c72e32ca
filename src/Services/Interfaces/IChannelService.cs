/*
 * Looks up exportable channels for a set of job identifiers.
 */
using dmsCloudService.Services.Models;

namespace dmsCloudService.Services.Interfaces
{
    public interface IChannelService
    {
        Task<List<ExportChannel>> GetExportChannelsByJobIdentifiers (List<string> identifiers);
    }
}
