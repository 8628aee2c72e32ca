/*
 * Import progress of one cloud job, also used as the item type of cloud job listings.
 */
using System.Text.Json.Serialization;
using dmsCloudService.Common.Enums;

namespace dmsCloudService.Services.Responses
{
    public class ImportJobResponse
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public JobType JobType { get; set; }
        public ImportStatus Status { get; set; }
        public string Error { get; set; }
        /// <summary>
        /// JsonIgnore keeps the cancellation source out of serialized responses.
        /// </summary>
        [JsonIgnore]
        public CancellationTokenSource CancellationTokenSource { get; set; } = new ();
    }
}
