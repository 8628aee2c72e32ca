using System.Net.Http.Json;
using System.Text.Json;
using Dapper;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;

namespace dmsCloudService.Tests
{
    // The stand-in cloud on a free port and the service against it with a temporary database.
    public class ServiceFixture : IAsyncLifetime
    {
        public WebApplication Cloud { get; } = DmsCloud.Program.Build (new[] { "--urls", "http://127.0.0.1:0" });
        public string ConnectionString { get; } = $"Data Source={Path.GetTempFileName ()}";
        public WebApplicationFactory<Program> Factory { get; private set; }
        public HttpClient Client { get; private set; }

        public async Task InitializeAsync ()
        {
            await Cloud.StartAsync ();
            Factory = new WebApplicationFactory<Program> ().WithWebHostBuilder (x => x
                .UseSetting ("ConnectionStrings:Dms", ConnectionString)
                .UseSetting ("DmsCloud:Url", Cloud.Urls.First () + "/"));
            Client = Factory.CreateClient ();
        }

        public T Service<T> () => Factory.Services.GetRequiredService<T> ();

        public Task<JsonElement> Get (string url) => Client.GetFromJsonAsync<JsonElement> (url);

        public int Execute (string sql, object param = null)
        {
            using var connection = new SqliteConnection (ConnectionString);
            return connection.ExecuteScalar<int> (sql, param);
        }

        public async Task DisposeAsync ()
        {
            await Factory.DisposeAsync ();
            await Cloud.DisposeAsync ();
        }
    }
}
