/*
 * Read-only job listing endpoints that pass each request straight to IJobService and return its
 * result with 200.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using dmsCloudService.Common.Enums;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Requests;
using dmsCloudService.Services.Responses;
using Microsoft.AspNetCore.Mvc;

namespace dmsCloudService.Controllers
{
    [Route ("api/[controller]")]
    [ApiController]
    public class JobsController : Controller
    {
        private readonly IJobService jobService;
        private readonly ILicenseService licenseService;
        private readonly IAuthService authService;
        private readonly ExportMonitor exportMonitor;

        public JobsController (IJobService jobService, ILicenseService licenseService,
                               IAuthService authService, ExportMonitor exportMonitor)
        {
            this.jobService     = jobService;
            this.licenseService = licenseService;
            this.authService    = authService;
            this.exportMonitor   = exportMonitor;
        }

        [HttpGet]
        [ProducesResponseType (typeof (IEnumerable<JobResponse>), (int) HttpStatusCode.OK)]
        public async Task<IActionResult> Get ()
        {
            // All jobs are returned without paging or filtering.
            var jobs = await jobService.GetJobs ();

            return Ok (jobs);
        }

        [HttpGet ("with-statuses")]
        [ProducesResponseType (typeof (IEnumerable<JobResponse>), (int) HttpStatusCode.OK)]
        public async Task<IActionResult> GetWithStatuses ()
        {
            // This is the same listing as Get, but the service attaches status information to each
            // job.
            return Ok (await jobService.GetJobsWithStatuses ());
        }

        [HttpGet ("{identifier}/with-statuses")]
        [ProducesResponseType (typeof (JobResponse), (int) HttpStatusCode.OK)]
        public async Task<IActionResult> GetByIdentifierWithStatuses (string identifier)
        {
            // There is no not-found branch here, so whatever the service returns for the
            // identifier is passed back as the OK result.
            var jobs = await jobService.GetByIdentifierWithStatuses (identifier);

            return Ok (jobs);
        }

        [HttpGet ("import")]
        [ProducesResponseType (typeof (IEnumerable<ImportJobResponse>), (int) HttpStatusCode.OK)]
        public async Task<IActionResult> GetImportJobs ()
        {
            // This lists the cloud jobs available for import along with their statuses, in a
            // single unpaged call.
            var jobs = await jobService.GetCloudJobWithStatuses ();

            return Ok (jobs);
        }

        /// <summary>
        /// This uses offset paging: skip jobs are passed over and at most take are asked for, so
        /// the defaults give the first 20. jobTypes binds from repeated query values, and what an
        /// omitted filter means is left to the service.
        /// </summary>
        [HttpGet ("import/paged")]
        [ProducesResponseType (typeof (IEnumerable<ImportJobResponse>), (int) HttpStatusCode.OK)]
        public async Task<IActionResult> GetImportJobsPaged (
            [FromQuery] int skip = 0, 
            [FromQuery] int take = 20,
            [FromQuery] IEnumerable<JobType> jobTypes = default)
        {
            // All three paging and filter values are forwarded unchanged. Range checks on skip and
            // take, such as negative values, are left to the service.
            var jobs = await jobService.GetCloudJobWithStatusesPaged(skip, take, jobTypes);

            return Ok (jobs);
        }
    }
}
