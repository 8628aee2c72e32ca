/*
 * Gets a client-credentials access token from connect/token under the cloud base address, using
 * DmsCloud:ClientId and DmsCloud:ClientSecret. Each call requests a new token.
 */
using dmsCloudService.Services.Interfaces;

namespace dmsCloudService.Services
{
    public class AuthService : IAuthService
    {
        private readonly HttpClient httpClient;
        private readonly IConfiguration configuration;

        public AuthService (HttpClient httpClient, IConfiguration configuration)
        {
            this.httpClient    = httpClient;
            this.configuration = configuration;
        }

        public async Task<string> GetAccessToken ()
        {
            var response = await httpClient.PostAsync ("connect/token", new FormUrlEncodedContent (new Dictionary<string, string>
            {
                ["grant_type"]    = "client_credentials",
                ["client_id"]     = configuration["DmsCloud:ClientId"],
                ["client_secret"] = configuration["DmsCloud:ClientSecret"]
            }));
            response.EnsureSuccessStatusCode ();
            // Every value in the response must be a JSON string to fit this map, and a missing
            // access_token throws KeyNotFoundException.
            return (await response.Content.ReadFromJsonAsync<Dictionary<string, string>> ())["access_token"];
        }
    }
}
