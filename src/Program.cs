using Dapper;
using dmsCloudService.ApiClient;
using dmsCloudService.Helpers;
using dmsCloudService.Services;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using Microsoft.Data.Sqlite;

var builder = WebApplication.CreateBuilder (args);
builder.Services.AddControllers ();
builder.Services.AddAutoMapper (typeof (Program));
builder.Services.AddSingleton<ExportMonitor> ();
builder.Services.AddSingleton<ImportMonitor> ();
builder.Services.AddSingleton<ILicenseService, LicenseService> ();
builder.Services.AddSingleton<IJobService, JobService> ();
builder.Services.AddHttpClient<IDmsCloudApiClient, DmsCloudApiClient> (SetCloudUrl);
builder.Services.AddHttpClient<IAuthService, AuthService> (SetCloudUrl);

var app = builder.Build ();
StartupHelper.StartupTime = DateTime.UtcNow;
using (var connection = new SqliteConnection (app.Configuration.GetConnectionString ("Dms")))
    connection.Execute (File.ReadAllText (Path.Combine (app.Environment.ContentRootPath, "schema.sql")));

app.MapControllers ();
app.Run ();

static void SetCloudUrl (IServiceProvider services, HttpClient client) =>
    client.BaseAddress = new Uri (services.GetRequiredService<IConfiguration> ()["DmsCloud:Url"]);
