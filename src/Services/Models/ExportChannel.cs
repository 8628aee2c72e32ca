/*
 * Per-channel export state shared by the upload task and ExportMonitor; each instance starts with
 * its own cancellation source.
 */
namespace dmsCloudService.Services.Models
{
    public class ExportChannel
    {
        public string JobIdentifier { get; set; }
        public string UnitConnection { get; set; }
        public Channel Channel { get; set; }
        public bool IsPaused { get; set; }
        public bool IsCompleted { get; set; }
        public CancellationTokenSource CancellationTokenSource { get; set; } = new ();
    }
}
