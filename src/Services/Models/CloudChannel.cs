/*
 * Channel as returned by the cloud, adding the unit connection it belongs to.
 */
namespace dmsCloudService.Services.Models
{
    public class CloudChannel : Channel
    {
        public string UnitConnection { get; set; }
    }
}
