/*
 * Exposes read-only catalog endpoints that forward each request to the cloud API client. Each
 * action first gets an access token from the auth service. It then passes that token, together
 * with the headers currently held by the shared export monitor, to the matching client call. The
 * result is returned to the caller without reshaping it.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using dmsCloudService.ApiClient;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using Microsoft.AspNetCore.Mvc;

namespace dmsCloudService.Controllers
{
    [Route ("api/[controller]")]
    [ApiController]
    public class CatalogController : Controller
    {
        private readonly IDmsCloudApiClient dmsCloudApiClient;
        private readonly IAuthService authService;
        private readonly ExportMonitor exportMonitor;

        public CatalogController(IDmsCloudApiClient dmsCloudApiClient, IAuthService authService,
            ExportMonitor exportMonitor)
        {
            this.dmsCloudApiClient = dmsCloudApiClient;
            this.authService = authService;
            this.exportMonitor = exportMonitor;
        }

        /// <summary>
        /// When a query value is omitted, the defaults ask for page 1 with 20 items, sorted by
        /// updatedAt in descending order. updatedAfter stays null when it is not supplied.
        /// </summary>
        [HttpGet("{entity}/feed")]
        [ProducesResponseType((int) HttpStatusCode.OK)]
        public async Task<IActionResult> GetFeed([FromRoute] string entity, [FromQuery] int pageNumber = 1, [FromQuery] int pageSize = 20, [FromQuery] DateTime? updatedAfter = default, [FromQuery] string sortBy = "updatedAt", [FromQuery] string sortOrder = "desc")
        {
            var accessToken = await authService.GetAccessToken();
            // The headers are read from the monitor at call time, so any change the export side
            // makes to them applies to later catalog calls.
            var response = await dmsCloudApiClient.GetCatalogFeed(entity, pageNumber, pageSize, updatedAfter, sortBy, sortOrder, accessToken, exportMonitor.Headers);
            return Ok(response);
        }

        /// <summary>
        /// The guid constraint means a non-guid id does not match this route at all, rather than
        /// reaching the action.
        /// </summary>
        [HttpGet("{entity}/feed/{id:guid}")]
        [ProducesResponseType((int) HttpStatusCode.OK)]
        public async Task<IActionResult> GetFeedById([FromRoute] string entity, [FromRoute] Guid id)
        {
            var accessToken = await authService.GetAccessToken();
            var response = await dmsCloudApiClient.GetCatalogFeedById(entity, id, accessToken, exportMonitor.Headers);
            // A null or empty body from the client is treated as a missing item. Any other string
            // is passed through unchanged as JSON content.
            if (string.IsNullOrEmpty(response))
            {
                return NotFound();
            }
            return Content(response, "application/json");
        }

        [HttpGet("tables")]
        [ProducesResponseType((int) HttpStatusCode.OK)]
        public async Task<IActionResult> GetTables([FromQuery] int pageNumber = 1, [FromQuery] int pageSize = 20, [FromQuery] string searchTerm = null, [FromQuery] string sortBy = "updatedAt", [FromQuery] string sortOrder = "desc")
        {
            var accessToken = await authService.GetAccessToken();
            var response = await dmsCloudApiClient.GetCatalogTables(pageNumber, pageSize, searchTerm, sortBy, sortOrder, accessToken, exportMonitor.Headers);
            return Ok(response);
        }
    }
}
