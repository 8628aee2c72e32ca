/*
 * Drives the single data export held in the shared ExportMonitor: starting it, cancelling it,
 * stopping one job, pausing it, and reporting its status and errors. StartExport checks the
 * license and company activation and validates the request. It then works out which job
 * identifiers to export in this call, merges their channels into the monitor's ExportChannels, and
 * hands them to the data export service before recording the response on the monitor. Because the
 * monitor is shared, a start request while an export is running adds jobs to that export instead
 * of replacing it. The other actions read or change monitor state and map its Jobs dictionary to
 * short job responses through AutoMapper.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AutoMapper;
using dmsCloudService.Helpers;
using dmsCloudService.Services.Enums;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Requests;
using dmsCloudService.Services.Responses;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace dmsCloudService.Controllers
{
    [Route ("api/[controller]")]
    [ApiController]
    public class ExportController : Controller
    {
        private readonly IDataExportService dataExportService;
        private readonly IChannelService channelService;
        private readonly ILicenseService licenseService;
        private readonly IAuthService authService;
        private readonly IJobService jobService;
        private readonly ExportMonitor exportMonitor;
        private readonly IMapper mapper;
        private readonly ILogger<ExportController> log;

        public ExportController (IDataExportService dataExportService, IChannelService channelService,
                                 ILicenseService licenseService, IAuthService authService,
                                 IJobService jobService, ExportMonitor exportMonitor, IMapper mapper, ILogger<ExportController> log)
        {
            this.dataExportService = dataExportService;
            this.channelService    = channelService;
            this.licenseService    = licenseService;
            this.authService       = authService;
            this.jobService        = jobService;
            this.exportMonitor      = exportMonitor;
            this.mapper            = mapper;
            this.log               = log;
        }

        [HttpPost ("start")]
        [ProducesResponseType (typeof (ExportResponse), (int) HttpStatusCode.OK)]
        public async Task<IActionResult> StartExport ([FromBody] ExportJobDataRequest request)
        {
            //if the license is not valid, return error response
            if (!exportMonitor.LicenseResponse.IsSuccessful)
            {
                // Recording the error under "SystemError" makes it show up in GetErrors as well as
                // in this 400 response.
                exportMonitor.AddErrorResponse ("SystemError", exportMonitor.LicenseResponse.Error);
                return BadRequest (exportMonitor.LicenseResponse.Error);
            }

            // This check only runs once the license has passed.
            if (exportMonitor.IsCompanyNotActivated)
            {
                var error = new ErrorResponse
                {
                    Type     = ErrorResponseType.Noncritical,
                    Header   = "Export can not be started",
                    Messages = new List<string> { "The company is not activated" }
                };
                exportMonitor.AddErrorResponse ("SystemError", error);
                return BadRequest (error);
            }

            //get jobs by identifier
            var jobs = await jobService.GetJobsByIdentifiers (request.JobIdentifiers);

            //validate request
            var (isValid, errors) = await dataExportService.ValidateExportRequest (request);

            // Validation failures go back to the caller but are not added to the monitor's Errors,
            // unlike the other start failures.
            if (!isValid)
            {
                return BadRequest (new ErrorResponse
                {
                    Type     = ErrorResponseType.Critical,
                    Header   = "Export can not be started",
                    Messages = errors
                });
            }

            // This list collects only the identifiers that this call will actually export.
            var jobIdentifiers = new List<string> ();

            //if export has already been started
            if (exportMonitor.IsExportStarted ())
            {
                // Only jobs that are new to the running export, or whose earlier run has
                // completed, are taken. For example, with Jobs holding A (still running) and a
                // request for [A, B, B], only B is added: A is skipped, and the second B is found
                // in Jobs and is not completed.
                foreach (var jobIdentifier in request.JobIdentifiers)
                {
                    if (!exportMonitor.Jobs.ContainsKey (jobIdentifier))
                    {
                        exportMonitor.Jobs.TryAdd (jobIdentifier, new ExportJobResponse ());
                        jobIdentifiers.Add (jobIdentifier);
                    }
                    else if (exportMonitor.Jobs[jobIdentifier].IsCompleted)
                    {
                        // A completed job gets a fresh response, and its old channel entries are
                        // dropped so the channel merge below can add them again.
                        exportMonitor.Jobs[jobIdentifier] = new ExportJobResponse ();
                        exportMonitor.ExportChannels.RemoveAll (x => x.JobIdentifier == jobIdentifier);
                        jobIdentifiers.Add (jobIdentifier);
                    }
                }
            }
            else //if export has not already been started
            {
                // A fresh export clears old errors and gets a new id. Distinct is needed because
                // ToDictionary throws on duplicate keys.
                exportMonitor.Errors.Clear ();
                exportMonitor.ExportId = Guid.NewGuid ();
                jobIdentifiers         = request.JobIdentifiers.Distinct ().ToList ();

                // This replaces the monitor's Jobs before the channel check below. If no channels
                // are found, the new id and jobs remain set.
                exportMonitor.Jobs =
                    new ConcurrentDictionary<string, ExportJobResponse> (
                        jobIdentifiers.ToDictionary (x => x, _ => new ExportJobResponse ()));
            }

            //if there are no jobs with correct state, return error response
            if (jobIdentifiers.Count == 0)
            {
                // This is reached when the request has no identifiers, or when every requested job
                // is still running in the current export.
                var error = new ErrorResponse
                {
                    Type     = ErrorResponseType.Noncritical,
                    Header   = "Export can not be started",
                    Messages = new List<string> { "There are no identifiers in request or jobs are already exporting" }
                };
                log.LogError (
                    $"{JsonConvert.SerializeObject (request.JobIdentifiers)}\nThere are no identifiers in request or jobs are already exporting");
                exportMonitor.AddErrorResponse ("SystemError", error);
                return BadRequest (error);
            }

            //validate channels to be exported
            var channelsToExport = await channelService.GetExportChannelsByJobIdentifiers (jobIdentifiers);
            // An empty channel list is treated as a critical error, is logged with the requested
            // identifiers, and is also recorded on the monitor.
            if (channelsToExport.Count == 0)
            {
                var error = new ErrorResponse
                {
                    Type     = ErrorResponseType.Critical,
                    Header   = "Export can not be started",
                    Messages = new List<string> { "There are no channels which can be exported for selected jobs" }
                };
                log.LogError (
                    $"{JsonConvert.SerializeObject (request.JobIdentifiers)}\nThere are no channels which can be exported for selected jobs");
                exportMonitor.AddErrorResponse ("SystemError", error);
                return BadRequest (error);
            }

            foreach (var channelToExport in channelsToExport)
            {
                // A channel counts as already tracked when its job identifier, unit connection and
                // channel name all match, so repeated starts add no duplicate entries. The full
                // channelsToExport list is still what gets passed to the export service below.
                if (exportMonitor.ExportChannels.Any (y =>
                    y.JobIdentifier    == channelToExport.JobIdentifier &&
                    y.UnitConnection == channelToExport.UnitConnection &&
                    y.Channel.Name    == channelToExport.Channel.Name))
                    continue;

                exportMonitor.ExportChannels.Add (channelToExport);
            }

            //export
            if (channelsToExport.Count > 0)
            {
                // A new token is fetched and stored on the monitor before export begins, rather
                // than being passed to the export call.
                exportMonitor.AccessToken = await authService.GetAccessToken();
                await dataExportService.ExportJobChannelData (channelsToExport, exportMonitor.LicenseId, exportMonitor.CompanyId);
            }
                
            // The response maps every job in the monitor, not just the ones added by this call.
            var response = new ExportResponse
            {
                ExportId = exportMonitor.ExportId,
                Jobs     = mapper.Map<IDictionary<string, ExportJobResponseShort>> (exportMonitor.Jobs)
            };

            // The monitor records the response only after the export service call has returned.
            exportMonitor.StartExport (response);

            return Ok (response);
        }

        [HttpPost ("cancel")]
        [ProducesResponseType (typeof (ExportResponse), (int) HttpStatusCode.OK)]
        [ProducesResponseType ((int) HttpStatusCode.BadRequest)]
        public async Task<IActionResult> CancelExport (Guid? exportId = default)
        {
            // The monitor is completed before mapping, so the returned Jobs reflect the state
            // after cancellation. ExportId in the response is Guid.Empty.
            exportMonitor.CompleteExport (true);

            var response = new ExportResponse
            {
                ExportId = default,
                Jobs     = mapper.Map<IDictionary<string, ExportJobResponseShort>> (exportMonitor.Jobs),
            };
            exportMonitor.UpdateExportStatus (response);
            return Ok (response);
        }

        [HttpPost ("cancel/by-job-identifier/{jobIdentifier}")]
        [ProducesResponseType (typeof (ExportResponse), (int) HttpStatusCode.OK)]
        [ProducesResponseType ((int) HttpStatusCode.BadRequest)]
        public async Task<IActionResult> StopExportForIdentifier (string jobIdentifier)
        {
            // This delegates the stop for one job to the monitor and returns 200 with no body.
            exportMonitor.StopExport (jobIdentifier);

            return Ok ();
        }

        [HttpPost ("pause/{exportId}")]
        [ProducesResponseType (typeof (ExportResponse), (int) HttpStatusCode.OK)]
        [ProducesResponseType ((int) HttpStatusCode.BadRequest)]
        public IActionResult PauseExport (Guid exportId)
        {
            // Guid.Empty on the monitor means no export id has been set, so pausing is refused
            // with 400.
            if (exportMonitor.ExportId != Guid.Empty)
            {
                var response = new ExportResponse
                {
                    ExportId = exportMonitor.ExportId,
                    Jobs     = mapper.Map<IDictionary<string, ExportJobResponseShort>> (exportMonitor.Jobs),
                    IsPaused = true
                };

                exportMonitor.PauseExport (response);
                return Ok (response);
            }

            return BadRequest ();
        }

        [HttpGet]
        [ProducesResponseType (typeof (ExportResponse), (int) HttpStatusCode.OK)]
        [ProducesResponseType ((int) HttpStatusCode.NoContent)]
        public async Task<IActionResult> Get ()
        {
            // Get refreshes job states through UpdateExportJobs before mapping them.
            // GetExportStatus below maps the same data without refreshing it.
            if (exportMonitor.IsExportStarted())
            {
                exportMonitor.UpdateExportJobs();

                var response = new ExportResponse
                {
                    ExportId = exportMonitor.ExportId,
                    Jobs     = mapper.Map<IDictionary<string, ExportJobResponseShort>> (exportMonitor.Jobs),
                    IsPaused = exportMonitor.AllChannelsPaused()
                };

                return Ok (response);
            }

            // With no export started, the caller still gets 200 with an empty ExportResponse.
            return Ok (new ExportResponse());
        }

        [HttpGet("status")]
        [ProducesResponseType(typeof(ExportResponse), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.NoContent)]
        public async Task<IActionResult> GetExportStatus()
        {
            if (exportMonitor.IsExportStarted())
            {
                var response = new ExportResponse
                {
                    ExportId = exportMonitor.ExportId,
                    Jobs = mapper.Map<IDictionary<string, ExportJobResponseShort>>(exportMonitor.Jobs),
                    IsPaused = exportMonitor.AllChannelsPaused()
                };

                return Ok(response);
            }

            return Ok(new ExportResponse());
        }

        [HttpGet ("errors")]
        [ProducesResponseType (typeof (IEnumerable<ErrorResponse>), (int) HttpStatusCode.OK)]
        [ProducesResponseType ((int) HttpStatusCode.NotFound)]
        public IActionResult GetErrors ()
        {
            // The monitor's error list is returned as-is, and an empty list gives 404.
            if (exportMonitor.Errors.Count != 0)
            {
                return Ok (exportMonitor.Errors);
            }

            return NotFound ();
        }
        
        /// <summary>
        /// The leading "~" overrides the controller's route prefix, so this action is served at
        /// api/system/database.
        /// </summary>
        [HttpGet ("~/api/system/database")]
        [ProducesResponseType (typeof (ExportResponse), (int) HttpStatusCode.OK)]
        [ProducesResponseType ((int) HttpStatusCode.NoContent)]
        public async Task<IActionResult> GetDatabaseInfo ()
        {
            var databaseInfo = await dataExportService.GetDatabaseInfo();
            if (databaseInfo != null)
                return Ok (databaseInfo);

            // A null result from the export service becomes 204.
            return NoContent();
        }
    }
}
