/*
 * Configures the web host: controllers, AutoMapper, the two monitors and the services as
 * singletons that share state across requests, and typed HttpClients for the cloud API and token
 * service, both based at DmsCloud:Url. Before serving, it records the start time and runs
 * schema.sql against the Dms SQLite database.
 */
using Dapper;
using dmsCloudService.ApiClient;
using dmsCloudService.Helpers;
using dmsCloudService.Services;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using Microsoft.Data.Sqlite;

var builder  = WebApplication.CreateBuilder (args);
var services = builder.Services;
services.AddControllers ();
services.AddAutoMapper (typeof (Program));
services.AddSingleton<ExportMonitor> ();
services.AddSingleton<ImportMonitor> ();
services.AddSingleton<ILicenseService, LicenseService> ();
services.AddSingleton<IJobService, JobService> ();
services.AddSingleton<IDataImportService, DataImportService> ();
services.AddSingleton<IChannelService, ChannelService> ();
services.AddSingleton<IDataExportService, DataExportService> ();
services.AddHttpClient<IDmsCloudApiClient, DmsCloudApiClient> (SetCloudUrl);
services.AddHttpClient<IAuthService, AuthService> (SetCloudUrl);

var app = builder.Build ();
StartupHelper.StartupTime = DateTime.UtcNow;
// schema.sql runs on every start, so its statements must succeed when repeated.
using (var connection = new SqliteConnection (app.Configuration.GetConnectionString ("Dms")))
    connection.Execute (File.ReadAllText (Path.Combine (app.Environment.ContentRootPath, "schema.sql")));

app.MapControllers ();
app.Run ();

static void SetCloudUrl (IServiceProvider services, HttpClient client) =>
    client.BaseAddress = new Uri (services.GetRequiredService<IConfiguration> ()["DmsCloud:Url"]);
