/*
 * Holds the state of the current export as a singleton: credentials and headers for cloud calls,
 * the channels being uploaded, per-job progress and errors. Pausing and stopping act through each
 * ExportChannel's flag and cancellation source. UpdateExportJobs recounts per-job progress from
 * the channels and, once every job is complete, calls CompleteExport, which clears the channel
 * list and the started flag.
 */
using System.Collections.Concurrent;
using dmsCloudService.Services.Enums;
using dmsCloudService.Services.Models;
using dmsCloudService.Services.Responses;

namespace dmsCloudService.Services.Monitors
{
    public class ExportMonitor
    {
        private bool isExportStarted;

        public Guid ExportId { get; set; }
        public Guid LicenseId { get; set; }
        public Guid CompanyId { get; set; }
        public string AccessToken { get; set; }
        public bool IsCompanyNotActivated { get; set; }
        public IDictionary<string, string> Headers { get; set; } = new Dictionary<string, string> ();
        public ConcurrentDictionary<string, ExportJobResponse> Jobs { get; set; } = new ();
        public List<ExportChannel> ExportChannels { get; set; } = new ();
        public List<ErrorResponse> Errors { get; set; } = new ();

        /// <summary>
        /// Starts as a critical error, so the license reads as not validated until this is
        /// replaced.
        /// </summary>
        public LicenseResponse LicenseResponse { get; set; } = new ()
        {
            Error = new ErrorResponse { Type = ErrorResponseType.Critical, Header = "Export can not be started", Messages = new List<string> { "The license is not validated" } }
        };

        public bool IsExportStarted () => isExportStarted;

        public void StartExport (ExportResponse response)
        {
            isExportStarted = true;
            UpdateExportStatus (response);
        }

        public void UpdateExportStatus (ExportResponse response) => ExportId = response.ExportId;

        public void PauseExport (ExportResponse response)
        {
            ExportChannels.ForEach (x => x.IsPaused = true);
            UpdateExportStatus (response);
        }

        /// <summary>
        /// Returns false for an empty list, where All alone would be true.
        /// </summary>
        public bool AllChannelsPaused () => ExportChannels.Count > 0 && ExportChannels.All (x => x.IsPaused);

        public void StopExport (string jobIdentifier) =>
            ExportChannels.Where (x => x.JobIdentifier == jobIdentifier).ToList ().ForEach (x => x.CancellationTokenSource.Cancel ());

        /// <summary>
        /// Jobs and Errors are kept; only the channels and the started flag reset.
        /// </summary>
        public void CompleteExport (bool isCancelled)
        {
            if (isCancelled)
                ExportChannels.ForEach (x => x.CancellationTokenSource.Cancel ());

            isExportStarted = false;
            ExportChannels.Clear ();
        }

        public void UpdateExportJobs ()
        {
            foreach (var (jobIdentifier, job) in Jobs)
            {
                var channels = ExportChannels.Where (x => x.JobIdentifier == jobIdentifier).ToList ();
                job.ChannelsCount         = channels.Count;
                job.ExportedChannelsCount = channels.Count (x => x.IsCompleted);
                job.IsPaused              = channels.All (x => x.IsPaused);
                // All is true for a job with no channels, so such a job counts as paused and
                // completed. A cancelled or failed channel counts toward completion but not toward
                // ExportedChannelsCount: 3 channels with 2 uploaded and 1 failed give 2 and true.
                job.IsCompleted           = channels.All (x => x.IsCompleted || x.CancellationTokenSource.IsCancellationRequested);
            }

            if (Jobs.Values.All (x => x.IsCompleted))
                CompleteExport (false);
        }

        public void AddErrorResponse (string key, ErrorResponse error)
        {
            error.Key = key;
            Errors.Add (error);
        }
    }
}
