/*
 * Job fetched from the cloud with its channel list, used to fill the local tables.
 */
using dmsCloudService.Services.Responses;

namespace dmsCloudService.Services.Models
{
    public class CloudJob : JobResponse
    {
        public List<CloudChannel> Channels { get; set; }
    }
}
