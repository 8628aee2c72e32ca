/*
 * Per-job export progress that ExportMonitor.UpdateExportJobs recomputes from the job's channels.
 */
namespace dmsCloudService.Services.Responses
{
    public class ExportJobResponse
    {
        public int ChannelsCount { get; set; }
        public int ExportedChannelsCount { get; set; }
        public bool IsPaused { get; set; }
        public bool IsCompleted { get; set; }
    }
}
