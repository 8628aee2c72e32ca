/*
 * Calls to the cloud API that the services use. Every method takes a bearer access token and a
 * dictionary of extra request headers. Catalog methods return raw JSON, job methods return typed
 * models, and only GetJob accepts a cancellation token.
 */
using System.Text.Json;
using dmsCloudService.Common.Enums;
using dmsCloudService.Services.Models;
using dmsCloudService.Services.Responses;

namespace dmsCloudService.ApiClient
{
    public interface IDmsCloudApiClient
    {
        Task<JsonElement> GetCatalogFeed (string entity, int pageNumber, int pageSize, DateTime? updatedAfter, string sortBy, string sortOrder, string accessToken, IDictionary<string, string> headers);
        Task<string> GetCatalogFeedById (string entity, Guid id, string accessToken, IDictionary<string, string> headers);
        Task<JsonElement> GetCatalogTables (int pageNumber, int pageSize, string searchTerm, string sortBy, string sortOrder, string accessToken, IDictionary<string, string> headers);
        Task<List<ImportJobResponse>> GetJobs (int skip, int take, IEnumerable<JobType> jobTypes, string accessToken, IDictionary<string, string> headers);
        Task<CloudJob> GetJob (string identifier, string accessToken, IDictionary<string, string> headers, CancellationToken cancellationToken);
        Task PostChannelData (string jobIdentifier, object data, string accessToken, IDictionary<string, string> headers);
    }
}
