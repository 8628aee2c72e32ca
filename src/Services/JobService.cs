/*
 * Reads local jobs from the Jobs table through Dapper and merges in live state from the shared
 * monitors. Local jobs get their export progress from ExportMonitor.Jobs, and cloud jobs listed
 * through the API get an import status.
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
    public class JobService : IJobService
    {
        private readonly IConfiguration configuration;
        private readonly IDmsCloudApiClient dmsCloudApiClient;
        private readonly IAuthService authService;
        private readonly ExportMonitor exportMonitor;
        private readonly ImportMonitor importMonitor;

        public JobService (IConfiguration configuration, IDmsCloudApiClient dmsCloudApiClient, IAuthService authService,
                           ExportMonitor exportMonitor, ImportMonitor importMonitor)
        {
            this.configuration     = configuration;
            this.dmsCloudApiClient = dmsCloudApiClient;
            this.authService       = authService;
            this.exportMonitor     = exportMonitor;
            this.importMonitor     = importMonitor;
        }

        public Task<IEnumerable<JobResponse>> GetJobs () => Query ("SELECT * FROM Jobs");

        public Task<IEnumerable<JobResponse>> GetJobsByIdentifiers (IEnumerable<string> identifiers) =>
            Query ("SELECT * FROM Jobs WHERE Identifier IN @identifiers", new { identifiers });

        public async Task<IEnumerable<JobResponse>> GetJobsWithStatuses () => (await GetJobs ()).Select (WithStatus);

        /// <summary>
        /// Returns null when no row matches.
        /// </summary>
        public async Task<JobResponse> GetByIdentifierWithStatuses (string identifier) =>
            (await GetJobsByIdentifiers (new[] { identifier })).Select (WithStatus).FirstOrDefault ();

        /// <summary>
        /// Uses skip 0, take int.MaxValue and no type filter, so no jobTypes parameters are sent.
        /// </summary>
        public Task<IEnumerable<ImportJobResponse>> GetCloudJobWithStatuses () => GetCloudJobWithStatusesPaged (0, int.MaxValue, null);

        public async Task<IEnumerable<ImportJobResponse>> GetCloudJobWithStatusesPaged (int skip, int take, IEnumerable<JobType> jobTypes)
        {
            // A new token is fetched per call; the extra headers come from ExportMonitor.
            var accessToken = await authService.GetAccessToken ();
            var cloudJobs   = await dmsCloudApiClient.GetJobs (skip, take, jobTypes, accessToken, exportMonitor.Headers);
            var localJobs   = (await GetJobs ()).Select (x => x.Identifier).ToHashSet ();

            foreach (var job in cloudJobs)
            {
                // An import monitor entry wins whatever its state; otherwise a job in the local
                // table is Imported, else NotImported. For example, a job whose import failed this
                // session shows Failed even if an earlier import stored it.
                job.Status = importMonitor.ImportResponse.Jobs.TryGetValue (job.Identifier, out var import) ? import.Status
                           : localJobs.Contains (job.Identifier) ? ImportStatus.Imported
                           : ImportStatus.NotImported;
            }

            return cloudJobs;
        }

        private async Task<IEnumerable<JobResponse>> Query (string sql, object param = null)
        {
            using var connection = new SqliteConnection (configuration.GetConnectionString ("Dms"));
            // QueryAsync buffers all rows, so they are read before the connection is disposed.
            return await connection.QueryAsync<JobResponse> (sql, param);
        }

        /// <summary>
        /// Attaches the monitor's own progress object, so later updates show through; a job never
        /// exported gets null.
        /// </summary>
        private JobResponse WithStatus (JobResponse job)
        {
            job.Export = exportMonitor.Jobs.GetValueOrDefault (job.Identifier);
            return job;
        }
    }
}
