/*
 * Import progress keyed by job identifier, written by the background import tasks.
 */
using System.Collections.Concurrent;

namespace dmsCloudService.Services.Responses
{
    public class ImportResponse
    {
        public ConcurrentDictionary<string, ImportJobResponse> Jobs { get; set; } = new ();
    }
}
