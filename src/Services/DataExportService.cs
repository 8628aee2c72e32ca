/*
 * Validates export requests against the Jobs table and uploads stored channel points to the cloud.
 * ExportJobChannelData starts one unawaited task per channel. Each task reads the channel's points
 * in time order and posts them in batches of 1000 with ExportMonitor's token and headers. Before
 * each batch it checks the channel's IsPaused flag and cancellation source, and at the end it sets
 * IsCompleted for ExportMonitor to tally.
 */
using Dapper;
using dmsCloudService.ApiClient;
using dmsCloudService.Services.Enums;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Models;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Requests;
using dmsCloudService.Services.Responses;
using Microsoft.Data.Sqlite;

namespace dmsCloudService.Services
{
    public class DataExportService : IDataExportService
    {
        private readonly IConfiguration configuration;
        private readonly IJobService jobService;
        private readonly IDmsCloudApiClient dmsCloudApiClient;
        private readonly ExportMonitor exportMonitor;

        public DataExportService (IConfiguration configuration, IJobService jobService, IDmsCloudApiClient dmsCloudApiClient, ExportMonitor exportMonitor)
        {
            this.configuration     = configuration;
            this.jobService        = jobService;
            this.dmsCloudApiClient = dmsCloudApiClient;
            this.exportMonitor     = exportMonitor;
        }

        public async Task<(bool, List<string>)> ValidateExportRequest (ExportJobDataRequest request)
        {
            var jobs   = (await jobService.GetJobsByIdentifiers (request.JobIdentifiers)).Select (x => x.Identifier);
            // Except drops duplicates, so an unknown identifier repeated in the request gives one
            // message; an empty request is valid.
            var errors = request.JobIdentifiers.Except (jobs).Select (x => $"Job '{x}' is not found").ToList ();
            return (errors.Count == 0, errors);
        }

        public Task ExportJobChannelData (List<ExportChannel> channels, Guid licenseId, Guid companyId)
        {
            // The returned task completes before any data is sent, so upload errors surface only
            // in ExportMonitor.Errors.
            foreach (var channel in channels)
                _ = Task.Run (() => ExportChannelData (channel, licenseId, companyId));

            return Task.CompletedTask;
        }

        public async Task<DatabaseInfo> GetDatabaseInfo ()
        {
            using var connection = new SqliteConnection (configuration.GetConnectionString ("Dms"));
            if (!File.Exists (connection.DataSource))
                return null;

            var version = await connection.ExecuteScalarAsync<string> ("SELECT sqlite_version()");
            return new DatabaseInfo { DataSource = connection.DataSource, Version = version, Size = new FileInfo (connection.DataSource).Length };
        }

        private async Task ExportChannelData (ExportChannel channel, Guid licenseId, Guid companyId)
        {
            try
            {
                using var connection = new SqliteConnection (configuration.GetConnectionString ("Dms"));
                var rows = await connection.QueryAsync<(string, double)> ("SELECT Time, Value FROM ChannelData WHERE ChannelId = @Id ORDER BY Time", channel.Channel);
                // All rows are loaded first. For example, 2500 rows give batches of 1000, 1000 and
                // 500, so a pause or stop takes effect at most one batch late.
                foreach (var batch in rows.Chunk (1000))
                {
                    // Pausing and cancelling both end this task with IsCompleted still false.
                    if (channel.IsPaused || channel.CancellationTokenSource.IsCancellationRequested)
                        return;

                    var points = batch.Select (x => new { time = x.Item1, value = x.Item2 });
                    await dmsCloudApiClient.PostChannelData (channel.JobIdentifier, new { licenseId, companyId, channel.UnitConnection, channel = channel.Channel.Name, points },
                                                             exportMonitor.AccessToken, exportMonitor.Headers);
                }

                channel.IsCompleted = true;
            }
            catch (Exception e)
            {
                // A failed query or post records a noncritical error keyed by job and cancels the
                // channel, which UpdateExportJobs counts toward the job's completion.
                exportMonitor.AddErrorResponse (channel.JobIdentifier, new ErrorResponse { Type = ErrorResponseType.Noncritical, Header = "Export failed", Messages = new List<string> { e.Message } });
                channel.CancellationTokenSource.Cancel ();
            }
        }
    }
}
