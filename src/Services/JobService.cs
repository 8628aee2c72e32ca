using Dapper;
using dmsCloudService.ApiClient;
using dmsCloudService.Common.Enums;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Responses;
using Microsoft.Data.Sqlite;

namespace dmsCloudService.Services
{
    /// <summary>
    /// Local jobs from the database with their export state, and cloud jobs with their import state.
    /// </summary>
    public class JobService : IJobService
    {
        private const string SelectJobs = "SELECT Identifier, Name, JobType FROM Jobs";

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

        public async Task<IEnumerable<JobResponse>> GetJobs ()
        {
            using var connection = new SqliteConnection (configuration.GetConnectionString ("Dms"));
            return await connection.QueryAsync<JobResponse> (SelectJobs);
        }

        public async Task<IEnumerable<JobResponse>> GetJobsByIdentifiers (IEnumerable<string> identifiers)
        {
            using var connection = new SqliteConnection (configuration.GetConnectionString ("Dms"));
            return await connection.QueryAsync<JobResponse> ($"{SelectJobs} WHERE Identifier IN @identifiers", new { identifiers });
        }

        public async Task<IEnumerable<JobResponse>> GetJobsWithStatuses ()
        {
            return (await GetJobs ()).Select (WithStatus);
        }

        public async Task<JobResponse> GetByIdentifierWithStatuses (string identifier)
        {
            return (await GetJobsByIdentifiers (new[] { identifier })).Select (WithStatus).FirstOrDefault ();
        }

        public Task<IEnumerable<ImportJobResponse>> GetCloudJobWithStatuses ()
        {
            return GetCloudJobWithStatusesPaged (0, int.MaxValue, null);
        }

        public async Task<IEnumerable<ImportJobResponse>> GetCloudJobWithStatusesPaged (int skip, int take, IEnumerable<JobType> jobTypes)
        {
            var accessToken = await authService.GetAccessToken ();
            var cloudJobs   = await dmsCloudApiClient.GetJobs (skip, take, jobTypes, accessToken, exportMonitor.Headers);
            var localJobs   = (await GetJobs ()).Select (x => x.Identifier).ToHashSet ();

            foreach (var job in cloudJobs)
            {
                job.Status = importMonitor.ImportResponse.Jobs.TryGetValue (job.Identifier, out var import) ? import.Status
                           : localJobs.Contains (job.Identifier) ? ImportStatus.Imported
                           : ImportStatus.NotImported;
            }

            return cloudJobs;
        }

        private JobResponse WithStatus (JobResponse job)
        {
            job.Export = exportMonitor.Jobs.GetValueOrDefault (job.Identifier);
            return job;
        }
    }
}
