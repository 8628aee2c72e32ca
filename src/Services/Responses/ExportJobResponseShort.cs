/*
 * Export progress without IsPaused, filled by AutoMapper from ExportJobResponse.
 */
namespace dmsCloudService.Services.Responses
{
    public class ExportJobResponseShort
    {
        public int ChannelsCount { get; set; }
        public int ExportedChannelsCount { get; set; }
        public bool IsCompleted { get; set; }
    }
}
