/*
 * Starts, lists and cancels imports of jobs from the cloud. Starting delegates to the import
 * service. Listing and cancelling read ImportResponse from the shared ImportMonitor, where each
 * job carries its own CancellationTokenSource. Cancelling signals every job's token, waits two
 * seconds, and then returns whatever state the monitor holds.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using dmsCloudService.Common.Enums;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Requests;
using dmsCloudService.Services.Responses;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace dmsCloudService.Controllers
{
    [Route ("api/[controller]")]
    [ApiController]
    public class ImportController : Controller
    {
        private readonly ImportMonitor importMonitor;
        private readonly ExportMonitor exportMonitor;
        private readonly IDataImportService dataImportService;
        private readonly ILogger<ImportController> log;

        public ImportController (ImportMonitor importMonitor, ExportMonitor exportMonitor,
                                 IDataImportService dataImportService, ILogger<ImportController> log)
        {
            this.importMonitor    = importMonitor;
            this.exportMonitor    = exportMonitor;
            this.dataImportService = dataImportService;
            this.log               = log;
        }

        [HttpPost ("start")]
        [ProducesResponseType (typeof (ImportResponse), (int) HttpStatusCode.OK)]
        public async Task<IActionResult> StartImportMultiple ([FromBody] ImportRequest request)
        {
            // The service's response is returned directly; this action does no validation or
            // monitor bookkeeping.
            var response 
                = await dataImportService.ImportJobsFromCloudAsync (request.Jobs);

            return Ok (response);
        }

        [HttpGet]
        [ProducesResponseType (typeof (ImportResponse), (int) HttpStatusCode.OK)]
        public IActionResult GetImports ()
        {
            return Ok (importMonitor.ImportResponse);
        }

        [HttpPost ("cancel")]
        [ProducesResponseType (typeof (ImportResponse), (int) HttpStatusCode.OK)]
        public async Task<IActionResult> CancelImport ()
        {
            // Cancel only signals the tokens. Running import work stops only where it observes its
            // token.
            foreach (var job in importMonitor.ImportResponse.Jobs.Values)
            {
                job.CancellationTokenSource.Cancel ();
            }

            // The fixed 2000 ms wait gives jobs time to react before state is read. It does not
            // wait for them to finish, so the returned response may still show jobs in progress.
            await Task.Delay (2000);

            return Ok (importMonitor.ImportResponse);
        }
    }
}
