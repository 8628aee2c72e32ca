using System.Net.Http.Headers;
using System.Text.Json;
using dmsCloudService.Common.Enums;
using dmsCloudService.Services.Responses;

namespace dmsCloudService.ApiClient
{
    /// <summary>
    /// Calls the DMS cloud with a bearer token and the given headers; a failed answer throws.
    /// </summary>
    public class DmsCloudApiClient : IDmsCloudApiClient
    {
        private readonly HttpClient httpClient;

        public DmsCloudApiClient (HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        public Task<JsonElement> GetCatalogFeed (string entity, int pageNumber, int pageSize, DateTime? updatedAfter, string sortBy, string sortOrder, string accessToken, IDictionary<string, string> headers)
        {
            var after = updatedAfter == null ? "" : $"&updatedAfter={Escape (updatedAfter.Value.ToString ("o"))}";
            return Get<JsonElement> ($"api/catalog/{Escape (entity)}/feed?pageNumber={pageNumber}&pageSize={pageSize}{after}&sortBy={Escape (sortBy)}&sortOrder={Escape (sortOrder)}", accessToken, headers);
        }

        public async Task<string> GetCatalogFeedById (string entity, Guid id, string accessToken, IDictionary<string, string> headers)
        {
            var response = await Send (HttpMethod.Get, $"api/catalog/{Escape (entity)}/feed/{id}", accessToken, headers);
            return await response.Content.ReadAsStringAsync ();
        }

        public Task<JsonElement> GetCatalogTables (int pageNumber, int pageSize, string searchTerm, string sortBy, string sortOrder, string accessToken, IDictionary<string, string> headers)
        {
            return Get<JsonElement> ($"api/catalog/tables?pageNumber={pageNumber}&pageSize={pageSize}&searchTerm={Escape (searchTerm)}&sortBy={Escape (sortBy)}&sortOrder={Escape (sortOrder)}", accessToken, headers);
        }

        public Task<List<ImportJobResponse>> GetJobs (int skip, int take, IEnumerable<JobType> jobTypes, string accessToken, IDictionary<string, string> headers)
        {
            var types = string.Concat ((jobTypes ?? []).Select (x => $"&jobTypes={(int) x}"));
            return Get<List<ImportJobResponse>> ($"api/jobs?skip={skip}&take={take}{types}", accessToken, headers);
        }

        private async Task<T> Get<T> (string url, string accessToken, IDictionary<string, string> headers, CancellationToken cancellationToken = default)
        {
            var response = await Send (HttpMethod.Get, url, accessToken, headers, null, cancellationToken);
            response.EnsureSuccessStatusCode ();
            return await response.Content.ReadFromJsonAsync<T> (cancellationToken);
        }

        private Task<HttpResponseMessage> Send (HttpMethod method, string url, string accessToken, IDictionary<string, string> headers, HttpContent content = null, CancellationToken cancellationToken = default)
        {
            var request = new HttpRequestMessage (method, url) { Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue ("Bearer", accessToken);
            foreach (var header in headers)
                request.Headers.Add (header.Key, header.Value);

            return httpClient.SendAsync (request, cancellationToken);
        }

        private static string Escape (string value) => Uri.EscapeDataString (value ?? "");
    }
}
