/*
 * Sends requests to the cloud API. Each public method builds a relative URL with its query string,
 * which resolves against the base address Program.cs sets from DmsCloud:Url, and passes it to
 * Send, which attaches the bearer token and the caller's extra headers. Get then checks the status
 * and deserializes the JSON body. GetCatalogFeedById returns the body as text without a status
 * check, and PostChannelData only checks the status.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using dmsCloudService.Common.Enums;
using dmsCloudService.Services.Models;
using dmsCloudService.Services.Responses;

namespace dmsCloudService.ApiClient
{
    public class DmsCloudApiClient : IDmsCloudApiClient
    {
        private readonly HttpClient httpClient;

        public DmsCloudApiClient (HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        public Task<JsonElement> GetCatalogFeed (string entity, int pageNumber, int pageSize, DateTime? updatedAfter, string sortBy, string sortOrder, string accessToken, IDictionary<string, string> headers)
        {
            // The s format gives yyyy-MM-ddTHH:mm:ss with no offset, and a null date leaves the
            // parameter out. entity, sortBy and sortOrder are inserted unescaped, so they must
            // already be URL-safe.
            var after = updatedAfter == null ? "" : $"&updatedAfter={updatedAfter:s}";
            return Get<JsonElement> ($"api/catalog/{entity}/feed?pageNumber={pageNumber}&pageSize={pageSize}{after}&sortBy={sortBy}&sortOrder={sortOrder}", accessToken, headers);
        }

        public async Task<string> GetCatalogFeedById (string entity, Guid id, string accessToken, IDictionary<string, string> headers)
        {
            return await (await Send (HttpMethod.Get, $"api/catalog/{entity}/feed/{id}", accessToken, headers)).Content.ReadAsStringAsync ();
        }

        public Task<JsonElement> GetCatalogTables (int pageNumber, int pageSize, string searchTerm, string sortBy, string sortOrder, string accessToken, IDictionary<string, string> headers)
        {
            return Get<JsonElement> ($"api/catalog/tables?pageNumber={pageNumber}&pageSize={pageSize}&searchTerm={Uri.EscapeDataString (searchTerm ?? "")}&sortBy={sortBy}&sortOrder={sortOrder}", accessToken, headers);
        }

        public Task<List<ImportJobResponse>> GetJobs (int skip, int take, IEnumerable<JobType> jobTypes, string accessToken, IDictionary<string, string> headers)
        {
            // Each type becomes its own jobTypes parameter holding its numeric value: Field and
            // Simulation give &jobTypes=0&jobTypes=2. A null or empty list adds nothing.
            var types = string.Concat ((jobTypes ?? []).Select (x => $"&jobTypes={(int) x}"));
            return Get<List<ImportJobResponse>> ($"api/jobs?skip={skip}&take={take}{types}", accessToken, headers);
        }

        public Task<CloudJob> GetJob (string identifier, string accessToken, IDictionary<string, string> headers, CancellationToken cancellationToken)
        {
            return Get<CloudJob> ($"api/jobs/{identifier}", accessToken, headers, cancellationToken);
        }

        public async Task PostChannelData (string jobIdentifier, object data, string accessToken, IDictionary<string, string> headers)
        {
            (await Send (HttpMethod.Post, $"api/jobs/{jobIdentifier}/data", accessToken, headers, JsonContent.Create (data))).EnsureSuccessStatusCode ();
        }

        /// <summary>
        /// Throws HttpRequestException on a non-success status; the token covers both sending and
        /// reading the body.
        /// </summary>
        private async Task<T> Get<T> (string url, string accessToken, IDictionary<string, string> headers, CancellationToken cancellationToken = default)
        {
            var response = await Send (HttpMethod.Get, url, accessToken, headers, null, cancellationToken);
            response.EnsureSuccessStatusCode ();
            return await response.Content.ReadFromJsonAsync<T> (cancellationToken);
        }

        /// <summary>
        /// A new request message is built per call, since one message cannot be sent twice. The
        /// token and headers go on that message rather than on the shared client. headers must not
        /// be null.
        /// </summary>
        private Task<HttpResponseMessage> Send (HttpMethod method, string url, string accessToken, IDictionary<string, string> headers, HttpContent content = null, CancellationToken cancellationToken = default)
        {
            var request = new HttpRequestMessage (method, url) { Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue ("Bearer", accessToken);
            foreach (var header in headers)
                request.Headers.Add (header.Key, header.Value);

            return httpClient.SendAsync (request, cancellationToken);
        }
    }
}
