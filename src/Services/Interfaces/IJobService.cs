/*
 * Queries local jobs, optionally with export progress attached, and lists cloud jobs with their
 * import status. The WithStatuses methods combine the database, the monitors and, for cloud jobs,
 * the cloud API.
 */
using dmsCloudService.Common.Enums;
using dmsCloudService.Services.Responses;

namespace dmsCloudService.Services.Interfaces
{
    public interface IJobService
    {
        Task<IEnumerable<JobResponse>> GetJobs ();
        Task<IEnumerable<JobResponse>> GetJobsByIdentifiers (IEnumerable<string> identifiers);
        Task<IEnumerable<JobResponse>> GetJobsWithStatuses ();
        Task<JobResponse> GetByIdentifierWithStatuses (string identifier);
        Task<IEnumerable<ImportJobResponse>> GetCloudJobWithStatuses ();
        Task<IEnumerable<ImportJobResponse>> GetCloudJobWithStatusesPaged (int skip, int take, IEnumerable<JobType> jobTypes);
    }
}
