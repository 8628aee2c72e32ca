/*
 * Serves a plain status endpoint at /home that reports the application name, the hosting
 * environment name and the startup time recorded by StartupHelper.
 */
using System;
using dmsCloudService.Helpers;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace dmsCloudService.Controllers
{
    public class HomeController : Controller
    {
        private readonly IWebHostEnvironment env;

        public HomeController(IWebHostEnvironment env)
        {
            // A null environment is rejected at construction, so Ping can read EnvironmentName
            // without a null check.
            this.env = env ?? throw new ArgumentNullException(nameof(env));
        }

        [HttpGet ("home")]
        public IActionResult Ping ()
        {
            // TimeZone is fixed text and is not read from the clock. StartTime is formatted as
            // day, abbreviated month, year and 24-hour time.
            return Ok (new
            {
                Application   = "dms-cloud-service",
                Environment   = env.EnvironmentName,
                TimeZone      = "UTC",
                StartTime     = StartupHelper.StartupTime.ToString ("dd MMM yyyy HH:mm:ss")
            });
        }
    }
}
