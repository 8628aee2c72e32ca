/*
 * Copies job definitions from the cloud into the local Jobs and Channels tables. Each requested
 * job is recorded as Importing in the shared ImportMonitor and handed to a background ImportJob.
 * ImportJob fetches a token and the cloud job, writes both tables in one transaction, and sets the
 * final status on the same object that callers read.
 */
using Dapper;
using dmsCloudService.ApiClient;
using dmsCloudService.Common.Enums;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Responses;
using Microsoft.Data.Sqlite;

namespace dmsCloudService.Services
{
    public class DataImportService : IDataImportService
    {
        private readonly IConfiguration configuration;
        private readonly IDmsCloudApiClient dmsCloudApiClient;
        private readonly IAuthService authService;
        private readonly ExportMonitor exportMonitor;
        private readonly ImportMonitor importMonitor;

        public DataImportService (IConfiguration configuration, IDmsCloudApiClient dmsCloudApiClient, IAuthService authService,
                                  ExportMonitor exportMonitor, ImportMonitor importMonitor)
        {
            this.configuration     = configuration;
            this.dmsCloudApiClient = dmsCloudApiClient;
            this.authService       = authService;
            this.exportMonitor     = exportMonitor;
            this.importMonitor     = importMonitor;
        }

        public Task<ImportResponse> ImportJobsFromCloudAsync (List<string> jobs)
        {
            foreach (var identifier in jobs)
            {
                // A job still importing is skipped; any other entry, Imported included, is
                // replaced and imported again.
                if (importMonitor.ImportResponse.Jobs.TryGetValue (identifier, out var current) && current.Status == ImportStatus.Importing)
                    continue;

                var job = new ImportJobResponse { Identifier = identifier, Status = ImportStatus.Importing };
                importMonitor.ImportResponse.Jobs[identifier] = job;
                _ = Task.Run (() => ImportJob (job));
            }

            // This is the live shared object, so its statuses keep changing after the call
            // returns.
            return Task.FromResult (importMonitor.ImportResponse);
        }

        private async Task ImportJob (ImportJobResponse job)
        {
            var cancellationToken = job.CancellationTokenSource.Token;
            try
            {
                var cloudJob = await dmsCloudApiClient.GetJob (job.Identifier, await authService.GetAccessToken (), exportMonitor.Headers, cancellationToken);
                job.Name    = cloudJob.Name;
                job.JobType = cloudJob.JobType;

                using var connection = new SqliteConnection (configuration.GetConnectionString ("Dms"));
                connection.Open ();
                using var transaction = connection.BeginTransaction ();
                // VALUES has no column list, so Jobs must have exactly these three columns in this
                // order.
                connection.Execute ("INSERT OR REPLACE INTO Jobs VALUES (@Identifier, @Name, @JobType)", cloudJob, transaction);
                // Dapper runs this once per channel. EXCEPT skips a channel already stored with
                // the same job, unit connection and name, so a re-import adds new channels and
                // removes none.
                connection.Execute ("INSERT INTO Channels (JobIdentifier, UnitConnection, Name) SELECT @Identifier, @UnitConnection, @Name " +
                                    "EXCEPT SELECT JobIdentifier, UnitConnection, Name FROM Channels",
                                    cloudJob.Channels.Select (x => new { job.Identifier, x.UnitConnection, x.Name }), transaction);

                // Cancellation is checked after the writes and before Commit. Disposing the
                // uncommitted transaction rolls it back, so a cancelled or failed import leaves
                // the tables unchanged.
                cancellationToken.ThrowIfCancellationRequested ();
                transaction.Commit ();
                job.Status = ImportStatus.Imported;
            }
            catch (OperationCanceledException)
            {
                job.Status = ImportStatus.Cancelled;
            }
            catch (Exception e)
            {
                job.Error  = e.Message;
                job.Status = ImportStatus.Failed;
            }
        }
    }
}
