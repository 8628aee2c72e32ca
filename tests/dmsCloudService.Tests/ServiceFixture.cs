/*
 * Hosts the service under test in memory against a fresh SQLite file, and starts a second, real
 * web app from DmsCloud.Program on a loopback port for that service to call. The cloud app is
 * started in the constructor before CreateClient because building the tested host runs
 * ConfigureWebHost, which reads the cloud app's bound address. Disposal stops the tested host,
 * then the cloud app, then clears pooled connections so the temporary file can be deleted.
 */
using System.Net.Http.Json;
using Dapper;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace dmsCloudService.Tests
{
    public class ServiceFixture : WebApplicationFactory<Program>
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, and the bound one is read back from Urls once
        /// the app has started.
        /// </summary>
        private readonly WebApplication cloud = DmsCloud.Program.Build (new[] { "--urls", "http://127.0.0.1:0" });

        private readonly string file = Path.GetTempFileName ();

        public string ConnectionString => $"Data Source={file}";
        public HttpClient Client { get; }

        public ServiceFixture ()
        {
            cloud.StartAsync ().Wait ();
            Client = CreateClient ();
        }

        protected override void ConfigureWebHost (IWebHostBuilder builder) =>
            builder.UseSetting ("ConnectionStrings:Dms", ConnectionString).UseSetting ("DmsCloud:Url", cloud.Urls.First () + "/");

        public T Service<T> () => Services.GetRequiredService<T> ();

        public Task<string> Text (string url) => Client.GetStringAsync (url);

        public async Task<string> Post (string url, object body = null) =>
            await (await Client.PostAsJsonAsync (url, body)).Content.ReadAsStringAsync ();

        public int Execute (string sql)
        {
            using var connection = new SqliteConnection (ConnectionString);
            return connection.ExecuteScalar<int> (sql);
        }

        public override async ValueTask DisposeAsync ()
        {
            await base.DisposeAsync ();
            await cloud.DisposeAsync ();
            SqliteConnection.ClearAllPools ();
            File.Delete (file);
        }
    }
}
